/*
 * Holds the full assembly display names, with version, culture and public key token, of two
 * rich-edit libraries as compile-time constants.
 */
using System;

namespace PELVOVAN.Samples.ReportingDemo
{
    public class ReportingDemoConstants
    {
        public const string DevExpressXpfRichEditAssemblyName = "DevExpress.Xpf.RichEdit.v15.2, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a";
        public const string DevExpressRichEditCoreAssemblyName = "DevExpress.RichEdit.v15.2.Core, Version=15.2.9.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a";
    }
}
