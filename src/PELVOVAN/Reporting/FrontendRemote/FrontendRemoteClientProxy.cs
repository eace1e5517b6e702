/*
 * Acts as a client-side duplex WCF proxy for a remote recognizer service. It opens one channel
 * through the factory it inherits from and forwards interface calls to that channel. Most calls
 * first refuse to run when the proxy is marked faulted, and they turn failures into PELVOVAN
 * exceptions through a shared wrapper. Once a failure means the link is gone, the proxy flips a
 * shared faulted flag, tears the channel and factory down and notifies ConnectionLost listeners. A
 * background keep-alive thread, started by OpenConnection when an interval is configured, sends
 * periodic roundtrips until CloseConnection signals it to stop. OpenConnection must run before any
 * forwarding call, and CloseConnection or Dispose ends the proxy's life.
 */
using PELVOVAN.FrontendRemote.Extensibility.Behaviors;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.Reporting.FrontendRemote
{
  /// <summary>
  /// Duplex factory that is also the client's IRemoteRecognizer: each public call checks the fault
  /// state, forwards to the channel made in OpenConnection, and turns failures into PELVOVAN
  /// exceptions, marking the proxy faulted where the failure means the connection is gone.
  /// </summary>
  internal sealed class FrontendRemoteClientProxy : DuplexChannelFactory<IRemoteRecognizer>, IRemoteRecognizer, IDisposable
  {
    /// <summary>
    /// Generate unique ID for every FER connection. This is needed by FER to associate each client with a logging object.
    /// NOTE: ClientId is generated at proxy level. A new ID is created each time a proxy is created.
    /// </summary>
    private readonly string m_clientId = $@"REPORTING:{Guid.NewGuid()}";

    /// <summary>
    /// Thread sending the keep-alive requests.
    /// </summary>
    private readonly Thread m_fileAccessTimeUpdatingThread;

    /// <summary>
    /// AutoResetEvent signalling the keep-alive thread to stop.
    /// </summary>
    private readonly AutoResetEvent m_fileAccessTimeUpdatingEvent;

    /// <summary>
    ///   Holds Duplex communication channel proxy object.
    /// </summary>
    private IRemoteRecognizer m_frontendRemoteDuplex;

    /// <summary>
    ///   Holds object which associates operations executed within the method call to the sessionGuid. Context for the requests.
    /// </summary>
    private InstanceContext m_instanceContext;

    /// <summary>
    ///   Needed to be able to notify about a lost connection and corresponding reconnection. 
    /// </summary>
    private EventHandler<ConnectionLostEventArgs> m_listeners;

    /// <summary>
    /// True if the connection is dead, false if functioning properly.
    /// </summary>
    private bool m_mIsFaulted;

    /// <summary>
    /// Guards the check-and-set of the faulted flag in COMObject_Faulted. It is static, so fault
    /// handling for all proxy instances goes through this one lock.
    /// </summary>
    private static object m_lockObject = new object();

    /// <summary>
    ///   Initializes new instance of the FrontendRemoteClientProxy.
    /// </summary>
    /// <param name="ctx">
    ///   Holds object which associates operations executed within the method call to the sessionGuid. Context for the requests.
    /// </param>
    /// <param name="endpointAddress"> Endpoint address. </param>
    public FrontendRemoteClientProxy(InstanceContext ctx, EndpointAddress endpointAddress) : base(ctx, PelvovanCustomBinding.CustomBinding, endpointAddress)
    {
      // Kept so OpenConnection can create the channel with the same callback context the base
      // factory was given.
      m_instanceContext = ctx;
      SetFaultedState(false);
      m_fileAccessTimeUpdatingEvent = new AutoResetEvent(false);
      // The keep-alive thread is created here but not started; OpenConnection starts it only when
      // the keep-alive interval is positive. A Thread can be started only once, so there is one
      // keep-alive run per proxy.
      ParameterizedThreadStart threadStarter = FileAccessTimeUpdatingThreadProc;
      m_fileAccessTimeUpdatingThread = new Thread(threadStarter)
      {
        IsBackground = true
      };
      // The name includes the managed thread id so the thread can be told apart in logs and
      // debuggers when several proxies exist.
      m_fileAccessTimeUpdatingThread.Name = $"FrontendRemoteClientProxy FileAccessTimUpdating Thread {m_fileAccessTimeUpdatingThread.ManagedThreadId}";
    }

    /// <summary>
    /// Set to true by COMObject_Faulted and never reset in this class, so once faulted a proxy
    /// stays unusable and a new proxy is needed.
    /// </summary>
    public bool IsFaulted => m_mIsFaulted;

    /// <summary>
    /// Subscriptions are lock-free, so handlers can be added or removed from any thread while
    /// COMObject_Faulted reads m_listeners to raise the event.
    /// </summary>
    public event EventHandler<ConnectionLostEventArgs> ConnectionLost
    {
      add
      {
        EventHandler<ConnectionLostEventArgs> original;
        EventHandler<ConnectionLostEventArgs> wasValue;
        do
        {
          // Compare-and-swap loop: read the current list, build a combined delegate, and store it
          // only if no other thread changed the field in between; otherwise retry with the fresh
          // value.
          original = m_listeners;
          var newValue = (EventHandler<ConnectionLostEventArgs>)Delegate.Combine(original, value);
          // CompareExchange returns the value it found, so inequality with the snapshot means a
          // concurrent update was lost and the loop repeats. Adding the same handler twice makes
          // it run twice.
          wasValue = Interlocked.CompareExchange(ref m_listeners, newValue, original);
        } while (wasValue != original);
      }
      remove
      {
        EventHandler<ConnectionLostEventArgs> original;
        EventHandler<ConnectionLostEventArgs> wasValue;
        do
        {
          original = m_listeners;
          // Delegate.Remove drops the last matching occurrence of the handler. Removing a handler
          // that is not subscribed leaves the list unchanged.
          var newValue = (EventHandler<ConnectionLostEventArgs>)Delegate.Remove(original, value);
          wasValue = Interlocked.CompareExchange(ref m_listeners, newValue, original);
        } while (wasValue != original);
      }
    }

    /// <summary>
    /// Safety net for proxies never disposed: it closes the connection from the finalizer thread
    /// and then reports the leak. Dispose suppresses finalization, so this runs only when Dispose
    /// was skipped.
    /// </summary>
    ~FrontendRemoteClientProxy()
    {
      if (IsDisposed)
        return;
      Dispose();
      PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
    }

    /// <summary>
    /// Writes the faulted flag. COMObject_Faulted calls it under m_lockObject so that only one
    /// caller wins the transition to true.
    /// </summary>
    private void SetFaultedState(bool v)
    {
      m_mIsFaulted = v;
    }

    /// <summary>
    /// Returns false instead of throwing when anything in the open sequence fails. In that case the
    /// proxy has already been marked faulted and torn down, so callers must check the result and
    /// not reuse the instance.
    /// </summary>
    public bool OpenConnection(bool fireEventOnClosed)
    {
      try
      {
        // Process-wide settings are applied before the channel is created. The minimums that
        // ThreadPool reports are then logged as they actually stand.
        PELVOVANServicePointManagerDefaultConnectionLimit.SetDefaultConnectionLimit();
        ThreadPoolSetMinThreads.SetMinThreads();
        int minWorker, minIOC;
        ThreadPool.GetMinThreads(out minWorker, out minIOC);
        PELVOVANContainer.CurrentLog.Info($"Setup Thread Pool: Number of minimum Worker Threads={minWorker} and IO Completion Threads={minIOC}");

        // The behavior carrying the client id must be added before CreateChannel, because creating
        // the first channel opens the factory, and that is when the endpoint's behaviors are
        // applied.
        Endpoint.Behaviors.Add(new PelvovanEndpointBehavior(m_clientId));

        // Uses the stored InstanceContext so that server callbacks on this duplex channel are
        // dispatched to the same context object.
        m_frontendRemoteDuplex = CreateChannel(m_instanceContext);

        ((ICommunicationObject)m_frontendRemoteDuplex).Open(TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.ChannelOpenTimeout));

        // Runs after Open because the session ids it logs exist only once the session has been set
        // up.
        DoPostChannelOpenHousekeeping();

        ICommunicationObject comObj = m_frontendRemoteDuplex as ICommunicationObject;

        if (comObj == null)
          throw new PELVOVANInternalErrorException("FrontendRemoteClientProxy: The communication object cannot be null.");

        // From here on, a channel fault raised by WCF goes to COMObject_Faulted just like a
        // failure caught in one of the call methods.
        comObj.Faulted += COMObject_Faulted;

        // Only callers that ask for it get a Closed handler. That handler is also how a normal
        // CloseConnection ends up posting the closed callback.
        if (fireEventOnClosed)
        {
          comObj.Closed += COMObject_Closed;
        }

        ((IContextChannel)m_frontendRemoteDuplex).OperationTimeout = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.ContextChannelOperationTimeout);

        PELVOVANContainer.CurrentLog.Info($"Opening connection to RTSI --> {Endpoint.Address.Uri}. ClientId={m_clientId}");

        // A value of zero or less disables the keep-alive; the thread then stays unstarted, and
        // CloseConnection skips stopping it because IsAlive is false.
        if (FrontendRemoteClient.FERKeepAliveIntervalMs > 0)
          m_fileAccessTimeUpdatingThread.Start();
      }
      catch (Exception e)
      {
        // m_frontendRemoteDuplex may still be null here if CreateChannel failed; COMObject_Faulted
        // then skips closing a channel and goes straight to faulting and closing the proxy.
        PELVOVANContainer.CurrentLog.Error("Exception in OpenConnection", e);
        COMObject_Faulted(m_frontendRemoteDuplex, null);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Entry point for higher-level code that detected a dead connection itself. It runs the same
    /// one-time fault path as a WCF Faulted event.
    /// </summary>
    public void FrontendRemoteClientProxy_Faulted()
    {
      PELVOVANContainer.CurrentLog.Info("Got faulted at high level. Setting faulted flag and closing the connection.");
      //Connection faulted. We need to close the connection from this end, since the server end is already closed.
      COMObject_Faulted(m_frontendRemoteDuplex, null);
    }

    /// <summary>
    /// The order matters: CloseConnection stops the keep-alive thread, which still waits on the
    /// event, before the event is disposed. Exceptions, including the one CloseConnection throws
    /// when the channel is already gone, are logged rather than propagated.
    /// </summary>
    public void Dispose()
    {
      try
      {
        PELVOVANContainer.CurrentLog.Debug("FrontendRemoteClientProxy - Overridden Dispose() called.");
        CloseConnection();
        if (m_fileAccessTimeUpdatingEvent != null)
        {
          m_fileAccessTimeUpdatingEvent.Dispose();
        }
      }
      catch (Exception ex)
      {
        PELVOVANContainer.CurrentLog.Error("Error in Dispose(bool).", ex);
      }
      finally
      {
        PELVOVANContainer.CurrentLog.Debug("FrontendRemoteClientProxy - Calling GC.SuppressFinalize()");
        // In finally, so the finalizer is suppressed even when closing failed and the finalizer
        // does not attempt a second teardown.
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Same pattern as most forwarding methods. It fails fast with ChannelFaulted when the proxy is
    /// faulted, otherwise forwards the call and hands any exception to
    /// ProxyExceptionHandlingWrapper. That wrapper throws on every path, so the throw here only
    /// satisfies the compiler.
    /// </summary>
    public ReportingGroupCollection GetAssignedReportingGroupsByObject(User user)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling GetAssignedReportingGroupsByObject with user={user.LogonName}");
        return m_frontendRemoteDuplex.GetAssignedReportingGroupsByObject(user);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public ReportingGroupCollection GetAssignedReportingGroups(string logonName)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling GetAssignedReportingGroups with logonName={logonName}");
        return m_frontendRemoteDuplex.GetAssignedReportingGroups(logonName);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public ActiveSessionInfo SetUpActiveSessionData(string logonName, InputDeviceType inputDeviceType, string userVarAlias, string clientIdOverride, string machineName)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      ActiveSessionInfo result;
      try
      {
        // A non-null clientIdOverride replaces the proxy's own id; for example, passing null sends
        // the "REPORTING:<guid>" id generated for this proxy.
        PELVOVANContainer.CurrentLog.Info($"Calling SetUpActiveSessionData with logonName={logonName}, userVarAlias={userVarAlias}, clientId={clientIdOverride ?? m_clientId}, machineName={machineName}");
        result = m_frontendRemoteDuplex.SetUpActiveSessionData(logonName, inputDeviceType, userVarAlias, clientIdOverride ?? m_clientId, machineName);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
      return result;
    }

    public void TearDownActiveSessionData()
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling TearDownActiveSessionData");
      try
      {
        m_frontendRemoteDuplex.TearDownActiveSessionData();
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Unlike the wrapped methods, every failure here marks the proxy faulted. A FaultException
    /// carrying MaxConnectionsReachedFault is reported as MaxConnectionsReached. That catch must
    /// stay ahead of the CommunicationException one, because FaultException derives from
    /// CommunicationException.
    /// </summary>
    public void OpenRecognizer(Guid sessionGuid, Guid recognizerGuid)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling OpenRecognizer");
      try
      {
        m_frontendRemoteDuplex.OpenRecognizer(sessionGuid, recognizerGuid);
      }
      catch (FaultException<MaxConnectionsReachedFault> fex)
      {
        COMObject_Faulted(this, null);
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.MaxConnectionsReached, "OpenRecognizer failed because the maximum number of connections is reached", fex);
      }
      catch (CommunicationException ex)
      {
        COMObject_Faulted(this, null);
        // Only the message of the communication error is kept; no inner exception is attached here
        // or in the general catch below.
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.Unknown, "OpenRecognizer failed " + ex.Message, null);
      }
      catch (Exception)
      {
        COMObject_Faulted(this, null);
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.Unknown, "OpenRecognizer failed", null);
      }
    }

    /// <summary>
    /// Stops the keep-alive thread first, then either aborts everything (faulted) or closes the
    /// channel and then the factory gracefully. It is reached from Dispose, from COMObject_Faulted
    /// and from callers directly.
    /// </summary>
    public void CloseConnection()
    {
      try
      {
        if (m_fileAccessTimeUpdatingThread != null)
        {
          if (m_fileAccessTimeUpdatingThread.IsAlive)
          {
            if (m_fileAccessTimeUpdatingEvent != null)
            {
              // Setting the event makes the keep-alive loop's WaitOne return true, which ends the
              // loop. The thread gets one second to finish an in-flight roundtrip before it is
              // aborted.
              m_fileAccessTimeUpdatingEvent.Set();
              if (m_fileAccessTimeUpdatingThread.IsAlive)
              {
                if (!m_fileAccessTimeUpdatingThread.Join(1000))
                {
                  m_fileAccessTimeUpdatingThread.Abort();
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error("CloseConnection(bool) caused an error", e);
      }

      // On a faulted connection no graceful close is attempted: the channel and the factory are
      // aborted after the thread is stopped.
      if (IsFaulted)
      {
        (m_frontendRemoteDuplex as ICommunicationObject)?.Abort();
        Abort();
        return;
      }
      PELVOVANContainer.CurrentLog.Info($"Closing connection to RTSI --> {Endpoint.Address.Uri}");
      try
      {
        ICommunicationObject comObj = m_frontendRemoteDuplex as ICommunicationObject;
        if (comObj == null)
          throw new PELVOVANInternalErrorException("FrontendRemoteClientProxy: The communication object cannot be null.");

        // Unsubscribed before closing, so a failure during the graceful close is handled by the
        // catches below rather than re-entering the fault path and raising ConnectionLost.
        comObj.Faulted -= COMObject_Faulted;
        try
        {
          // Close and timeout failures fall back to Abort and are swallowed. Any other exception
          // also aborts but is rethrown after the finally below has run.
          comObj.Close(TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.ChannelCloseTimeout));
        }
        catch (CommunicationException e)
        {
          PELVOVANContainer.CurrentLog.Error($"CommunicationException on close: {e.Message}");
          comObj.Abort();
        }
        catch (TimeoutException e)
        {
          PELVOVANContainer.CurrentLog.Error($"Timeout exception on close: {e.Message}");
          comObj.Abort();
        }
        catch (Exception e)
        {
          PELVOVANContainer.CurrentLog.Error($"Some other exception occurred during close. Exception Message: {e.Message}");
          comObj.Abort();
          throw;
        }
      }
      finally
      {
        try
        {
          // Closes the factory itself, falling back to Abort. This runs even when the channel
          // lookup above threw.
          Close();
        }
        catch
        {
          Abort();
        }
        // Clearing the channel makes later grammar calls, which test for a null channel, fail with
        // ChannelFaulted. A second CloseConnection on a non-faulted proxy then throws the internal
        // error above after closing the factory again.
        m_instanceContext = null;
        m_frontendRemoteDuplex = null;
      }
    }

    public void Emulate(string xmlString)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling Emulate");
      try
      {
        m_frontendRemoteDuplex.Emulate(xmlString);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public void SetCursorSurroundings(int position, string text)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling SetCursorSurroundings");
      try
      {
        // Rewrites the literal marker "[Length Prefix][Null][MsgTerminator]" into "[Length
        // Prefix][String.Empty][MsgTerminator]" before sending; any other text is passed through
        // unchanged.
        text = text.Replace("[Length Prefix][Null][MsgTerminator]", "[Length Prefix][String.Empty][MsgTerminator]");
        m_frontendRemoteDuplex.SetCursorSurroundings(position, text);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public void SetSelectAndSayContext(string context)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling SetSelectAndSayContext");
      try
      {
        m_frontendRemoteDuplex.SetSelectAndSayContext(context);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public void SetDictationState(bool dictationOn)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling SetDictationState");
      try
      {
        m_frontendRemoteDuplex.SetDictationState(dictationOn);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public void Record()
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling Record");
      try
      {
        m_frontendRemoteDuplex.Record();
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public int AppendAudio(byte[] audioBufferBytes)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        return m_frontendRemoteDuplex.AppendAudio(audioBufferBytes);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Exceptions go to the wrapper like everywhere else. The wrapper throws on every path, so Stop
    /// still propagates the mapped exception even though its result is not thrown here.
    /// </summary>
    public void Stop()
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info("Calling Stop");
        m_frontendRemoteDuplex.Stop();
      }
      catch (Exception ex)
      {
        ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Sends a timestamped roundtrip and stamps the arrival time locally. It logs the measured
    /// latencies and reports that summary back to the server. The keep-alive thread also uses this
    /// method, so its failures end the keep-alive loop.
    /// </summary>
    public Tuple<bool, CommunicationTimeStamps, String, String> RoundtripSynchronous(CommunicationTimeStamps commTimeStamps, String clientMessage)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling RoundtripSynchronous with clientMessage={clientMessage} and commTimeStamps={commTimeStamps}");
        var res = m_frontendRemoteDuplex.RoundtripSynchronous(commTimeStamps, clientMessage);
        // Item2 is an object, so this mutation is visible in the tuple returned to the caller.
        res.Item2.N4_ArrivalTimeInitiatorSide = DateTime.UtcNow;
        // latencyIn is local arrival (N4) minus local send (N1), i.e. the full client-side
        // roundtrip. For example, a send at 10:00:00.000 and an arrival at 10:00:00.150 give 150
        // ms, which exceeds the threshold and is logged as a warning.
        var latencyIn = (int)res.Item2.N4_ArrivalTimeInitiatorSide.Subtract(res.Item2.N1_SendInitiatorSide).TotalMilliseconds;
        // latencyOut is N2 minus N3, both timestamps taken on the receiver side and returned in
        // the reply.
        var latencyOut = (int)res.Item2.N2_ArrivalReceiverSide.Subtract(res.Item2.N3_SendBackReceiverSide).TotalMilliseconds;
        var latencyThreshold = 100;
        var message = string.Empty;
        // The threshold only picks the log level and wording. The message is sent to the server
        // either way, and the call never fails because of latency.
        if (latencyIn <= latencyThreshold)
        {
          message = $@"Roundtrip Stats on client machine side. Client message [{clientMessage}], Server message [{res.Item3}], 
                       Calling method [{res.Item4}], and Comm_TimeStamps [{res.Item2}], Roundtrip latency client->server [LatencyOut={latencyOut}ms] 
                       & client<-server [LatencyIn={latencyIn}ms]";
          PELVOVANContainer.CurrentLog.Info(message);
        }
        else
        {
          message = $@"Roundtrip Stats on client machine side. Client message [{clientMessage}], Server message [{res.Item3}], 
                       Calling method [{res.Item4}], and Comm_TimeStamps [{res.Item2}]. Roundtrip latency client->server  [LatencyOut={latencyOut}ms] 
                       & client<-server [LatencyIn={latencyIn}ms] is higher than expected threshold of [{latencyThreshold}ms].";
          PELVOVANContainer.CurrentLog.Warn(message);
        }

        var messageStatus = "SDK side. " + message;
        // A second remote call inside the same try, so a failure while logging server-side goes
        // through the wrapper and can fault the proxy even after a successful roundtrip.
        m_frontendRemoteDuplex.LogStringServerSide(messageStatus);
        return res;
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Does not check the faulted flag first. On a faulted proxy the channel call itself fails and
    /// the wrapper maps the error.
    /// </summary>
    public void RoundtripAsynchronous(CommunicationTimeStamps commTimeStamps, String clientMessage, string callbackMethodToCall, string callbackClientID)
    {
      try
      {
        m_frontendRemoteDuplex.RoundtripAsynchronous(commTimeStamps, clientMessage, callbackMethodToCall, callbackClientID);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Calling this on the proxy always throws. RoundtripSynchronous sends its server-side log
    /// through the channel instead.
    /// </summary>
    public void LogStringServerSide(String str)
    {
      throw new NotImplementedException("Not implemented.");
    }

    /// <summary>
    /// No fault check and no exception mapping. When no channel exists the call does nothing, and
    /// channel errors propagate unchanged.
    /// </summary>
    public void _FailSafeTest(Guid activeSessionGuid, int timeoutInSeconds)
    {
      PELVOVANContainer.CurrentLog.Info("Calling _FailSafeTest");
      if (m_frontendRemoteDuplex != null)
        m_frontendRemoteDuplex._FailSafeTest(activeSessionGuid, timeoutInSeconds);
    }

    public AuthenticationResult AuthenticateUser(string username, string password, out UserWcf userWcf)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      // Captured here, in the method the external caller invoked, so the check sees the caller's
      // assembly and not this one.
      var callingAssembly = Assembly.GetCallingAssembly();
      // Throws PELVOVANInternalErrorException unless the caller is this assembly or one named in
      // its InternalsVisibleTo attributes.
      EnsureCallIsFromReportingOrPELVOVANUnitTest(callingAssembly);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling AuthenticateUser");
        return m_frontendRemoteDuplex.AuthenticateUser(username, password, out userWcf);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public List<TextBlockWithContent> GetTextBlocks(SRLanguage requestedLanguage, string folderName)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling GetTextBlocks");
        return m_frontendRemoteDuplex.GetTextBlocks(requestedLanguage, folderName);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// The grammar methods check only that a channel exists, not the faulted flag. Their failures
    /// never go through ProxyExceptionHandlingWrapper, so they do not mark the proxy faulted. This
    /// one lets channel exceptions propagate as they are.
    /// </summary>
    public void SetGrammarState(UInt16 hGrammar, bool fActive)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling SetGrammarState");
      m_frontendRemoteDuplex.SetGrammarState(hGrammar, fActive);
    }

    public void AddWord(UInt16 hGrammar, string pszWord, string pszPronunciation, string pszRule, string pszID)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling AddWord with pszWord={pszWord}, pszPronunciation={pszPronunciation}, pszRule={pszRule}, pszID={pszID}");

      m_frontendRemoteDuplex.AddWord(hGrammar, pszWord, pszPronunciation, pszRule, pszID);
    }

    public void ClearRule(UInt16 hGrammar, string pszRuleName)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling ClearRule");

      m_frontendRemoteDuplex.ClearRule(hGrammar, pszRuleName);
    }

    /// <summary>
    /// Server-side grammar errors come back as FaultException&lt;ExceptionDetail&gt;. They are
    /// mapped to the matching local grammar exception by comparing the full type name in
    /// Detail.Type.
    /// </summary>
    public UInt16 LoadSapiFormatGrammarFromMemory(byte[] grammar)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling LoadSapiFormatGrammarFromMemory");
      try
      {
        return m_frontendRemoteDuplex.LoadSapiFormatGrammarFromMemory(grammar);
      }
      catch (FaultException<ExceptionDetail> fEx)
      {
        // Exact string comparison against the local type's full name. A type name matching none of
        // the three falls to the last branch and becomes a PELVOVANGrammarLoadException.
        if (fEx.Detail.Type == typeof(PELVOVANGrammarLanguageMismatch).ToString())
          throw new PELVOVANGrammarLanguageMismatch(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarCompileError).ToString())
          throw new PELVOVANGrammarCompileError(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarLoadException).ToString())
          throw new PELVOVANGrammarLoadException(null, fEx, true);
        else
          throw new PELVOVANGrammarLoadException(null, fEx, true);
      }
      catch (Exception ex)
      {
        // Catches failures that are not ExceptionDetail faults, for example a
        // CommunicationException. Exceptions thrown inside the FaultException catch above are not
        // caught here, since sibling catch blocks do not catch each other's throws.
        throw new PELVOVANGrammarLoadException(null, ex, true);
      }
    }

    /// <summary>
    /// Same fault-to-exception mapping as LoadSapiFormatGrammarFromMemory, for the other grammar
    /// format.
    /// </summary>
    public UInt16 LoadWC3FormatGrammarFromMemory(byte[] grammar)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling LoadWC3FormatGrammarFromMemory");
      try
      {
        return m_frontendRemoteDuplex.LoadWC3FormatGrammarFromMemory(grammar);
      }
      catch (FaultException<ExceptionDetail> fEx)
      {
        if (fEx.Detail.Type == typeof(PELVOVANGrammarLanguageMismatch).ToString())
          throw new PELVOVANGrammarLanguageMismatch(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarCompileError).ToString())
          throw new PELVOVANGrammarCompileError(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarLoadException).ToString())
          throw new PELVOVANGrammarLoadException(null, fEx, true);
        else
          throw new PELVOVANGrammarLoadException(null, fEx, true);
      }
      catch (Exception ex)
      {
        throw new PELVOVANGrammarLoadException(null, ex, true);
      }
    }

    /// <summary>
    /// Same mapping again, for the format-agnostic load call.
    /// </summary>
    public UInt16 LoadGrammarFromMemory(byte[] grammar)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling LoadGrammarFromMemory");
      try
      {
        return m_frontendRemoteDuplex.LoadGrammarFromMemory(grammar);
      }
      catch (FaultException<ExceptionDetail> fEx)
      {
        if (fEx.Detail.Type == typeof(PELVOVANGrammarLanguageMismatch).ToString())
          throw new PELVOVANGrammarLanguageMismatch(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarCompileError).ToString())
          throw new PELVOVANGrammarCompileError(null, fEx, true);
        else if (fEx.Detail.Type == typeof(PELVOVANGrammarLoadException).ToString())
          throw new PELVOVANGrammarLoadException(null, fEx, true);
        else
          throw new PELVOVANGrammarLoadException(null, fEx, true);
      }
      catch (Exception ex)
      {
        throw new PELVOVANGrammarLoadException(null, ex, true);
      }
    }

    public void RemoveCustomGrammar(UInt16 hGrammar)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info("Calling RemoveCustomGrammar");
      try
      {
        m_frontendRemoteDuplex.RemoveCustomGrammar(hGrammar);
      }
      catch (Exception ex)
      {
        // Any failure, remote or local, is wrapped as an internal error with an empty message, and
        // the connection state is left untouched.
        throw new PELVOVANInternalErrorException("", ex, true);
      }
    }

    public void SwitchGrammarRule(UInt16 hGrammar, string pszRuleName, bool newState)
    {
      if (m_frontendRemoteDuplex == null)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      PELVOVANContainer.CurrentLog.Info($"Calling SwitchGrammarRule with pszRuleName={pszRuleName} and newState={newState}");
      m_frontendRemoteDuplex.SwitchGrammarRule(hGrammar, pszRuleName, newState);
    }

    public void SubmitForAdaptation(byte[] audio, int cutoffPos, Guid activeSessionGuid, int grammarLocalId, bool additionalContext)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling SubmitForAdaptation");
        m_frontendRemoteDuplex.SubmitForAdaptation(audio, cutoffPos, activeSessionGuid, grammarLocalId, additionalContext);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    public void SetWaveFormat(byte[] waveFormatBytes)
    {
      if (IsFaulted)
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Cannot connect to FE Service", null);

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Calling SetWaveFormat");
        m_frontendRemoteDuplex.SetWaveFormat(waveFormatBytes);
      }
      catch (Exception ex)
      {
        throw ProxyExceptionHandlingWrapper(ex);
      }
    }

    /// <summary>
    /// Body of the keep-alive thread, run with the proxy as state. It waits for either the stop
    /// signal or the interval to pass, and on each timeout it sends one roundtrip.
    /// </summary>
    private static void FrontendRemoteClientProxy_SendKeepAliveRequest(object state)
    {
      FrontendRemoteClientProxy proxy = state as FrontendRemoteClientProxy;
      if (proxy == null)
      {
        PELVOVANContainer.CurrentLog.Error("Cannot process update file access request. Proxy object is null");
        return;
      }

      PELVOVANContainer.CurrentLog.Debug("SendKeepAliveRequest thread starting...");

      // WaitOne returns false when the interval elapses without a signal, which triggers another
      // roundtrip. It returns true once CloseConnection sets the event, which ends the loop.
      while (!proxy.m_fileAccessTimeUpdatingEvent.WaitOne(FrontendRemoteClient.FERKeepAliveIntervalMs))
      {
        try
        {
          var time = new CommunicationTimeStamps();
          time.N0_CreationTimeInitiatorSide = DateTime.UtcNow;
          time.N1_SendInitiatorSide = DateTime.UtcNow;
          time.Descriptor = "SendKeepAliveRequest";
          var timestamps = time;

          // Goes through the public method, so a faulted proxy makes this throw ChannelFaulted,
          // and communication errors fault the proxy via the wrapper.
          proxy.RoundtripSynchronous(timestamps, "Send Keep Alive Request");
        }
        catch (Exception ex)
        {
          PELVOVANContainer.CurrentLog.Error("Error in SendKeepAliveRequest thread proc", ex);
          // The first failure ends the keep-alive for good. The thread is not restarted, so no
          // more keep-alives are sent for this proxy.
          break;
        }
      }

      PELVOVANContainer.CurrentLog.Debug("SendKeepAliveRequest thread terminating...");
    }

    /// <summary>
    ///   Wraps the proxy calls to handle all kind of exception consistently.
    /// </summary>
    /// <param name="ex"> Exception instance. </param>
    /// <returns> Handled PELVOVANRemoteServiceCallException. </returns>
    ///
    private Exception ProxyExceptionHandlingWrapper(Exception ex)
    {
      // Maps a call failure to a PELVOVAN exception and throws it itself on every path, so it
      // never returns. The order of the type checks matters, since FaultException,
      // ProtocolException, CommunicationObjectFaultedException and EndpointNotFoundException all
      // derive from CommunicationException.
      PELVOVANContainer.CurrentLog.Error("Got exception", ex);

      // Domain faults carry the server's exception details. They are rethrown as typed local
      // exceptions, and unlike the other branches they do not mark the proxy faulted.
      if (ex is FaultException<ExceptionDetail>)
      {
        if (ex.Message.Contains("Source SapiLaunchFailureException"))
          PELVOVANContainer.CurrentLog.Info("Source Type System.ComponentModel.Win32Exception. SAPI subsystem unrecoverable error.");
        else
          PELVOVANContainer.CurrentLog.Error("Domain Exception Occurred. Source SapiLaunchFailureException", ex);

        ExceptionDetail detail = ((FaultException<ExceptionDetail>)ex).Detail;

        // Matched with Contains rather than equality, so any detail type whose name includes the
        // remote SAPI exception's full name is reported as that exception with only the server's
        // message.
        if (detail.Type.Contains(typeof(PELVOVANRemoteSapiException).ToString()))
          throw new PELVOVANRemoteSapiException(detail.Message);

        // The server's exception is rebuilt locally by type name through reflection, using a
        // constructor that takes a single string message, public or not, or else the message and
        // an inner exception (the activation exceptions have only that one). The connection is not
        // marked faulted for these domain faults.
        Type exceptionType = TypeHelper.GetType(detail.Type);
        // NonPublic is included so exception types with non-public constructors can still be
        // rebuilt. The same flags are passed to Activator so it looks up the same constructors.
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // Example: a detail for a type with a (string) constructor is built as new
        // T(detail.Message). A type with only (string, Exception) gets (detail.Message, null),
        // with no inner exception.
        object[] arguments = exceptionType.GetConstructor(flags, null, new[] { typeof(string) }, null) != null
          ? new object[] { detail.Message }
          : new object[] { detail.Message, null };

        throw (Exception)Activator.CreateInstance(exceptionType, flags, null, arguments, null);
      }

      // Thread aborts, such as CloseConnection aborting the keep-alive thread, are rethrown
      // without marking the proxy faulted.
      if (ex is ThreadAbortException)
      {
        throw ex;
      }

      // A protocol error is reported as a client/server contract mismatch and tears the connection
      // down.
      if (ex is ProtocolException)
      {
        COMObject_Faulted(this, null);
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ClientServerContractMismatch, "Communication failed", ex);
      }
      // A faulted channel or an unreachable endpoint is reported as ChannelFaulted. Any other
      // CommunicationException below is reported as Unknown.
      if (ex is CommunicationObjectFaultedException || ex is EndpointNotFoundException)
      {
        COMObject_Faulted(this, null);
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted, "Communication failed", ex);
      }
      if (ex is CommunicationException)
      {
        COMObject_Faulted(this, null);
        throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.Unknown, "Communication failed", ex);
      }

      // Any remaining exception, including one raised locally before the remote call, also faults
      // the proxy and is then rethrown as it is.
      COMObject_Faulted(this, null);

      PELVOVANContainer.CurrentLog.Error("Method Call failed", ex);
      throw ex;
    }

    /// <summary>
    ///   Logs the session ids of the opened channel.
    /// </summary>
    private void DoPostChannelOpenHousekeeping()
    {
      // Only logs the session ids. Failures are ignored, because the open itself has already
      // succeeded.
      if (m_frontendRemoteDuplex == null)
        return;

      try
      {
        PELVOVANContainer.CurrentLog.Info($"Setup Session: sessionId={((IClientChannel)m_frontendRemoteDuplex).SessionId}, inputSessionId={((IClientChannel)m_frontendRemoteDuplex).InputSession.Id}, outputSessionId={((IClientChannel)m_frontendRemoteDuplex).OutputSession.Id}");
      }
      catch { }
    }


    /// <summary>
    /// Hands a logging callback to the reporting synchronization context instead of doing work on
    /// the WCF thread that raised Closed.
    /// </summary>
    private void COMObject_Closed(object sender, EventArgs e)
    {
      var action = new ExtendedSendOrPostCallback()
      {
        StackInfo = "FrontendRemoteClientProxy.COMObject_Closed",
        TimeStamp = DateTime.UtcNow,
        Method = Callback
      };
      PELVOVANContainer.ReportingSynchronizationContextPost.Invoke(action);
    }

    /// <summary>
    /// Handles the WCF Faulted event and also the failure paths in this class. Only the first
    /// caller gets past the lock check; later calls return at once, so teardown and the
    /// ConnectionLost notification happen once per proxy.
    /// </summary>
    private void COMObject_Faulted(object sender, EventArgs e)
    {
      bool lockTaken = false;
      try
      {
        // The lockTaken form of Monitor.Enter ensures the lock is released in finally only if it
        // was actually acquired.
        Monitor.Enter(m_lockObject, ref lockTaken);

        if (IsFaulted)
          return;

        SetFaultedState(true);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(m_lockObject);
      }

      PELVOVANContainer.CurrentLog.Error("The tunnel has crashed and now is closing the connection");

      try
      {
        // The WCF channel arrives here as an IChannel and is closed, or aborted if closing fails.
        // When the sender is this factory or null, this step is skipped.
        if (sender is IChannel channel)
        {
          try
          {
            channel.Close();
          }
          catch (Exception)
          {
            channel.Abort();
          }
        }

        // Runs with the flag already set, so CloseConnection takes its abort branch for the
        // channel and the factory after stopping the keep-alive thread.
        CloseConnection();
      }
      catch
      {
      }
      finally
      {
        // Raised in finally so listeners are told even when teardown failed. They receive this
        // proxy as sender and null as the event args.
        if (m_listeners != null)
          m_listeners(this, null);
        PELVOVANContainer.CurrentLog.Debug("FrontendRemoteClientProxy.COMObject_Faulted -> FrontendRemoteClientProxy.COMObject_Closed");
      }
    }

    /// <summary>
    /// Lets a call through when the calling assembly is this one, or when its simple name (the part
    /// before the first comma) is contained in the simple name of an InternalsVisibleTo entry on
    /// this assembly. Otherwise it logs and throws.
    /// </summary>
    private void EnsureCallIsFromReportingOrPELVOVANUnitTest(Assembly callingAssembly)
    {
      var callingAssemblyName = callingAssembly.FullName;
      bool isUnitTestProjectAllowed = false;

      var thisAssembly = Assembly.GetExecutingAssembly();
      object[] allowedUnitTestProjectNames = thisAssembly.GetCustomAttributes(typeof(InternalsVisibleToAttribute), false);
      if (allowedUnitTestProjectNames.Length > 0)
      {
        var internalsInThisAssemblyNames = allowedUnitTestProjectNames.OfType<InternalsVisibleToAttribute>();
        // Example: an attribute "Foo.Tests, PublicKey=…" and a caller "Foo.Tests, Version=1.0…"
        // both reduce to "Foo.Tests", so the call is allowed.
        if (internalsInThisAssemblyNames.Any(ea => ea.AssemblyName.Split(',')[0].Contains(callingAssemblyName.Split(',')[0])))
          isUnitTestProjectAllowed = true;
      }

      if (callingAssembly != Assembly.GetExecutingAssembly() && !isUnitTestProjectAllowed)
      {
        const string releaseComparisonIsFalse = "R";
        string exceptionMessage = $"{releaseComparisonIsFalse} assembly {callingAssemblyName} as {thisAssembly.FullName} owns password";
        PELVOVANContainer.CurrentLog.Error(exceptionMessage);
        throw new PELVOVANInternalErrorException(exceptionMessage);
      }
    }

    /// <summary>
    /// Instance entry point for the keep-alive thread. It passes this proxy to the static loop,
    /// which reads the stop event and sends roundtrips through it.
    /// </summary>
    private void FileAccessTimeUpdatingThreadProc(object state)
    {
      FrontendRemoteClientProxy_SendKeepAliveRequest(this);
    }

    /// <summary>
    /// Callback posted by COMObject_Closed. It only logs that the closed notification was
    /// delivered.
    /// </summary>
    private static void Callback(object state)
    {
      PELVOVANContainer.CurrentLog.Info("FrontendRemoteClientProxy.COMObject_Closed()");
    }
  }
}
