using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

/// <summary>
/// WAP Provisioning is used to provision settings to a WM6 device. Wap XML often uses the &lt; character or others that are the same as XML tags. To handle this, escape string characters with underscores as follows: &lt; is translated to _lt; 
/// </summary>
namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Summary description for WapProvisioning.
	/// </summary>
	public class WapProvisioning
	{
		[DllImport("cfgmgr1qa.dll")]
		private static extern uint DMLocalFree(ref IntPtr systemString);
		
		[DllImport("cfgmgr1qa.dll")]
		private static extern uint ProcessConfigDocumentCore(string wapDocument,
			uint flags,
			ref IntPtr documentPointer);
		
		/// <summary>
		///   Specifies the processing mode of ProcessConfigDocument.
		/// </summary>
		public enum ConfigFlags
		{
			/// <summary>
			///   Applies the configuration document to the device.
			/// </summary>
			Process       = 0x00000001, 
			
			/// <summary>
			///   The return value is metadata describing the configuration document.
			/// </summary>
			Metadata    = 0x00000002 
		};
		
		/// <summary>
		/// Process the Config XML and return the result
		/// </summary>
		/// <param name="wapDocument">Implements the XML for the wap prov doc</param>
		/// <param name="configFlags">Use to specify return values</param>
		/// <returns></returns>
		public static string ProcessConfigXML(string wapDocument, ConfigFlags configFlags)
		{
			// Starts as zero so that a call that does not set the pointer marshals to null.
			IntPtr documentPointer = new IntPtr(0);
			string xmlString;
			
			// Call the API
			uint returnValue = ProcessConfigDocumentCore(wapDocument,
				(uint)configFlags,
				ref documentPointer); 
			
			// Marshal the result as a string.
			xmlString = Marshal.PtrToStringUni(documentPointer);
			
			// Free the memory that was returned. 
			DMLocalFree (ref documentPointer);
			// A nonzero result is an error code, raised only after the buffer is freed.
			if (returnValue != 0)
			{
				throw new Win32Exception((int)returnValue);
			}
			return(xmlString);  
		}
		
		/// <summary>
		/// Provision the wap document from the specified file
		/// </summary>
		/// <param name="fileName">Name of the wap profisioning file</param>
		/// <param name="configFlags">ConfigFlags</param>
		/// <returns>Returns if the funciton sucessfully processes the profisioning file.</returns>
		public static string ProcessConfigFile(string fileName, ConfigFlags configFlags)
		{
			// The reader is closed before the document is processed.
			StreamReader reader = new StreamReader(fileName);
			string xml = reader.ReadToEnd();
			reader.Close();
			return ProcessConfigXML(xml, configFlags);
		}		
	}
}
