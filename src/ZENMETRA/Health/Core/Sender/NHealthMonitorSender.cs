/*
 * Delivers health snapshots to an agent over NHealthMonitorMessageClient, registering the process
 * before any data is sent and holding records back while registration is missing or a send fails.
 * NHealthMonitorAnalyzer feeds it through AddData; each record is serialized into a
 * NHealthMonitorSender_ConsumerData, which goes to the base consumer queue when registered and
 * otherwise to tempQueue, written to a .log file under logPath first when durability is on. A
 * ten-second timer trims tempQueue to TempQueueSize and moves it back into the base queue once
 * registered, and an agent disconnect clears the registration flag so the next send re-registers.
 * On start, .log files left by processes that are no longer running are re-stamped with this
 * process's registration ID and loaded into tempQueue.
 */
#region Using Directives
using ZENMETRA.Common.Types.Patterns;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Common.Utils.Serialization;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Health.Resource;
using ZENMETRA.Health.Types.Process;
using ZENMETRA.Monitoring.Process.Scheduler;
using ZENMETRA.Monitoring.Types;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
#endregion

namespace ZENMETRA.Health.Core.Sender
{
    /// <summary>
    /// One outgoing record: Data is the serialized ProcessHealthData text, RefHandle the path
    /// PersistFile returned for its on-disk copy, or null when it has none.
    /// </summary>
    internal class NHealthMonitorSender_ConsumerData
    {
        public object RefHandle { get; set; }
        public string Data { get; set; }
    }

    internal class NHealthMonitorSender_ConsumerItem : NConsumerItem<NHealthMonitorSender_ConsumerData>
    {
    }

    internal class NHealthMonitorSender : NConsumer<NHealthMonitorSender_ConsumerItem, NHealthMonitorSender_ConsumerData>
    {
        #region Private Fields
        /// <summary>
        /// Guards fIsRegistered, which the worker, the timer thread, callers of AddData and the
        /// disconnect handler all reach through Registered.
        /// </summary>
        ReaderWriterLockSlim RegisterLocker = new ReaderWriterLockSlim();
        bool fIsRegistered = false;
        BlockingCollection<NHealthMonitorSender_ConsumerItem> queue = new BlockingCollection<NHealthMonitorSender_ConsumerItem>();

        NHealthMonitorMessageClient pipeClient = null;
        INHealthProvider fProvider = null;
        /// <summary>
        /// Built once by TrySendRegistration and reused afterwards; its ID stamps every outgoing
        /// record, including recovered log files.
        /// </summary>
        ProcessHealthRegistration registrationData = null;

        /// <summary>
        /// Records waiting for registration or a working pipe; drained by OnTempQueueTimedEvent.
        /// </summary>
        ConcurrentQueue<NHealthMonitorSender_ConsumerData> tempQueue = null;
        System.Timers.Timer tempQueueTimer = null;

