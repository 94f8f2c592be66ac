/*
 * Checks the named Mutex and Event wrappers from Microsoft.MobileDevices.Utils across threads and
 * across instances. Each test uses a unique name, so no object left by another run is shared.
 */
using System;
using System.Threading;
using Microsoft.MobileDevices.Utils;
using Xunit;
using Mutex = Microsoft.MobileDevices.Utils.Mutex;

namespace Microsoft.MobileDevices.Tests
{
    public class SyncTests
    {
        [Fact]
        public void MutexTimesOutWhileAnotherThreadHoldsIt()
        {
            Mutex mutex = new Mutex(Names.Unique("mutex"));
            ManualResetEvent held = new ManualResetEvent(false), release = new ManualResetEvent(false);
            Thread owner = new Thread(() =>
            {
                // The owner thread holds the mutex until release is set, and held tells the main
                // thread the lock is taken before it tries to wait.
                mutex.WaitOne();
                held.Set();
                release.WaitOne();
                mutex.ReleaseMutex();
            });
            owner.Start();
            held.WaitOne();

            // A 50 ms wait must fail while the other thread owns the mutex.
            Assert.False(mutex.WaitOne(50));
            release.Set();
            Assert.True(mutex.WaitOne(2000));
            // The main thread already owns the mutex, so a zero wait succeeds at once and counts a
            // second acquisition; this is why ReleaseMutex is called twice.
            Assert.True(mutex.WaitOne(0));
            mutex.ReleaseMutex();
            mutex.ReleaseMutex();
            owner.Join();
        }

        [Fact]
        public void EventWaitFollowsSetAndReset()
        {
            string name = Names.Unique("event");
            Event raised = new Event(name);
            Assert.False(raised.WaitOne(20));

            // A second Event built with the same name signals the first, so the name is what links
            // the two instances.
            Assert.True(new Event(name).SetEvent());
            Assert.True(raised.WaitOne(0));
            // Both waits succeed after a single set, so the event stays signalled until
            // ResetEvent.
            Assert.True(raised.WaitOne());

            Assert.True(raised.ResetEvent());
            Assert.False(raised.WaitOne(20));
        }
    }
}
