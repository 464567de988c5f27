/*
 * Keeps a locally stored license in step with a licensing server and reports each outcome through
 * the licenseChanged event. Loading reads the license file and checks it online, while activation
 * and deactivation call the protocol directly. A successful check or activation writes the
 * returned license to disk, and a confirmed deactivation deletes it. When the online check fails,
 * the stored license is judged offline against the hardware ID and its verification window. The
 * synchronizing event is raised with true before each server call.
 */
using core.diagnostics;
using core.util;
using static core.licenses.LicensingProtocol;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace core.licenses
{
	public class LicenseValidationVerification
	{
		/// <summary>
		/// All reading, writing and deleting of the license file at the constructor's path goes
		/// through this helper.
		/// </summary>
		private readonly LicenseFileUtil _licenseFileUtil;
		private readonly LicensingProtocol _licensingProtocol;

		public event EventHandler<LicenseStatus> licenseChanged;

		public event EventHandler<bool> synchronizing;

		public LicenseValidationVerification(LicensingProtocol licensingProtocol, string licenseFilePath)
		{
			_licensingProtocol = licensingProtocol;
			_licenseFileUtil = new LicenseFileUtil(licenseFilePath);
		}

		public async Task loadAsync()
		{
			if (_licenseFileUtil.hasLocalLicense())
			{
				// A file that exists but deserializes to null is deleted and reported as
				// Deactivated rather than checked online.
				LicenseData localLicenseData = LicenseData.deserialize(_licenseFileUtil);
				if (localLicenseData != null)
				{
					LicenseStatus status = await verifyConnectionAndUpdateLicense(localLicenseData);
					licenseChanged?.Invoke(this, status);
				}
				else
				{
					_licenseFileUtil.deleteLocalLicense();
					licenseChanged?.Invoke(this, new Deactivated(Tx.t["licenses.invalid_local_license"]));
				}
			}
			else
			{
				licenseChanged?.Invoke(this, new Deactivated(Tx.t["licenses.no_local_license"]));
			}
		}

		private async Task<LicenseStatus> verifyConnectionAndUpdateLicense(LicenseData localLicenseData)
		{
			LicenseStatus onlineResult;
			// Any exception from the online check becomes a Failure, so the offline fallback below
			// runs instead of the exception reaching the caller.
			try
			{
				synchronizing?.Invoke(this, true);
				onlineResult = await _licensingProtocol.checkAsync(localLicenseData);
			}
			catch (Exception e)
			{
				Logging.error(this, LogTag.Exception, "Online license check failed (" + e.Message + ")");
				onlineResult = new Failure(Tx.t["licenses.check_failed"]);
			}

			LicenseStatus result;
			// Only activated results are saved, which refreshes the stored verification dates; a
			// Deactivated answer leaves the file untouched.
			if (onlineResult is Activated || onlineResult is ActivatedWithInfo)
			{
				onlineResult.license.serialize(_licenseFileUtil);
				result = onlineResult;
			}
			else if (onlineResult is Deactivated)
			{
				result = onlineResult;
			}
			else if (onlineResult is Failure)
			{
				result = updateLicenseOffline(localLicenseData, onlineResult);
			}
			else
			{
				Assert.fail("Unexpected license status");
				result = updateLicenseOffline(localLicenseData, onlineResult);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private LicenseStatus updateLicenseOffline(
		  LicenseData localLicenseData,
		  LicenseStatus onlineResult)
		{
			// The hardware check runs first, so a license file carried to another PC is
			// deactivated whatever its dates say.
			if (localLicenseData.hardwareID != SystemUtil.systemIDs.CPUID)
				return new Deactivated(Tx.t["licenses.not_the_correct_pc"]);
			TimeSpan t = DateTime.Now - localLicenseData.lastOnlineVerification;
			TimeSpan timeSpan = localLicenseData.verifiedUntil - localLicenseData.lastOnlineVerification;
			// Example: verified on day 0 until day 7 gives a 7-day window; on day 10 the license
			// is past verifiedUntil but within 14 days, so it stays activated with info; on day 15
			// it is deactivated.
			if (t > timeSpan * 2.0)
				return new Deactivated(Tx.t["licenses.check_expired"], onlineResult.formattedMessage, t.TotalDays);
			if (DateTime.Now > localLicenseData.verifiedUntil)
				return new ActivatedWithInfo(Tx.t["licenses.check_expired_temporarily"], localLicenseData, onlineResult.formattedMessage, localLicenseData.verifiedUntil);
			return new Activated(localLicenseData);
		}

		public async Task<bool> activateAsync(
		  string username,
		  string password,
		  LicenseData activeLicense)
		{
			bool result;
			// With an existing license this only re-verifies it; username and password are not
			// used.
			if (activeLicense != null)
			{
				try
				{
					LicenseStatus status = await verifyConnectionAndUpdateLicense(activeLicense);
					licenseChanged?.Invoke(this, status);
					result = true;
				}
				catch (Exception)
				{
					Assert.fail("License verification failed");
					result = false;
				}
			}
			else
			{
				try
				{
					synchronizing?.Invoke(this, true);
					LicenseStatus status = await _licensingProtocol.activateAsyc(username, password);
					if (status is Activated || status is ActivatedWithInfo)
						status.license.serialize(_licenseFileUtil);
					licenseChanged?.Invoke(this, status);
					result = true;
				}
				catch (Exception)
				{
					Assert.fail("License activation failed");
					result = false;
				}
			}
			return result;
		}

		public async Task<bool> deactivateAsync(LicenseData activeLicense)
		{
			// Without an active license, no server call is made and false is returned.
			bool result = false;
			if (activeLicense != null)
			{
				try
				{
					synchronizing?.Invoke(this, true);
					LicenseStatus status = await _licensingProtocol.deactivateAsync(activeLicense.username, activeLicense.password);
					// Only a Deactivated answer removes the local file; Activated,
					// ActivatedWithInfo or Failure keep it, so the license stays usable.
					if (status is Deactivated)
						_licenseFileUtil.deleteLocalLicense();
					else if (!(status is Activated) && !(status is ActivatedWithInfo) && !(status is Failure))
						Assert.fail("Unexpected license status");
					licenseChanged?.Invoke(this, status);
					result = true;
				}
				catch (Exception)
				{
					Assert.fail("License deactivation failed");
					result = false;
				}
			}
			return result;
		}
	}
}
