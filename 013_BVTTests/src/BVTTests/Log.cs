// Stands in for the BVT trace log the tests write (missing from the repo): Log.SetLogPath opens the
// trace file (BVTTrace.txt in the output folder) for appending, Write adds a time-stamped line,
// CloseLog closes it. A log that can't be opened is skipped: tracing never fails a test.
using System;
using System.IO;

namespace BVTTests
{
    public static class Log
    {
        private static StreamWriter _writer;

        public static void SetLogPath(string path)
        {
            CloseLog();
            try
            {
                _writer = new StreamWriter(path, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("BVT trace not written to " + path + ": " + e.Message);
            }
        }

        public static void Write(string message)
        {
            if (_writer == null)
                return;
            _writer.WriteLine(DateTime.Now.ToString("s") + " " + message);
            _writer.Flush();
        }

        public static void CloseLog()
        {
            if (_writer != null)
                _writer.Dispose();
            _writer = null;
        }
    }
}
