/*
 * Defines two fixed marker strings for log lines. The start marker is "Source Application
 * Identifier=" and the end marker is "CONTAINSSource Application Identifier". The empty separator
 * adds nothing between the parts.
 */
namespace PELVOVAN.FrontendRemote.Extensibility.MessageInspectors
{
    internal static class MessageInspectorsLogMarker
   {
       private static readonly string _isNullOperator = string.Empty;
       private static readonly string _message = "Source Application Identifier";
       private static readonly string _is = "=";
       private static readonly string _contains = "CONTAINS";
       private static readonly string _pelvovanMessageCorrelator =_message + _isNullOperator + _is  ;
       private static readonly string _pelvovanMessageCorrelatorEnd = _contains + _isNullOperator + _message;

       public static string PelvovanMessageCorrelatorLogMarker => _pelvovanMessageCorrelator;
       public static string PelvovanMessageCorrelatorEndLogMarker => _pelvovanMessageCorrelatorEnd;

   }
}
