/*
 * Hosts the sync interface as a Windows service. When the service starts, a manager thread scans
 * the LinkFiles folder beside the executable for tdcsLinks_*.xml files, starts a worker for each
 * link whose process name has no live worker, and then sleeps five minutes before scanning again.
 * The workerReferences table, keyed by process name, is shared between that thread and the stop,
 * pause and continue callbacks, which lock it while they walk its workers. Stopping disposes the
 * workers, polls until each reports disposed, and only then ends the manager thread. The installer
 * registers the service for automatic start under LocalSystem, and WorkerThreadException tells a
 * worker whether an error should stop it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.IO;
using System.Threading;
using System.ServiceProcess;

using System.Xml.Serialization;
using System.Xml.XPath;
using Caltavio.BusinessLogic;
using Caltavio.Profile;

namespace Caltavio.Service
{
	/// <summary>
	/// Service Component
	/// </summary>
	public class ServiceControl : ServiceBase
	{
		/// <summary>
		/// Manager thread created in OnStart. It runs ScanLinkDir until OnStop clears scanRunning
		/// and interrupts it.
		/// </summary>
		private Thread mgrThread;
        /// <summary>
        /// Loop flag of the manager thread. ScanLinkDir sets it on entry and OnStop clears it. It
        /// is checked again before each step of a scan, so a stop request cuts the current scan
        /// short.
        /// </summary>
        private bool scanRunning;
        /// <summary>
        /// Set by OnPause and cleared by OnContinue. The manager thread reads it only at the start
        /// of each scan pass.
        /// </summary>
        private bool scanPaused;
        /// <summary>
        /// Per-instance number taken from the static counter, so the first instance is 1. It
        /// appears only in the OnStart log line, where it tells instances apart.
        /// </summary>
        private int objectIndex = 0;
        private static int objectCounter = 0;
        private CommonLogger CLogger;

        /// <summary>
        /// Maps a worker's process name to its WorkerInstance, so there is at most one entry per
        /// name. Code that adds entries or walks the values locks this table itself.
        /// </summary>
        private Hashtable workerReferences = new System.Collections.Hashtable();
        private Hashtable xmlprofiles      = new System.Collections.Hashtable();
		
		/// <summary>
		/// The installer registers the service under this same value, so the runtime ServiceName
		/// matches the installed service.
		/// </summary>
		public static readonly string		ServiceControlName = "RepositorySyncService";
		public static readonly string		ServiceControlDesc = "IBM Rational Change for HP Quality Center Interface Service";
		
         /// <summary>
         /// Process entry point. ServiceBase.Run blocks while the service control manager calls the
         /// On* handlers below.
         /// </summary>
         public static void Main() 
        {
            ServiceControl sc = new ServiceControl();
            ServiceBase.Run(sc);
        }

		// Variables Pre Construction
		
		public string serviceName	= ServiceControlName;
		public string serviceDesc	= ServiceControlDesc;
		
		// Perfmon Defines
        public static readonly string PerformanceCategory = "IBM Rational Change for HP Quality Center Interface";
        public static readonly string PerformanceCounterMsgTot = "Messages/Total";
        public static readonly string PerformanceCounterMsgSec = "Messages/Second";
        /// <summary>
        /// Instance name that every WorkerThread uses for its service-wide counters. Per-worker and
        /// per-thread instances use other names.
        /// </summary>
        public static readonly string PerformanceCounterTotal = "_Total";
		
		public string perfCounterCatName = PerformanceCategory;
        public string perfCounterSecName = PerformanceCounterMsgSec;
        public string perfCounterTotName = PerformanceCounterMsgTot;
		
		// Construction
		public ServiceControl()
		{
            // WorkerThread asks CommonLogger for the same "SyncService" name.
            this.CLogger = CommonLogger.Instance("SyncService");
            // Not synchronized; only Main creates an instance in the code shown.
            objectCounter++;
            objectIndex = objectCounter;

			// This call is required by the Designer.
			InitializeComponent();

            // Without this, the service control manager never calls OnPause or OnContinue.
            CanPauseAndContinue = true;
            CanStop = true;
			// ServiceName must be set before ServiceBase.Run is called.
			ServiceName = serviceName;
			AutoLog = true;

			// Initialize the Event Log Objects
			if (!System.Diagnostics.EventLog.SourceExists("IBM Rational Change for HP Quality Center Interface"))
			{
                // Runs only when the source is missing. If creating it throws, the constructor
                // throws and Main never reaches ServiceBase.Run.
                System.Diagnostics.EventLog.CreateEventSource("IBM Rational Change for HP Quality Center Interface","IBM Rational Change for HP Quality Center Interface");
			}

            scanRunning = false;
            scanPaused = false;
		}
		
		//
		// Service Override Methods
		//
		
		// On Start Handler
		//! Start Service
		/*!
			When the Service is started, Start will be called to start it's functionality
		*/
		[DebuggerStepThrough]
		protected override void OnStart( string[] args )
		{
            // objectIndex identifies which instance handled the start in the log.
            this.CLogger.info("ServiceControl.OnStart(" + this.objectIndex + "):" );

			LogInformation( " IBM Rational Change for HP Quality Center Interface Service to Start" );	
			
			try 
			{
                // A new thread replaces any earlier one regardless of the outcome of this check.
                this.CLogger.debug((this.mgrThread == null) ? "mgrThread is null" : "mgrThread is not null");
                    // Launch the Chron
                    this.mgrThread = new Thread(new ThreadStart(ScanLinkDir));
					
                    this.mgrThread.Name = "mgrThread";
                    
                    // OnStart returns right after the thread starts. The service reports started
                    // before any link file is read.
                    this.mgrThread.Start();
			}
            catch( ApplicationException e )
            {
                // On failure the thread is not running and the "Started" message below is not
                // written. The service stays in the started state with no scanning.
                this.LogError("Could not start IBM Rational Change for HP Quality Center Interface Sync Service. " + e.ToString());
                return;
            }
            catch( Exception e )
            {
                this.LogError( e.Message );
                return;
            }

            this.LogInformation("IBM Rational Change for HP Quality Center Interface Sync Service Started");
            this.CLogger.info("ServiceControl.OnStart() returned");
        }//onstart()

        /// <summary>
        /// Body of the manager thread. Each pass waits out a pause, lists the link files, starts
        /// workers for names not already alive, logs the table and sleeps five minutes. If
        /// scanRunning is already true on entry, the method only writes the termination log line,
        /// so a second thread on the same instance exits at once.
        /// </summary>
        private void ScanLinkDir()	// The running thread
        {
            if (this.scanRunning == false)
            {
                // Set running flag to true
                this.scanRunning = true;
                while (this.scanRunning == true)
                {
                    this.CLogger.info("start to scan link dir");
                    try
                    {
                        // Polls once a second until OnContinue clears the flag. An interrupt from
                        // OnStop during this wait is caught below, and the check that follows then
                        // sees scanRunning false.
                        if (scanPaused)		// Check Pool
                        {
                            CLogger.debug("paused");
                            Thread.Sleep(1000);
                            while (scanPaused)
                            {
                                Thread.Sleep(1000);
                            }
                            this.CLogger.debug("continue");
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        this.CLogger.info("wake up by ThreadInterruptedException");
                    }
                    catch (ThreadAbortException)
                    {
                        this.CLogger.info("wake up by ThreadAbortException");
                    }
                    catch (Exception exp)
                    {
                        this.CLogger.info("wake up by some exception: " + exp.ToString());
                    }

                    if (this.scanRunning == true) // Double Check the Status Variable before proceed
                    {
                        // Get List of Link Files
                        ArrayList linkFileList = new ArrayList();
                        // Built from the executable's folder, not the current directory. The
                        // service's current directory need not be the install folder. For a
                        // startup folder X this gives X\LinkFiles.
                        string repositorySyncLinkDir = System.Windows.Forms.Application.StartupPath
                                                             + System.IO.Path.DirectorySeparatorChar + "LinkFiles";

                        if (!Directory.Exists(repositorySyncLinkDir))
                        {
                            this.CLogger.info("link dir NOT exist: " + repositorySyncLinkDir);
                        }
                        else
                        {
                            this.CLogger.info("link dir exist: " + repositorySyncLinkDir);
                            DirectoryInfo repositorySyncLinkDirInfo = new DirectoryInfo(repositorySyncLinkDir);
                            
                            // The name check keeps only files whose name begins with tdcsLinks_,
                            // so tdcsLinks_A.xml is kept and other.xml is skipped. A missing
                            // folder leaves the list empty, and the pass goes straight to the
                            // five-minute sleep.
                            FileInfo[] files = repositorySyncLinkDirInfo.GetFiles("*.xml");
                            foreach (FileInfo fi in files)
                            {
                                string fileName = fi.Name;//without path
                                if (fileName.StartsWith("tdcsLinks_") && fileName.EndsWith(".xml"))
                                {
                                    this.CLogger.info("link file found: " + fi.FullName);

                                    
                                    linkFileList.Add(fi.FullName);
                                }
                            }
                        }//if (!Directory.Exists(repositorySyncLinkDir)) ... else ...


                        if (this.scanRunning == true) // Double Check the Status Variable before proceed
                        {
                            try
                            {

                                // For every link file, Create an WorkerFormatter and an Process instance
                                foreach( string link in linkFileList )
								{
                                    // Checked before each link so a stop request ends the pass
                                    // between links.
                                    if (this.scanRunning == false)
                                    {
                                        break;
                                    }
                                    this.CLogger.debug("Constructing WorkerFormatter object for " + link + " ...");
                                    // A WorkerFormatter is built for every link on every pass,
                                    // even when that worker is already running. If AddProcess
                                    // skips it, the formatter is disposed in the else branch
                                    // below.
                                    WorkerFormatter workerFormatter = new WorkerFormatter(link, this.CLogger);
                                    this.CLogger.debug("New workerformatter object constructed.");
									WorkerInstance workerInstance;
									// Lock needed because OnStop, OnPause and OnContinue walk the
									// same table from the service control thread.
									lock (this.workerReferences)
									{
										workerInstance = this.AddProcess( workerFormatter );
									}
									if( workerInstance != null )
									{
                                        this.CLogger.debug("Successfully add WorkerFormatter object");
                                        try
                                        {
                                            // An ApplicationException affects only this link.
                                            // Other exceptions reach the outer catch below.
                                            workerInstance.StartService();
                                        }
                                        catch (ApplicationException e)
                                        {
                                            // Only this link failed, for example on a malformed
                                            // link file; the next scan tries it again.
                                            LogError("Service Start Failed: " + link + ": " + e.Message);
                                        }
                                        // Spaces worker starts six seconds apart when there is
                                        // more than one link file. The wait follows every worker
                                        // that starts, the last one included, so three new links
                                        // add 18 seconds to the pass. A skipped link adds no wait.
                                        if (linkFileList.Count > 1)
                                        {
                                            Thread.Sleep(6000);
                                        }
										
									}
                                    else
                                    {
                                        this.CLogger.debug("New Object is not created");
                                        // The formatter was not handed to a WorkerInstance, so it
                                        // is released here.
                                        workerFormatter.Dispose(true);
                                        workerFormatter = null;
                                        GC.Collect();
                                    }
								}
                                // Diagnostic listing of the table, enumerated without the lock.
                                IDictionaryEnumerator iDicEnumWR = workerReferences.GetEnumerator();
                                while (iDicEnumWR.MoveNext())
                                {
                                    WorkerInstance listedWorker = (WorkerInstance)iDicEnumWR.Value;
                                    this.CLogger.debug("workerReferences[" + iDicEnumWR.Key + "].WorkerInfo.ProcessName = " + listedWorker.WorkerInfo.ProcessName + " is at " + listedWorker.WorkerInfo.linkFilePath); 
                                }
                            }
                            catch (ThreadInterruptedException)
                            {
                                this.CLogger.info("wake up by ThreadInterruptedException");
                            }
                            catch (ThreadAbortException)
                            {
                                this.CLogger.info("wake up by ThreadAbortException");
                            }
                            catch (Exception e)
                            {
                                // Any other exception empties the table and returns, which ends
                                // the manager thread. No further scans happen until the service is
                                // restarted, and the "Thread terminated" line is not written.
                                LogError("Service Start Failed: " + e.Message);
                                workerReferences.Clear();
                                return;
                            }
                            if (this.scanRunning == true)
                            {
                                try
                                {
                                    this.CLogger.info("mgrThread go to sleep");
                                    // OnStop's Interrupt ends this sleep early. The loop condition
                                    // then sees scanRunning false.
                                    Thread.Sleep(300000); // 5 minutes.
                                    this.CLogger.info("mgrThread wake up normally");
                                }
                                catch (ThreadInterruptedException)
                                {
                                    this.CLogger.info("wake up by ThreadInterruptedException");
                                }
                                catch (ThreadAbortException)
                                {
                                    this.CLogger.info("wake up by ThreadAbortException");
                                }
                                catch (Exception exp)
                                {
                                    this.CLogger.info("wake up by some exception: " + exp.ToString());
                                }
                            }//if (this.scanRunning == true)
                        }//if (this.scanRunning == true) // Double Check the Status Variable before proceed
                    }//if (this.scanRunning == true) // Double Check the Status Variable before proceed
                }

                try
                {
                    // If OnStop's Interrupt arrived while this thread was not blocked, it is
                    // delivered at this sleep and caught here instead of escaping.
                    this.CLogger.debug("Go to sleep to catch interrupt.");
                    Thread.Sleep(1000);
                    this.CLogger.debug("No interrupt trapped.");
                }

                catch (ThreadInterruptedException)
                {
                    this.CLogger.debug("mgrThread wake up by ThreadInterruptedException");
                }
                catch (Exception e)
                {
                    this.CLogger.error("Before mgrThread terminated... " + e.ToString());
                }
            }

            this.CLogger.info("Thread terminated");
        }

		/// <summary>
		/// The caller must hold the lock on workerReferences. Returns null when a worker with the
		/// same process name is still alive. A dead entry is replaced. For example, if P1 is alive
		/// the call returns null. If P1's WorkerInfo.isAlive was cleared when its worker thread
		/// stopped, a new instance takes its place.
		/// </summary>
		private WorkerInstance AddProcess( WorkerFormatter Linkinfo ) 
		{
            if (this.workerReferences != null)
			{
                string processName = Linkinfo.ProcessName;
                if (this.workerReferences.ContainsKey(processName))
				{
					WorkerInstance workerReference;
                    workerReference = (WorkerInstance)(this.workerReferences[processName]);
                    if (workerReference.WorkerInfo.isAlive)
                    {
                        this.CLogger.debug("Skip " + processName);
                        return null;
                    }
                    else
                    {
                        this.CLogger.debug("remove dead " + processName);
                        this.workerReferences.Remove(processName);
                    }

				}

                // Assigning by key adds a new entry or overwrites the removed one, keeping one
                // entry per name.
                WorkerInstance workerRef = new WorkerInstance(Linkinfo);
                this.workerReferences[processName] = workerRef;
                this.CLogger.debug("Process " + processName + " added to workerReferences"); 
                return workerRef;
			}
            else
            {
                this.CLogger.warning("workerReferences is null");
            }
            return null;
		}

        //! Stop Service
		/*!
			When the Service is stopped, Stop will be called to stop it's functionality
		*/
		[DebuggerStepThrough]
		protected override void OnStop()
		{
            // Order matters here: workers are disposed first, the loop below waits until all
            // report disposed, and only then is the manager thread stopped and the table cleared.
            LogInformation("Calling stop on service");
			
			// For every workerInstance, stop the Thread and remove it from the list
            lock (this.workerReferences)
            {
                foreach (WorkerInstance workerInstance in this.workerReferences.Values)
                {
                    workerInstance.Dispose( true );
                }
            }

			// Wait for the service to completely stop
			while ( true )
			{
				// Rechecked every 10 seconds. The lock is released during the sleep so other
				// callers can use the table. An empty table counts as all stopped and leaves the
				// loop at once.
				bool allStopped = true;
				lock (this.workerReferences)
				{
					foreach ( WorkerInstance workerInstance in this.workerReferences.Values )
					{

						bool pStopped = workerInstance.isObjectDisposed();
						if ( !pStopped )
						{
							allStopped = false;
						}
					}
				}

				if ( allStopped == true )
				{
					// No Work Processes are Running anymore
					break;
				}
				else
				{
					Thread.Sleep( 10000 );
				}
			}

			LogInformation("All threads stopped now");
			
			// Stop the Chron
            try
            {
                this.CLogger.info("call Interrupt() to mgrThread...");
                // Cleared before Interrupt so the woken thread sees false and leaves its loop.
                this.scanRunning = false;

                // If mgrThread is null because OnStart failed before assigning it, the
                // NullReferenceException is caught and logged below.
                this.mgrThread.Interrupt();

                // Join has no timeout and blocks until ScanLinkDir returns.
                this.mgrThread.Join();
                this.CLogger.info("knowing mgrThread terminated");
            }
            catch (ThreadInterruptedException e)
            {
                LogError("Thread interrupted : " + e.Message);
            }
            catch (Exception e)
            {
                LogError("Unable to Terminate Thread Normally : " + e.Message);
            }

            // Remove all Links
            try
            {
                // Runs even when stopping the manager thread failed.
                this.workerReferences.Clear();

                LogInformation("Service Stopped");

                GC.Collect();
            }
            catch (Exception e)
            {
                this.CLogger.error("While in the end of OnStop():" + e.ToString());
            }

		}

        [DebuggerStepThrough]
        protected override void OnPause()
        {
            LogInformation("Pause service...");
            // The manager thread notices the flag only at the start of its next pass. A scan or
            // five-minute sleep already in progress continues until then. Workers are paused
            // immediately through PauseService.
            this.scanPaused = true;
            lock (this.workerReferences)
            {
                foreach (WorkerInstance workerInstance in this.workerReferences.Values)
                {
                    workerInstance.PauseService();
                }
            }
            LogInformation("Service Paused");
        }

        [DebuggerStepThrough]
        protected override void OnContinue()
        {
            LogInformation("Continue service...");
            // The manager's one-second poll sees the cleared flag within about a second.
            this.scanPaused = false;
            lock (this.workerReferences)
            {
                foreach (WorkerInstance workerInstance in this.workerReferences.Values)
                {
                    workerInstance.ContinueService();
                }
            }
            LogInformation("Service Resumed");
        }

        //
        // Event Log Routines
        //
        private void LogInformation(string logMessage)
        {
            // Writes to the file log first, then to the service's EventLog. Event log failures are
            // swallowed, so a logging error never reaches the caller.
            string logInfoAll = this.serviceDesc + ": " + logMessage;
            this.CLogger.info(logInfoAll);
            try
            {
                EventLog.WriteEntry(this.serviceDesc + ": " + logMessage, EventLogEntryType.Information);
            }
            catch (Exception) { } 
        }

        private void LogError(string logMessage)
        {
            // The file log line comes first, so a failing event log write does not lose it.
            this.CLogger.error(logMessage);
            try
            {
                EventLog.WriteEntry(this.serviceDesc + ": " + logMessage, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Registers a multi-instance category with a total counter and a per-second counter.
        /// WorkerThread opens instances named after the process name, the process name plus thread
        /// number, and _Total. Errors, such as the category already existing, are logged rather
        /// than thrown.
        /// </summary>
        private void PerfmonInstall()
        {
            try
            {
                // Set up the Description for the Performance Monitor Counters
                CounterCreationDataCollection DataCollection = new CounterCreationDataCollection();

                DataCollection.Add(new CounterCreationData(perfCounterTotName, "Total Messages Processed",
                                                            PerformanceCounterType.NumberOfItems64));

                DataCollection.Add(new CounterCreationData(perfCounterSecName, "Messages Processed a Second",
                                                            PerformanceCounterType.RateOfCountsPerSecond32));

                // Register the Counters in the Performance Counter Library
                System.Diagnostics.PerformanceCounterCategory.Create(perfCounterCatName,
                                                                     "MSDN Message Service Sample Counters",
                                                                     PerformanceCounterCategoryType.MultiInstance, DataCollection);
            }
            catch (Exception e)
            {
                this.LogError("Cannot Register Perfmon Categories: " + e.Message);
            }
        }

        private void InitializeComponent()
        {
        }

        private void PerfmonUninstall()
        {
            try
            {
                // Deleting the category removes its counters and all their instances.
                PerformanceCounterCategory.Delete(perfCounterCatName);
            }

            catch (Exception e)
            {
                this.LogError("Cannot UnRegister Perfmon Categories: " + e.Message);
            }
        }
	}//ServiceControl
}

namespace Caltavio.RepositorySyncService
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
	public class CaltavioProjectInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Carries the service name, display name and automatic start mode.
		/// </summary>
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;
		/// <summary>
		/// Sets the account the service process runs under, LocalSystem here.
		/// </summary>
		private System.ServiceProcess.ServiceProcessInstaller TlogicserviceProcessInstaller1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CaltavioProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base class releases its own resources after the components container.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            string sName = "IBM Rational Change for HP Quality Center Interface";
            this.TlogicserviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            ServiceController scTemp = new ServiceController(sName);

            // 
            // TlogicserviceProcessInstaller1
            // 
            this.TlogicserviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.TlogicserviceProcessInstaller1.Username = null;
            this.TlogicserviceProcessInstaller1.Password = null;
            this.TlogicserviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.ServiceName = Caltavio.Service.ServiceControl.ServiceControlName;
            this.serviceInstaller1.DisplayName = sName;
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // CaltavioProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.TlogicserviceProcessInstaller1,
            this.serviceInstaller1});
		}
        #endregion

        /// <summary>
        /// Attached to AfterInstall in InitializeComponent. Its body is empty, so nothing runs
        /// after installation.
        /// </summary>
        private void serviceProcessInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {

        }
	}
}

