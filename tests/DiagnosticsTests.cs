using System;
using System.Collections.Generic;
using System.IO;
using core.diagnostics;
using Xunit;

namespace tests
{
    public class DiagnosticsTests
    {
        private readonly List<LogEventArgs> received = new List<LogEventArgs>();

        private void onLog(object sender, LogEventArgs e)
        {
            if (sender == this)
                received.Add(e);
        }

        // Logging raises LoggingEvent with the level, the tag (General when none is given, as the GUI's 13
        // Logging.info(this) calls do), the message and the caller's file name and member.
        [Fact]
        public void LoggingRaisesEventWithLevelTagAndCaller()
        {
            Logging.LoggingEvent += onLog;
            try
            {
                Logging.info(this);
                Logging.error(this, LogTag.Sensor, "device lost");
            }
            finally
            {
                Logging.LoggingEvent -= onLog;
            }
            Logging.info(this, LogTag.Sensor, "after unsubscribing");

            Assert.Equal(2, received.Count);
            Assert.Equal(LogLevel.Info, received[0].level);
            Assert.Equal(LogTag.General, received[0].tag);
            Assert.Equal("DiagnosticsTests.cs", received[0].originFile);
            Assert.Equal(nameof(LoggingRaisesEventWithLevelTagAndCaller), received[0].originMember);
            Assert.Equal(LogLevel.Error, received[1].level);
            Assert.Equal(LogTag.Sensor, received[1].tag);
            Assert.Equal("device lost", received[1].message);
        }
    
        // The trace log: with Assert's writer running, infos and errors are written encrypted to
        // assert.log, debug messages are left out, and Assert.decryptLog reads the entries back.
        [Fact]
        public void TraceLogWritesEncryptedEntriesThatDecryptBack()
        {
            // The program creates its data folder at start (App.OnStartup) before Assert.init.
            bool created = !Directory.Exists(core.system.ProductInfo.commonAppDir);
            Directory.CreateDirectory(core.system.ProductInfo.commonAppDir);
            core.util.Assert.init(isTopmost: true);
            try
            {
                Logging.info(this, LogTag.Sensor, "trace entry one");
                Logging.debug(this, LogTag.Sensor, "not traced");
                Logging.error(this, LogTag.Sensor, "trace entry two");
            }
            finally
            {
                core.util.Assert.close();
            }

            string raw = File.ReadAllText(core.util.Assert.TRACE_FILE_PATH);
            Assert.DoesNotContain("trace entry", raw);
            string text = core.util.Assert.decryptLog(core.util.Assert.TRACE_FILE_PATH);
            Assert.Contains("trace entry one", text);
            Assert.Contains("trace entry two", text);
            Assert.DoesNotContain("not traced", text);

            File.Delete(core.util.Assert.TRACE_FILE_PATH);
            if (created)
                Directory.Delete(core.system.ProductInfo.commonAppDir, true);
        }
    }
}
