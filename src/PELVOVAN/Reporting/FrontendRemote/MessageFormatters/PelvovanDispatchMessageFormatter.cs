/*
 * Mirrors the client formatter on the server side. Incoming requests are decrypted under the
 * client action before the inner formatter fills the parameters. Replies built by the inner
 * formatter are encrypted under the server action. Both steps go through MessageEncrypter, so the
 * key and the body shape must match the client side.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace PELVOVAN.Reporting.FrontendRemote.MessageFormatters
{ 
    internal class PelvovanDispatchMessageFormatter : IDispatchMessageFormatter
    {
        private readonly IDispatchMessageFormatter _formatter;
        private readonly string _clientAction;
        private readonly string _serverAction;

        public PelvovanDispatchMessageFormatter(IDispatchMessageFormatter formatter, string clientAction,
            string serverAction) {

            if (formatter == null)
                throw new ArgumentNullException(nameof(formatter));
            _formatter = formatter;

            _clientAction = clientAction;
            _serverAction = serverAction;
        }

        public void DeserializeRequest(Message request, object[] parameters)
        {
            // The decrypted copy keeps the request's properties but takes the client action given
            // at construction.
            var clientMessageDecrypted = MessageEncrypter.DecryptMessage(request, _clientAction);
            _formatter.DeserializeRequest(clientMessageDecrypted, parameters);
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            var internalMessageFromServer = _formatter.SerializeReply(messageVersion, parameters, result);
            return MessageEncrypter.EncryptMessage(internalMessageFromServer, _serverAction);
        }  
    }
}
