// Stand-in for SapiWrapperClr.ISapiLog (the C++/CLI speech engine's log interface, implemented by
// PELVOVAN.Internal.Common.SapiLog).
namespace SapiWrapperClr
{
    public interface ISapiLog
    {
        bool LogDetailsEnabled { get; set; }

        bool LogAlternativesEnabled { get; set; }

        void Details(object details);
    }
}