        string logPath = String.Empty;
        object persistLocker = new object();
        /// <summary>
        /// Set only by ValidateProviderLogPath, and true only when the base directory is writable,
        /// the provider asks for durability and the log directory exists or could be made.
        /// </summary>
        bool durableAccessAllowed;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor creates new instance of the status storage
        /// with provided status provider.
        /// </summary>
        /// <param name="provider">Status provider used to initialize internal state.</param>
        public NHealthMonitorSender(INHealthProvider provider)
            : base()
        {
            if (provider.NotAssigned())
                throw new ArgumentNullException("provider");

            fProvider = provider;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Decides where log files live and whether they may be written. logPath stays empty when
        /// the base directory is not writable, and is set but not created when the provider is not
        /// durable.
        /// </summary>
        private void ValidateProviderLogPath()
        {
            durableAccessAllowed = false;

            string baseDir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

            if (!FileSystemExtensions.CreateWriteAllowedOnDir(baseDir))
            {
                NTrace.Instance().Error(HealthResources.DurabilityIsTurnedOff.Translate(baseDir));
                return;
            }

            logPath = Path.Combine(baseDir, fProvider.HealthLogPath);

            if (!fProvider.Durable)
                return;

            try
            {
                if (!Directory.Exists(logPath))
                    Directory.CreateDirectory(logPath);

                durableAccessAllowed = true;
            }
            catch (Exception ex)
            {
                // A directory present despite the failure makes the method return with durability
                // still off; otherwise the error is logged and rethrown, failing BeforeStart.
                if (Directory.Exists(logPath))
                    return;

                NTrace.Instance().Error(HealthResources.ErrorCreatingDirectory.Translate(logPath), ex);
                throw;
            }
        }

        /// <summary>
        /// The provider setting alone is not enough: durableAccessAllowed records whether
        /// ValidateProviderLogPath found the directory usable.
        /// </summary>
        private bool IsDurable()
        {
            return fProvider.Assigned() && fProvider.Durable && durableAccessAllowed;
        }


        /// <summary>
        /// refHandle is the path string PersistFile returned; a file already gone is not an error.
        /// </summary>
        private void RemoveFile(object refHandle)
        {
            var filePath = Convert.ToString(refHandle);

            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Returns the full path of the written file, which callers keep as RefHandle. Example:
        /// ticks 100 and process 42 give 100_42.log, or 101_42.log if that name exists.
        /// </summary>
        private string PersistFile(string newData)
        {
            // logPath/timestampticks_processid.log - For example
            var ticks = DateTimeOffset.Now.Ticks;
            string reference;

            // A name already taken within the same clock tick moves on to the next tick, so no
            // record overwrites another; the lock keeps two threads from taking one free name.
            lock (persistLocker)
            {
                do
                {
                    var fileName = String.Concat((ticks++).ToString(), "_", Process.GetCurrentProcess().Id, ".log");

                    reference = Path.Combine(logPath, fileName);
                }
                while (File.Exists(reference));

                File.WriteAllText(reference, newData);
            }

            return reference;
        }

        private string[] ReadLogFileNames()
        {
            try
            {
                return Directory.GetFiles(logPath, "*.log", SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                // With durability off, or turned off because the base directory is not writable,
                // an unreadable directory just means no leftover files.
                if (IsDurable())
                    throw new Exception(HealthResources.ErrorReadingLogFilesFromPath.Translate(logPath).Value, ex);

                return new string[] { };
            }
        }

        /// <summary>
        /// Recovers records from earlier runs: only names of the form ticks_pid whose pid is a
        /// number and whose process no longer runs are taken, so files of this process, which is
        /// running, are skipped.
        /// </summary>
        private void ReadAllLogFiles()
        {
            ReadLogFileNames().ToList()
                              .ForEach(f =>
                              {
                                  var fileName = Path.GetFileNameWithoutExtension(f);

                                  var splitted = fileName.Split('_');

                                  if (splitted.Count() != 2)
                                      return;

                                  int targetProcId = 0;

                                  if (!int.TryParse(splitted[1], out targetProcId))
                                      return;

                                  if (targetProcId.ProcessIsRunning()) // cannot process because it may be written at this time
                                      return;

                                  try
                                  {
                                      // The file is opened with FileShare.None, so one that
                                      // another reader already holds fails to open and is logged
                                      // and skipped.
                                      using (var fileStream = File.Open(f, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                                      using (var reader = new StreamReader(fileStream))
                                      {
                                          try
                                          {
                                              var fileData = reader.ReadToEnd();

                                              if (fileData.NotAssigned())
                                                  return;

                                              var healthData = NSerializer.JSONSimple.Deserialize<ProcessHealthData>(fileData);

                                              // The old registration ID is replaced with the
                                              // current one before requeueing; when durable a
                                              // fresh copy is written under this process's id, so
                                              // the record survives if this run ends before it is
                                              // sent.
                                              healthData.RegID = registrationData.ID;

                                              fileData = NSerializer.JSONSimple.Serialize<ProcessHealthData>(healthData);

                                              var refHandle = (IsDurable()) ? PersistFile(fileData) : null;

                                              tempQueue.Enqueue(new NHealthMonitorSender_ConsumerData { RefHandle = refHandle, Data = fileData });

                                              // Emptying the file before closing means the record
                                              // does not stay on disk even if the delete below
                                              // fails.
                                              fileStream.SetLength(0);
                                              fileStream.Close();
                                          }
                                          finally
                                          {
                                              if (File.Exists(f))
                                                  File.Delete(f);
                                          }
                                      }
                                  }
                                  catch (Exception x)
                                  {
                                      NTrace.Instance().Error(x);
                                  }
                              });
        }

        /// <summary>
        /// Serializes the snapshot with the current registration ID. When unregistered the record
        /// goes to tempQueue, persisted first if durable; when registered it enters the base queue
        /// with no file, and is persisted only if ItemActionExecute later fails to send it.
        /// </summary>
        private void TrySendDataOrPersist(NInfoItem newData)
        {
            var healthMsg = new ProcessHealthData { RegID = registrationData.ID, Data = newData };

            var healthData = NSerializer.JSONLight.Serialize<ProcessHealthData>(healthMsg);

            var tmpData = new NHealthMonitorSender_ConsumerData { RefHandle = null, Data = healthData };

            if (!Registered)
            {
                NTrace.Instance().Error(HealthResources.ProcessNotRegisteredQueueingData.Translate(Process.GetCurrentProcess().Id));

                object refHandle = null;
                if (IsDurable())
                    refHandle = PersistFile(healthData);

                tmpData.RefHandle = refHandle;
                tempQueue.Enqueue(tmpData);

                return;
            }

            base.QueueData(tmpData);
        }
        #endregion

        #region Properties
        private bool Registered
        {
            get
            {
                try
                {
                    RegisterLocker.EnterReadLock();
                    return fIsRegistered;
                }
                finally
                {
                    RegisterLocker.ExitReadLock();
                }
            }

            set
            {
                try
                {
                    RegisterLocker.EnterWriteLock();
                    fIsRegistered = value;
                }
                finally
                {
                    // Exits only if the lock was acquired, so a failing EnterWriteLock does not
                    // turn into a second exception here.
                    if (RegisterLocker.IsWriteLockHeld)
                        RegisterLocker.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Does nothing until the pipe client has started. The registration message is built from
        /// the provider once; Registered then mirrors whether this send succeeded, so a failed send
        /// leaves the process unregistered.
        /// </summary>
        private void TrySendRegistration()
        {
            if (pipeClient.NotAssigned() || !pipeClient.IsStarted())
                return;

            var processInfoProvider = fProvider.InfoProviderInstance();

            if (registrationData.NotAssigned())
            {
                registrationData = new ProcessHealthRegistration()
                {
                    Tenant = fProvider.Tenant,

                    MachineDomain = processInfoProvider.MachineDomainName,
                    MachineName = processInfoProvider.MachineName,

                    ProcessID = processInfoProvider.ProcessID,
                    ProcessIdentityName = processInfoProvider.ProcessIdentityName,
                    ProcessType = processInfoProvider.ProcessType,
                    ProcessName = processInfoProvider.ProcessName,

                    AppID = fProvider.SecurityID,
                    AppName = fProvider.AppName,
                    AppDescription = fProvider.AppDescription,
                    PullIntervalSecs = fProvider.PullIntervalSecs,
                    AvgValueCollectionSize = fProvider.AvgValueCollectionSize,
                    TempQueueSize = fProvider.TempQueueSize,

                    AppAsmVersions = fProvider.AppAsmVersions.IsNullOrEmpty() ? null : fProvider.AppAsmVersions.ToList(),
                    CoreAsmFileVersions = fProvider.CoreAsmVersions.IsNullOrEmpty() ? null : fProvider.CoreAsmVersions.ToList(),
                    LogDateTime = DateTimeOffset.Now,

                    ExternalProcessObservation = fProvider.ExternalProcessObservation,
                    ExternalObservationUserKeys = fProvider.ExternalObservationUserKeys
                };
            }

            var registrationString = NSerializer.JSONSimple.Serialize<ProcessHealthRegistration>(registrationData);

            Registered = pipeClient.SendMessage(registrationString);
        }

        /// <summary>
        /// The timer ticks every 10 seconds and repeats; it starts only after leftover files have
        /// been read into tempQueue, so the first drain includes them.
        /// </summary>
        private void CreateAndInitTempQueue()
        {
            tempQueue = new ConcurrentQueue<NHealthMonitorSender_ConsumerData>();

            tempQueueTimer = new System.Timers.Timer(interval: TimeSpan.FromSeconds(10).TotalMilliseconds)
            {
                AutoReset = true,
                Enabled = false
            };

            tempQueueTimer.Elapsed += OnTempQueueTimedEvent;
            ReadAllLogFiles(); //No need for synchronization because we are still starting the queue
            tempQueueTimer.Start();
        }

        private void StopTempQueue()
        {
            if (tempQueueTimer.Assigned())
            {
                tempQueueTimer.Stop();
            }
        }

        /// <summary>
        /// Stopping and starting the timer around the flag change begins a fresh 10-second
        /// interval; until registration succeeds again the timer handler returns without draining.
        /// </summary>
        private void ResetRegistration()
        {
            try
            {
                StopTempQueue();
                Registered = false;
            }
            finally
            {
                // A disconnect can come before CreateAndInitTempQueue has made the timer, which
                // then starts it itself.
                if (tempQueueTimer.Assigned())
                    tempQueueTimer.Start();
            }
        }

        /// <summary>
        /// Runs on the pipe client's AgentDisconnected event, subscribed in BeforeStart.
        /// </summary>
        private void pipeClient_AgentDisconnected()
        {
            ResetRegistration();
        }
        #endregion

        #region Protected Methods override
        /// <summary>
        /// Stops the timer first so tempQueue no longer feeds the base queue while it shuts down.
        /// </summary>
        protected override void BeforeStoppingQueue()
        {
            NTrace.Instance().Info(HealthResources.StoppingStatusSender.Translate());
            StopTempQueue();
        }

        protected override void AfterStopQueuing()
        {
            // Unsubscribing before Stop keeps any disconnect raised while stopping from reaching
            // ResetRegistration, which would start the timer again.
            if (pipeClient.IsStarted())
            {
                pipeClient.AgentDisconnected -= pipeClient_AgentDisconnected;
                pipeClient.Stop();
            }

            NTrace.Instance().Info(HealthResources.StatusSenderStopped.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));
        }

        protected override Lazy<string> SuccessfullyClosedTasksMsg()
        {
            return HealthResources.SuccessfullyClosedTaskStatSender.Translate();
        }

        protected override Lazy<string> UnknownExOccuredClosingTasksMsg()
        {
            return HealthResources.UnknownErrWhileClosingTasksStatSender.Translate();
        }

        protected override int NumberOfWorkers()
        {
            return 1;
        }

        /// <summary>
        /// ValidateProviderLogPath runs first because PersistFile and ReadAllLogFiles need logPath
        /// and the durability flag. The disconnect handler is attached before Start, so any
        /// disconnect from then on resets registration.
        /// </summary>
        protected override void BeforeStart()
        {
            NTrace.Instance().Info(HealthResources.StartingStatusSender.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));

            ValidateProviderLogPath();

            pipeClient = new NHealthMonitorMessageClient();
            pipeClient.AgentDisconnected += pipeClient_AgentDisconnected;
            pipeClient.Start();

            // Registration comes before CreateAndInitTempQueue because ReadAllLogFiles stamps each
            // leftover record with registrationData.ID. A failure here stops the pipe client again,
            // since Stop and Dispose do nothing for a sender whose start failed.
            try
            {
                TrySendRegistration();
                CreateAndInitTempQueue();
            }
            catch
            {
                pipeClient.AgentDisconnected -= pipeClient_AgentDisconnected;
                pipeClient.Stop();
                throw;
            }
        }

        protected override void AfterStart()
        {
            NTrace.Instance().Info(HealthResources.StatusSenderStarted.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));
        }

        public bool IsRegistered()
        {
            return Registered;
        }

        /// <summary>
        /// Public retry hook: sends registration only when the process is not yet registered.
        /// </summary>
        public void DoRegister()
        {
            if (!Registered)
                TrySendRegistration();
        }

        /// <summary>
        /// Entry point for NHealthMonitorAnalyzer. Registering first lets the record go straight to
        /// the base queue instead of tempQueue.
        /// </summary>
        public void AddData(NInfoItem newData)
        {
            if (!Registered)
                TrySendRegistration();

            TrySendDataOrPersist(newData);
        }

        protected override TaskScheduler GetTaskScheduler()
        {
            return new NProcessMonitorScheduler() { Priority = fProvider.ExecutionPriority };
        }

        /// <summary>
        /// Gives true once BeforeStart has created the pipe client.
        /// </summary>
        protected override bool CanEnterItemAction(NHealthMonitorSender_ConsumerData data)
        {
            return pipeClient.Assigned();
        }

        protected override void ItemActionExecute(NHealthMonitorSender_ConsumerData data)
        {
            try
            {
                if (!Registered)
                    TrySendRegistration();

                // On failure the record is persisted only if it has no file yet, so a record
                // retried several times keeps one file, then waits in tempQueue; on success its
                // file, if any, is removed.
                if (!Registered || !pipeClient.SendMessage(data.Data))
                {
                    if (data.RefHandle.NotAssigned()
                         && IsDurable())
                    {
                        data.RefHandle = PersistFile(data.Data);
                    }

                    tempQueue.Enqueue(data);
                }
                else if (data.RefHandle.Assigned())
                {
                    RemoveFile(data.RefHandle);
                }
            }
            catch (Exception ex)
            {
                // Thread aborts pass silently; other errors are logged.
                if (!ex.ActualExceptionIs<ThreadAbortException>())
                    NTrace.Instance().Error(ex);
            }
        }

        /// <summary>
        /// Does nothing while unregistered, so records stay in tempQueue.
        /// </summary>
        private void OnTempQueueTimedEvent(object sender, ElapsedEventArgs e)
        {
            if (!Registered)
                return;

            NHealthMonitorSender_ConsumerData tmpData = null;

            // Drops the oldest records until at most TempQueueSize remain: with 15 queued and a
            // size of 10, the first 5 are discarded.
            while (tempQueue.Count > fProvider.TempQueueSize)
                tempQueue.TryDequeue(out tmpData);

            // Moves the rest into the base queue, where ItemActionExecute sends them or puts them
            // back here.
            while (tempQueue.Count > 0)
            {
                if (tempQueue.TryDequeue(out tmpData))
                    base.QueueData(tmpData);
            }
        }
        #endregion
    }
}
