using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Win32API;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.WindowsCE.Utils

{
	using Win32 = Microsoft.WindowsCE.Win32API.Win32;
	/// <summary>
	/// Process-wide holder of device facts; each string property is read once from native calls and
	/// cached in a field, so later reads never hit the device again.
	/// </summary>
	public class DeviceInformation
	{		

        /// <summary>
        /// Values match the raw number returned by GetCpuType; any other number still casts to this
        /// enum but matches no named member.
        /// </summary>
        public enum CpuType : uint
        {
            Unknown = 0x000000,
            ARMV7 = 0x5060011,
            X86 = 0x10011
        }

        public DeviceInformation() {}

	/// <summary>
	/// The setters below exist only so XML serialization can see the properties; they always throw,
	/// so deserializing into this type fails if these elements are present.
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public static DeviceInformation Device
	{
		get
		{ 
			// Lazy creation is not locked, so two threads reading at once may each build an
			// instance; only one is kept.
			if (device == null)
			{
				device = new DeviceInformation();
			}
			return device;
		}
	}
	 
	/// <summary>
        /// Gets the unique device identifier from the device
        /// </summary>
        /// <returns>Device ID GUID</returns>
        public string DeviceID
	{
		get 
		{
			// A failed native read caches "Unknown" rather than null, so the lookup is never
			// retried.
			if (deviceID == null)
			{
				deviceID = this.GetDeviceId();
			}
			return deviceID;
		}
		set
		{
			throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
		}
	}
	
        /// <summary>
        /// Gets the LCID of the device
        /// </summary>
        /// <returns>LCID</returns>
        public string Language
	{
		get 
		{
			if (language == null)
			{
				// Stored as the decimal LCID text, e.g. 1033 becomes "1033".
				language = DeviceInformation.GetCurrentLCID().ToString();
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
				// Same LCID as Language but four upper-case hex digits, e.g. 1033 becomes "0409".
				languageHex = string.Format("{0:X4}", DeviceInformation.GetCurrentLCID());
			}
			return languageHex;
		}
		set
		{
			throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
		}
	}
        /// <summary>
        /// Gets the OS build version of the device
        /// </summary>
        /// <returns>Device OS Build</returns>

        public string OSBuild
        {
            get
            {
                if (osBuild == null)
                {
                    osBuild = System.Environment.OSVersion.ToString();
                }
                return osBuild;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }
        
        /// <summary>
        /// Gets the platform name of the device
        /// </summary>
        /// <returns>Device Platform</returns>
        public string Platform
        {
            get
            {
                if (platform == null)
                {
                    platform = this.GetPlatform();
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
				// Zero doubles as "not yet read", so a device whose native call returns 0
				// (Unknown) is queried again on every read.
				if (cpu == 0) { cpu = (CpuType)Enum.ToObject(typeof(CpuType), GetCpuType()); }
				return cpu;
			}
			set
			{
				throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
			}
		}

    /// <summary>
    /// Gets the user device name for the device
    /// </summary>
    /// <returns>Device Name</returns>
	public string Name
	{
		get
		{
			if (name == null)
			{
				name = this.GetDeviceName();
			}
			return name;
		}
		set
		{
			throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
		}
	}

            /// <summary>
        /// Gets the platform product name of the device
        /// </summary>
        /// <returns>Device Product</returns>
        public string Product
        {
            get
            {
                if (product == null)
                {
                    product = this.GetProduct();
                }
                return product;
            }
            set
            {
                throw new NotSupportedException("Property is read-only.  Set is here only for serialization.");
            }
        }

        
	public bool GestureSupport
	{
		get
		{
			// The structure is built and copied to native memory on every read, even when the
			// cached answer makes the call unnecessary.
			GESTUREMETRICS gmetrics = new GESTUREMETRICS();
			gmetrics.cbSize = (uint)Marshal.SizeOf(gmetrics);
			gmetrics.dwGestureCommand = 0x00000007;
			IntPtr pStructure = Marshal.AllocHGlobal((int)(gmetrics.cbSize));
			try
			{
                Marshal.StructureToPtr(gmetrics, pStructure, true);
				// SPI_GETGESTURE = 0x0109
				if (gestureSupport == -1)
				{
					bool rCode = Win32.SystemParametersInfo(0x0109, 0, pStructure, 0);
					if (rCode == false)
					{
						// Only errors 50 (not supported) and 120 (not implemented) are taken as
						// "gestures not supported"; any other failure throws and leaves the cache
						// at -1 so the next read retries.
						if (Win32.GetLastError() == 50 || Win32.GetLastError() == 120)
						{
							gestureSupport = 0;
						}
						else
						{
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
                // free our native C memory
				Marshal.FreeHGlobal(pStructure);
			}
			
			if (gestureSupport == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	
	public Rectangle ScreenSize
	{
		get
		{
			// we'll use getSystemMetrics to help us out
			// SM_CXSCREEN = 0x00000000,
			// SM_CYSCREEN = 0x00000001,
			int xValue = Win32.GetSystemMetrics((int)GSM.CXSCREEN);
			int yValue = Win32.GetSystemMetrics((int)GSM.CYSCREEN);
			return new Rectangle(0,0,xValue, yValue);
		}
	}

		/// <summary>
        /// Gets the unique hardware id Guid for the device
        /// </summary>
        /// <returns>Guid</returns>
        private string GetDeviceId()
        {
            // The native call fills exactly 16 bytes, the size a Guid needs.
            byte[] arr = new byte[16];
            string deviceID = unknown;
            if (DeviceInformation.GetDeviceId(arr))
            {
                Guid guid = new Guid(arr);
                deviceID = guid.ToString();
            }
            return deviceID;
        }

        /// <summary>
        /// Gets the device user's name from the device.
        /// </summary>
        /// <returns>Device User's Name</returns>
        private string GetDeviceName()
        {
            // The length passed equals the buffer capacity, so the native side may fill up to 1000
            // characters.
            int stringSize = 1000;
            StringBuilder sb = new StringBuilder(stringSize);            
            string name = unknown;

            if (DeviceInformation.GetDeviceName(sb, stringSize))
            {
                name = sb.ToString();
            }
            return name;
        }

        /// <summary>
        /// Gets the platform of the device (i.e. PocketPC 2008 or SmartPhone5)
        /// </summary>
        /// <returns>Device platform</returns>
        private string GetPlatform()
        {
            int stringSize = 1000;
            StringBuilder sb = new StringBuilder(stringSize);
            string platform = unknown;

            if (DeviceInformation.GetPlatform(sb, stringSize))
            {
                platform = sb.ToString();
            }
            return platform;
        }

        /// <summary>
        /// Gets the product of the device (i.e. PocketPC 2008)
        /// </summary>
        /// <returns>Device product name</returns>
        private string GetProduct()
        {
            int stringSize = 1000;
            StringBuilder sb = new StringBuilder(stringSize);
            string product = unknown;

            if (DeviceInformation.GetProduct(sb, stringSize))
            {
                product = sb.ToString();
            }
            return product;
        }

        /// <summary>
        /// Returned by the private getters whenever a native call reports failure.
        /// </summary>
        private const string unknown = "Unknown";


        // locale
        private string deviceID;
        private string language;
        private string languageHex;
		// rest
        private string platform;
        private string product;
        
        // singleton
        private static DeviceInformation device = null;
        
        private CpuType cpu;
        private string name;
        private string osBuild;
        
        #region Native calls

        // some unique pathes where we need some native methods for CF
        [DllImport(@".\qa.dll")]
        private static extern bool GetDeviceId(byte[] buf);
        
        [DllImport(@".\qa.dll")]
        private static extern uint GetCpuType();
        
        [DllImport(@".\qa.dll")]
        private static extern bool GetDeviceName(StringBuilder buffer, int length);
        [DllImport(@".\qa.dll")]
        private static extern bool GetPlatform(StringBuilder buffer, int length);
        [DllImport(@".\qa.dll")]
        private static extern bool GetProduct(StringBuilder buffer, int length);
        [DllImport(@".\qa.dll")]        
        private static extern int GetCurrentLCID();
        
        #endregion

		/// <summary>
		/// Starts at -1 so the first GestureSupport read probes the system.
		/// </summary>
		private int gestureSupport = -1;
	}
}
