using System;
using System.Collections;                   // for IEnumerable
using System.ComponentModel;                // for Win32Exception
using System.Diagnostics;                   // for Debug
using System.Globalization;                 // for CultureInfo
using System.Runtime.InteropServices;       // for Marshal

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// A DataShare object manages a binary-compatible string dictionary designed to share stateful
    /// information between tools and scripts.  This object is a thin wrapper over a group of Win32
    /// APIs and is not sophisticated.
    /// </summary>
    /// <example>
    /// This example demonstrates how to read values and record the end of a test.
    /// <code>
    /// string buffer = null;
    /// DataShare dataFile = null;
    /// try
    /// {
    ///     dataFile = new DataShare(@"MDDT-Pocket Outlook");
    ///     // Has a test been up and is it not completed yet?
    ///     string uiskey = @"MDDT-Pocket Outlook-{BFC48D55-A8C9-4e5f-94E3-2A46D9624DC0}";
    ///     string uidkey = uiskey + @"-{48E05A16-933F-4889-A7A9-36FC2567753E}";
    ///     if (((buffer = (string)dataFile[uiskey]) != null) &amp;&amp;
    ///         ((buffer = (string)dataFile[uidkey]) != null))
    ///         dataFile["END-OF-TEST"] = "Pocket Outlook";
    /// }
    /// finally
    /// {
    ///     if (dataFile != null)
    ///     {
    ///         dataFile.Dispose();
    ///         dataFile = null;
    ///     }
    /// }
    /// </code>
    /// </example>
    public sealed class DataShare : IDisposable, IEnumerable
    {
        #region Constructors and Destructors

        /// <summary>
        /// Creates an instance of this object representing the file mapping specified by the name parameter.
        /// If the file mapping object does not exist, it is created.
        /// </summary>
        /// <remarks>
        /// The file mapping is limited to a maximum size of 64 Kb.
        /// </remarks>
        /// <param name="name">
        /// The name of the file mapping object.Two file mapping objects are the same if their names are the same.
        /// This name can have a "Global\" or "Local\" prefix to explicitly create the object in the global or
        /// session name space.
        /// </param>
        /// <exception cref="System.TimeoutException">
        /// Occurs when ownership of the named device synchronization mutex cannot be obtained within 
        /// three seconds.
        /// </exception>
        /// <exception cref="System.ComponentModel.Win32Exception">
        /// Occurs when a Win32 API returns an unexpected error.
        /// </exception>
        public DataShare(string name)
        {
            // The mapping is always requested at 64 Kb, and the table inside it can never grow
            // past what a 16-bit used count can express.
            Initialize(name, maximumBytes);
        }

        /// <summary>
        /// This finalizer allows the handles to be released even if the developer forgets to call Dispose.
        /// </summary>
        ~DataShare()
        {
            Dispose(false);
        }

        #region Private Implementation Members

        /// <summary>
        /// 65536 bytes, one more than the 16-bit used count in the header can hold.
        /// </summary>
        private const uint maximumBytes = UInt16.MaxValue + 1; // 64 Kb
        private const uint maximumWait = 3000; // 3 Seconds
        private IntPtr mutex = IntPtr.Zero;
        private IntPtr map = IntPtr.Zero;

        #endregion

        #endregion

        #region Public Types

        /// <summary>
        /// Thrown when the shared table does not carry the expected version signature.
        /// </summary>
        public class InvalidVersionException : ExternalException
        {
            #region Constructors

            public InvalidVersionException()
            {
            }

            #endregion
        }

        /// <summary>
        /// Thrown when the synchronization mutex cannot be obtained in time.
        /// </summary>
        public class TimeoutException : SystemException
        {
            #region Constructors

            public TimeoutException()
            {
            }

            #endregion
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the value stored under the specified key.
        /// </summary>
        /// <exception cref="System.TimeoutException">
        /// Occurs when ownership of the named device synchronization mutex cannot be obtained within 
        /// three seconds.
        /// </exception>
        public object this[object key]
        {
            get
            {
                // An abandoned mutex is owned all the same; any other non-zero wait result is
                // reported as a timeout.
                uint ret = SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
                if ((0 != ret) && (SafeNativeMethods.WAIT_ABANDONED != ret))
                    throw new TimeoutException();
                try
                {
                    return TableV1.Read(key.ToString(), map);
                }
                finally
                {
                    SafeNativeMethods.ReleaseMutex(mutex);
                    // Keeps this object reachable until the handles are released, so the finalizer
                    // cannot close them during the native call.
                    GC.KeepAlive(this);
                }
            }
            set
            {
                uint ret = SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
                if ((0 != ret) && (SafeNativeMethods.WAIT_ABANDONED != ret))
                    throw new TimeoutException();
                try
                {
                    // Storing null removes the key; other values are stored as their ToString
                    // text.
                    TableV1.Write(key.ToString(), ((null == value) ? null : value.ToString()), map);
                }
                finally
                {
                    SafeNativeMethods.ReleaseMutex(mutex);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Dispose of the object and dependent resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tell the GC that the Finalize process no longer needs to be run for this object.
            GC.SuppressFinalize(this);
        }

        ///<summary>
        /// Creates a snapshot copy of the data in the file mapping.
        /// </summary>
        /// <returns>The snapshot of the data held in the file mapping.</returns>
        /// <exception cref="System.TimeoutException">
        /// Occurs when ownership of the named device synchronization mutex cannot be obtained within 
        /// three seconds.
        /// </exception>
        public IDictionary GetSnapshot()
        {
            uint ret = SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
            if ((0 != ret) && (SafeNativeMethods.WAIT_ABANDONED != ret))
                throw new TimeoutException();
            try
            {
                return TableV1.GetSnapshot(map);
            }
            finally
            {
                SafeNativeMethods.ReleaseMutex(mutex);
                GC.KeepAlive(this);
            }
        }

        ///<summary>
        /// Returns a <see cref="System.Collections.IEnumerator"/> that can iterate through the entries
        /// in the <see cref="System.Collections.IDictionary"/> returned by the GetSnapshot method.
        /// </summary>
        /// <returns>
        /// The <see cref="System.Collections.IEnumerator"/> object.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // The enumerator walks a copy, so changes made by other processes afterwards are not
            // seen.
            IDictionary snapshot = GetSnapshot();
            return snapshot.GetEnumerator();
        }

        #endregion

        #region Private Implementation Members

        /// <summary>
        /// Handles are closed in this order: the map first, then the mutex. Both fields are zeroed,
        /// so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.   
            if (disposing)
            {
                // Dispose managed resources.
            }

            // Clean up unmanaged resources here.   
            if (IntPtr.Zero != map)
            {
                SafeNativeMethods.CloseHandle(map);
                GC.KeepAlive(this);
                map = IntPtr.Zero;
            }
            if (IntPtr.Zero != mutex)
            {
                SafeNativeMethods.CloseHandle(mutex);
                GC.KeepAlive(this);
                mutex = IntPtr.Zero;
            }
        }

        /// <exception cref="System.TimeoutException">
        /// Occurs when ownership of the named device synchronization mutex cannot be obtained within 
        /// three seconds.
        /// </exception>
        /// <exception cref="System.ComponentModel.Win32Exception">
        /// Occurs when a Win32 API returns an unexpected error.
        /// </exception>
        private void Initialize(string name, ulong maximumSize)
        {
            // The mutex and the mapping share one name, which is how every process finds both the
            // lock and the table.
            mutex = SafeNativeMethods.CreateMutex(IntPtr.Zero, 0, name);
            if (IntPtr.Zero == mutex)
            {
                throw new Win32Exception();
            }
            uint ret = SafeNativeMethods.WaitForSingleObject(mutex, maximumWait);
            if ((0 != ret) && (SafeNativeMethods.WAIT_ABANDONED != ret))
                throw new TimeoutException();
            try
            {
                map = SafeNativeMethods.CreateFileMapping(new IntPtr(SafeNativeMethods.INVALID_HANDLE_VALUE),
                    IntPtr.Zero, SafeNativeMethods.PAGE_READWRITE,
                    (uint)(maximumSize >> 32), (uint)(maximumSize & uint.MaxValue), name);
                if (IntPtr.Zero == map)
                {
                    throw new Win32Exception();
                }
                // Only the process that created the mapping writes the header; others attach to
                // the existing table. This check is done under the mutex, so two creators cannot
                // both initialize it.
                if (SafeNativeMethods.ERROR_ALREADY_EXISTS != Marshal.GetLastWin32Error())
                    TableV1.Initialize(map);
            }
            finally
            {
                SafeNativeMethods.ReleaseMutex(mutex);
                GC.KeepAlive(this);
            }
        }

        #endregion

        #region Private Types

        /// <summary>
        /// Layout: a 4-byte signature, a 2-byte used count (header included), then records of
        /// [UInt16 key length][key chars][UInt16 value length][value chars], with lengths counted
        /// in UTF-16 chars.
        /// </summary>
        private class TableV1 : IDisposable
        {
            internal static void Initialize(IntPtr map)
            {
                // 6 bytes: the signature plus the used count, which starts at 6 for an empty
                // table.
                uint size = sizeof(Int32) + sizeof(Int16);
                IntPtr view = SafeNativeMethods.MapViewOfFile(map, SafeNativeMethods.FILE_MAP_WRITE, 0, 0, size);
                try
                {
                    Marshal.WriteInt32(view, 0, (int)versionSignature);
                    Marshal.WriteInt16(view, sizeof(Int32), (Int16)size);
                }
                finally
                {
                    SafeNativeMethods.UnmapViewOfFile(view);
                }
            }

            internal static string Read(string name, IntPtr map)
            {
                using (TableV1 table = new TableV1(map))
                {
                    uint offset, length = 0;
                    if (table.ReadHeader() && table.Find(name, out offset, ref length))
                    {
                        // The value starts past both length fields and the key. For a record at
                        // offset 6 with key "ab", that is 6 + 4 + 4 = byte 14.
                        IntPtr ptr = (IntPtr)(table.view.ToInt64() + offset +
                            2 * sizeof(Int16) + name.Length * sizeof(char));
                        return Marshal.PtrToStringUni(ptr, (int)length);
                    }
                }
                return null;
            }

            internal static IDictionary GetSnapshot(IntPtr map)
            {
                Hashtable result = new Hashtable();
                using (TableV1 table = new TableV1(map))
                {
                    if (table.ReadHeader())
                    {
                        long header = table.view.ToInt64() + sizeof(Int32) + sizeof(Int16);
                        long limit = table.view.ToInt64() + table.size;
                        // At least one length field must remain before the limit, or no record can
                        // start.
                        while (header < (limit - sizeof(Int16)))
                        {
                            UInt16 length = (UInt16)Marshal.ReadInt16((IntPtr)header);
                            long end = header + sizeof(Int16) + (length * sizeof(char));
                            // A key length that runs past the used area ends the scan, and entries
                            // read so far are kept.
                            if (end > (limit - sizeof(Int16)))
                                break; // corrupted table!
                            string key = Marshal.PtrToStringUni((IntPtr)(header + sizeof(Int16)), length);
                            length = (UInt16)Marshal.ReadInt16((IntPtr)end);
                            header = end + sizeof(Int16) + (length * sizeof(char));
                            if (header > limit)
                                break; // corrupted table!
                            result[key] = Marshal.PtrToStringUni((IntPtr)(end + sizeof(Int16)), length);
                        }
                    }
                }
                return result;
            }

            internal static void Write(string name, string value, IntPtr map)
            {
                bool found;
                uint offset, length = 0;
                uint used;
                using (TableV1 table = new TableV1(map))
                {
                    if (!table.ReadHeader())
                        throw new InvalidVersionException();
                    found = table.Find(name, out offset, ref length);
                    used = table.size;
                }
                if ((null == value) && !found)
                    return;
                string s = (null == value) ? "" : value;
                // Lengths are stored as UInt16, so longer strings could not be encoded.
                if ((name.Length > UInt16.MaxValue) || (s.Length > UInt16.MaxValue))
                    throw new ArgumentOutOfRangeException();
                // used becomes the table size after the write. It grows only for a longer value or
                // a new record, and shrinks later for a shorter value.
                if (s.Length > length)
                    used += (uint)((s.Length - length) * sizeof(char));
                if (!found)
                    used += (uint)(2 * sizeof(Int16) + (name.Length * sizeof(char)));
                // The used count is stored in 16 bits, so the table cannot reach 64 Kb.
                if (used > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException();
                // The view is mapped to the size after the write, so it must cover both the old
                // and the new extent before anything is moved.
                IntPtr view = SafeNativeMethods.MapViewOfFile(map, SafeNativeMethods.FILE_MAP_WRITE, 0, 0, used);
                if (IntPtr.Zero == view)
                {
                    throw new Win32Exception();
                }
                try
                {
                    // For a new key, Find set offset to the old used size, so the record is
                    // appended at the end.
                    long destination = view.ToInt64() + offset;
                    if (!found)
                    {
                        Marshal.WriteInt16((IntPtr)destination, (Int16)name.Length);
                        destination += sizeof(Int16);
                        Marshal.Copy(name.ToCharArray(), 0, (IntPtr)destination, name.Length);
                        destination += name.Length * sizeof(char);
                        Marshal.WriteInt16((IntPtr)destination, (Int16)s.Length);
                        destination += sizeof(Int16);
                        Marshal.Copy(s.ToCharArray(), 0, (IntPtr)destination, s.Length);
                    }
                    else
                    {
                        if (null != value)
                        {
                            destination += 2 * sizeof(Int16) + name.Length * sizeof(char);
                            long source = destination + length * sizeof(char);
                            // The tail after the old value is shifted to sit right after the new
                            // value; the byte count is the old used size minus the source offset.
                            // It must move before the new chars are copied over it.
                            SafeNativeMethods.memmove((IntPtr)(destination + s.Length * sizeof(char)),
                                (IntPtr)source,
                                (UIntPtr)((UInt16)Marshal.ReadInt16(view, sizeof(Int32)) -
                                ((UInt16)(source - view.ToInt64()))));
                            Marshal.WriteInt16((IntPtr)(destination - sizeof(Int16)), (Int16)s.Length);
                            Marshal.Copy(s.ToCharArray(), 0, (IntPtr)destination, s.Length);
                        }
                        else
                        {
                            // On delete, the whole record is removed by pulling the tail down over
                            // it.
                            long source = destination + (2 * sizeof(Int16) + (name.Length + length) * sizeof(char));
                            SafeNativeMethods.memmove((IntPtr)destination,
                                (IntPtr)source,
                                (UIntPtr)((UInt16)Marshal.ReadInt16(view, sizeof(Int32)) -
                                ((UInt16)(source - view.ToInt64()))));
                            // This subtracts the key part here; the value part is taken off by the
                            // shrink step below, since s is empty.
                            used -= (uint)(2 * sizeof(Int16) + name.Length * sizeof(char));
                        }
                    }
                    if (s.Length < length)
                        used -= (uint)((length - s.Length) * sizeof(char));
                    // Cast to Int16, so a used count of 32768 or more is stored as its bit pattern
                    // and read back as UInt16.
                    Marshal.WriteInt16(view, sizeof(Int32), (Int16)used);
                }
                finally
                {
                    SafeNativeMethods.UnmapViewOfFile(view);
                }
            }

            TableV1(IntPtr map)
            {
                // The whole mapping is mapped read-only; size comes from VirtualQuery, and
                // ReadHeader later cuts it down to the used count.
                this.view = SafeNativeMethods.MapViewOfFile(map,
                    SafeNativeMethods.FILE_MAP_READ, 0, 0, 0);
                if (IntPtr.Zero == view)
                {
                    throw new Win32Exception();
                }
                uint size = (uint)Marshal.SizeOf(
                    typeof(SafeNativeMethods.MEMORY_BASIC_INFORMATION));
                SafeNativeMethods.MEMORY_BASIC_INFORMATION memoryInfo = 
                    new SafeNativeMethods.MEMORY_BASIC_INFORMATION();
                // A short return means the region size could not be read, and without it no bounds
                // can be kept.
                if (size != SafeNativeMethods.VirtualQuery(view, ref memoryInfo, size))
                    throw new NotSupportedException();
                Debug.Assert(SafeNativeMethods.MEM_MAPPED == memoryInfo.Type);
                this.size = memoryInfo.RegionSize;
            }

            ~TableV1()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                // Tell the GC that the Finalize process no longer needs to be run for this object.
                GC.SuppressFinalize(this);
            }

            void Dispose(bool disposing)
            {
                // If you need thread safety, use a lock around these  
                // operations, as well as in your methods that use the resource.   
                if (disposing)
                {
                    // Dispose managed resources.
                }

                // Clean up unmanaged resources here.   
                if (IntPtr.Zero != view)
                {
                    SafeNativeMethods.UnmapViewOfFile(view);
                    GC.KeepAlive(this);
                    view = IntPtr.Zero;
                }
            }

            bool Find(string name, out uint offset, ref uint valueLength)
            {
                long limit = view.ToInt64() + size;
                long header = view.ToInt64() + sizeof(Int32) + sizeof(Int16);
                while (header < (limit - sizeof(Int16)))
                {
                    UInt16 length = (UInt16)Marshal.ReadInt16((IntPtr)header);
                    long end = header + sizeof(Int16) + (length * sizeof(char));
                    if (end > (limit - sizeof(Int16)))
                        break; // corrupted table!
                    string key = Marshal.PtrToStringUni((IntPtr)(header + sizeof(Int16)), length);
                    length = (UInt16)Marshal.ReadInt16((IntPtr)end);
                    long next = end + sizeof(Int16) + (length * sizeof(char));
                    if (next > limit)
                        break; // corrupted table!
                    // Keys match by ordinal, case-sensitive comparison; the first match wins.
                    if (0 == String.Compare(key, name, false, CultureInfo.InvariantCulture))
                    {
                        offset = (uint)(header - view.ToInt64());
                        valueLength = length;
                        return true;
                    }
                    header = next;
                }
                // When the key is not found, offset is the end of the used area, which is where
                // Write appends.
                offset = size;
                return false;
            }

            bool ReadHeader()
            {
                uint signature;
                uint used;
                signature = (uint)Marshal.ReadInt32(view, 0);
                used = (UInt16)Marshal.ReadInt16(view, sizeof(UInt32));
                // A table whose used count exceeds the mapped region is treated as invalid rather
                // than read past the region.
                if ((versionSignature != signature) || (used > size))
                    return false;
                // Limit the table to the used bytes
                this.size = used;
                return true;
            }

            const uint versionSignature = 0x4EB31D8E;
            IntPtr view;
            uint size; // of table
        }

        private class SafeNativeMethods
        {
            internal const int INVALID_HANDLE_VALUE = -1;
            internal const uint PAGE_READWRITE = 0x04;
            internal const int ERROR_ALREADY_EXISTS = 183;
            internal const uint WAIT_OBJECT_0 = 0x00000000;
            internal const uint WAIT_ABANDONED = 0x00000080;
            internal const uint FILE_MAP_WRITE = 0x0002;
            internal const uint FILE_MAP_READ = 0x0004;
            internal const uint MEM_MAPPED = 0x00040000;

            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern IntPtr CreateMutex(
                IntPtr lpMutexAttributes, int bInitialOwner,
                string lpName);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern IntPtr CreateFileMapping(IntPtr hFile,
                IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh,
                uint dwMaximumSizeLow, string lpName);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern uint WaitForSingleObject(IntPtr hHandle,
                uint dwMilliseconds);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
                uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow,
                uint dwNumberOfBytesToMap);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern IntPtr UnmapViewOfFile(IntPtr lpBaseAddress);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern int ReleaseMutex(IntPtr hMutex);
            [DllImport("coredll.dll", SetLastError=true)]
            internal static extern int CloseHandle(IntPtr hObject);

            [DllImport("coredll.dll")]
            internal static extern uint VirtualQuery(IntPtr lpAddress,
                ref MEMORY_BASIC_INFORMATION lpBuffer, uint dwLength);
            internal struct MEMORY_BASIC_INFORMATION
            {
                internal IntPtr BaseAddress;
                internal IntPtr AllocationBase;
                internal uint AllocationProtect;
                internal uint RegionSize;
                internal uint State;
                internal uint Protect;
                internal uint Type;
            }

            [DllImport("coredll.dll")]
            internal static extern IntPtr memmove([Out] IntPtr dest, IntPtr src, [In] UIntPtr count);
        }

        #endregion
    }
}
