/*
 * Synchronizes a client data site with a server data site: the rows of several tables, the files
 * those rows point to, acoustic profiles, reporting groups and text blocks, and it also uploads
 * deferred recognition and adaptation jobs. Most public operations run synchronously and end by
 * storing their outcome with putResult, which returns an increasing job id that WaitJob and
 * GetResult later look up in a shared result table. Full table sync goes through Synchronize.
 * Per-item operations choose a direction by passing source and destination sites to the pull
 * helpers, which build a file set through syncFileOfConfig and update the database row inside that
 * set's action. Threshold checks on version, adaptation seconds, adaptation characters and
 * unknown-word counts decide whether an item is worth moving in either direction.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common.Exceptions;
using IO = System.IO;
using System.Linq;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
	/// <summary>
	/// Holds the two data sites and a table of job results. Each operation returns an id into that
	/// table instead of returning its value directly.
	/// </summary>
	internal sealed class SyncManagerImplementation: IDisposable, ISyncManager
	{
		/// <summary>
		/// Both sites are taken from AppDataAccess once, at construction, so later changes to
		/// AppDataAccess.ServerSite or ClientSite are not seen here. The one exception is
		/// SyncTextBlocks, which reads AppDataAccess.ServerSite directly.
		/// </summary>
		internal SyncManagerImplementation()
		{
			this.setServerSite(AppDataAccess.ServerSite);
			this.setClientSite(AppDataAccess.ClientSite);
			
			// The result table must exist before any operation runs, because putResult and WaitJob
			// both lock on it.
			this.results = new Dictionary<uint, object>();
		}
		
		internal PELVOVANDataSite ClientSite
		{
			get {return this.clientSite;}
		}
		
		private void setClientSite(PELVOVANDataSite site)
		{
			this.clientSite = site;
		}
		
		internal PELVOVANDataSite ServerSite
		{
			get {return this.serverSite;}
		}
		
		private void setServerSite(PELVOVANDataSite site)
		{
			this.serverSite = site;
		}
		
		public void DisableTimeout(bool forAcousticAdaptation)
		{	
			throw new PELVOVANInternalErrorException(String.Format("Not Implemented DisableTimeout({0})", forAcousticAdaptation));
		}

		/// <summary>
		/// Returns 0 directly and stores nothing in the result table, so this value is not a job id
		/// handed out by putResult.
		/// </summary>
		public uint CheckConnectivity()
		{
			PELVOVANContainer.CurrentLog.Info("Checking for connectivity...");
			return 0;
		}
		
		/// <summary>
		/// Copies the server's data to the client in two phases. The first phase reads all
		/// synchronized server tables and aligns configuration files. The second phase computes
		/// per-table differences in parallel and then applies them to the client inside one
		/// transaction. Returns the job id of a null result.
		/// </summary>
		public uint Synchronize()
		{
			try
			{
				PELVOVANContainer.CurrentLog.Info("Opening synchronization.");

				// Despite their names, these collections are filled from ServerSite below. They
				// are the source side, and the variables named OnServer further down are read from
				// ClientSite.
				UniqueObjectCollection<SpeechRecognitionPackage, long> speechRecognitionPackagesOnClient = null;
				UniqueObjectCollection<TopicPackage, long> topicPackagesOnClient = null;
				UniqueObjectCollection<ReportingGroup, long> reportingGroupsOnClient = null;
				UniqueObjectCollection<User, long> usersOnClient = null;
				UniqueObjectCollection<ReportingGroupAssignment, long> reportingGroupAssignmentsOnClient = null;
				UniqueObjectCollection<AcousticProfile, long> acousticProfilesOfClient = null;
				UniqueObjectCollection<TextBlock, long> texBlocksOnClient = null;
				UniqueObjectCollection<SystemSetting, long> systemSettingsOnClient = null;
				UniqueObjectCollection<DatasiteHeader, long> datasiteHeadersOnClient = null;
					
				//
				// Prepare pulling data
				//

				using(var databaseConnection = this.ServerSite.CreateConnection("Before data synchronization from server to client"))
				{
					//
					// Cleanup PELVOVAN files root folder path
					//

					this.ServerSite.CleanupFiles();
	
					//
					// Query all server objects of interest (that are synchronized)
					//
		
					speechRecognitionPackagesOnClient = this.ServerSite.SRPackageAdapter.GetObjects();
					// Every collection is loaded while the server connection is open. Only the
					// loaded collections are used once that connection is disposed.
					topicPackagesOnClient = this.ServerSite.TopicPackageAdapter.GetObjects();
					
					reportingGroupsOnClient = this.ServerSite.ReportingGroupAdapter.GetObjects();
					usersOnClient = this.ServerSite.UserAdapter.GetObjects();
					reportingGroupAssignmentsOnClient = this.ServerSite.ReportingGroupAssignmentAdapter.GetObjects();
		
					acousticProfilesOfClient = this.ServerSite.AcousticProfileAdapter.GetObjects();
					texBlocksOnClient = this.ServerSite.TextBlockAdapter.GetObjects();
					systemSettingsOnClient = this.ServerSite.SystemSettingsAdapter.GetObjects();
					datasiteHeadersOnClient = this.ServerSite.SystemInformationAdapter.GetObjects();
					

					//
					// Synchronize all appropriate file data of server and client
					//		-- before database synchronization --
					//
	
					var cleanParams = new FileSet("Cleanup of file packages", true);
		
					// Adds one configuration file per speech recognition package, keyed by the
					// package's language. Source and destination use the same path, so the file
					// keeps its location on both sites.
					foreach(var srPackage in speechRecognitionPackagesOnClient)
					{
						var configFilePath = SapiConfiguration.GetConfigurationFileName(srPackage.Language);
						cleanParams.AddFileTransferInfo(new FileSet.FileTransferInfo() {SourceServerPath = configFilePath, DestinationServerPath = configFilePath, FileDescription = srPackage.Name});
					}
					
					// The file set is passed by reference, so SynchronizeFileSet may replace it.
					// Running it before the database phase means the configuration files are
					// aligned before package rows change.
					this.ServerSite.SynchronizeFileSet(ref cleanParams, this.ClientSite);
				}

				//
				// Push all relevant data from server to client
				//

				using(var databaseConnection = this.ClientSite.CreateConnection("PullDatabaseand Files", true))
				{
					//
					// Query all client objects of interest (that are synchronized)
					//
	
					var speechRecognitionPackagesOnServer = this.ClientSite.SRPackageAdapter.GetObjects();
					// These are the client's current rows. Each one is the target side in the
					// comparison with the matching server collection loaded earlier.
					var topicPackagesOnServer = this.ClientSite.TopicPackageAdapter.GetObjects();
					var reportingGroupAssignmentsOnServer = this.ClientSite.ReportingGroupAssignmentAdapter.GetObjects();					
					var texBlocksOnServer = this.ClientSite.TextBlockAdapter.GetObjects();
					var systemSettingsOnServer = this.ClientSite.SystemSettingsAdapter.GetObjects();
					var systemInformationOnServer = this.ClientSite.SystemInformationAdapter.GetObjects();
	
							
					//
					// Get changes of data tabels
					//
	
					var tasks = new Task[6];
					
					// speechRecognitionPackages
					List<SpeechRecognitionPackage> speechRecognitionPackagesToInsertOnServer = null;
					List<SpeechRecognitionPackage> speechRecognitionPackagesToDeleteOnServer = null;
					List<SpeechRecognitionPackage> speechRecognitionPackagesToUpdateOnServer = null;
					
					// Each task writes only its own three captured list variables and reads two
					// collections that nothing else modifies at this point, so the six comparisons
					// do not share any written state.
					tasks[0] = Task.Factory.StartNew(()=>
					{
						Utilities.SynchronizeTable<SpeechRecognitionPackage, long>(speechRecognitionPackagesOnClient, speechRecognitionPackagesOnServer, out speechRecognitionPackagesToInsertOnServer, out speechRecognitionPackagesToUpdateOnServer, out speechRecognitionPackagesToDeleteOnServer);
					});
					
					// topicPackages
					List<TopicPackage> topicPackagesToInsertOnServer = null;					
					List<TopicPackage> topicPackagesToDeleteOnServer = null;
					List<TopicPackage> topicPackagesToUpdateOnServer = null;
					
					tasks[1] = Task.Factory.StartNew(()=>
					{
						Utilities.SynchronizeTable<TopicPackage, long>(topicPackagesOnClient, topicPackagesOnServer, out topicPackagesToInsertOnServer, out topicPackagesToUpdateOnServer, out topicPackagesToDeleteOnServer);
					});
					
					// reportingGroupAssignments
					List<ReportingGroupAssignment> reportingGroupAssignmentsToInsertOnServer = null;					
					List<ReportingGroupAssignment> reportingGroupAssignmentsToDeleteOnServer = null;
					List<ReportingGroupAssignment> reportingGroupAssignmentsToUpdateOnServer = null;
					
					tasks[2] = Task.Factory.StartNew(()=>
					{
						Utilities.SynchronizeTable<ReportingGroupAssignment, long>(reportingGroupAssignmentsOnClient, reportingGroupAssignmentsOnServer, out reportingGroupAssignmentsToInsertOnServer, out reportingGroupAssignmentsToUpdateOnServer, out reportingGroupAssignmentsToDeleteOnServer);
					});
	
					// texBlocksOnClient, texBlocksOnServer
					List<TextBlock> texBlocksToInsertOnServer = null;
					List<TextBlock> texBlocksToDeleteOnServer = null;
					List<TextBlock> texBlocksToUpdateOnServer = null;
					
					tasks[3] = Task.Factory.StartNew(()=>
					{
						Utilities.SynchronizeTable<TextBlock, long>(texBlocksOnClient, texBlocksOnServer, out texBlocksToInsertOnServer, out texBlocksToUpdateOnServer, out texBlocksToDeleteOnServer);
					});
	
					// systemSettingsOnClient, systemSettingsOnServer
					List<SystemSetting> systemSettingsToInsertOnServer = null;
					List<SystemSetting> systemSettingsToDeleteOnServer = null;
					List<SystemSetting> systemSettingsToUpdateOnServer = null;
					
					tasks[4] = Task.Factory.StartNew(()=>
					{
						Utilities.SynchronizeTable<SystemSetting, long>(systemSettingsOnClient, systemSettingsOnServer, out systemSettingsToInsertOnServer, out systemSettingsToUpdateOnServer, out systemSettingsToDeleteOnServer);
					});
					
					// datasiteHeadersOnClient, datasiteHeadersOnServer
					List<DatasiteHeader> datasiteHeadersToInsertOnServer = null;					
					List<DatasiteHeader> datasiteHeadersToDeleteOnServer = null;
					List<DatasiteHeader> datasiteHeadersToUpdateOnServer = null;
										
					tasks[5] = Task.Factory.StartNew(()=>
					{
						// The client's DatasiteHeader rows come from SystemInformationAdapter, so
						// they are compared under the name systemInformationOnServer rather than
						// datasiteHeadersOnServer.
						Utilities.SynchronizeTable<DatasiteHeader, long>(datasiteHeadersOnClient, systemInformationOnServer, out datasiteHeadersToInsertOnServer, out datasiteHeadersToUpdateOnServer, out datasiteHeadersToDeleteOnServer);
					});

					// Wait, since next steps (after setting up change lists) depend on outcome of parallel execution
					Task.WaitAll(tasks);
	
	
					// All deletes, inserts and updates below run inside this transaction.
					// transaction.Succeed at the end is reached only if no step throws.
					using(var transaction = this.ClientSite.CreateTransaction("Push synchronizations", false))
					{
						// Delete old data (Important order for foreign keys)
						if (texBlocksToDeleteOnServer.Count > 0)					{texBlocksToDeleteOnServer.ForEach(texBlock => this.ClientSite.TextBlockAdapter.RemoveObject(texBlock));}
						if (reportingGroupAssignmentsToDeleteOnServer.Count > 0)	{reportingGroupAssignmentsToDeleteOnServer.ForEach(reportingGroupAssignment => this.ClientSite.ReportingGroupAssignmentAdapter.RemoveObject(reportingGroupAssignment));}
						// Users are not diffed. Every client user is removed here and the complete
						// server list is inserted again further down, between the topic package
						// and reporting group assignment inserts.
						this.ClientSite.UserAdapter.RemoveAll();
						if (topicPackagesToDeleteOnServer.Count >0)					{topicPackagesToDeleteOnServer.ForEach(topicPackage => this.ClientSite.TopicPackageAdapter.RemoveObject(topicPackage));}
						if (speechRecognitionPackagesToDeleteOnServer.Count > 0)	{speechRecognitionPackagesToDeleteOnServer.ForEach(speechRecognitionPackage => this.ClientSite.SRPackageAdapter.RemoveObject(speechRecognitionPackage));}
						if (systemSettingsToDeleteOnServer.Count > 0)				{systemSettingsToDeleteOnServer.ForEach(systemSetting => this.ClientSite.SystemSettingsAdapter.RemoveObject(systemSetting));}
						if (datasiteHeadersToDeleteOnServer.Count > 0)				{datasiteHeadersToDeleteOnServer.ForEach(datasiteHeaders => this.ClientSite.SystemInformationAdapter.RemoveObject(datasiteHeaders));}
							
						// Insert new data (Important order for foreign keys)
						if (speechRecognitionPackagesToInsertOnServer.Count > 0)	{speechRecognitionPackagesToInsertOnServer.ForEach(speechRecognitionPackage => this.ClientSite.SRPackageAdapter.InsertObject(speechRecognitionPackage, false));}
						if (topicPackagesToInsertOnServer.Count > 0)				{topicPackagesToInsertOnServer.ForEach(topicPackage => this.ClientSite.TopicPackageAdapter.InsertObject(topicPackage, false));}
	
						// Reinserts the full server user list collected in the first phase, after
						// the packages these rows may reference are in place.
						this.ClientSite.UserAdapter.InsertObjects(usersOnClient);
							
						if (reportingGroupAssignmentsToInsertOnServer.Count > 0)	{reportingGroupAssignmentsToInsertOnServer.ForEach(reportingGroupAssignment => this.ClientSite.ReportingGroupAssignmentAdapter.InsertObject(reportingGroupAssignment, false));}
						if (texBlocksToInsertOnServer.Count > 0)					{texBlocksToInsertOnServer.ForEach(texBlock => this.ClientSite.TextBlockAdapter.InsertObject(texBlock, false));}
						if (systemSettingsToInsertOnServer.Count > 0)				{systemSettingsToInsertOnServer.ForEach(systemSetting => this.ClientSite.SystemSettingsAdapter.InsertObject(systemSetting, false));}
						if (datasiteHeadersToInsertOnServer.Count > 0)				{datasiteHeadersToInsertOnServer.ForEach(datasiteHeaders => this.ClientSite.SystemInformationAdapter.InsertObject(datasiteHeaders, false));}
							
						
						// Update updated objects
						if (speechRecognitionPackagesToUpdateOnServer.Count > 0)	{speechRecognitionPackagesToUpdateOnServer.ForEach(speechRecognitionPackage => this.ClientSite.SRPackageAdapter.UpdateObject(speechRecognitionPackage));}
						if (topicPackagesToUpdateOnServer.Count > 0)				{topicPackagesToUpdateOnServer.ForEach(topicPackage => this.ClientSite.TopicPackageAdapter.UpdateObject(topicPackage));}
						if (reportingGroupAssignmentsToUpdateOnServer.Count > 0)	{reportingGroupAssignmentsToUpdateOnServer.ForEach(reportingGroupAssignment => this.ClientSite.ReportingGroupAssignmentAdapter.UpdateObject(reportingGroupAssignment));}
						if (texBlocksToUpdateOnServer.Count > 0)					{texBlocksToUpdateOnServer.ForEach(texBlock => this.ClientSite.TextBlockAdapter.UpdateObject(texBlock));}
						if (systemSettingsToUpdateOnServer.Count > 0)				{systemSettingsToUpdateOnServer.ForEach(systemSetting => this.ClientSite.SystemSettingsAdapter.UpdateObject(systemSetting));}
						if (datasiteHeadersToUpdateOnServer.Count > 0)				{datasiteHeadersToUpdateOnServer.ForEach(datasiteHeaders => this.ClientSite.SystemInformationAdapter.UpdateObject(datasiteHeaders));}
							
						
						//
						// Updating the acoustic profile and the reporting group on client, keeping local items on client
						//

						var mergedAcousticProfilesOfClient = this.ClientSite.AcousticProfileAdapter.GetObjects();
						// Acoustic profiles are rebuilt completely. The current client rows are
						// read first, the table is cleared, and every server profile is inserted
						// again. A profile that exists only on the client does not survive this
						// step.
						this.ClientSite.AcousticProfileAdapter.RemoveAll();
						foreach(AcousticProfile acousticProfileOfClient in acousticProfilesOfClient)
						{
							// Example: a server profile with Id 5 arrives with Version 2, while
							// the client row 5 has Version 4 and 3600 adaptation seconds. The
							// inserted row keeps Version 4 and 3600, and every other field comes
							// from the server.
							if(mergedAcousticProfilesOfClient.ContainsKey(acousticProfileOfClient.Id))
							{
								//
								// Keeping local items on client
								//
								acousticProfileOfClient.MaterialUsedForAdaptationSeconds = mergedAcousticProfilesOfClient[acousticProfileOfClient.Id].MaterialUsedForAdaptationSeconds;
								acousticProfileOfClient.Version = mergedAcousticProfilesOfClient[acousticProfileOfClient.Id].Version;
							}
							// The inserted object is the server instance carrying the kept client
							// values, so nothing else is written back to the server.
							this.ClientSite.AcousticProfileAdapter.InsertObject(acousticProfileOfClient, false);
						}
						
						// Reporting groups follow the same rebuild pattern as acoustic profiles.
						// Their locally accumulated adaptation characters and unknown-word counts
						// are kept for every Id that already exists on the client.
						var mergedReportingGroupsOnClient = this.ClientSite.ReportingGroupAdapter.GetObjects();
						this.ClientSite.ReportingGroupAdapter.RemoveAll();
						foreach(ReportingGroup reportingGroupOnClient in reportingGroupsOnClient)
						{
							if(mergedReportingGroupsOnClient.ContainsKey(reportingGroupOnClient.Id))
							{
								//
								// Keeping local items on client
								//
								reportingGroupOnClient.ReportingGroupAdaptationChars = mergedReportingGroupsOnClient[reportingGroupOnClient.Id].ReportingGroupAdaptationChars;
								reportingGroupOnClient.AddedUnknownWordCount = mergedReportingGroupsOnClient[reportingGroupOnClient.Id].AddedUnknownWordCount;
							}
							this.ClientSite.ReportingGroupAdapter.InsertObject(reportingGroupOnClient, false);
						}

						// Commits every change made in the second phase together. If any earlier
						// step throws, this line is not reached.
						transaction.Succeed();
					}
				}

				PELVOVANContainer.CurrentLog.Info("Closing synchronization.");
			}
			catch (PELVOVANInternalErrorException ex)
			{
				// Internal errors are logged together with their inner exception. The special case
				// below only applies when that inner exception is exactly a SqlCeException, since
				// a subclass does not match a GetType comparison.
				PELVOVANContainer.CurrentLog.Error("Data task execution has been terminated", ex);
				var innerException = ex.InnerException;
				if (innerException != null)
				{
					PELVOVANContainer.CurrentLog.Error("Inner exception of PELVOVANInternalErrorException", innerException);
					// A SQL Server Compact error ends the whole process with exit code 1 instead
					// of returning to the caller.
					if (innerException.GetType() == typeof(System.Data.SqlServerCe.SqlCeException))
					{
						PELVOVANContainer.CurrentLog.Error("Restart application to avoid further database issues");
						// Exit program to avoid dependent life exceptions
						Environment.Exit(1);
					}
				}
				// The original exception is rethrown with its stack intact. It is not wrapped
				// again like the exceptions caught by the branch below.
				throw;
			}
			catch (Exception ex)
			{
				PELVOVANContainer.CurrentLog.Error("Data task execution has been terminated");
				// Any other exception, including an AggregateException from WaitAll, is wrapped so
				// callers only see PELVOVANInternalErrorException.
				throw new PELVOVANInternalErrorException("Couldn't pull database from server. ", ex, true);
			}
			
			// Reached only after both phases finish. The stored result is null, so WaitJob removes
			// this entry when it is waited on.
			return this.putResult(null);
		}

		/// <summary>
		/// Makes sure the files and rows for one user and reporting group are current. The listed
		/// exceptions include missing group, user, profile or topic package, internal errors and
		/// invalid data. When one of them occurs, a full Synchronize runs and syncUserGroup is
		/// tried once more, and any exception from that second attempt propagates. The retry path
		/// also stores Synchronize's own result, so it uses up two job ids.
		/// </summary>
		public uint SynchronizeUserResources(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, SpeechEngineUsage usageFlags)
		{
			try
			{
				this.syncUserGroup(userLogonName, inputDeviceType, reportingGroupName, usageFlags);
			}
			catch (Exception ex)
			{
				if(ex is PELVOVANReportingGroupNotFoundException || ex is PELVOVANUserNotFoundException || 
				   ex is PELVOVANAcousticProfileNotAssignedException || ex is PELVOVANTopicPackageNotFoundException || 
				   ex is PELVOVANInternalErrorException || ex is IO.InvalidDataException)
				{
					PELVOVANContainer.CurrentLog.Info("SynchronizeUserResources -> So far no synchronization, do sync now.");
					this.Synchronize();
					this.syncUserGroup(userLogonName, inputDeviceType, reportingGroupName, usageFlags);
				}
				else
				{
					PELVOVANContainer.CurrentLog.Error("SynchronizeUserResources -> Exception", ex);
					throw;
				}

			}
			return this.putResult(null);
		}
		
		/// <summary>
		/// Pulls to the client every acoustic profile and reporting group whose server copy has
		/// moved far enough ahead, as judged by profileNeedsSync and rGrpNeedsSync.
		/// </summary>
		public uint DownloadUserResources()
		{
			using (PELVOVANDataSite.IDatabaseConnection serverSiteDbConnection = this.ServerSite.CreateConnection("DownloadUserResources()"))
			using (PELVOVANDataSite.IDatabaseConnection clientSiteDbConnection = this.ClientSite.CreateConnection("DownloadUserResources()"))
			{
				var profiles = this.ClientSite.AcousticProfileAdapter.GetObjects();
				foreach(var profile in profiles)
				{
					// syncProfileIsPossible checks the client site for the user and the profile's
					// model file. It runs first, so profileNeedsSync, which throws when the server
					// has no matching profile, is only reached for profiles that pass that check.
					if(this.syncProfileIsPossible(this.ClientSite, profile) && this.profileNeedsSync(profile, "DownloadUserResources"))
					{
						this.pullProfileAndAllInvolvedFiles(this.ServerSite, this.ClientSite, profile);
					}
				}

				var reportingGroups = this.ClientSite.ReportingGroupAdapter.GetObjects();
				foreach(var reportingGroup in reportingGroups)
				{
					this.ServerSite.ReportingGroupAdapter.GetObject(reportingGroup.Id);
					// rGrpNeedsSync runs first and throws when the server has no such group. The
					// client-side file check runs only for groups that need a sync.
					if (this.rGrpNeedsSync(reportingGroup) && this.syncRGroupIsPossible(this.ClientSite, reportingGroup))
					{
						this.pullReportingGroupAndAllInvolvedFiles(this.ServerSite, this.ClientSite, reportingGroup.Id);
					}
				}
			}
			
			return this.putResult(null);
		}

		/// <summary>
		/// Returns Unknown for ids that putResult has not issued yet. Otherwise it polls every 10
		/// ms until the id is present. Because every operation stores its result before returning
		/// its id, an issued id is normally found on the first check.
		/// </summary>
		public SyncRequestStatus WaitJob(uint jobId)
		{
			if(jobId >= this.resultId)
				return SyncRequestStatus.Unknown;

			while(true)
			{
				lock(this.results)
				{
					if(this.results.ContainsKey(jobId))
					{
						// Entries with a null result are dropped once they are waited on. Non-null
						// results stay in the table so GetResult can still read them.
						if(this.results[jobId] == null)
							this.results.Remove(jobId);
						return SyncRequestStatus.Finished;
					}
				}
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Returns null both for a stored null and for an id that is absent, including a
		/// null-result entry already removed by WaitJob.
		/// </summary>
		public object GetResult(uint jobId)
		{
			if(!this.results.ContainsKey(jobId))
				return null;

			return this.results[jobId];
		}

		/// <summary>
		/// A missing id throws KeyNotFoundException, and a stored value of another type throws
		/// InvalidCastException. Both are caught and turned into defaultValue.
		/// </summary>
		public T GetResult<T>(uint jobId, T defaultValue)
		{
			try
			{
				return (T)this.results[jobId];
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Session files are cleaned up using the caller's age limit. The log folder uses the
		/// configured LogCleanupMaxFileAgeDays instead.
		/// </summary>
		public uint CleanActiveSessionData(double maxFileAgeDays)
		{
			SapiManagement.Cleanup(maxFileAgeDays);
			PELVOVANContainer.LogFolderCleanup(Configuration.PELVOVANDataProvisioning.LogCleanupMaxFileAgeDays);

			return this.putResult(null);
		}

		/// <summary>
		/// Looks up the text block in the client database and copies its document file from the
		/// server to the same path on the client. A transfer failure is logged with the block and
		/// then rethrown.
		/// </summary>
		public uint DownloadTextBlock(long textBlockId)
		{
			var textBlock = this.ClientSite.TextBlockAdapter.GetObject(textBlockId);

			var textBlockFileSet = new FileSet($"Downloading Textblock {textBlockId}:{textBlock.Description}", true);
			textBlockFileSet.AddFileTransferInfo(new FileSet.FileTransferInfo() {SourceServerPath = textBlock.DocumentPath, DestinationServerPath = textBlock.DocumentPath, FileDescription = textBlock.Description});

			try 
			{
				this.ServerSite.SynchronizeFileSet(ref textBlockFileSet, this.ClientSite);
			}
			catch (Exception ex)
			{
				PELVOVANContainer.CurrentLog.Error($"Couldn't sync TextBlockDocument-File of {textBlock}.", ex);
				throw;
			}
			
			return this.putResult(null);
		}

		/// <summary>
		/// Downloads the document of every client text block that the selection expression matches.
		/// The expression result is unboxed to bool, so an expression that returns something else
		/// throws InvalidCastException before the is check runs.
		/// </summary>
		public uint DownloadTextBlocks(string selectionTerm)
		{
			var expression = new Expression(selectionTerm);
			
			//
			// Pull textblocks
			//
			var transactionName = $"{nameof(DownloadTextBlocks)} for '{(String.IsNullOrEmpty(selectionTerm) ? "<none>" : selectionTerm)}'";
			var transferCount = 0;
			
			// Both connections stay open for the whole loop, and each DownloadTextBlock call
			// inside it runs while they are open.
			using (PELVOVANDataSite.IDatabaseConnection clientConnection = this.ClientSite.CreateConnection(transactionName))
			using (PELVOVANDataSite.IDatabaseConnection serverConnection = this.ServerSite.CreateConnection(transactionName))
			{
				UniqueObjectCollection<TextBlock, long> textBlocks = this.ClientSite.TextBlockAdapter.GetObjects();
				foreach(var textBlock in textBlocks)
				{
					object result = (bool)expression.Evaluate(textBlock);
					if(result is bool b && b)
					{
						this.DownloadTextBlock(textBlock.Id);
						transferCount++;
						PELVOVANContainer.CurrentLog.Debug($"DownloadTextBlocks transferred {transferCount}");
					}
				}
			}
			
			return this.putResult(null);
		}

		/// <summary>
		/// Downloads the document of each given id in order. Each call to DownloadTextBlock adds
		/// its own entry to the result table as well as the one this method returns.
		/// </summary>
		public uint DownloadTextBlocks(long[] textBlockIds)
		{
			var textBlocksAvailable = 0;
			//
			// Pull textblocks
			//
			using (PELVOVANDataSite.IDatabaseConnection clientConnection = this.ClientSite.CreateConnection("DownloadTextBlocks()"))
			using (PELVOVANDataSite.IDatabaseConnection serverConnection = this.ServerSite.CreateConnection("DownloadTextBlocks()"))
			{
				foreach(var textBlocId in textBlockIds)
				{
					this.DownloadTextBlock(textBlocId);
					textBlocksAvailable++;
				}
				PELVOVANContainer.CurrentLog.Debug($"DownloadTextBlocks transferred {textBlocksAvailable}");
			}
			
			return this.putResult(null);
		}

		public uint DownloadTextBlocks()
		{
			// Uses SRLanguage.Any with an empty applicability, so the filter passed to the text
			// block managers is as wide as they allow.
			return this.SyncTextBlocks(SRLanguage.Any, string.Empty);
		}

		/// <summary>
		/// Brings client text block rows in line with the server for the given language and
		/// applicability, and then downloads every document whose server hash differs from the
		/// client's. Per-file download errors are only logged. Any other error is wrapped in
		/// PELVOVANInternalErrorException.
		/// </summary>
		public uint SyncTextBlocks(SRLanguage language, string applicability)
		{
			const string TRANSACTION_NAME_2 = "LoadTextBlocksOnClient";

			TextBlockCollection textBlocksOnClient = null;
			TextBlockCollection fullTextBlocksOnServer = null;
			
			try
			{
				using (PELVOVANDataSite.IDatabaseConnection serverConnection = AppDataAccess.ServerSite.CreateConnection(TRANSACTION_NAME_2))
				using (PELVOVANDataSite.IDatabaseConnection clientConnection = this.ClientSite.CreateConnection(TRANSACTION_NAME_2))
				{
					PELVOVANContainer.CurrentLog.Debug("Loading textBlocksOnClient");

					// AppDataAccess.TextBlockManager supplies the client's list. The server list
					// comes from a separate TextBlockManager built on AppDataAccess.ServerSite.
					textBlocksOnClient = AppDataAccess.TextBlockManager.GetTextBlocks(language, applicability, false);
					
					logTextBlocks(textBlocksOnClient, language, applicability);
					
					var serverTextBlockManager = new TextBlockManager(AppDataAccess.ServerSite);
					fullTextBlocksOnServer = serverTextBlockManager.GetTextBlocks(language, applicability, false);
					
					PELVOVANContainer.CurrentLog.Info("Loaded textBlocksOnServer");
					logTextBlocks(fullTextBlocksOnServer, language, applicability);

					PELVOVANContainer.CurrentLog.Debug("Synchronized Table");
					// The server list is the source and the client list the target. The three
					// resulting lists are applied to the client in the order insert, update,
					// remove.
					Utilities.SynchronizeTable<TextBlock, long>(fullTextBlocksOnServer, textBlocksOnClient, out var insertedTextBlocks, out var changedTextBlocks, out var deletedTextBlocks);

					insertedTextBlocks.ForEach(textBlock => this.ClientSite.TextBlockAdapter.InsertObject(textBlock, false));		// New data on server
					changedTextBlocks.ForEach(textBlock => this.ClientSite.TextBlockAdapter.UpdateObject(textBlock));			// Different data, but same item on server
					deletedTextBlocks.ForEach(textBlock => this.ClientSite.TextBlockAdapter.RemoveObject(textBlock));			// Object was removed on server
					
					// Document files of removed blocks are deleted from the client once their rows
					// are gone.
					this.ClientSite.RemoveFileCollection(deletedTextBlocks.Select(textBlock => textBlock.DocumentPath).ToList());

					//
					// Get list of client and server files to compare for conflicts
					//

					textBlocksOnClient = fullTextBlocksOnServer;

					var pelvovanFiles = textBlocksOnClient.Select((TextBlock _) => _.DocumentPath).ToList();

					PELVOVANContainer.CurrentLog.Debug("Query file info of all client and server files");
		
					PELVOVANContainer.CurrentLog.Debug("GetFileInfoData() 1");
					// The client query gets a timeout of 1000 and the server query 100000, in
					// whatever unit GetFileInfoDataWithoutTouch uses.
					var filesOfClient = this.ClientSite.GetFileInfoDataWithoutTouch(pelvovanFiles, 1000);					
					
					PELVOVANContainer.CurrentLog.Debug("GetFileInfoData() 2");
					var timeout = 100000 ;	
                    var filesOfServer = this.ServerSite.GetFileInfoDataWithoutTouch(pelvovanFiles, timeout);
		
					PELVOVANContainer.CurrentLog.Debug("Looking for conflicts");
					// The query is deferred and runs during the foreach below. Each document path
					// must exist in the server file list, because First throws when it is missing
					// and that exception reaches the outer catch. A path missing on the client
					// compares against the hash of a new FileInfoData, so it counts as different
					// whenever the server hash differs from that default.
					var differentFiles =
						from TextBlock textBlock in textBlocksOnClient
						where !object.Equals(filesOfServer.First(_ => _.FileName.Equals(textBlock.DocumentPath, StringComparison.OrdinalIgnoreCase)).Hash, (filesOfClient.FirstOrDefault(_ => _.FileName.Equals(textBlock.DocumentPath, StringComparison.OrdinalIgnoreCase))??new FileInfoData()).Hash)
						select textBlock;

					PELVOVANContainer.CurrentLog.Debug("Start download of conflicted textblocks documents");
		
		
					foreach(var differentFile in differentFiles)
					{
						var textBlockFileSet = new FileSet($"Download Textblock {differentFile.Id}:{differentFile.Description}", true);
						textBlockFileSet.AddFileTransferInfo(new FileSet.FileTransferInfo() {SourceServerPath = differentFile.DocumentPath, DestinationServerPath = differentFile.DocumentPath, FileDescription = differentFile.Description});

						try 
						{
							// Each download uses FastSynchronizeFileSet. One failure is logged and
							// the loop moves on to the next conflicting block.
							AppDataAccess.ServerSite.FastSynchronizeFileSet(ref textBlockFileSet, this.ClientSite);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error($"Couldn't sync TextBlockDocument-File of {differentFile.Id}:{differentFile}.", ex);
						}
					}
				
					
					PELVOVANContainer.CurrentLog.Debug("Ended download of conflicted files");
				}
			}
			catch (Exception ex)
			{
				const string ERROR_MESSAGE =
					"Pulling and pushing of textblocks and related test image documents not possible.";

				PELVOVANContainer.CurrentLog.Error("Textblock synchronization has been terminated");
				throw new PELVOVANInternalErrorException(ERROR_MESSAGE, ex, true);
			}

			return this.putResult(null);
		}

		/// <summary>
		/// Logs only when Info is enabled. A null collection is reported with count 0.
		/// </summary>
		private void logTextBlocks(TextBlockCollection textBlocks, SRLanguage language, string applicability)
		{
			if(PELVOVANContainer.CurrentLog.IsInfoEnabled)
			{
				PELVOVANContainer.CurrentLog.Info($"TextBlocks for '{(String.IsNullOrEmpty(applicability) ? "<none>" : applicability)}' and language '{language}' ({textBlocks?.Count ?? 0}x)");

				if(textBlocks != null)
				{
					PELVOVANContainer.CurrentLog.Debug($"Loaded textBlocks: {textBlocks.Count}");
					var text = new System.Text.StringBuilder();
					foreach(var el in textBlocks)
						text.Append(' ').Append(el.Name).Append('(').Append(el.Id).Append(')').AppendLine();
				}
			}
		}

		/// <summary>
		/// Stores whether any deferred recognition job was uploaded, at most maxCount of them, as a
		/// bool that GetResult&lt;bool&gt; can read.
		/// </summary>
		public uint UploadSubmittedRecognitionJobs(int maxCount)
		{
			var worker = new DeferredRecognitionManager(this.ClientSite, this.ServerSite);

			bool jobsSubmitted = worker.UploadSubmittedJobs(maxCount);
			
			return this.putResult(jobsSubmitted);
		}

		/// <summary>
		/// Looks up the deferred recognition job for the given document id on the server and aborts
		/// it if one exists. When no job exists nothing happens, but a null result is still stored.
		/// </summary>
		public uint DeleteRecognitionJob(Guid id)
		{
			// The same text serves as the connection description.
			string errorText = $"Could not synchronize job {id} when trying to delete it.";

			using (PELVOVANDataSite.IDatabaseConnection databaseConnection = this.ServerSite.CreateConnection(errorText))
			{
				DeferredRecognitionJob job = this.ServerSite.DeferredRecognitionAdapter.GetJobForDocument(id);
				if (job != null)
				{
					DeferredRecognitionManager worker = new DeferredRecognitionManager(this.ClientSite, this.ServerSite);
					worker.AbortJob(job);
				}
			}
			
			return this.putResult(null);
		}

		public uint UploadSubmittedAdaptationJobs(int maxCount)
		{
			AcousticAdaptationManager aaWorker = new AcousticAdaptationManager(this.ClientSite, this.ServerSite, null);

			// Both uploads always run because they are stored in separate variables before the OR.
			// The result is true when either uploaded something.
			bool jobsSubmitted = aaWorker.UploadSubmittedJobs(maxCount);
			ReportingGroupAdaptationManager rgaWorker = new ReportingGroupAdaptationManager(this.ClientSite, this.ServerSite);

			bool rAdaptationsSubmitted = rgaWorker.UploadSubmittedJobs(maxCount);
			
			return this.putResult(jobsSubmitted || rAdaptationsSubmitted);
		}

		/// <summary>
		/// Pulls the user's acoustic profile for the given language and device from the server when
		/// profileNeedsSync reports enough new server material. If the client has no such profile,
		/// it throws PELVOVANAcousticProfileNotAssignedException.
		/// </summary>
		public uint PullAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType)
		{
			//
			// Get client entries
			//

			User user = this.ClientSite.UserAdapter.GetUser(userId);
			AcousticProfile profile = this.ClientSite.AcousticProfileAdapter.GetUserProfile(user, language, deviceType);
			if(profile == null)
				throw new PELVOVANAcousticProfileNotAssignedException(userId, language, deviceType);

			//
			// Synchronize if needed
			//

			if(this.profileNeedsSync(profile, userId))
				this.pullProfileAndAllInvolvedFiles(this.ServerSite, this.ClientSite, profile);

			return this.putResult(null);
		}

		/// <summary>
		/// Mirror of PullAcousticProfile. Uses the push thresholds, and swaps the sites so the
		/// client is the source and the server the destination.
		/// </summary>
		public uint PushAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType)
		{
			//
			// Get client entries
			//

			User user = this.ClientSite.UserAdapter.GetUser(userId);
			AcousticProfile profile = this.ClientSite.AcousticProfileAdapter.GetUserProfile(user, language, deviceType);
			if(profile == null)
				throw new PELVOVANAcousticProfileNotAssignedException(userId, language, deviceType);

			//
			// Synchronize if needed
			//

			if(this.profileNeedsPush(profile))
			{
				// The helper takes its direction from its first two arguments, so passing the
				// client first sends the profile to the server.
				this.pullProfileAndAllInvolvedFiles(this.ClientSite, this.ServerSite, profile);
			}

			return this.putResult(null);
		}

		/// <summary>
		/// Sends the reporting group's language model files and counters from the client to the
		/// server when the client has enough extra material.
		/// </summary>
		public uint PushLanguageModel(long reportingGroupId)
		{
			if(this.reportingGroupNeedsPush(reportingGroupId))
			{
				this.pullReportingGroupAndAllInvolvedFiles(this.ClientSite, this.ServerSite, reportingGroupId);
			}
			return this.putResult(null);
		}

		/// <summary>
		/// Same check as PushLanguageModel, but only lexicon-flagged files are sent.
		/// </summary>
		public uint PushLexicon(long reportingGroupId)
		{
			if(this.reportingGroupNeedsPush(reportingGroupId))
			{
				this.pullLexicoAndAllInvolvedFiles(this.ClientSite, this.ServerSite, reportingGroupId);			
			}
			return this.putResult(null);
		}


		/// <summary>
		/// There is nothing to release, because connections are opened and disposed within each
		/// operation.
		/// </summary>
		public void Dispose()
		{
		}
		
		
		
		/// <summary>
		/// Checks that the reporting group, the optional user with their profile, and the group's
		/// topic package exist on the client, throwing the matching not-found exception otherwise.
		/// It then builds a SapiConfiguration for that combination, transfers its files from the
		/// server, and refreshes the profile and group rows that need it.
		/// </summary>
		private void syncUserGroup(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, SpeechEngineUsage usageFlags)
		{
			var outerTransactionName = $"SynchronizeUserResources({userLogonName})";
			
			//
			// Get database entries
			//

			using (PELVOVANDataSite.IDatabaseConnection databaseConnection = this.ClientSite.CreateConnection(outerTransactionName))
			{
				ReportingGroup reportingGroup = this.ClientSite.ReportingGroupAdapter.GetReportingGroup(reportingGroupName);
				
				if(reportingGroup == null)
					throw new PELVOVANReportingGroupNotFoundException(reportingGroupName, true);

				User user;
				
				// An empty or null logon name means no user. In that case no profile is required
				// and the configuration is built for the group alone.
				if(string.IsNullOrEmpty(userLogonName))
				{
					user = null;
				}
				else
				{
					user = this.ClientSite.UserAdapter.GetUser(userLogonName);
					if(user == null)
						throw new PELVOVANUserNotFoundException(userLogonName, true);
				}
				
				AcousticProfile profile;
				
				if(user == null)
				{
					profile = null;
				}
				else
				{
					profile = this.ClientSite.AcousticProfileAdapter.GetUserProfile(user, reportingGroup.Language, inputDeviceType);
					if(profile == null)
						throw new PELVOVANAcousticProfileNotAssignedException(user.LogonName, reportingGroup.Language, inputDeviceType);
				}

				TopicPackage package = this.ClientSite.TopicPackageAdapter.GetTopicByProductId(reportingGroup.TopicPackageId);
				if(package == null)
					throw new PELVOVANTopicPackageNotFoundException(reportingGroup.TopicPackageId, true);

				//
				// Create custom configuration
				//

				SapiConfiguration customConfiguration = new SapiConfiguration(this.ClientSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(user, reportingGroup, profile), null, usageFlags, null);
				

				//
				// Synchronize if needed
				//

				bool profileRelevant = false;
				bool rGroupRelevant = false;
				
				using (PELVOVANDataSite.IDatabaseConnection serverConnection = this.ServerSite.CreateConnection(outerTransactionName))
				{
					FilePropertyFlags pullFlags = FilePropertyFlags.None;

					// Despite its name, this flag is true when the profile is already current, or
					// when there is no user. In that case acoustic model files go into pullFlags,
					// and synchronizeRequiredFilesOfConfig then transfers them only if they are
					// missing on the client. With an empty logon, the OR short-circuits before
					// profileNeedsSync could touch the null profile.
					bool profileNeedsPull = String.IsNullOrEmpty(userLogonName) || !this.profileNeedsSync(profile, userLogonName);
					if (profileNeedsPull)
					{
						pullFlags |= FilePropertyFlags.PelvovanAcousticModelFile;
					}
					else
					{
						profileRelevant = true;					
					}
					
					// Example: if the group is current and the profile is not, pullFlags holds
					// only PelvovanReportingGroupFile. Acoustic model files are then always
					// transferred and the profile row is refreshed below, while reporting group
					// files are transferred only when the client lacks them.
					if (this.rGrpNeedsSync(reportingGroup))
					{
						rGroupRelevant = true;					
					}
					else
					{
						pullFlags |= FilePropertyFlags.PelvovanReportingGroupFile;
					}
					
					
					//
					// Store changes to files
					//
					
					this.synchronizeRequiredFilesOfConfig(customConfiguration, pullFlags);

					//
					// Store changes to database
					//
					
					if (profileRelevant)
					{
						// The server profile is looked up with the client's User object. It then
						// replaces the client row entirely, so local counters are overwritten
						// here, unlike in Synchronize.
						var serverProfile = this.ServerSite.AcousticProfileAdapter.GetUserProfile(user, reportingGroup.Language, inputDeviceType);
						if(serverProfile == null)
							throw new PELVOVANAcousticProfileNotAssignedException(userLogonName, reportingGroup.Language, inputDeviceType);
		
						this.ClientSite.AcousticProfileAdapter.UpdateObject(serverProfile);
					}
		
					if (rGroupRelevant)
					{
						// The client row for this group is replaced by the server row found under
						// the same name.
						this.ClientSite.ReportingGroupAdapter.UpdateObject(this.ServerSite.ReportingGroupAdapter.GetReportingGroup(reportingGroupName));
					}
				}
			}
		}
		
		/// <summary>
		/// Builds one file set from the configuration's files and transfers it from server to
		/// client. Files whose flags overlap pullFlags are included only when absent on the client,
		/// and all other files are always included. Any transfer error becomes
		/// PELVOVANInternalErrorException.
		/// </summary>
		private void synchronizeRequiredFilesOfConfig(SapiConfiguration customConfiguration, FilePropertyFlags pullFlags)
		{
			var transactionName = $"synchronizeRequiredFilesOfConfig({customConfiguration.ReportingGroupName})";

			using (PELVOVANDataSite.IDatabaseConnection clientConnection = this.ClientSite.CreateConnection(transactionName))
			using (PELVOVANDataSite.IDatabaseConnection serverConnection = this.ServerSite.CreateConnection(transactionName))
			{
				var pullSet = new FileSet(transactionName, true);

				foreach(var configurationFile in customConfiguration.Files)
				{
					var sourceFile = customConfiguration.GetSourceFile(configurationFile);
					// Configuration entries without a source file are skipped entirely.
					if(sourceFile != null)
					{
						bool needsPull = ((configurationFile.Flags & pullFlags) != FilePropertyFlags.None);
						bool existsOnClient = this.ClientSite.FileExists(sourceFile.DatabasePath);
						
						if(!needsPull || !existsOnClient)
						{
							// A file is marked for deletion only if it is a user file that no
							// longer exists on the server.
							bool needsDelete = !this.ServerSite.FileExists(sourceFile.DatabasePath) && sourceFile.HasFlag(FilePropertyFlags.PelvovanUserFile);
							
							pullSet.AddFileTransferInfo(new FileSet.FileTransferInfo()
							{
								SourceServerPath = sourceFile.DatabasePath,
								DestinationServerPath = sourceFile.DatabasePath,
								IsOptionalForPull = configurationFile.IsOptional,
								FileDescription = this.getFileDescription(configurationFile, customConfiguration),
								NeedsDelete = needsDelete
							});
						}
					}
				}
				
				try
				{
					this.ServerSite.FastSynchronizeFileSet(ref pullSet, this.ClientSite);
				}
				catch(Exception ex)
				{
					throw new PELVOVANInternalErrorException($"Could not pull FileSet for SapiConfiguration {customConfiguration.EnvironmentGuid.ToString()}", ex, true);
				}
			}
		}

		/// <summary>
		/// Returns true only when the site has the profile's user and its model file at the fixed
		/// path Databases\{UserId}\{Id}\Acoustic model[{language as int};{DeviceType}].acf. Any
		/// exception, including one from opening the connection, returns false.
		/// </summary>
		private bool syncProfileIsPossible(PELVOVANDataSite dataSite, AcousticProfile clientProfile)
		{
			try
			{
				//
				// Get user
				//

				string connectionDescrption = string.Format("{0}.syncProfileIsPossible({1}, {2}, {3})", dataSite.SiteName, clientProfile.Id, clientProfile.UserId, clientProfile.Language);
				using (PELVOVANDataSite.IDatabaseConnection databaseConnection = dataSite.CreateConnection(connectionDescrption))
				{
					User user = dataSite.UserAdapter.GetObject(clientProfile.UserId);
					if (user == null)
						return false;

					//
					// Check file
					//

					var profileFile = string.Format("Databases\\{0}\\{1}\\Acoustic model[{2};{3}].acf", clientProfile.UserId, clientProfile.Id, (int)(clientProfile.Language), clientProfile.DeviceType);
					bool profileExists = dataSite.FileExists(profileFile);
					return profileExists;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Decides whether the server's profile is far enough ahead to pull. A newer server version
		/// always wins. Otherwise the server must have more adaptation seconds, and the required
		/// gap grows with the server total: any gap up to 1800, over 600 above 1800 up to 10800,
		/// and over 1200 from 10800 on. Example: server 5000 and client 4500 gives a gap of 500,
		/// which returns false, while a client at 4000 gives 1000, which returns true.
		/// </summary>
		private bool profileNeedsSync(AcousticProfile clientProfile, string userIdForLogging)
		{
			try
			{
				AcousticProfile serverClientProfile = this.ServerSite.AcousticProfileAdapter.GetObject(clientProfile.Id);
				if(serverClientProfile == null)
				{
					PELVOVANContainer.CurrentLog.Error($"ClientId {clientProfile.Id} not found in server database {this.ServerSite.SiteName}");
					// A profile missing on the server is an error here, not a false result, so
					// callers such as SynchronizeUserResources can react to it.
					throw new PELVOVANAcousticProfileNotAssignedException(userIdForLogging, clientProfile.Language, clientProfile.DeviceType);
				}

				if(clientProfile.Version < serverClientProfile.Version)
				{
					var message = $"Pull needed because client acoustic model version is equal or older than server version ({clientProfile.Version} - {serverClientProfile.Version})";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}

				var metrics = serverClientProfile.MaterialUsedForAdaptationSeconds - clientProfile.MaterialUsedForAdaptationSeconds;
				// Covers equal values and a client that is ahead. A client version at least equal
				// to the server's never pulls unless the server has more seconds.
				if (metrics <= 0)
					return false;
						
				if(serverClientProfile.MaterialUsedForAdaptationSeconds <= 1800)
				{
					var message = $"Pull needed because server client material is <= 30 min {serverClientProfile.MaterialUsedForAdaptationSeconds}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}

				// At exactly 10800 this range and the next one both apply, so a gap over 600
				// already returns true at that value.
				if (serverClientProfile.MaterialUsedForAdaptationSeconds > 1800 && serverClientProfile.MaterialUsedForAdaptationSeconds <= 10800 && metrics > 600)
				{
					var message = $"Pull needed because server client material is > 30 min, server: {serverClientProfile.MaterialUsedForAdaptationSeconds}, metrics {metrics}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}

				if(serverClientProfile.MaterialUsedForAdaptationSeconds >= 10800 && metrics > 1200)
				{
					var message = $"Pull needed because server client material is >= 180 min {serverClientProfile.MaterialUsedForAdaptationSeconds}, metrics {metrics}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}
				
				return false;
			}
			catch(PELVOVANExceptionBase)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new PELVOVANInternalErrorException("Exception in profileNeedsSync", ex, true);
			}
		}
		
		/// <summary>
		/// Push counterpart of profileNeedsSync. An older client version never pushes, and the
		/// client must have more seconds than the server. The gaps required are smaller than for
		/// pulling: any gap up to 1800, over 300 below 10800, and over 600 from 10800 on. Example:
		/// server 12000 and client 12500 gives 500, which is under 600, so it returns false.
		/// </summary>
		private bool profileNeedsPush(AcousticProfile clientProfile)
		{
			try
			{
				AcousticProfile serverClientProfile = this.ServerSite.AcousticProfileAdapter.GetObject(clientProfile.Id);
				if(serverClientProfile == null)
				{
					PELVOVANContainer.CurrentLog.Error($"ClientId {clientProfile.Id} not found in server database {this.ServerSite.SiteName}");
					// When the server lacks the profile, a missing server user is reported first.
					// Otherwise the profile is reported as unassigned under the server user's
					// logon name.
					var user = this.ServerSite.UserAdapter.GetObject(clientProfile.UserId);
					if (user == null)
						throw new PELVOVANUserNotFoundException(clientProfile.UserId, true);
						
					throw new PELVOVANAcousticProfileNotAssignedException(user.LogonName, clientProfile.Language, clientProfile.DeviceType);
				}

				if(clientProfile.Version < serverClientProfile.Version)
					return false;

				var diffMetrics = clientProfile.MaterialUsedForAdaptationSeconds - serverClientProfile.MaterialUsedForAdaptationSeconds;
				
				if (diffMetrics <= 0)
					return false;
						
				if(serverClientProfile.MaterialUsedForAdaptationSeconds <= 1800)
					return true;			
					
				if (serverClientProfile.MaterialUsedForAdaptationSeconds > 1800 && serverClientProfile.MaterialUsedForAdaptationSeconds < 10800 && diffMetrics > 300)
					return true;

				if(serverClientProfile.MaterialUsedForAdaptationSeconds >= 10800 && diffMetrics > 600)
					return true;
				
				return false;
			}
			catch(PELVOVANExceptionBase)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new PELVOVANInternalErrorException("Exception in profileNeedsSync", ex, true);
			}
		}

		/// <summary>
		/// True when the server's reporting group is ahead either in adaptation characters or in
		/// unknown-word count. Throws when the server does not have the group.
		/// </summary>
		private bool rGrpNeedsSync(ReportingGroup clientReportingGroup)
		{
			ReportingGroup serverReportingGroup = this.ServerSite.ReportingGroupAdapter.GetObject(clientReportingGroup.Id);
			if(serverReportingGroup == null)
				throw new PELVOVANReportingGroupNotFoundException(clientReportingGroup.Id);

			// check how much new training material is available on the server
			bool materialNeedsPull = this.howMuchMaterialDoWeHave(clientReportingGroup.Name, clientReportingGroup.ReportingGroupAdaptationChars, serverReportingGroup.ReportingGroupAdaptationChars) ||
			                         this.howMuchNewMaterialIsThere(clientReportingGroup.Name, clientReportingGroup.AddedUnknownWordCount, serverReportingGroup.AddedUnknownWordCount);
			
			return materialNeedsPull;
		}

		/// <summary>
		/// Pull threshold for adaptation characters. Any server gain counts while the server total
		/// is 30000 or less. Up to 200000 the gain must exceed 10000, and beyond that it must
		/// exceed 20000. Example: local 40000 and online 45000 gives 5000, which returns false.
		/// </summary>
		private bool howMuchMaterialDoWeHave(string groupName, int local, int online)
		{
			if(local >= online)
				return false;

			if(online <= 30000)
			{
				var message = $"Sync needed for {groupName} because material <= 30000 {online}";
				PELVOVANContainer.CurrentLog.Info(message);
				return true;
			}
			else
			{
				var diff = online - local;

				if(online <= 200000 && diff > 10000)
				{
					var message = $"Sync needed for {groupName} because material > 30000, server: {online}, diff: {diff}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}

				if(online > 200000 && diff > 20000)
				{
					var message = $"Sync needed for {groupName} because material >= 200000 {online}, diff: {diff}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}
			}

			return false;
		}

		
		/// <summary>
		/// Pull threshold for unknown-word counts: any gain up to 300 online, over 5 up to 2000,
		/// and over 10 above 2000. Example: local 1000 and online 1004 gives 4, which returns
		/// false.
		/// </summary>
		private bool howMuchNewMaterialIsThere(string groupName, int local, int online)
		{
			if(local >= online)
				return false;

			if(online <= 300)
			{
				var message = $"Sync needed for {groupName} because wordcount <= 300 {online}";
				PELVOVANContainer.CurrentLog.Info(message);
				return true;
			}
			else
			{
				var diff = online - local;

				if(online <= 2000 && diff > 5)
				{
					var message = $"Sync needed for {groupName} because wordcount > 300, server: {online}, diff: {diff}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}

				if(online > 2000 && diff > 10)
				{
					var message = $"Sync needed for {groupName} because wordcount >= 2000 {online}, diff: {diff}";
					PELVOVANContainer.CurrentLog.Info(message);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Unlike rGrpNeedsSync, a group missing on either site, or a missing client adapter,
		/// returns false instead of throwing.
		/// </summary>
		private bool reportingGroupNeedsPush(long reportingGroupId)
		{
			if(this.ClientSite.ReportingGroupAdapter == null)
				return false;
			ReportingGroup clientReportingGroup = this.ClientSite.ReportingGroupAdapter.GetObject(reportingGroupId);
			var serverReportingGroup = this.ServerSite.ReportingGroupAdapter.GetObject(reportingGroupId);

			if(clientReportingGroup == null || serverReportingGroup == null)
				return false;

			// check how much new training material is available on the client
			var materialNeedsPush = this.materialNeedsPush(clientReportingGroup.ReportingGroupAdaptationChars, serverReportingGroup.ReportingGroupAdaptationChars) ||
			                        this.wordNeedsPush(clientReportingGroup.AddedUnknownWordCount, serverReportingGroup.AddedUnknownWordCount);
			
			return materialNeedsPush;
		}
		
		/// <summary>
		/// Push threshold for adaptation characters, measured against the server total. Any client
		/// gain counts up to 30000, over 5000 up to 200000, and over 20000 above that. This is
		/// lower than the 10000 needed to pull in the middle range.
		/// </summary>
		private bool materialNeedsPush(int local, int online)
		{
			if(local <= online)
				return false;

			if(online <= 30000)
				return true;

			var diff = local - online;

			if(online <= 200000 && diff > 5000)
				return true;

			if(online > 200000 && diff > 20000)
				return true;
			
			return false;
		}

		/// <summary>
		/// Same word-count thresholds as howMuchNewMaterialIsThere, with the client as the side
		/// that must be ahead.
		/// </summary>
		private bool wordNeedsPush(int local, int online)
		{
			if(local <= online)
				return false;

			if(online <= 300)
				return true;

			var diff = local - online;

			if(online <= 2000 && diff > 5)
				return true;

			if(online > 2000 && diff > 10)
				return true;
			
			return false;
		}

		/// <summary>
		/// Stores the result under the current counter value and then advances the counter. Both
		/// happen under the results lock, so concurrent callers get distinct ids. Ids start at 0.
		/// </summary>
		private uint putResult(object result)
		{
			var currentId = 0u;
			lock(this.results)
			{
				this.results.Add(this.resultId, result);
				// The post-increment returns the id just used, so the returned id is always the
				// key that was stored.
				currentId = this.resultId++;
			}

			return currentId;
		}

		/// <summary>
		/// Builds the label shown for a file transfer. It starts from file.Key, and the flag checks
		/// below replace it. They run in order, so a reporting group flag wins over a topic flag,
		/// which wins over an acoustic model flag. Example: a reporting group file for group "A"
		/// with id "9" gets "A-9".
		/// </summary>
		private string getFileDescription(SapiFile file, SapiConfiguration config)
		{
			//
			// No configuration given
			//
			
			var description = file.Key;
			
			var logonName = string.Empty;
			var language = string.Empty;
			var deviceType = string.Empty;
			var reportingGroupName = string.Empty;
			var reportingGroupId = string.Empty;

			//
			// Configuration assigned
			//

			if(config != null)
			{
				language = config.Language.ToString();
				deviceType = config.Device.ToString();
								
				if(config.User != null && !String.IsNullOrEmpty(config.User.LogonName))
				{
					logonName = config.User.LogonName;
				}
				
				reportingGroupName = config.ReportingGroupName ?? string.Empty;
				reportingGroupId = config.ReportingGroupId ?? string.Empty;
				
			}
			if(file.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile))
			{
				description = $"ID:{logonName}-Lang:{language}-Device:{deviceType}";
			}
			if(file.HasFlag(FilePropertyFlags.PelvovanTopicFile))
			{
				description = $"{reportingGroupName}-{reportingGroupId}";
			}
			if(file.HasFlag(FilePropertyFlags.PelvovanReportingGroupFile))
			{
				description = $"{reportingGroupName}-{reportingGroupId}";
			}

			return description;
		}


		/// <summary>
		/// Direction comes from the arguments: this pulls when the server is the source and pushes
		/// when the client is. Both sites must have the profile's user. The source's version and
		/// adaptation seconds are copied onto the destination row, which is written inside the file
		/// set's action for acoustic model files.
		/// </summary>
		private void pullProfileAndAllInvolvedFiles(PELVOVANDataSite sourceSite, PELVOVANDataSite destinationSite, AcousticProfile culture)
		{
			var transactionName = string.Format("PushProfileAndFiles-{0}", culture.ToShortDescriptionStringWithoutUserId());
			using(var sourceConnection = sourceSite.CreateConnection(transactionName))
			{
				User sourceUser = sourceSite.UserAdapter.GetObject(culture.UserId);
				if (sourceUser == null)
				{
					throw new PELVOVANUserNotFoundException(culture.UserId, true);
				}
					
				User destinationUser = destinationSite.UserAdapter.GetObject(culture.UserId);
				if (destinationUser == null)
				{
					throw new PELVOVANUserNotFoundException(culture.UserId, true);
				}

				using(var sourceConnectionAgain = sourceSite.CreateConnection(transactionName))
				using(var destinationConnection = destinationSite.CreateConnection(transactionName))
				{
					var cultureOnSource = sourceSite.AcousticProfileAdapter.GetObject(culture.Id);
					var cultureOnDestination = destinationSite.AcousticProfileAdapter.GetObject(culture.Id);
					// The configuration is built on the source site with the source user and no
					// reporting group, so only profile-related files are selected.
					var configuration = new SapiConfiguration(sourceSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(sourceUser, null, cultureOnSource), null, SpeechEngineUsage.Recognition, null);
						
					//
					// Update acoustic profile in database
					//
					
					cultureOnDestination.MaterialUsedForAdaptationSeconds = cultureOnSource.MaterialUsedForAdaptationSeconds;
					cultureOnDestination.Version = cultureOnSource.Version;
					
					// A failed file transfer is logged by syncFileOfConfig and returns false
					// there, so it does not raise an exception from this method.
					this.syncFileOfConfig(FilePropertyFlags.PelvovanAcousticModelFile, sourceSite, destinationSite, configuration, () =>
					{
						try
						{
							destinationSite.AcousticProfileAdapter.UpdateObject(cultureOnDestination);
						}
						catch (Exception ex)
						{
							throw new PELVOVANInternalErrorException($"Couldn't synchronize {cultureOnDestination} to datasite '{destinationSite.SiteName}'", ex, true);
						}
					}, $"AcousticProfile {culture}");
				}
			}
		}		
		
		/// <summary>
		/// Copies the group's adaptation characters and unknown-word count from source to
		/// destination. The destination row is written in the action of a file set covering
		/// language model files.
		/// </summary>
		private void pullReportingGroupAndAllInvolvedFiles(PELVOVANDataSite sourceSite, PELVOVANDataSite destinationSite, long reportingGroupId)
		{
			var transactionName = string.Format("PullReportingGroupAndFiles-{0}", reportingGroupId);
			
			using(var sourceConnection = sourceSite.CreateConnection(transactionName))
			using(var destinationConnection = destinationSite.CreateConnection(transactionName))
			{
				var reportingGroup = sourceSite.ReportingGroupAdapter.GetObject(reportingGroupId);
				var reportingGroup2 = destinationSite.ReportingGroupAdapter.GetObject(reportingGroupId);
				
				// The configuration is always built against the client site, whichever direction
				// is used.
				var configuration = new SapiConfiguration(this.ClientSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(null, reportingGroup, null), null, SpeechEngineUsage.Recognition, null);

				//
				// Update reporting group in database
				//
				
				reportingGroup2.ReportingGroupAdaptationChars = reportingGroup.ReportingGroupAdaptationChars;
				reportingGroup2.AddedUnknownWordCount = reportingGroup.AddedUnknownWordCount;
				
				this.syncFileOfConfig(FilePropertyFlags.PelvovanLanguageModelFile, sourceSite, destinationSite, configuration, () =>
				{
					try
					{
						destinationSite.ReportingGroupAdapter.UpdateObject(reportingGroup2);
					}
					catch(PELVOVANExceptionBase)
					{
						throw;
					}
					catch(Exception ex)
					{
						throw new PELVOVANInternalErrorException($"Couldn't synchronize {reportingGroup2} to datasite '{destinationSite.SiteName}'", ex, true);
					}
				}, $"ReportingGroup #{reportingGroup.Id}");
			
			}
		}

		/// <summary>
		/// Same flow as pullReportingGroupAndAllInvolvedFiles, but it selects lexicon files instead
		/// of language model files.
		/// </summary>
		private void pullLexicoAndAllInvolvedFiles(PELVOVANDataSite sourceSite, PELVOVANDataSite destinationSite, long reportingGroupId)
		{
			var transactionName = string.Format("PullLexicoAndFiles-{0}", reportingGroupId);
			
			using(var sourceConnection = sourceSite.CreateConnection(transactionName))
			using(var destinationConnection = destinationSite.CreateConnection(transactionName))
			{
				var reportingGroup = sourceSite.ReportingGroupAdapter.GetObject(reportingGroupId);
				var reportingGroup2 = destinationSite.ReportingGroupAdapter.GetObject(reportingGroupId);
				
				var configuration = new SapiConfiguration(this.ClientSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(null, reportingGroup, null), null, SpeechEngineUsage.Recognition, null);

				//
				// Update reporting group in database
				//
				
				reportingGroup2.ReportingGroupAdaptationChars = reportingGroup.ReportingGroupAdaptationChars;
				reportingGroup2.AddedUnknownWordCount = reportingGroup.AddedUnknownWordCount;
				
				this.syncFileOfConfig(FilePropertyFlags.PelvovanLexiconFile, sourceSite, destinationSite, configuration, () =>
				{
					try
					{
						destinationSite.ReportingGroupAdapter.UpdateObject(reportingGroup2);
					}
					catch(PELVOVANExceptionBase)
					{
						throw;
					}
					catch(Exception ex)
					{
						throw new PELVOVANInternalErrorException($"Couldn't synchronize {reportingGroup2} to datasite '{destinationSite.SiteName}'", ex, true);
					}
				}, $"ReportingGroup lexicon #{reportingGroup.Id}");
			
			}
		}
		
		/// <summary>
		/// Collects every installer file of the configuration that carries the flag into one file
		/// set. It attaches syncFunction as the set's action and synchronizes the set from source
		/// to destination. Returns false, after a warning, when the synchronization throws, and
		/// true otherwise.
		/// </summary>
		private bool syncFileOfConfig(FilePropertyFlags flag, PELVOVANDataSite sourceSite, PELVOVANDataSite destinationSite, SapiConfiguration configuration, Action syncFunction, string name = default)
		{
			// Call sites can define an action
			var transactionName = (!String.IsNullOrWhiteSpace(name) ? name : $"config-file-sync-{flag}");
			
			var fileSet = new FileSet(transactionName, true);
			// The action always reports success. A failure inside syncFunction can only surface as
			// an exception.
			fileSet.Action = () =>
			{
				syncFunction();
				return true;
			};

			using (PELVOVANDataSite.IDatabaseConnection destinationConnection = destinationSite.CreateConnection(transactionName))
			using (PELVOVANDataSite.IDatabaseConnection sourceConnection = sourceSite.CreateConnection(transactionName))
			{
				foreach(var configurationFile in configuration.InstallerDictionary.Values)
				{
					if(configurationFile.HasFlag(flag))
					{					
						// A user file is marked for deletion when it exists on the destination but
						// no longer exists on the source.
						bool needsDelete = !sourceSite.FileExists(configurationFile.DatabasePath) && destinationSite.FileExists(configurationFile.DatabasePath) && configurationFile.HasFlag(FilePropertyFlags.PelvovanUserFile);
						
						fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo()
						{
							SourceServerPath = configurationFile.DatabasePath,
							DestinationServerPath = configurationFile.DatabasePath,
							FileDescription = this.getFileDescription(configurationFile, configuration),
							IsOptionalForPull = configurationFile.IsOptional,
							NeedsDelete = needsDelete
						});
					}
				}

				try
				{
					sourceSite.SynchronizeFileSet(ref fileSet, destinationSite);
				}
				catch(Exception ex)
				{
					var message = $"Error when synchronizing {destinationSite}<-{sourceSite}: Config '{configuration}', flag: '{flag}'";
					PELVOVANContainer.CurrentLog.Warn(message, ex);				
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Returns true when the site has the group and every required language model file of its
		/// configuration exists there. Optional files are skipped, and any exception returns false.
		/// </summary>
		private bool syncRGroupIsPossible(PELVOVANDataSite dataSite, ReportingGroup rGroup)
		{
			try
			{
				var connectionDescrption = string.Format("{0}.syncRGroupIsPossible({1}, {2})", dataSite.SiteName, rGroup.Id, rGroup.Language);
				using(PELVOVANDataSite.IDatabaseConnection databaseConnection = dataSite.CreateConnection(connectionDescrption))
				{
					ReportingGroup reportingGroup = dataSite.ReportingGroupAdapter.GetObject(rGroup.Id);
					if(reportingGroup == null)
						return false;

					//
					// Check required source files
					//

					SapiConfiguration config = new SapiConfiguration(dataSite, System.Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(null, reportingGroup, null), null, SpeechEngineUsage.Recognition, null);
					foreach(var rgSpecFile in config.Files)
					{
						if(rgSpecFile.HasFlag(FilePropertyFlags.PelvovanLanguageModelFile))
						{
							if(rgSpecFile.IsOptional == true)
								continue;

							var sapiFile = config.GetSourceFile(rgSpecFile);
							if(!dataSite.FileExists(sapiFile.DatabasePath))
								return false;
						}
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		// Members
		private readonly IDictionary<uint, object> results;
		/// <summary>
		/// The next id to hand out. Any value at or above it is reported as Unknown by WaitJob.
		/// </summary>
		private uint resultId;
		private PELVOVANDataSite serverSite;
		private PELVOVANDataSite clientSite;
	}
}
