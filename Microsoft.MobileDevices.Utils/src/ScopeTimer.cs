//
// Scope timer class that starts timer in constructor and stops it in Dispose.
// Designed for use in a using block. 
//
using System;
using System.Diagnostics;

namespace Microsoft.MobileDevices.Utils	
{
    /// <summary>
    /// Meant for a using block: timing starts in the constructor and stops in Dispose, which
    /// writes the elapsed time to debug output.
    /// </summary>
    public class ScopeTimer : IDisposable
    {
        private bool disposed = false;
        string timerName;
        StopWatch stopWatch = new StopWatch();

        public ScopeTimer(string timerName)
        {
            this.timerName = timerName;
            Debug.WriteLine("Begin", timerName);
            stopWatch.Start();
        }

        void Destructor(bool finalizing)
        {
            // During finalization the stopwatch may already be collected, so it is touched only on
            // an explicit Dispose.
            if (finalizing == false)
            {
                stopWatch.Stop();
                Debug.WriteLine(stopWatch.ToString(), timerName);
            }
        }


        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless, since a second Stop would throw.
            if (disposed == false)
            {
                Destructor(false);
                // Once disposed there is nothing left for the finalizer to do.
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        // Call Destructor method. 
        // Do not provide destructors in types derived from this class.
        ~ScopeTimer()
        {
            if (disposed == false)
            {
                Destructor(true);
                disposed = true;
            }

        }
    }


    /// <summary>
    /// Summary description for StopWatch.
    /// </summary>
    public class StopWatch
    {
        public StopWatch()
        {
        }

        public override string ToString()
        {
            return "time elapsed = " + Elapsed.ToString();
        }

        public TimeSpan Elapsed
        {
            get
            {
                // Don't grab the system time twice if we don't have to
                TimeSpan e = elapsed;
                // While running, time since the last Start is added to the stored total, so the
                // value grows between reads.
                if (running)
                {
                    e += System.DateTime.Now - startTime;
                }
                return e;
            }
        }

        //*************************************************************************
        /// <summary>
        /// Reset and start the stopwatch.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the watch is already
        /// running</exception>
        //*************************************************************************
        public void Start()
        {
            // Despite the summary, Start does not reset; elapsed from earlier runs is kept, and
            // only Reset clears it.
            if (running)
            {
                throw new System.InvalidOperationException(
                    "Can't Start StopWatch, it's already running");
            }
            running = true;
            startTime = System.DateTime.Now;
        }

        public void Start(TimeSpan waitTime)
        {
            Start();
            // Set after Start, so Finished compares against this value while the watch runs.
            this.waitTime = waitTime;
        }

        //*************************************************************************
        /// <summary>
        /// Stop, but don't reset, the stopwatch.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the watch is not
        /// running</exception>
        //*************************************************************************
        public void Stop()
        {
            if (!running)
            {
                throw new System.InvalidOperationException(
                    "Can't Stop StopWatch, it's not running");
            }
            elapsed += System.DateTime.Now - startTime;
            running = false;
        }

        //*************************************************************************
        /// <summary>
        /// Set stopwatch values to zero, and continue running at zero if we're
        /// currently running.
        /// </summary>
        //*************************************************************************
        public void Reset()
        {
            if (running)
            {
                // Restarting the base time keeps a running watch counting from zero instead of
                // from the old start.
                startTime = System.DateTime.Now;
            }
            elapsed = new System.TimeSpan(0);
        }

        public bool Finished()
        {
            bool fReturnValue = false;
            // Strictly greater: with the default waitTime of zero, any elapsed time above zero
            // counts as finished.
            if (Elapsed > waitTime)
            {
                fReturnValue = true;
            }
            return fReturnValue;
        }

        //*************************************************************************
        /// <summary>
        /// Private fields.
        /// </summary>
        //*************************************************************************
        private System.DateTime startTime;
        /// <summary>
        /// Zero until Start(TimeSpan) sets it.
        /// </summary>
        private System.TimeSpan waitTime = new System.TimeSpan(0);
        private System.TimeSpan elapsed = new System.TimeSpan(0);
        private bool running;
    }
}
