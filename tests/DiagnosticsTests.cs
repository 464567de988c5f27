using System;
using System.Collections.Generic;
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
    }
}
