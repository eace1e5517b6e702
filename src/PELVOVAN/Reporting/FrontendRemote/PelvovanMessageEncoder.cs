/*
 * A WCF message-encoding binding element that wraps another encoder and writes a copy of each
 * buffered message to a dump folder. The element builds a factory, and each read of that factory's
 * Encoder builds a wrapper around the inner factory's encoder. When encapsulateMessages is true,
 * the wrapper drops that inner encoder and uses a binary session encoder instead. Buffered reads
 * dump the bytes before decoding, and buffered writes dump them after encoding. Streamed reads and
 * writes throw.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;
using System.Threading;

namespace PELVOVAN.Reporting.FrontendRemote
{
  internal class PelvovanMessageEncoder : MessageEncodingBindingElement
  {
    /// <summary>
    /// MessageVersion reads and writes pass straight through to this element, so the two never
    /// disagree.
    /// </summary>
    private readonly MessageEncodingBindingElement _innerEncoderElement;

    public PelvovanMessageEncoder(bool encapsulateMessages, MessageEncodingBindingElement innerEncodigElement, string dumpFolderPath)
    {
      _innerEncoderElement = innerEncodigElement;
      _dumpFolderPath = dumpFolderPath;
      _encapsulateMessages = encapsulateMessages;
    }

    private readonly string _dumpFolderPath;
    private readonly bool _encapsulateMessages;

    #region MessageEncodingBindingElement Members

    public override MessageVersion MessageVersion
    {
      get { return _innerEncoderElement.MessageVersion; }
      set { _innerEncoderElement.MessageVersion = value; }
    }

    #endregion

    public override MessageEncoderFactory CreateMessageEncoderFactory()
    {
      return new PELVOVANMessageEncoderFactory(_encapsulateMessages,
        _innerEncoderElement.CreateMessageEncoderFactory(),
        _dumpFolderPath);
    }

    public override BindingElement Clone()
    {
      // The inner element is cloned as well, so setting MessageVersion on the copy leaves the
      // original's inner element untouched.
      return new PelvovanMessageEncoder(_encapsulateMessages, (MessageEncodingBindingElement)_innerEncoderElement.Clone(), _dumpFolderPath);
    }

    public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
    {
      return context.CanBuildInnerChannelFactory<TChannel>();
    }

    public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
    {
      // Registering this element in the binding parameters lets a transport element below it find
      // it and call CreateMessageEncoderFactory. The channel factory itself comes entirely from
      // the inner elements.
      context.BindingParameters.Add(this);
      return context.BuildInnerChannelFactory<TChannel>();
    }

    #region nested types

    private sealed class MessageEncoderWrapper : MessageEncoder
    {
      private readonly MessageEncoder _innerEncoder;
      private readonly string _dumpFolderPath;
      /// <summary>
      /// The counter is static, so every wrapper instance shares it. Interlocked.Increment in
      /// GenerateFileName gives each dump its own number under concurrent calls, wrapping to
      /// negative values past int.MaxValue.
      /// </summary>
      private static int _requestCount;

      public MessageEncoderWrapper(bool encapsulateMessages, MessageEncoder innerEncoder, string dumpFolderPath)
      {
        _innerEncoder = innerEncoder;
        _dumpFolderPath = dumpFolderPath;

        // With encapsulation on, ContentType, MediaType, MessageVersion and content-type checks
        // all report the binary session encoder, not the encoder that was passed in.
        var binaryMessageEncodingBindingElement = new BinaryMessageEncodingBindingElement();
        var binaryMessageEncoderFactory = binaryMessageEncodingBindingElement.CreateMessageEncoderFactory();
        if (encapsulateMessages)
          _innerEncoder = binaryMessageEncoderFactory.CreateSessionEncoder();
      }

      public override string ContentType => _innerEncoder.ContentType;

      public override string MediaType => _innerEncoder.MediaType;

      public override MessageVersion MessageVersion => _innerEncoder.MessageVersion;

      public override bool IsContentTypeSupported(string contentType)
      {
        return _innerEncoder.IsContentTypeSupported(contentType);
      }

      public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
      {
        // The bytes are saved before decoding, so a dump still exists if the inner ReadMessage
        // throws. File.Create overwrites any file with the same name.
        using (var stream = File.Create(GenerateFileName(true)))
        {
          stream.Write(buffer.Array, buffer.Offset, buffer.Count);
        }
        return _innerEncoder.ReadMessage(buffer, bufferManager, contentType);
      }

      public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
      {
        throw new NotSupportedException(Resources.MessageEncoderWrapperReadMessageStreamIsNotSupported);
      }

      public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
      {
        // Only buffer.Offset through Count is written, so the messageOffset prefix reserved by the
        // caller stays out of the dump.
        var buffer = _innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
        using (var stream = File.Create(GenerateFileName(false)))
        {
          stream.Write(buffer.Array, buffer.Offset, buffer.Count);
        }
        return buffer;
      }

      public override void WriteMessage(Message message, Stream stream)
      {
        throw new NotSupportedException(Resources.MessageEncoderWrapperWriteMessageStreamIsNotSupported);
      }

      private string GenerateFileName(bool isRequest)
      {
        // Reads are labelled with the request resource and writes with the response resource.
        var fileName = string.Format(Resources.MessageEncoderWrapperGenerateFileName, Interlocked.Increment(ref _requestCount), isRequest ? Resources.MessageEncoderWrapperRequest : Resources.MessageEncoderWrapperResponse);
        return Path.Combine(_dumpFolderPath, fileName);
      }
    }

    private sealed class PELVOVANMessageEncoderFactory : MessageEncoderFactory
    {
      private readonly MessageEncoderFactory _innerEncoderFactory;
      private readonly string _dumpFolderPath;

      public PELVOVANMessageEncoderFactory(bool encapsulateMessages, MessageEncoderFactory innerEncoderFactory, string dumpFolderPath)
      {
        _innerEncoderFactory = innerEncoderFactory;
        _dumpFolderPath = dumpFolderPath;
        _encapsulateMessages = encapsulateMessages;
      }

      private readonly bool _encapsulateMessages;

      /// <summary>
      /// Each access builds a fresh wrapper; wrappers share only the static counter.
      /// </summary>
      public override MessageEncoder Encoder => new MessageEncoderWrapper(_encapsulateMessages, _innerEncoderFactory.Encoder, _dumpFolderPath);

      public override MessageVersion MessageVersion => _innerEncoderFactory.MessageVersion;

      public override MessageEncoder CreateSessionEncoder()
      {
        // With encapsulation on, the base implementation is used. Otherwise the inner factory's
        // encoder is returned as is, without the dumping wrapper.
        if (_encapsulateMessages)
        {
          return (base.CreateSessionEncoder());
        }
        else
        {
          return _innerEncoderFactory.Encoder;
        }
      }

    }

    #endregion
  }
}
