using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

// The stand-in device is one machine: tests take turns on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Microsoft.MobileDevices.Tests
{
    /// <summary>
    /// A fresh folder under the system's temporary folder, removed on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mdtest-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name, string contents)
        {
            string file = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, contents);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Collects what is written to System.Diagnostics.Debug or to the console while it lives.
    /// </summary>
    public sealed class Captured : IDisposable
    {
        private readonly StringWriter writer = new StringWriter();
        private readonly TextWriterTraceListener listener;
        private readonly TextWriter console = Console.Out;

        public Captured()
        {
            listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            Console.SetOut(writer);
        }

        public string Text
        {
            get { listener.Flush(); return writer.ToString(); }
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
            Console.SetOut(console);
        }
    }

    public static class Names
    {
        /// <summary>A name no other test or run uses.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }
    }
}
