/*
 * Collects facts about the device (id, CPU type, name, platform, product, language, OS build,
 * gesture support and screen size), mostly by calling into a native library. Each property except
 * GestureSupport and ScreenSize caches its answer in an instance field on first read, so the
 * native query runs at most once per instance. Device hands out one lazily created shared
 * instance, but the public constructor still allows other instances, each with its own cache.
 * Setters exist only so the properties can be serialized, and all of them throw. String queries go
 * through private helpers that fill a 1000-character buffer and fall back to "Unknown" when the
 * native call fails.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.WindowsCE.Utils
{
    using Win32 = Microsoft.WindowsCE.Win32API.Win32;
    /// <summary>
    /// This class is intendded to hold device-specific information not available
    /// from standard .Net interfaces.
    /// </summary>
    /// <remarks>
    /// utility-managed applications (e.g. log) should not call environment queries
    /// if information is already stored here.
    /// </remarks>
    public class DeviceInformation
    {
        /// <summary>
        /// CPU Types - these are the values returned by the native GetCpuType.
        /// </summary>
        public enum CpuType : uint
        {
            Unknown = 0,
            ARMV7 = 84279313,
            X86 = 65553
        };

        #region Singleton
        /// <summary>
        /// Backing field for Device; it stays null until the first read of that property.
        /// </summary>
        static DeviceInformation device = null;

        [System.Xml.Serialization.XmlIgnore]
        public static DeviceInformation Device
        {
            get
            {
                // The first read creates the instance, and later reads return the same object.
                if (device == null)
                {
                    device = new DeviceInformation();
                }
                return device;
            }
        }

        public DeviceInformation()
        {
        }
        #endregion

        #region PInvoke code
        /// <summary>
        /// Fills a caller-supplied byte buffer; GetDeviceId() passes 16 bytes and turns them into a
        /// Guid.
        /// </summary>
        [DllImport(@".\qa.dll", EntryPoint = "GetDeviceId")]
        private static extern bool GetDeviceId(byte[] buf);

        [DllImport(@".\qa.dll", EntryPoint = "GetCpuType")]
        private static extern uint GetCpuType();

        /// <summary>
        /// The native string queries take a buffer and its capacity; the helpers below pass 1000
        /// for both.
        /// </summary>
        [DllImport(@".\qa.dll", EntryPoint = "GetDeviceName")]
        private static extern bool GetDeviceName(
            StringBuilder buffer,
            int length
            );

        [DllImport(@".\qa.dll", EntryPoint = "GetPlatform")]
        private static extern bool GetPlatform(
            StringBuilder buffer,
            int length
            );

        [DllImport(@".\qa.dll", EntryPoint = "GetProduct")]
        private static extern bool GetProduct(
            StringBuilder buffer,
            int length
            );

        /// <summary>
        /// Both Language and LanguageHex call this, and each caches its own formatted result.
        /// </summary>
        [DllImport(@".\qa.dll", EntryPoint = "GetCurrentLCID")]
        private static extern int GetCurrentLCID();
        #endregion

        #region Internal Properties
        /// <summary>
        /// A null field means the property has not been read yet. Because failed queries return
        /// "Unknown" rather than null, a failure is cached too and is not retried.
        /// </summary>
        string deviceID = null;
        string language = null;
        string languageHex = null;
        string platform = null;
        string product = null;
        /// <summary>
        /// Unknown doubles as "not yet read", so if the native call returns 0 the query repeats on
        /// every read of Cpu.
        /// </summary>
        CpuType cpu = CpuType.Unknown;
        string name = null;
        private const string unknown = "Unknown";

        string osBuild = null;
        /// <summary>
        /// -1 means not queried yet, 0 means no gesture support and 1 means supported.
        /// </summary>
        int gestureSupport = -1;

        /// <summary>
        /// Goes into the metrics structure's dwGestureCommand, while spiGestureConfig is the action
        /// passed to SystemParametersInfo.
        /// </summary>
        private const uint gestureCommand = 7;
        private const uint spiGestureConfig = 265;
        #endregion

        #region Public Properties
        public string DeviceID
        {
            get
            {
                if (deviceID == null)
                {
                    deviceID = GetDeviceId();
                }
                return deviceID;
            }
            set
            {
                // Every setter in this class throws, so deserializing into this type fails as soon
                // as any of these properties is assigned.
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string Language
        {
            get
            {
                if (language == null)
                {
                    // Decimal form of the locale id, for example 1033 becomes "1033".
                    language = GetCurrentLCID().ToString();
                }
                return language;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string LanguageHex
        {
            get
            {
                if (languageHex == null)
                {
                    // X4 gives uppercase hex padded to at least four digits, for example 1033
                    // becomes "0409".
                    languageHex = string.Format("{0:X4}", GetCurrentLCID());
                }
                return languageHex;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string OSBuild
        {
            get
            {
                if (osBuild == null)
                {
                    // Comes from the managed runtime rather than the native library.
                    osBuild = Environment.OSVersion.ToString();
                }
                return osBuild;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string Platform
        {
            get
            {
                if (platform == null)
                {
                    platform = GetPlatform();
                }
                return platform;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public CpuType Cpu
        {
            get
            {
                if (cpu == CpuType.Unknown)
                {
                    // Enum.ToObject keeps a value with no named member as its raw number instead
                    // of mapping it to Unknown.
                    cpu = (CpuType)Enum.ToObject(typeof(CpuType), GetCpuType());
                }

                return cpu;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string Name
        {
            get
            {
                if (name == null)
                {
                    name = GetDeviceName();
                }
                return name;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public string Product {
            get {
                if (product == null) {
                    product = GetProduct();
                }
                return product;
            }
            set {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        public bool GestureSupport
        {
            get
            {
                // The structure is built, copied into unmanaged memory and freed on every read,
                // although SystemParametersInfo itself runs only while gestureSupport is still -1.
                GESTUREMETRICS metrics = new GESTUREMETRICS();
                // cbSize carries the marshaled size, which is the same size used for the
                // allocation below.
                metrics.cbSize = (uint)Marshal.SizeOf(metrics);
                metrics.dwGestureCommand = gestureCommand;
                
                IntPtr metricsBuf = Marshal.AllocHGlobal((int)metrics.cbSize);
                try
                {
                    Marshal.StructureToPtr(metrics, metricsBuf, true);

                    if (gestureSupport == -1)
                    {
                        // GetLastError returns ERROR_NOT_SUPPORTED (50) or ERROR_CALL_NOT_IMPLEMENTED (120)
                        // when the gesture query isn't known; in that case gestures are reported as not supported.
                        if (! Win32.SystemParametersInfo(spiGestureConfig, 0, metricsBuf, 0))
                        {
                            // Only these two are cached as "no gestures"; any other failure
                            // throws and leaves the value unqueried, so the next read tries again.
                            if (Win32.GetLastError() == 50 || Win32.GetLastError() == 120) 
                            {
                                gestureSupport = 0;
                            }
                            else
                            {
                                // Any other error code reaches this throw, and gestureSupport
                                // stays -1.
                                throw new Win32APIException("Utils.Net GestureSupport (get):  pInvoked call to SystemParametersInfo failed.");
                            }
                        }
                        else
                        {
                            gestureSupport = 1;
                        }
                    }
                }
                finally
                {
                    // The buffer is freed even when the exception above is thrown.
                    Marshal.FreeHGlobal(metricsBuf);
                }

                // Only the cached value 1 gives true.
                return gestureSupport != 0;
            }
        }

        /// <summary>
        /// Return the device's dimensions in terms of pixels.
        /// If monitor dimensions are required, you need to ask Win32 API.
        /// </summary>
        /// <remarks>
        /// The device's top left will be Rectangle(0,0) in both cases.  
        /// Any mulitmonitor complicating factors would go here.
        /// </remarks>
        public Rectangle ScreenSize
        {
            get
            {
                // Size of the whole screen in pixels; the origin is always 0,0.
                int width = Win32.GetSystemMetrics((int)GSM.CXSCREEN);
                int height = Win32.GetSystemMetrics((int)GSM.CYSCREEN);
                return new Rectangle(0, 0, width, height);
            }
        }
        #endregion

        #region Utilities
        private string GetDeviceId()
        {
            // Guid(byte[]) needs exactly 16 bytes, so the buffer size must stay at 16.
            byte[] buf = new byte[16];
            // Returned unchanged when the native call reports failure.
            string result = unknown;

            if (GetDeviceId(buf) == true)
            {
                Guid g = new Guid(buf);
                // Guid.ToString gives 32 hex digits grouped by hyphens.
                result = g.ToString();
            }
            return result;
        }

        private string GetDeviceName()
        {
            // The same number is used as the StringBuilder capacity and as the length passed to
            // the native call, so the two always agree.
            int bufferSize = 1000;
            StringBuilder buffer = new StringBuilder(bufferSize);
            string result = unknown;

            // Whatever the native side wrote into the buffer becomes the result; an empty buffer
            // gives an empty string, not "Unknown".
            if (GetDeviceName(buffer, bufferSize) == true)
            {
                result = buffer.ToString();
            }
            return result;
        }

        private string GetPlatform()
        {
            int bufferSize = 1000;
            StringBuilder buffer = new StringBuilder(bufferSize);
            string result = unknown;

            if (GetPlatform(buffer, bufferSize) == true)
            {
                result = buffer.ToString();
            }
            return result;
        }

        private string GetProduct()
        {
            int bufferSize = 1000;
            StringBuilder buffer = new StringBuilder(bufferSize);
            string result = unknown;

            if (GetProduct(buffer, bufferSize) == true)
            {
                result = buffer.ToString();
            }
            return result;
        }
        #endregion
    }
}
