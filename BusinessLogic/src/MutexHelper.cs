/*
 * Serializes work on a link file across threads and processes through named OS mutexes, with one
 * "Sync" name and one "LinkFile" name per file name. Each acquire method builds the name from a
 * fixed prefix plus the file name, then returns an owned Mutex, or null when it could not be
 * taken. The caller must pass that same Mutex to the matching free method on the thread that
 * acquired it; that method gives up ownership and then closes the handle.
 */
using System;
using System.Threading;

namespace Caltavio.BusinessLogic
{
    public class MutexHelper
    {
        public MutexHelper(Caltavio.Profile.Logger inLogger)
        {
            Lg = inLogger;
        }
        public Mutex acquireSyncMutexWait(string linkFileName)
        {
            // Passes 0, which acquireMutex treats as waiting with no time limit.
            string mName = "Elvator.Integration.tdcs.Sync." + linkFileName;
            return acquireMutex(mName, 0);
        }

        public Mutex acquireSyncMutexImmediately(string linkFileName)
        {
            string mName = "Elvator.Integration.tdcs.Sync." + linkFileName;
            // Waits at most 2000 ms and returns null if another holder still owns the mutex.
            return acquireMutex(mName, 2000);
        }

        public void freeSyncMutex(Mutex m, string linkFileName)
        {
            string mName = "Elvator.Integration.tdcs.Sync." + linkFileName;
            // Release has to come before close, because a closed handle can no longer give up
            // ownership, and the mutex would be left abandoned for other waiters.
            releaseMutex(m, mName);
            closeMutex(m, mName);
        }

        public Mutex acquireLinkFileMutex(string linkFileName)
        {
            string mName = "Elvator.Integration.tdcs.LinkFile." + linkFileName;
            // With 2000 ms per try and 20 tries, a caller can block for about 20 × 2 s plus 19 ×
            // 0.5 s ≈ 49.5 s before it gets null.
            Mutex m = acquireMutexWithReTry(mName, 2000, 20);

            return m;
        }

        public void freeLinkFileMutex(Mutex m, string linkFileName)
        {
            string mName = "Elvator.Integration.tdcs.LinkFile." + linkFileName;
            releaseMutex(m, mName);
            closeMutex(m, mName);
        }

        /// <summary>
        /// Makes up to maxTry timed attempts with a 500 ms pause after each failure. At least one
        /// attempt is made even when maxTry is zero or less, and null is returned when every
        /// attempt fails.
        /// </summary>
        public Mutex acquireMutexWithReTry(string mName, int waitInterval, int maxTry)
        {
            Mutex m = null;
            int tries = 0;
            while (m == null)
            {
                tries++;
                Lg.debug("acquireMutexWithReTry() trying... " + tries);
                m = acquireMutex(mName, waitInterval);
                if (m == null)
                {
                    Lg.debug("acquireMutexWithReTry() try " + tries + " failed");
                    if (tries >= maxTry)
                        break;

                    try
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    Lg.debug("acquireMutexWithReTry(): succeed " + mName);
                    break;
                }


            }

            return m;
        }

        public Mutex acquireMutex(string mName, int waitInterval)
        {
            Mutex m = null;
            try
            {
                Lg.debug("Trying to create a handle to mutex " + mName);
                bool createdNew;
                // initiallyOwned is false, so ownership comes only from the WaitOne below, whether
                // or not this call created the mutex.
                m = new Mutex(false, mName, out createdNew);
                if (createdNew)
                {
                    Lg.debug("I create the mutax " + mName);
                }
                else
                {
                    Lg.debug("I do NOT create the mutax.  It already exists: " + mName);
                }

                bool acquiredOne = false;
                if (waitInterval > 0)
                {
                    Lg.debug("Wait " + waitInterval + " for mutex " + mName);
                    acquiredOne = m.WaitOne(waitInterval, false);
                }
                else
                {
                    Lg.debug("Wait indefinitely for mutex " + mName);
                    acquiredOne = m.WaitOne();
                }
                if (acquiredOne)
                {
                    Lg.debug("Got mutex " + mName);
                }
                else
                {
                    Lg.debug("Failed to get mutex " + mName);
                    // Closes the handle on timeout so a failed attempt keeps no open handle and
                    // the caller only sees null.
                    m.Close();
                    m = null;
                }
            }
            catch (Exception e)
            {
                Lg.debug("acquireMutex(" + mName + ") Exception:" + e.ToString());
                // An AbandonedMutexException from WaitOne means ownership was actually granted, so
                // it is given back here. If the exception came before ownership, ReleaseMutex
                // throws and that is ignored.
                if (m != null)
                {
                    try
                    {
                        m.ReleaseMutex();
                    }
                    catch
                    {
                    }
                    m.Close();
                    m = null;
                }
            }
            return m;

        }

        public void releaseMutex(Mutex m, string mName)
        {
            try
            {
                Lg.debug("Releasing mutex: " + mName);
                // Throws, and the exception is only logged, when the calling thread does not own
                // the mutex.
                m.ReleaseMutex();
                Lg.debug("Mutex: " + mName + " released.");
            }
            catch (Exception e)
            {
                Lg.debug("releaseMutex(" + mName + ") Exception:" + e.ToString());
            }
        }

        public void closeMutex(Mutex m, string mName)
        {
            try
            {
                Lg.debug("Closing mutex: " + mName);
                m.Close();
                Lg.debug("Mutex: " + mName + " closed.");
            }
            catch (Exception e)
            {
                Lg.debug("closeMutex(" + mName + ") Exception: " +e.ToString());
            }
        }

        /// <summary>
        /// Logger that receives the debug trace of every step.
        /// </summary>
        private Caltavio.Profile.Logger Lg;

    }
}
