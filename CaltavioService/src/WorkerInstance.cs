namespace Caltavio.Service
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Threading;
    using Caltavio.BusinessLogic;
    using Caltavio.Profile;

    #endregion

    /// <summary>
    /// The WorkerInstance starts a group of WorkerThreads and handles
    /// starting, stopping, pausing and resuming of the threads.
    /// </summary>
    public class WorkerInstance : IDisposable
    {
        /// <remark>Running</remark>
        private bool workerRunning;

        /// <remark>Paused</remark>
        private bool workerPaused;

        /// <remark>Service Description</remark>
        private string serviceDesc;

        /// <remark>Worker Description</remark>
        private string workerDesc;

        /// <remark>Name of Event Log</remark>
        private string eventLogName = "Application";

        /// <remark>Custom log name starts with the service name</remark>
        private string eventLogSource = ServiceControl.ServiceControlName;

        /// <remark>Condition for Event Log</remark>
        private bool eventLogCreated;

        /// <remark>Definition of the worker</remark>
        private WorkerFormatter workerDefinition;

        /// <remark>Collection of WorkThread</remark>
        private ArrayList threadReferences;

        /// <remark>Event Log</remark>
        private EventLog eventLog;

        /// <remark>Instance byref for common logger</remark>
        private CommonLogger CLogger;

        /// <remark>Flag for dispose object </remark>
        private bool isDisposed;

        /// <remark>Constructor for the WorkerInstance</remark>
        /// <param name="workerFormatter">A WorkerDefinition formatter</param>
        /// <exception cref="System.ArgumentException">If the number of threads is out of range</exception>
        /// <exception cref="System.ArgumentException">If no procees name is set</exception>
        public WorkerInstance(WorkerFormatter workerFormatter)
        {
            // Instanciate a ptr to the common logger class
            CLogger = CommonLogger.Instance("SyncService");

            // store the structure locally
            workerDefinition = workerFormatter;

            // set the current status
            workerDefinition.ProcessStatus =
            WorkerFormatter.SFProcessStatus.StatusStopped;
            workerRunning = false;
            workerPaused = false;

            // The thread count must be between 1 and 255. Anything else throws before any thread
            // exists.
            if (workerDefinition.NumberThreads <= 0 ||
                workerDefinition.NumberThreads > 255)
            {
                throw new ArgumentException(
                    "Must have a postive value for the number of threads");
            }

            // Only null is rejected here.
            if (workerDefinition.ProcessName == null)
            {
                throw new ArgumentException(
                    "Must have a non-null value for the process name");
            }

            // The name stands in for a missing description, so every log prefix has a worker part.
            if (workerDefinition.ProcessDesc == null)
            {
                workerDefinition.ProcessDesc = workerDefinition.ProcessName;
            }

            // Both descriptions are captured once, so later changes to ProcessDesc do not alter
            // the log prefix.
            serviceDesc = ServiceControl.ServiceControlDesc;
            workerDesc = workerDefinition.ProcessDesc;
        }

        #region IDisposable Members

        /// <summary>
        /// Free, release, or reset unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // After an explicit Dispose the finalizer is not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Object is Disposed?
        /// </summary>
        /// <returns></returns>
        public bool isObjectDisposed()
        {
            return isDisposed;
        }

        /// <summary>
        /// Dispose of the references to the other classes
        /// </summary>
        /// <param name="disposing">Managed object</param>
        public virtual void Dispose(bool disposing)
        {
            // Repeated calls, including the finalizer after an explicit Dispose, do nothing.
            if (!isDisposed)
            {
                // Stopping comes first, while the event log is still there to be written and
                // closed.
                StopService();

                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    eventLog = null;
                }

                // Release unmanaged resources. If disposing is false,
                // only the stop above and the following code are executed.
                isDisposed = true;


                // Global set to null
                WorkerInfo.doc = null;
                workerDefinition.csapi = null;
                workerDefinition.td = null;

                // Worker Dispose
                workerDefinition.Dispose(true);
            }
        }

        /// <summary>
        /// Destructor for the WorkerInstance
        /// </summary>
        ~WorkerInstance()
        {
            Dispose(false);
        }

        #endregion IDisposable Members

        /// <summary>
        /// StartService - StartService of Worker
        /// </summary>
        internal void StartService()
        {
            CLogger.info
                ("WorkerInstance.StartService() is called. "
                + workerDefinition.LinkName);

            // A second start while running only logs a warning and creates no threads.
            if (!workerRunning)
            {
                CLogger.debug
                    ("WorkerInstance.StartService(): start..."
                    + workerDefinition.LinkName);

                // set the current status
                workerRunning = true;
                // The running flag is set before any thread is created, so a concurrent
                // StopService or StopOnError can end the create and start loops early.
                workerDefinition.ProcessStatus =
                    WorkerFormatter.SFProcessStatus.StatusStarted;

                try
                {
                    CreateLogClass();

                    CLogger.debug
                        ("after CreateLogClass(). "
                        + workerDefinition.LinkName);

                    LogInformation("Process Starting - Process Name " +
                                    workerDefinition.ProcessName);

                    // Each start replaces the list from any previous run.
                    threadReferences = new ArrayList();

                    // The loop also ends early once the running flag is cleared.
                    for (int counter = 0;
                        counter < workerDefinition.NumberThreads
                        && workerRunning;
                        counter++)
                    {
                        WorkerThreadFormatter threadStartInfo;
                        threadStartInfo = new WorkerThreadFormatter();
                        threadStartInfo.ProcessName =
                            workerDefinition.ProcessName;
                        threadStartInfo.ProcessDesc =
                            workerDefinition.ProcessDesc;
                        // Thread numbers are zero-based: with three threads they are 0, 1 and 2.
                        threadStartInfo.ThreadNumber = counter;

                        // create an instance of the thread
                        LogInformation("CREATING WORKER THD DRVD FOR " +
                                        workerDefinition.linkFilePath);
                        WorkerThread workerThread =
                        new WorkerThreadDisperse(this, threadStartInfo);

                        // The list is filled in order, so inserting at counter appends.
                        threadReferences.Insert(counter, workerThread);
                    }

                    // All threads are built before any is started, and starts are spaced one
                    // second apart, so four threads take at least four seconds to start.
                    foreach (WorkerThread workerThread in threadReferences)
                    {
                        if (workerRunning)
                        {
                            workerThread.StartService();
                            Thread.Sleep(1000);
                        }
                    }

                    LogInformation("Process Started");
                }
                catch (Exception ex)
                {
                    LogError("Unable to Start Process" + ex.Message);
                    // Threads that have already been created are disposed before the caller
                    // receives an ApplicationException that carries only the original message.
                    StopService();

                    throw new ApplicationException(ex.Message);
                }
            }
            else
            {
                CLogger.warning
                    ("already running... skip this link. "
                    + workerDefinition.LinkName);
            }
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        internal void StopService()
        {
            // Does nothing when not running, so a stop that follows an earlier stop returns at
            // once. The check and the clearing are one step, so of two stops at once only one
            // runs.
            bool stopping;
            lock (this)
            {
                stopping = workerRunning;
                workerRunning = false;
            }
            if (stopping)
            {
                LogInformation("Process Stopping");

                // set the current status
                workerRunning = false;
                // The flag is cleared before the threads are disposed, so a StartService loop
                // still in progress stops creating or starting threads.
                workerDefinition.ProcessStatus =
                    WorkerFormatter.SFProcessStatus.StatusStopping;

                try
                {
                    // Force the threads to end and wait for them to stop
                    if (threadReferences != null)
                    {
                        foreach (WorkerThread workerThread in threadReferences)
                        {
                            workerThread.Dispose(true);
                        }

                        bool waitForAllThreadsToStop;

                        // Because this call is blocking we need to
                        // wait for all the threads to exit before
                        // continuing
                        do
                        {
                            waitForAllThreadsToStop = true;

                            // The wait has no time limit. It returns only once every thread
                            // reports itself disposed, checking again every ten seconds.
                            foreach (
                                WorkerThread workerThread in threadReferences)
                            {
                                if (!workerThread.isObjectDisposed())
                                {
                                    waitForAllThreadsToStop = false;
                                }
                            }

                            // wait for 10 seconds, to make sure all are gone. (Blocking)
                            if (!waitForAllThreadsToStop)
                            {
                                // If any thread is still alive on the first check, stopping takes
                                // at least ten seconds.
                                Thread.Sleep(10000);
                            }
                        }
                        while (!waitForAllThreadsToStop);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while disposing or polling is logged, and stopping goes on to
                    // close the event log.
                    LogError("Unable to Stop all Threads : " + ex.Message);
                }

                LogInformation("Process Stopped");

                // The event log is closed only after the final "Process Stopped" entry, so that
                // entry still reaches it.
                DeleteLogClass();
                CLogger.debug
                ("logclass deleted. " + workerDefinition.LinkName);

                CLogger.debug
                ("GC finalize suppressed. " + workerDefinition.LinkName);
            }
        }

        /// <summary>
        /// Stopping in response to an error as the batch execution may
        /// or may not complete in the errored thread.
        /// </summary>
        internal void StopOnError()
        {
            // Only creating or starting the thread can throw here. Exceptions raised inside
            // StopService happen on the new thread and are not caught by these handlers.
            try
            {
                // StopService waits until every worker thread is disposed, so it runs on a
                // separate thread and the worker that reports the error returns at once instead of
                // blocking through that wait.
                Thread stopErrorThread = new Thread(
                        new ThreadStart
                        (StopService)
                        );

                stopErrorThread.Start();
            }
            catch (ApplicationException na)
            {
                CLogger.info
                    (na.ToString() + " " + workerDefinition.LinkName);
            }
            catch (Exception ex)
            {
                CLogger.info
                    (ex.ToString() + " " + workerDefinition.LinkName);
            }
        }

        /// <summary>
        /// 	Pause the current Process
        /// </summary>
        internal void PauseService()
        {
            // Pausing applies only while running and not already paused, so a repeated pause is
            // ignored.
            if (!workerPaused && workerRunning)
            {
                LogInformation("Process Paused");

                foreach (WorkerThread workerThread in threadReferences)
                {
                    workerThread.PauseService();
                }

                // set the current status
                workerDefinition.ProcessStatus =
                    WorkerFormatter.SFProcessStatus.StatusPaused;

                workerPaused = true;
            }
        }

        /// <summary>
        /// Continue the current Process
        /// </summary>
        internal void ContinueService()
        {
            // Resuming applies only to a running worker that was paused.
            if (workerPaused && workerRunning)
            {
                foreach (WorkerThread workerThread in threadReferences)
                {
                    workerThread.ContinueService();
                }

                // set the current status
                workerDefinition.ProcessStatus =
                    WorkerFormatter.SFProcessStatus.StatusStarted;

                workerPaused = false;

                LogInformation("Process Resumed");
            }
        }

        /// <summary>
        ///  Set up the event log if it can be created.
        /// </summary>
        private void CreateLogClass()
        {
            try
            {
                // Checking or creating a source can fail without sufficient rights. That failure
                // is caught and leaves eventLog null, so messages then go only to CLogger.
                if (!EventLog.SourceExists(eventLogSource))
                {
                    // The flag is set before the source is created, so DeleteLogClass removes the
                    // source only when this instance registered it.
                    eventLogCreated = true;
                    EventLog.CreateEventSource(eventLogSource, eventLogName);
                }

                // Create the event source if it does not exist.
                eventLog = new EventLog();
                eventLog.Source = eventLogSource;
            }
            catch (Exception)
            {
                eventLog = null;
            }
        }

        /// <summary>
        /// Closes the log class and removes the source - only if it was
        /// created.
        /// </summary>
        private void DeleteLogClass()
        {
            try
            {
                eventLog.Close();

                if (eventLogCreated)
                {
                    EventLog.DeleteEventSource(eventLogSource);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Log an info message to event log
        /// </summary>
        /// <param name="logMessage">message to write</param>
        internal void LogInformation(string logMessage)
        {
            // For example, with "Sync", "Orders" and "Process Paused" the text is "Sync: Orders:
            // Process Paused". LinkName is appended only to the CLogger line.
            string messageString = serviceDesc + ": " +
                              workerDesc + ": " + logMessage;

            CLogger.info(messageString + " " + workerDefinition.LinkName);

            try
            {
                // Event log writes are best effort, and any failure is ignored.
                if (eventLog != null)
                {
                    eventLog.WriteEntry(messageString,
                        EventLogEntryType.Information);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Log a warning message
        /// </summary>
        /// <param name="logMessage">message to write</param>
        internal void LogWarning(string logMessage)
        {
            string messageString = serviceDesc + ": " +
                workerDesc + ": " + logMessage;

            CLogger.warning(messageString + " " + workerDefinition.LinkName);

            try
            {
                if (eventLog != null)
                {
                    eventLog.WriteEntry(
                        serviceDesc + ": " + workerDesc + ": " + logMessage,
                        EventLogEntryType.Warning
                        );
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Log errors
        /// </summary>
        /// <param name="logMessage">message to write</param>
        internal void LogError(string logMessage)
        {
            string messageString = serviceDesc + ": " +
                workerDesc + ": " + logMessage;

            // Errors reach CLogger at warning level, and only the event log entry is marked as
            // Error.
            CLogger.warning(messageString + " " + workerDefinition.LinkName);

            try
            {
                if (eventLog != null)
                {
                    eventLog.WriteEntry(
                        serviceDesc + ": " + workerDesc + ": " + logMessage,
                        EventLogEntryType.Error
                        );
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// definition of the worker
        /// </summary>
        internal WorkerFormatter WorkerInfo
        {
            get
            {
                // Callers get this instance's own definition object, so changes they make affect
                // this worker.
                return workerDefinition;
            }
        }
    }
}
