using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils.CePerf
{
  /// <summary>
  /// Provides support for logging and some process control.
  /// </summary>
  public class CePerfInterop
  {
    // these constants are from the ce_perf.h header file.  P/Invoke
    // doesn't like constants.  And you will get erors of the type "Dll entry
    // point not found" if you have a const uint32 rather than
    // protected static uint=....
    //
    protected static uint CEPERF_STORE_RAM=0x00000001;
    protected static uint CEPERF_STORE_FILE=0x00000002;
    protected static uint CEPERF_STORE_CELOG=0x00000004;
    protected static uint CEPERF_STORE_DEBUGOUT=0x00000008;
    protected static uint CEPERF_STORE_REGISTRY=0x00000010;
    protected static uint CEPERF_STORE_BINARY=0x00001000;
    protected static uint CEPERF_STORE_TEXT=0x00002000;
    protected static uint CEPERF_STORE_CSV=0x00004000;
    protected static uint CEPERF_STORE_NEWEST=0x00010000;
    protected static uint CEPERF_STORE_OLDEST=0x00020000;
    protected static uint CEPERF_STATUS_RECORDING_ENABLED=0x00000001;
    protected static uint CEPERF_STATUS_RECORDING_DISABLED=0x00000002;
    protected static uint CEPERF_STATUS_STORAGE_ENABLED=0x00000004;
    protected static uint CEPERF_STATUS_STORAGE_DISABLED=0x00000008;
    protected static uint INVALID_HANDLE_VALUE=0xFFFFFFFF;
    protected static uint CEPERF_CONTROL_HIERARCHY=0x00000001;
    protected static uint CEPERF_FLUSH_HIERARCHY=0x00000001;
    protected static uint CEPERF_FLUSH_DESCRIPTORS=0x00000002;
    protected static uint CEPERF_FLUSH_DATA=0x00000008;
    protected static uint CEPERF_FLUSH_AND_CLEAR=0x00000020;


    // Create an interface that Visual Studio 2005 CS compiler
    // can parse in mixed code mode.  Again, Don't use constants.
    protected struct CEPERF_SESSION_INFO
    {
      public ushort  Version;
      public ushort  Reserved;
      public uint    StorageFlags;
      public IntPtr   StoragePath;
      public uint    DurationFlags;
      public uint    StatisticsFlags;
      public uint    LocalStatisticFlags;
    };

    [DllImport("ceperf", EntryPoint = "CePerfOpenSession")]
    protected unsafe static extern uint CePerfOpenSession(ref uint SessionHandle, string SessionName, uint StatusFlags, ref CEPERF_SESSION_INFO SessionInfo);

    [DllImport("ceperf", EntryPoint = "CePerfControlSession")]
    protected unsafe static extern uint CePerfControlSession(uint SessionHandle, string SessionName, uint ControlFlags, uint StatusFlags, ref CEPERF_SESSION_INFO SessionInfo);

    [DllImport("ceperf", EntryPoint = "CePerfFlushSession")]
    protected static extern uint CePerfFlushSession(uint SessionHandle, string SessionName, uint FlushFlags, uint Reserved);
  }

  /// <summary>
  /// Manages logging to a file
  /// </summary>
  public class CePerfSession : CePerfInterop
  {
    /// <summary>
    /// The location of the default log file.
    /// </summary>
    private static String DefaultLogFileName = @"\mddceperf.log";

    /// <summary>
    /// The location of the log file set by the last call to Control(); overrides the default log file.
    /// </summary>
    private static string LogFileName;

    private static uint OpenSession(string sessionName)
    {
      uint sessionhandle = INVALID_HANDLE_VALUE;
      uint retval = 0;
      string logfilename;
      if (null != LogFileName)
        logfilename = LogFileName;
      else
        logfilename = DefaultLogFileName;

      CEPERF_SESSION_INFO s = new CEPERF_SESSION_INFO();
      s.Version = 1; // of CEPERF_SESSION_INFO
      // Text output to a file, with the OLDEST storage flag.
      s.StorageFlags = CEPERF_STORE_FILE | CEPERF_STORE_TEXT | CEPERF_STORE_OLDEST;

      // statusflags
      retval = CEPERF_STATUS_RECORDING_ENABLED | CEPERF_STATUS_STORAGE_ENABLED;

      // The path is passed through the struct as a raw pointer, so the char array must stay pinned
      // for the whole native call.
      unsafe
      {
        // The explicit terminator is needed because ToCharArray does not add one and the native
        // side reads a C string.
        fixed (char* pathchar = (logfilename + '\0').ToCharArray())
        {
          s.StoragePath = new IntPtr(pathchar);
          retval = CePerfOpenSession(ref sessionhandle, sessionName, retval, ref s);
        }
      }

      // A set high bit is treated as failure, in the style of an HRESULT.
      if ((retval & 0x80000000) == 0x80000000)
      {
        throw new Exception("Failed to open the CEPERF session");
      }

      return sessionhandle;
    }
    
    /// <summary>
    /// Enable or disable logging.
    /// </summary>
    /// <param name="sessionName">The name of the session to enable or disable logging to.</param>
    /// <param name="enable">True to enable logging or False to disable logging.</param>
    public static void Control(string sessionName, bool enable)
    {
        Control(sessionName, enable, null);
    }

    /// <summary>
    /// Enable or disable logging.
    /// </summary>
    /// <param name="sessionName">The name of the session to enable or disable logging to.</param>
    /// <param name="enable">True to enable logging or False to disable logging.</param>
    /// <param name="logFile">The name of the log file to use.   If this parameter is set to null,
    /// the DefaultLogFileName is used.</param>
    public static void Control(string sessionName, bool enable, string logFile)
    {
      // The chosen log file is stored in a static, so it also applies to later OpenSession calls
      // made by FlushAndClear.
      uint sessionhandle = 0;
      uint retval = 0;
      if (null != logFile)
        LogFileName = logFile;
      else
        LogFileName = DefaultLogFileName;

      CEPERF_SESSION_INFO s = new CEPERF_SESSION_INFO();
      s.Version = 1; // of CEPERF_SESSION_INFO
      s.StorageFlags = CEPERF_STORE_FILE | CEPERF_STORE_TEXT | CEPERF_STORE_OLDEST;
      
      if (enable)
        retval = CEPERF_STATUS_RECORDING_ENABLED | CEPERF_STATUS_STORAGE_ENABLED;
      else
        retval = CEPERF_STATUS_RECORDING_DISABLED | CEPERF_STATUS_STORAGE_DISABLED;

      // The session is opened before it is controlled, and that open always requests recording and
      // storage enabled, whatever enable says.
      sessionhandle = OpenSession(sessionName);
      
      unsafe
      {
        fixed (char* pathchar = (LogFileName + '\0').ToCharArray())
        {
          s.StoragePath = new IntPtr(pathchar);
          // The control call reuses the same pinning rule as OpenSession: StoragePath is only
          // valid inside this fixed block.
          retval = CePerfControlSession(sessionhandle, sessionName, CEPERF_CONTROL_HIERARCHY, retval, ref s);
        }
      }

      if ((retval & 0x80000000) == 0x80000000)
      {
        throw new Exception("Failed to control the CEPERF session");
      }
    }
    /// <summary>
    /// Flushes unwritten data to the log file and clears the log file.
    /// </summary>
    /// <param name="sessionName">The name of the session to log to.</param>
    /// <param name="flush">True to flush or False to not flush.</param>
    /// <param name="clear">True to clear or false to not clear.</param>
    public static void FlushAndClear(string sessionName, bool flush, bool clear)
    {
      uint retval;
      uint sessionhandle = 0;
      uint reserved = 0;

      // The hierarchy flag is always set, so a call with neither flush nor clear still sends a
      // flush request.
      uint flushflags = CEPERF_FLUSH_HIERARCHY;
      if (flush)
      {
        flushflags |= CEPERF_FLUSH_DESCRIPTORS | CEPERF_FLUSH_DATA;
      }
      if (clear)
      {
        flushflags |= CEPERF_FLUSH_AND_CLEAR;
      }
      
      // The handle from OpenSession is never closed here; each call opens the session again by
      // name.
      sessionhandle = OpenSession(sessionName);

      retval = CePerfFlushSession(sessionhandle, sessionName, flushflags, reserved);
    
      if ((retval & 0x80000000) == 0x80000000)
      {
        throw new Exception("Failed to flush the CEPERF session");
      }
    }
  }
}
