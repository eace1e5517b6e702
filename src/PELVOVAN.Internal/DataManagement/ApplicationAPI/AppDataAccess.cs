/*
 * Gives the application one process-wide static entry point to the client and server data sites
 * and to the managers built on them. The first Initialize opens the client site and reads its
 * header, and later calls only raise a reference count. Each matching Close lowers that count, and
 * everything is torn down when it reaches zero. ConnectToServer opens the server site separately
 * and may be called again to replace it. Managers are created lazily on first access from the
 * current sites and cached in static fields until Close clears them, or ConnectToServer clears the
 * server-dependent ones.
 */
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Synchronization;
using Common = PELVOVAN.Internal.Common;


namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
  internal static class AppDataAccess
  {

#region Fields


    static IUserManagement userManagement = null;
    static ISapiManagement sapiManagement = null;
    static ILocalDataCache localDataCache = null;
    static ISyncManager syncManager = null;

    static AcousticAdaptationManager acousticAdaptationManager = null;
    static ReportingGroupAdaptationManager reportingGroupAdaptationManager = null;
    static DeferredRecognitionManager deferredRecognitionManager = null;
    static ITextBlockManager textBlockManager = null;


    static PELVOVANDataSite clientSite = null;

    static bool disableSyncManagerTimeoutWait = false;




    static DatasiteHeader clientDatasiteHeader = null;

    /// <summary>
    /// Number of Initialize calls not yet matched by Close; teardown happens only when it drops
    /// back to zero.
    /// </summary>
    static int referenceCount = 0;
    #endregion


    /// <summary>
    /// Stays null until ConnectToServer, so a manager built before then receives a null server
    /// site.
    /// </summary>
    static PELVOVANDataSite serverSite = null;



    public static IUserManagement UserManagement
    {
      get
      {
        EnsureInitialized();
        return userManagement ?? (userManagement = new UserManagement(ClientSite));
      }
    }


    public static ISapiManagement SapiManagement
    {
      get
      {
        // The ClientSite getter runs EnsureInitialized, so this and the other client-based
        // managers throw InvalidOperationException before Initialize.
        return sapiManagement ?? (sapiManagement = new SapiManagement(ClientSite));
      }
    }


    public static ILocalDataCache LocalDataCache
    {
      get
      {
        return localDataCache ?? (localDataCache = new LocalDataCache(ClientSite));
      }
    }

    public static AcousticAdaptationManager AcousticAdaptationManager
    {
      get
      {
        // The cast to the concrete SapiManagement holds because this class only ever assigns the
        // field a SapiManagement. The server site is captured as it is now, which is why
        // ConnectToServer clears this cache.
        return acousticAdaptationManager ?? (acousticAdaptationManager = new AcousticAdaptationManager(ClientSite, ServerSite, (SapiManagement)SapiManagement));
      }
    }

    public static IReportingGroupAdaptationManager ReportingGroupAdaptationManager
    {
      get
      {
        return reportingGroupAdaptationManager ?? (reportingGroupAdaptationManager = new ReportingGroupAdaptationManager(ClientSite, ServerSite));
      }
    }

    public static IDeferredRecognitionManager DeferredRecognitionManager
    {
      get
      {
        return deferredRecognitionManager ?? (deferredRecognitionManager = new DeferredRecognitionManager(ClientSite, ServerSite));
      }
    }

    public static ISyncManager SyncManager
    {
      get
      {
        if ( syncManager == null )
        {
          // Unlike the other managers it needs no client site, so this getter works before
          // Initialize.
          syncManager = new Synchronization.SyncManagerProxy();
        }
        // The flag is reapplied on every access, so a change to DisableSyncManagerTimeoutWait
        // takes effect at the next SyncManager read.
        syncManager.DisableTimeout(DisableSyncManagerTimeoutWait);
        return syncManager;
      }
    }

    public static ITextBlockManager TextBlockManager
    {
      get
      {
        return textBlockManager ?? (textBlockManager = new TextBlockManager(ClientSite));
      }
    }

    public static Boolean DisableSyncManagerTimeoutWait
    {
      get
      {
        return disableSyncManagerTimeoutWait;
      }
      set
      {
        disableSyncManagerTimeoutWait = value;
      }
    }

    public static Boolean IsConnectedToServer
    {
      get
      {
        // False before ConnectToServer, after Close, or while the server site reports itself
        // unavailable.
        return ServerSite != null && ServerSite.IsAvailable;
      }
    }


    public static Boolean IsInitialized
    {
      get
      {
        // Reads the field directly rather than ClientSite, whose getter would throw when
        // uninitialized.
        return clientSite != null;
      }
    }


    /// <summary>
    /// Null until Initialize reads it; VerifyDatabaseHeaders re-reads it, and Close leaves it as it
    /// is.
    /// </summary>
    public static DatasiteHeader ClientDatasiteHeader
    {
      get
      {
        return clientDatasiteHeader;
      }
      private set
      {
        clientDatasiteHeader = value;
      }
    }
    internal static PELVOVANDataSite ClientSite
    {
      get
      {
        EnsureInitialized();
        return clientSite;
      }
      private set
      {
        clientSite = value;
      }
    }

    internal static PELVOVANDataSite ServerSite
    {
      get
      {
        return serverSite;
      }
      private set
      {
        serverSite = value;
      }
    }


    /// <summary>
    /// Only a call made while no client site exists creates the site and reads its header; later
    /// calls just count. The count goes up before the site is created, so it is counted even when
    /// the header read throws. A header failure is rethrown as PELVOVANInternalErrorException
    /// carrying the original message.
    /// </summary>
    public static AppDataAccessScope Initialize() 
    {

      ++referenceCount;
      if ( IsInitialized )
      {
        return new AppDataAccessScope();
      }

      ClientSite = DataManagementConfiguration.ClientConnection.CreateSite();
      try
      {
        ClientDatasiteHeader = ClientSite.GetHeader();
      }
      catch (Common.Exceptions.PELVOVANExceptionBase e)
      {
        throw new Common.Exceptions.PELVOVANInternalErrorException("Failed to retrieve PELVOVAN Header, " + e.Message, e, true);
      }

      return new AppDataAccessScope();
    }





    /// <summary>
    /// Requires Initialize first. Any previous server site is disposed before the new one is
    /// created. The three managers that hold a server site are dropped, so their next access builds
    /// them on the new site.
    /// </summary>
    public static void ConnectToServer()
    {
      if ( !IsInitialized )
      {
        throw new Common.Exceptions.PELVOVANInternalErrorException("Not Initialized, unable to connect to server");
      }

      if ( ServerSite != null )
      {
        ServerSite.Dispose();
        ServerSite = null;
      }

      ServerSite = DataManagementConfiguration.ServerConnection.CreateSite();

      deferredRecognitionManager = null;
      reportingGroupAdaptationManager = null;
      acousticAdaptationManager = null;
    }

    public static void Synchronize()
    {
      EnsureInitialized();

      SyncManager.Synchronize();
    }


    /// <summary>
    /// Compares the client header with the server's inside one client connection. A client with an
    /// empty system GUID is treated as fresh, and its system information is replaced by the server
    /// header. Otherwise a differing Id or Version throws PELVOVANInternalErrorException. The
    /// server header is returned in both cases.
    /// </summary>
    public static DatasiteHeader VerifyDatabaseHeaders()
    {
      using (PELVOVANDataSite.IDatabaseConnection connection = ClientSite.CreateConnection("Verify database headers"))
      {
        ClientDatasiteHeader = ClientSite.GetHeader();
        Common.PELVOVANContainer.CurrentLog.Debug(string.Format("ClientDatasiteHeader = {0}", ClientDatasiteHeader));

        DatasiteHeader serverDatasiteHeader = ServerSite.GetHeader();
        Common.PELVOVANContainer.CurrentLog.Debug(string.Format("ServerDatasiteHeader = {0}", serverDatasiteHeader));
        Common.PELVOVANContainer.CurrentLog.Debug("Check PELVOVAN Header.");

        if (ClientDatasiteHeader.SystemGuid == Guid.Empty)
        {
          Common.PELVOVANContainer.CurrentLog.Debug("Client System GUID is unset, Refreshing data store.");

          Common.PELVOVANContainer.CurrentLog.Debug("  Remove existing records.");
          ClientSite.SystemInformationAdapter.RemoveAll();

          Common.PELVOVANContainer.CurrentLog.Debug("  Insert new record.");
          ClientSite.SystemInformationAdapter.InsertObject(serverDatasiteHeader, false);
        }
        else
        {
          if (serverDatasiteHeader.Id != ClientDatasiteHeader.Id)
          {
            string errorMsg = string.Format("System ID doesn't match, server({0}) != client({1})", ClientDatasiteHeader.Id, serverDatasiteHeader.Id);
            throw new Common.Exceptions.PELVOVANInternalErrorException(errorMsg);
          }
          if (serverDatasiteHeader.Version != ClientDatasiteHeader.Version)
          {
            string errorMsg = string.Format("Version ID doesn't match, server({0}) != client({1})", ClientDatasiteHeader.Version, serverDatasiteHeader.Version);
            throw new Common.Exceptions.PELVOVANInternalErrorException(errorMsg);
          }
        }

        return serverDatasiteHeader;
      }
    }


    /// <summary>
    /// Each call undoes one Initialize. Going below zero throws and leaves the counter negative,
    /// and a positive count only logs. At zero the client and then server sites are disposed, and
    /// the finally block drops the sync manager and every cached manager so a later Initialize
    /// starts clean.
    /// </summary>
    public static void Close()
    {

      --referenceCount;
      if ( referenceCount < 0 )
      {
        throw new Common.Exceptions.PELVOVANInternalErrorException(string.Format("AppAccess.Close() was called improperly.  Reference Counter = {0}", referenceCount));
      }

      if ( referenceCount > 0 )
      {
        Common.PELVOVANContainer.CurrentLog.Debug(string.Format("AppDataAccess, Decrementing Reference Counter, Current Count = {0}", referenceCount));
        return;
      }

      try
      {
        try
        {
          // The ClientSite getter throws InvalidOperationException when no client site exists; the
          // catch below absorbs that so server cleanup still runs.
          if (ClientSite != null)
          {
            ClientSite.Dispose();
            ClientSite = null;
          }
        }
        catch (InvalidOperationException) {}

        if (ServerSite != null)
        {
          ServerSite.Dispose();
          ServerSite = null;
        }
      }
      finally
      {
        if ( syncManager != null )
        {
          syncManager.Dispose();
          syncManager = null;
        }

        userManagement = null;
        sapiManagement = null;
        localDataCache = null;

        deferredRecognitionManager = null;
        acousticAdaptationManager = null;
        reportingGroupAdaptationManager = null;
        textBlockManager = null;

      }
    }



    /// <summary>
    /// Returns the count as it was found. A positive count is unwound by calling Close until it
    /// reaches zero, and the last call runs the full teardown; a negative count is reset to zero.
    /// For example, a count of 2 logs an error, calls Close twice and returns 2.
    /// </summary>
    internal static int CheckAndFixReferenceCounter()
    {
      int brokenRefCount = referenceCount;
      if ( referenceCount != 0 )
      {
        Common.PELVOVANContainer.CurrentLog.Error(string.Format("AppAccess Reference count broken, Count = {0}", referenceCount));
        while ( referenceCount > 0 )
        {
          Close();
        }
        if ( referenceCount < 0 )
        {
          referenceCount = 0;
        }
      }
      return brokenRefCount;
    }


    /// <summary>
    /// Logs and throws InvalidOperationException when Initialize has not set up a client site.
    /// </summary>
    private static void EnsureInitialized()
    {
      if ( clientSite == null )
      {
        Common.PELVOVANContainer.CurrentLog.Error("AppDataAccess: ClientSite not initialized");
        throw new InvalidOperationException("Not initialized");
      }
    }
  }
}
