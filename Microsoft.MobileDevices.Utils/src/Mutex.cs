/*
 * Creates a named Win32 mutex through coredll and releases it; waiting and handle closing come
 * from SyncBase.
 */
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Implements a Win32 Mutex
	/// </summary>
	public sealed class Mutex : SyncBase
	{
		[DllImport(dllName, SetLastError=false)]
		static extern int CreateMutex( int lpMutexAttributes, bool InitialOwner, string lpName );

		[DllImport(dllName, SetLastError=false)]
		static extern bool ReleaseMutex( int hMutex );

		/// <summary>
		/// Creates the mutex without taking ownership.
		/// </summary>
		public Mutex( string name ) : this( false, name )
		{
		}

		public Mutex( bool initialOwner, string name )
		{
			// The SyncBase finalizer closes this handle when it is nonzero.
			handle = CreateMutex( 0, initialOwner, name );
		}

		public void ReleaseMutex()
		{
			ReleaseMutex( handle );
		}
	}
}
