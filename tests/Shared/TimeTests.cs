/*
 * Checks SYSTEMTIME and FILETIME conversions against DateTime, along with their arithmetic, the
 * device clock, variant dates and the tick counters. Conversions go from DateTime to SYSTEMTIME,
 * to ulong file-time ticks, to FILETIME and back. Each step is expected to agree with
 * DateTime.ToFileTimeUtc.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Microsoft.MobileDevices.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class TimeTests
    {
        /// <summary>
        /// The rows cover a leap day, 1601-01-01 where the file-time count is 0, and the last
        /// millisecond of 2100.
        /// </summary>
        [Theory]
        [InlineData(2024, 2, 29, 13, 45, 30, 250)]
        [InlineData(1601, 1, 1, 0, 0, 0, 0)]
        [InlineData(2100, 12, 31, 23, 59, 59, 999)]
        public void ConversionsAgreeWithDotNet(int year, int month, int day, int hour, int minute, int second, int ms)
        {
            DateTime when = new DateTime(year, month, day, hour, minute, second, ms, DateTimeKind.Utc);
            Misc.SYSTEMTIME systemTime = when;

            ulong ticks = (ulong)systemTime;
            Assert.Equal((ulong)when.ToFileTimeUtc(), ticks);
            Misc.FILETIME fileTime = (Misc.FILETIME)systemTime;
            Assert.Equal(ticks, (ulong)fileTime);
            Misc.SYSTEMTIME back = (Misc.SYSTEMTIME)fileTime;
            Assert.Equal(systemTime, back);
            // The round trip must also fill wDayOfWeek to match DateTime.DayOfWeek.
            Assert.Equal((ushort)when.DayOfWeek, back.wDayOfWeek);
            Assert.Equal(when, (DateTime)(Misc.SYSTEMTIME)ticks);
        }

        [Fact]
        public void ArithmeticMovesByTicksAndTimeSpans()
        {
            Misc.SYSTEMTIME start = new DateTime(2023, 12, 31, 23, 0, 0);
            // 23:00 plus 150 minutes crosses midnight and the year end, landing at 01:30 on 1
            // January.
            Assert.Equal(new DateTime(2024, 1, 1, 1, 30, 0), (DateTime)(start + TimeSpan.FromMinutes(150)));
            Assert.Equal(new DateTime(2023, 12, 31, 22, 59, 59), (DateTime)(start - (ulong)TimeSpan.TicksPerSecond));
            Assert.Equal(new DateTime(2023, 12, 31, 23, 0, 1), (DateTime)start.AddTicks((ulong)TimeSpan.TicksPerSecond));
            Assert.Equal(new DateTime(2023, 12, 30, 23, 0, 0), (DateTime)(start - TimeSpan.FromDays(1)));
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0), (DateTime)(start + (ulong)TimeSpan.TicksPerHour));
            Assert.True(start.Equals(new DateTime(2023, 12, 31, 23, 0, 0)));

            // A default SYSTEMTIME has no valid date, so converting it throws Win32Exception, and
            // so does converting the largest FILETIME.
            Misc.SYSTEMTIME invalid = new Misc.SYSTEMTIME();
            Assert.Throws<Win32Exception>(() => (ulong)invalid);
            Assert.Throws<Win32Exception>(() => (Misc.SYSTEMTIME)(Misc.FILETIME)ulong.MaxValue);
            // SYSTEMTIME.MaxValue must pass through FILETIME unchanged.
            Assert.Equal(Misc.SYSTEMTIME.MaxValue, (Misc.SYSTEMTIME)(Misc.FILETIME)Misc.SYSTEMTIME.MaxValue);
        }

        [Fact]
        public void MakeCurrentTimeMovesTheDeviceClockOnly()
        {
            Misc.SYSTEMTIME future = new DateTime(2031, 6, 1, 12, 0, 0);
            try
            {
                // Only the device clock moves: the device reading lands within 30 seconds of the
                // set time, while the host's DateTime.Now stays before 2031.
                future.MakeCurrentTime();
                DateTime device = Misc.SYSTEMTIME.Now();
                Assert.InRange(device, new DateTime(2031, 6, 1, 12, 0, 0), new DateTime(2031, 6, 1, 12, 0, 30));
                Assert.InRange(Misc.GetLocalTime(), new DateTime(2031, 6, 1, 12, 0, 0), new DateTime(2031, 6, 1, 12, 0, 30));
                Assert.True(DateTime.Now.Year < 2031);
            }
            finally
            {
                ((Misc.SYSTEMTIME)DateTime.Now).MakeCurrentTime();
            }
            // Once the finally block sets the device clock back to host time, the two must agree
            // within 30 seconds.
            Assert.InRange((DateTime)Misc.SYSTEMTIME.Now(), DateTime.Now.AddSeconds(-30), DateTime.Now.AddSeconds(30));
        }

        [Fact]
        public void VariantTimeBecomesDateTime()
        {
            // Variant dates count days from 1899-12-30, with the fraction as the time of day, so
            // 36526.5 is noon on 2000-01-01. For a negative value the fraction still runs forward
            // within the day: -1.25 is 06:00 on 1899-12-29, not 18:00 on the 28th.
            Assert.Equal(new DateTime(1899, 12, 30), Misc.VariantTimeToDateTime(0.0));
            Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0), Misc.VariantTimeToDateTime(36526.5));
            Assert.Equal(new DateTime(2024, 2, 29, 6, 0, 0), Misc.VariantTimeToDateTime(45351.25));
            Assert.Equal(new DateTime(1899, 12, 29, 6, 0, 0), Misc.VariantTimeToDateTime(-1.25));
        }

        [Fact]
        public void CountersAdvance()
        {
            ulong frequency, first, second;
            Assert.True(Misc.SystemTimeServices.QueryPerformanceFrequency(out frequency));
            Assert.True(Misc.SystemTimeServices.QueryPerformanceCounter(out first));
            uint tick = Misc.SystemTimeServices.GetTickCount();
            Thread.Sleep(30);
            Assert.True(Misc.SystemTimeServices.QueryPerformanceCounter(out second));
            // Elapsed milliseconds are the counter difference times 1000, divided by the
            // frequency. The range of 25 to 2000 allows for timer granularity and a slow machine
            // around the 30 ms sleep.
            Assert.InRange((second - first) * 1000.0 / frequency, 25, 2000);
            // The tick counts are uint, so the subtraction still gives the right interval if the
            // counter wraps.
            Assert.InRange(Misc.SystemTimeServices.GetTickCount() - tick, 25u, 2000u);
        }
    }
}
