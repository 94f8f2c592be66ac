using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Base for native wait handles; a subclass sets handle, and the finalizer closes it once the
	/// object is collected. There is no explicit close, so the handle lives until finalization.
	/// </summary>
	public class SyncBase
	{
		protected const string dllName = "coredll.dll";
		protected const int WAIT_OBJECT_0 = 0;
		protected const int WAIT_TIMEOUT = 258;
		protected const int WAIT_ABANDONED = 0x80;
		protected const int INFINITE = -1;
		protected int handle = 0;

		[DllImport(dllName, SetLastError=false)]
		protected static extern bool CloseHandle( int hMutex);

		[DllImport(dllName, SetLastError=false)]
		protected static extern int WaitForSingleObject( int hHandle, int dwMilliseconds );


		~SyncBase()
		{
			if (handle != 0)
			{
				CloseHandle (handle);
			}
		}

		/// <summary>
		/// Returns true when signalled and false on timeout; any other result, such as a failed
		/// wait on a bad handle, throws instead of returning.
		/// </summary>
		public bool WaitOne(int milliseconds)
		{
			int ret = WaitForSingleObject( handle, milliseconds );

			bool result = true;

			// An abandoned mutex is owned by this thread all the same.
			if ( ret == WAIT_OBJECT_0 || ret == WAIT_ABANDONED )
			{
				result = true;
			}
			else if ( ret == WAIT_TIMEOUT )
			{
				result = false;
			}
			else
			{
				throw new System.InvalidOperationException( "WaitForSingleObject returned unknown value: " + ret.ToString() );
			}
			return result;
		}

		public bool WaitOne()
		{
			// INFINITE (-1) blocks until the object is signalled.
			return WaitOne( INFINITE );
		}
	}

	/// <summary>
	/// Implements a Win32 Event
	/// </summary>
	public class Event : SyncBase
	{
		private const string eventDllName = "qa.dll";

		/// <param name="lpSecurityAttributes"> (int) Not Supported </param>
		/// <param name="manualReset">True == Manual Event, False = Automatic event</param>
		/// <param name="initialState">True creates the event as a signalled object, False creates an unsignaled event</param>
		/// <param name="lpName">The name of the event</param>
		[DllImport("coredll.dll", SetLastError=false)]
		static extern int CreateEvent( int lpSecurityAttributes, bool bManualReset, bool bInitialState, string lpName );

		/// <param name="handle">Manual Reset Event Handle</param>
		[DllImport(eventDllName, EntryPoint="SetEventEx", SetLastError=false)]
		static extern bool SetEvent( int handle );

		[DllImport(eventDllName, EntryPoint="ResetEventEx", SetLastError=false)]
		static extern bool ResetEvent( int handle );


		/// <summary>
		/// Always makes a manual-reset event that starts unsignalled; a named event that already
		/// exists is opened rather than created.
		/// </summary>
		public Event( string name)
		{
			this.CreateEvent( true, false, name);
		}

		public bool SetEvent()
		{
			return SetEvent( this.handle );
		}

		public bool ResetEvent()
		{
			return ResetEvent( handle );
		}

		private void CreateEvent( bool manualReset, bool initialState, string name )
		{
			// CF only supports the unicode version of this function
			handle = CreateEvent(0,   manualReset,  initialState,  name);
			// A zero handle means creation failed; throwing here stops a wait on an invalid handle
			// later.
			if (handle == 0)
			{
				throw new ArgumentException("Failed to create Event: " + name);
			}
		}
	}

}
