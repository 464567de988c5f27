using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using core.licenses;
using licenseserver;
using Xunit;
using static core.licenses.LicensingProtocol;

namespace tests
{
    /// <summary>
    /// The licence check as the program runs it (LicenseValidationVerification over LicensingProtocolRev2), against
    /// the licence server stand-in, which refuses everything, or with no server reachable (offline rules).
    /// </summary>
    public class LicenceTests : IDisposable
    {
        // one protocol for all: its shared HttpClient takes its timeout only before the first request
        private static readonly LicensingProtocolRev2 protocol = new LicensingProtocolRev2();

        private readonly string dir = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid());
        private string path => Path.Combine(dir, "License", "test.lic");
        private readonly List<LicenseStatus> statuses = new List<LicenseStatus>();

        private LicenseValidationVerification licensing()
        {
            var licensing = new LicenseValidationVerification(protocol, path);
            licensing.licenseChanged += (sender, status) => statuses.Add(status);
            return licensing;
        }

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public async Task activationIsRefusedAndLeavesTheProgramUnlicensed()
        {
            using var server = new LicenseServerStandIn();
            LicensingProtocolRev2.server = server.url;

            Assert.True(await licensing().activateAsync("user", "password", null));

            LicenseStatus status = Assert.Single(statuses);
            Assert.IsType<Deactivated>(status);
            Assert.Null(status.license);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task startWithoutOrWithUnreadableLicenceFileIsUnlicensed()
        {
            LicenseValidationVerification licensing = this.licensing();
            await licensing.loadAsync();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            await licensing.loadAsync();

            Assert.All(statuses, status => Assert.IsType<Deactivated>(status));
            Assert.Equal(new[] { "licenses.no_local_license", "licenses.invalid_local_license" }, statuses.Select(s => s.formattedMessage));
            Assert.False(File.Exists(path));
        }

        // The licences written here are all past their verification date, so none is valid for this machine.
        [Theory]
        [InlineData(true, false, "licensingprotocol.deactivated.msg.success")]
        [InlineData(false, true, "licenses.not_the_correct_pc")]
        [InlineData(false, false, "licenses.check_expired")]
        public async Task startWithLicenceTheServerRefusesOrOfflineForAnotherMachineOrPastGraceIsUnlicensed(bool serverUp, bool otherMachine, string message)
        {
            using var server = new LicenseServerStandIn();
            LicensingProtocolRev2.server = server.url;
            if (!serverUp)
                server.Dispose(); // nothing answers at that address any more

            var licence = new LicenseData("user", "password", null, DateTime.Now.AddDays(-30), 1, "key", "1");
            if (otherMachine)
            {
                object container = typeof(LicenseData).GetField("bnf", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(licence);
                container.GetType().GetField("hardwareID").SetValue(container,
                    core.util.EncryptionUtil.EncryptString("another machine", core.system.Keys.EncryptionKey));
            }
            licence.serialize(new LicenseFileUtil(path));

            await licensing().loadAsync();

            LicenseStatus status = Assert.Single(statuses);
            Assert.IsType<Deactivated>(status);
            Assert.Equal(message, status.formattedMessage);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public async Task deactivationWithoutLicenceSaysSo()
        {
            Assert.False(await licensing().deactivateAsync(null));
            Assert.Empty(statuses);
        }
    }
}
