/*
 * Provides the base of a synchronization worker. Each worker runs one background thread that, on
 * every pass, takes a named mutex for its process, checks the link file version, runs one sync
 * through the derived ProcessMessage, waits out any pause, and then sleeps for the link's
 * configured interval. StartService creates the thread. StopService and Dispose end it by clearing
 * workerRunning and interrupting the thread, and PauseService and ContinueService flip a flag that
 * the loop polls. Link settings and the isAlive flag live on the owning WorkerInstance's
 * WorkerInfo, which ServiceControl reads to decide whether to replace a worker. Helper methods
 * keep per-thread, per-worker and service-wide performance counters.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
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
	/// Summary description for WorkerThread.
	/// </summary>
	abstract class WorkerThread : IDisposable
	{
		/// <summary>
		/// Loop flag. StartService sets it, StopService clears it, and the worker thread reads it
		/// without locking.
		/// </summary>
		protected bool							workerRunning;
		/// <summary>
		/// Polled every 500 ms by checkPauseStatus while set.
		/// </summary>
		protected bool							workerPaused;
        /// <summary>
        /// Stays null until StartService creates the thread. StopService interrupts it only when it
        /// is not null.
        /// </summary>
        protected Thread thread;
		protected string						threadName;
		protected WorkerInstance				workerInstance;
		protected WorkerThreadFormatter			threadDefinition;
        protected TimeSpan queueTimeout = new TimeSpan(0, 0, 0, 1);

		// Perfmon Settings
        private PerformanceCounter perfCounterTotThread;
        private PerformanceCounter perfCounterTotWorker;
        private PerformanceCounter perfCounterTotService;
        private PerformanceCounter perfCounterSecThread;
        private PerformanceCounter perfCounterSecWorker;
        private PerformanceCounter perfCounterSecService;

        private string perfCounterCatName = ServiceControl.PerformanceCategory;
        private string perfCounterTotName = ServiceControl.PerformanceCounterMsgTot;
        private string perfCounterSecName = ServiceControl.PerformanceCounterMsgSec;

        private string perfCounterServiceName;
        private string perfCounterWorkerName;
        private string perfCounterThreadName;

        private Caltavio.Profile.CommonLogger CLogger;

        /// <summary>
        /// Set by the first Dispose call, so later calls and the finalizer do nothing.
        /// </summary>
        private bool isDisposed = false;

        public WorkerThread( WorkerInstance workerInstance, WorkerThreadFormatter workerThreadFormatter )
        {
            this.CLogger = CommonLogger.Instance("SyncService");

			this.workerInstance = workerInstance;
			this.threadDefinition = workerThreadFormatter;
			
			// For ThreadNumber 2 this gives "Thread 2", which prefixes every message sent through
			// LogError, LogWarning and LogInformation.
			this.threadName = "Thread " + threadDefinition.ThreadNumber;
			
			this.perfCounterServiceName = ServiceControl.PerformanceCounterTotal;
			this.perfCounterWorkerName  = threadDefinition.ProcessName;
			// For ProcessName "P1" and ThreadNumber 2, the instances are "_Total" for the service,
			// "P1" for the worker and "P1_2" for the thread.
			this.perfCounterThreadName  = threadDefinition.ProcessName + "_" + threadDefinition.ThreadNumber;
			
			this.workerRunning	= false;
            this.workerPaused	= false;
		}

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// True as soon as Dispose has run. Dispose only signals the thread, so this can be true
		/// while ProcessMessages is still finishing its current step.
		/// </summary>
		public bool isObjectDisposed() 
		{
			return isDisposed;
		}

		public virtual void Dispose(bool disposing) 
		{
			if(!isDisposed)
			{
				// Clears workerRunning and interrupts the thread. It does not wait for the thread
				// to exit.
				StopService();

                // Marks the worker dead, so ServiceControl's next scan replaces this process name
                // instead of skipping it.
                this.workerInstance.WorkerInfo.isAlive = false;

				isDisposed = true;
			}
		}

		/// <summary>
		/// The finalizer takes the same path with disposing false, including the call to
		/// StopService.
		/// </summary>
		~WorkerThread()
		{
			Dispose(false);
		}

        /// <summary>
        /// Requires readable link information. Otherwise it logs and returns without creating a
        /// thread. A call while the worker is already running does nothing.
        /// </summary>
        internal void StartService()
        {
            if (!this.workerInstance.WorkerInfo.readLinkInformation())
            {
                this.CLogger.info("Link File not exist for this link " + workerInstance.WorkerInfo.linkFilePath + ". Terminating");
                return;
            }
            
            this.CLogger.info("WorkerThread.StartService():" + this.workerInstance.WorkerInfo.LinkName);
            
            // Nothing to Initialize for this operation
            if (!workerRunning)
            {
                this.CLogger.info("WorkerThread.StartService(): is not running. " + workerInstance.WorkerInfo.LinkName);
				// Set before OnStart and before the thread starts, so the loop condition is true
				// from the thread's first check. If a step fails, StopService clears the flag
				// again before rethrowing.
				workerRunning = true;
                try
                {
                    // Derived Processing	
                    OnStart();
                    
                    // One ThreadLogger per link, passed as the start parameter. ProcessMessages
                    // logs through it, while lifecycle lines go to CLogger.
                    ThreadLogger tLogger = new ThreadLogger(this.workerInstance.WorkerInfo.LinkName);

					thread = new Thread( new ParameterizedThreadStart( ProcessMessages ) );

					thread.Name = this.workerInstance.WorkerInfo.ProcessName;
					
					// The apartment state can only be set before Start is called.
					thread.SetApartmentState(System.Threading.ApartmentState.STA);

                    thread.Start(tLogger);
                }
                catch( ApplicationException e )
                {
                    // The caller receives the same exception after the flag is cleared and any
                    // started thread is interrupted.
                    this.LogError( e.Message );

                    this.StopService();

                    throw e;
                }
                catch (Exception e)
                {
                    this.LogError(e.Message);

                    this.StopService();

                    throw e;
                }
			}// if (!workerRunning)
        }

        /// <summary>
        /// Worker thread body. It loops until workerRunning is cleared, the link file disappears,
        /// the version check fails or the sync time is not a number.
        /// </summary>
        public void ProcessMessages( object parameter )
        {
            // A null parameter ends the thread at once, without a pass.
            if (parameter == null)
            {
                return;
            }
            ThreadLogger TLogger = (ThreadLogger)parameter;
            TLogger.info("WorkerThread.ProcessMessages(): Thread Started.");

            while (workerRunning)
            {
                // Link information is read again on every pass, so edits to the link file apply to
                // the next sync. A missing file ends the thread.
                if (!this.workerInstance.WorkerInfo.readLinkInformation())
                {
                    this.CLogger.info("Link File not exist for this link " + workerInstance.WorkerInfo.linkFilePath + ". Terminating");
                    return;
                }
                TLogger.debug("=================================================== while loop enter.");
                if (workerRunning)
                {
                    TLogger.info("start a new sync");
                    //setting the Mutex for this thread

                    MutexHelper mutexHelper = new MutexHelper(TLogger);
                    // A named mutex per process name serializes syncs that share that name. On
                    // null, continue goes back to the loop head, skipping the pause check and the
                    // delay.
                    Mutex mutex = mutexHelper.acquireSyncMutexWait(this.workerInstance.WorkerInfo.ProcessName);

                    if (mutex == null)
                    {
                        TLogger.warning("Failed to acquire sync mutex, skip the sync.");
                        continue;
                    }

                    try
                    {
                        // Cleared before each pass so nothing from the previous pass's document
                        // carries over.
                        this.workerInstance.WorkerInfo.doc = null;

                        // Any version string other than LinkDefinition.Version_current ends the
                        // thread.
                        if (this.workerInstance.WorkerInfo.currentVersion.CompareTo(LinkDefinition.Version_current) != 0)
                        {
                            TLogger.info("Link File version is not tdcs3.7. Update  you  link configuration by loading the link files in LifeCycle Manager and save the link file. ....This worker thread going to termiate.");
                            // break skips the freeSyncMutex below, so the mutex is released here.
                            mutexHelper.freeSyncMutex(mutex, this.workerInstance.WorkerInfo.ProcessName);
                            break;

                        }
                        else
                        {
                            ProcessMessage(TLogger);
                        }
                    }
                    catch (WorkerThreadException wte)
                    {
                        // A WorkerThreadException decides through Terminate whether the worker
                        // stops. Any other exception is treated as fatal.
                        ProcessError(wte.Terminate, wte.Message);
                    }
                    catch (Exception e)
                    {
                        ProcessError(true, e.Message);
                    }

                    //release sync mutex
                    mutexHelper.freeSyncMutex(mutex, this.workerInstance.WorkerInfo.ProcessName);
                }// if workerRunning

                // Pause is honored after each sync and before the delay.
                checkPauseStatus();

                // A synctime of "0" means no delay, so the next sync starts at once. A non-numeric
                // value ends the loop, as a link file of another version does.
                if (workerRunning && (workerInstance.WorkerInfo.synctime != "0"))
                {
                    int sleepTime;
                    if (!int.TryParse(this.workerInstance.WorkerInfo.synctime, out sleepTime))
                    {
                        TLogger.error("Sync Time is not a number: " + this.workerInstance.WorkerInfo.synctime + ". This worker thread is going to terminate.");
                        break;
                    }

                    TimeSpan timeSpan;

                    // Units "Days" and "Hours" map directly. "Minutes" and any other value are
                    // treated as minutes. A synctime of "2" with unit "Hours" gives 7,200,000 ms.
                    // A negative number gives a negative span, and the Thread.Sleep(TimeSpan) call
                    // below then throws ArgumentOutOfRangeException. The general catch logs it,
                    // and the next pass starts at once.
                    TLogger.info( "sleep interval is " + sleepTime + " " + this.workerInstance.WorkerInfo.synctimeunit );
                    //Delay
                    switch( this.workerInstance.WorkerInfo.synctimeunit )
                    {
                        case "Days":
							timeSpan = new TimeSpan( sleepTime, 0, 0, 0 );				    
					        break;
                        
                        case "Hours":
							timeSpan = new TimeSpan( 0, sleepTime, 0, 0 );
					        break;
                        
                        case "Minutes":
							timeSpan = new TimeSpan( 0, 0, sleepTime, 0 );
					        break;

                        default:
							timeSpan = new TimeSpan( 0, 0, sleepTime, 0 );
							break;
                    }
                    try
                    {
                        TLogger.info("go to sleep");

                        // Int32.MaxValue ms, about 24.8 days, is the longest single Thread.Sleep.
                        // For example, 30 Days is 2,592,000,000 ms and goes through the chunked
                        // sleep.
                        if (timeSpan.TotalMilliseconds > Int32.MaxValue)
                        {
                            SleepTimeIntervalChecking(timeSpan.TotalMilliseconds, TLogger);
                        }
                        else
                        {
                            Thread.Sleep(timeSpan);
                        }

                        TLogger.info("wakeup normally");
                    }
                    catch (ThreadInterruptedException)
                    {
                        // An interrupt from StopService ends the delay. The loop condition then
                        // sees workerRunning false.
                        TLogger.info("Wake up by ThreadInterruptedException");
                    }
                    catch (ThreadAbortException)
                    {
                        TLogger.info("wake up by ThreadAbortException");
                    }
                    catch (Exception exp)
                    {
                        TLogger.info("wake up by some exception: " + exp.ToString());
                    }
                }
            }// while (workerRunning)

           
            // Tells ServiceControl's next scan that this process name may be started again.
            this.workerInstance.WorkerInfo.isAlive = false;
            TLogger.info("thread terminated. Performing cleanup...");
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Sleeps in chunks of Int32.MaxValue ms, recursing on the remainder. For 30 days it sleeps
        /// 2,147,483,647 ms, then 444,516,353 ms. A ThreadInterruptedException is not caught here
        /// and reaches the caller's catch.
        /// </summary>
        private void SleepTimeIntervalChecking(double timeInMilliseconds, ThreadLogger TLogger)
        {
            try
            {
                if (timeInMilliseconds > Int32.MaxValue)
                {
                    
                    Thread.Sleep(Int32.MaxValue);
                    double remainingMilliseconds = timeInMilliseconds - Int32.MaxValue;
                    SleepTimeIntervalChecking(remainingMilliseconds, TLogger);
                }
                else
                {
                    // The value is at most Int32.MaxValue here, so the conversion fits.
                    int sleepTimeInMs = Convert.ToInt32(timeInMilliseconds);
                    Thread.Sleep( sleepTimeInMs );
                }
            }
            
            catch (System.ArgumentOutOfRangeException exp)
            {
                TLogger.info( "wake up by some exception: " + exp.ToString());
            }
            
        }//SleepTimeIntervalChecking()


        /// <summary>
        /// Clears the flag, and interrupts the worker if a thread was created. It does not wait
        /// for the thread to finish, so callers must poll for completion.
        /// </summary>
        internal void StopService()
        {
            // Set running flag to false
            if (workerRunning) // If the thread was running
            {
                this.CLogger.debug("Set running flag to false for " + workerInstance.WorkerInfo.ProcessName + ", " + workerInstance.WorkerInfo.LinkName);
            }
			try
			{
                // Cleared before the interrupt so the woken loop sees false and exits.
                workerRunning = false;

                if (thread != null)
                {
                    this.CLogger.debug("Call Interrupt() to " + workerInstance.WorkerInfo.ProcessName + ",  " + workerInstance.WorkerInfo.LinkName);

                    // If the thread is not blocked at this moment, the interrupt is delivered at
                    // its next blocking call.
                    thread.Interrupt();
                }//if (thread!=null)
			}
			catch ( ThreadInterruptedException e ) 
			{
                LogError( "Thread interrupted : " + e.Message );
			}
			catch ( Exception e ) 
			{
                LogError( "Unable to Terminate Thread Normally : " + e.Message );
			}
        }

        /// <summary>
        /// The thread notices the flag only in checkPauseStatus, after a sync pass. A pause that
        /// arrives during the delay takes effect after the following pass.
        /// </summary>
        internal void PauseService()
        {
            workerPaused = true;
            OnPause();
        }

        internal void ContinueService()
        {
            workerPaused = false;
            OnContinue();
        }

        protected abstract void OnStart();
        protected abstract void OnStop();
        protected abstract void OnPause();
        protected abstract void OnContinue();

        /// <summary>
        /// Blocks the worker thread in 500 ms steps while paused. An interrupt ends the wait early,
        /// and the exception is logged, not rethrown.
        /// </summary>
        protected void checkPauseStatus()
        {
            try
            {
                if (workerPaused) 
                {
                    CLogger.debug("paused. " + workerInstance.WorkerInfo.LinkName);
                    Thread.Sleep(500);
                    while (workerPaused) 
                    {
                        Thread.Sleep(500);
                    }
                    CLogger.debug("continue. " + workerInstance.WorkerInfo.LinkName);
                }//if
            }
            catch (ThreadInterruptedException)
            {
                CLogger.info("wake up by ThreadInterruptedException. " + workerInstance.WorkerInfo.LinkName);
            }
            catch (ThreadAbortException)
            {
                CLogger.info("wake up by ThreadAbortException. " + workerInstance.WorkerInfo.LinkName);
            }
            catch (Exception e)
            {
                CLogger.info("wake up by some exception: " + e.ToString() + " " + workerInstance.WorkerInfo.LinkName);
            }
        }//checkPauseStatus()

        /// <summary>
        /// Non-fatal errors are dropped without a log line. Fatal ones are logged and handed to the
        /// owning WorkerInstance through StopOnError.
        /// </summary>
        private void ProcessError(bool terminateProcessing, string logMessage)
        {
            if (terminateProcessing)
            {
                LogError("Thread Terminated Abnormally : " + logMessage);

                this.workerInstance.StopOnError();
            }
        }
        /// <summary>
        /// Performs one sync pass per call while the process mutex is held. Throwing a
        /// WorkerThreadException with Terminate false skips to the next pass without stopping the
        /// worker.
        /// </summary>
        abstract protected void ProcessMessage(Caltavio.Profile.Logger inThreadLogger);

        protected void MessageSend()
        {
        }

        protected void MessageReceive()
        {
        }

        private void MessageTransactionStart()
        {
        }

        private void MessageTransactionComplete(bool transactionSuccess)
        {
        }

        /// <summary>
        /// Opens writable counters for the thread, worker and _Total instances and zeroes them.
        /// Each group fails independently with a warning. The _Total instance is shared by all
        /// workers, so each worker's initialization resets the service-wide count.
        /// </summary>
        private void PerfmonInit()
        {
            //
            // Perfmon Section
            // 
			
			// Initialize the Per Thread Counters
			try 
			{
                this.perfCounterTotThread = new PerformanceCounter(perfCounterCatName, perfCounterTotName, perfCounterThreadName, false);
                this.perfCounterSecThread = new PerformanceCounter(perfCounterCatName, perfCounterSecName, perfCounterThreadName, false);
                
                this.perfCounterTotThread.RawValue = 0;
                this.perfCounterSecThread.RawValue = 0;
            }
			catch( Exception e )
			{
                LogWarning("Cannot Init Thread Perfmon Instance " + perfCounterThreadName + ": " + e.Message);
			}
			
			// Initialize the Per Worker Counters
			try 
			{
                this.perfCounterTotWorker = new PerformanceCounter(perfCounterCatName, perfCounterTotName, perfCounterWorkerName, false);
                this.perfCounterSecWorker = new PerformanceCounter(perfCounterCatName, perfCounterSecName, perfCounterWorkerName, false);
                
                this.perfCounterTotWorker.RawValue = 0;
                this.perfCounterSecWorker.RawValue = 0;
            }
			catch( Exception e )
			{
                LogWarning("Cannot Init Worker Perfmon Instance " + perfCounterWorkerName + ": " + e.Message);
			}
			
			// Initialize the Total Service Counters
			try 
			{
                this.perfCounterTotService = new PerformanceCounter(perfCounterCatName, perfCounterTotName, perfCounterServiceName, false);
                this.perfCounterSecService = new PerformanceCounter(perfCounterCatName, perfCounterSecName, perfCounterServiceName, false);
                
                this.perfCounterTotService.RawValue = 0;
                this.perfCounterSecService.RawValue = 0;
            }
			catch( Exception e )
			{
                LogWarning("Cannot Init Service Perfmon Instance " + perfCounterServiceName + ": " + e.Message);
			}
        }

        /// <summary>
        /// Adds one message at all three levels. Failures, including counters left null by
        /// PerfmonInit, are ignored.
        /// </summary>
        private void PerfmonInc()
        {
			// Update counter totals for messages sent into the Per Thread Counters
			try 
			{
                this.perfCounterTotThread.IncrementBy(1);
                this.perfCounterSecThread.IncrementBy(1);
			}
			catch ( Exception ) 
			{
			}
			
			// Update counter totals for messages sent into the Per Worker Counters
			try 
			{
                this.perfCounterTotWorker.IncrementBy(1);
                this.perfCounterSecWorker.IncrementBy(1);
			}
			catch ( Exception ) 
			{
			}
			
			// Update counter totals for messages sent into the Total Service Counters
			try 
			{
                this.perfCounterTotService.IncrementBy(1);
                this.perfCounterSecService.IncrementBy(1);
			}
			catch ( Exception ) 
			{
			}
        }

        /// <summary>
        /// Closes each group separately, so a failure in one does not prevent closing the others.
        /// </summary>
        private void PerfmonClose()
        {
        	// Close the Per Thread Counters
			try 
			{
                this.perfCounterTotThread.Close();
                this.perfCounterSecThread.Close();
			}
			catch( Exception e )
			{
                LogWarning("Cannot Close Thread Perfmon: " + e.Message);
			}
			
			// Close the Per Worker Counters
			try 
			{
                this.perfCounterTotWorker.Close();
                this.perfCounterSecWorker.Close();
			}
			catch( Exception e )
			{
                LogWarning("Cannot Close Worker Perfmon: " + e.Message);
			}
			
			// Close the Total Service Counters
			try 
			{
                this.perfCounterTotService.Close();
                this.perfCounterSecService.Close();
            }
            catch (Exception e)
            {
                LogWarning("Cannot Close Service Perfmon: " + e.Message);
            }
        }

        /// <summary>
        /// Forwards to the owning WorkerInstance with the thread name prefix, as in "Thread 2 :
        /// message".
        /// </summary>
        protected void LogError(string logMessage)
        {
            this.workerInstance.LogError(this.threadName + " : " + logMessage);
        }

        protected void LogWarning(string logMessage)
        {
            this.workerInstance.LogWarning(this.threadName + " : " + logMessage);
        }

        protected void LogInformation(string logMessage)
        {
            this.workerInstance.LogInformation(this.threadName + " : " + logMessage);
        }
    }

    partial class WorkerThreadDisperse : WorkerThread
	{
		
		/// <summary>
		/// All lifecycle logic comes from WorkerThread. This type supplies only the hooks.
		/// </summary>
		public WorkerThreadDisperse( WorkerInstance workerInstance, WorkerThreadFormatter workerThreadFormatter ) : base( workerInstance, workerThreadFormatter )
		{
		}

		/// <summary>
		/// Adds nothing to the base cleanup, which stops the thread and clears isAlive.
		/// </summary>
		public override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		
        }
		~WorkerThreadDisperse()
		{
			Dispose( false );
		}

        /// <summary>
        /// StartService calls this before creating the thread. It is empty here, so nothing is
        /// prepared before the worker thread starts.
        /// </summary>
        protected override void OnStart()
        {
        }
        protected override void OnStop()
        {
        }
        protected override void OnPause()
        {
        }
        protected override void OnContinue()
        {
        }
    }
}
