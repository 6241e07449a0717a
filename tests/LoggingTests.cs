/*
 * Writes one entry through each LoggingUtil.Write overload, then reads the General source's file.
 * The lines must show the severity, the event id 100, and the priority number. The overload
 * without a severity must log as Information.
 */
using System;
using System.Diagnostics;
using System.IO;
using HcUtility.Logging;
using Xunit;

namespace HcUtility.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void BothOverloadsWriteToTheGeneralSourceFile()
        {
            string first = "severity " + Guid.NewGuid();
            string second = "default " + Guid.NewGuid();
            LoggingUtil.Write(first, LoggingCategory.General, LoggingPriority.High, TraceEventType.Warning);
            LoggingUtil.Write(second, LoggingCategory.General, LoggingPriority.Low);

            string log = ReadShared(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hcutility-tests.log"));
            // High is written as priority 3 and Low as priority 1, in the layout "Priority {0}:
            // {1}".
            Assert.Contains("Warning: 100 : Priority 3: " + first, log);
            Assert.Contains("Information: 100 : Priority 1: " + second, log);
        }

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets this read the file while the trace listener may still hold
            // it open for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
