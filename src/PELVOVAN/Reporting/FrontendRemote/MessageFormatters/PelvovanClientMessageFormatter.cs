/*
 * Wraps a WCF client formatter so that requests leave encrypted and replies arrive decrypted.
 * SerializeRequest lets the inner formatter build the message, then encrypts it under the client
 * action. DeserializeReply decrypts the reply under the server action before the inner formatter
 * reads it. The dispatch-side formatter does the mirror image, so both ends need the same pair of
 * actions.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace PELVOVAN.Reporting.FrontendRemote.MessageFormatters
{ 
    internal class PelvovanClientMessageFormatter : IClientMessageFormatter
    {
        private readonly IClientMessageFormatter _clientFormatter;
        private readonly string _clientAction;
        private readonly string _serverAction;
        
        public PelvovanClientMessageFormatter(IClientMessageFormatter clientFormatter, string clientAction,
            string serverAction) {

            // A null inner formatter is rejected at once; null actions are stored as given.
            if (clientFormatter == null)
                throw new ArgumentNullException(nameof(clientFormatter));
            _clientFormatter = clientFormatter;

            _clientAction = clientAction;
            _serverAction = serverAction;
        }

        public object DeserializeReply(Message reply, object[] parameters)
        {
            var decryptedInternalMessage = MessageEncrypter.DecryptMessage(reply, _serverAction);
            return _clientFormatter.DeserializeReply(decryptedInternalMessage, parameters);
        }

        public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            var internalMessageFromClient = _clientFormatter.SerializeRequest(messageVersion, parameters);
            return MessageEncrypter.EncryptMessage(internalMessageFromClient, _clientAction);
        }  
    }
}
