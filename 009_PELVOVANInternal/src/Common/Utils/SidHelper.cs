using System;
using System.Security.Principal;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// The security identifier of this computer. Backend nodes are registered under it, so that
    /// a configuration copied from another computer is recognised.
    /// </summary>
    internal static class SidHelper
    {
        private static SecurityIdentifier machineSid;

        /// <summary>
        /// The computer's SID: the account lookup of the computer name answers with the
        /// computer's own account domain. Looked up once.
        /// </summary>
        public static SecurityIdentifier MachineSid
        {
            get
            {
                if (machineSid == null)
                {
                    var account = new NTAccount(Environment.MachineName);
                    machineSid = ((SecurityIdentifier)account.Translate(typeof(SecurityIdentifier)));
                }

                return machineSid;
            }
        }

        public static string MachineSidString
        {
            get { return MachineSid.Value; }
        }
    }
}