#region WorkerThreadException.cs
namespace Caltavio.Service
{
	/// <summary>
	/// Synchronizer Custom Error Handler.
	/// </summary>
	class WorkerThreadException : ApplicationException
	{
        /// <summary>
        /// Read through Terminate by WorkerThread.ProcessMessages. When true, the worker is
        /// stopped. When false, the error is dropped and the next pass runs.
        /// </summary>
        private bool terminateProcessing;

		/// <summary>
		/// The message-only constructors leave the error non-fatal. Only the bool overload can make
		/// it stop the worker.
		/// </summary>
		public WorkerThreadException()
		{
            terminateProcessing = false;
		}

		public WorkerThreadException( string logMessage ) : base( logMessage )
		{
            terminateProcessing = false;
		}
		
		public WorkerThreadException( string logMessage, Exception inner ) : base( logMessage, inner )
		{
            terminateProcessing = false;
		}

        public WorkerThreadException(string logMessage, bool terminateProcessing) : base(logMessage)
        {
            this.terminateProcessing = terminateProcessing;
        }

        /// <summary>
        /// Settable, so a handler can mark a caught exception fatal before rethrowing it.
        /// </summary>
        public bool Terminate
        {
            get { return terminateProcessing; }
            set { terminateProcessing = value; }
        }
	}//WorkerThreadException
}//Caltavio.Service
#endregion
