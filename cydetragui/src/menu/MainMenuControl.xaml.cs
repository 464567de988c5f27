/*
 * Reflects the licence state on the licence button. It subscribes to the engine's licensing
 * changes on construction and sets a tooltip and overlay glyph for each status type.
 * onSynchronizingStarted marks a verification in progress.
 */
using core.engine;
using core.licenses;
using static core.licenses.LicensingProtocol;
using core.util;
using cydetra.gui.menu;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static cydetra.gui.menu.MainMenuItem;

namespace cydetra.gui.menu
{
	public partial class MainMenuControl : UserControl
	{
		public enum LicenseStatusIcon
		{
			OK = 0,
			Error = 1,
			Synching = 2,
			Attention = 3,
			Question = 4
		}

		public MainMenuControl()
		{
			InitializeComponent();
			ApplicationEngine.instance.licensing.licenseChanged += onLicenseStatusChangedAsync;
		}

		public void onSynchronizingStarted(object sender, bool synchronizing)
		{
			// A false value leaves the button unchanged.
			if (synchronizing)
			{
				LicenseButton.ToolTip = "Verifying software license...";
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF143);
			}
		}

		private async void onLicenseStatusChangedAsync(object sender, LicenseStatus args)
		{
			//PERFORMANCE: without this delay, this function will deadlock, since ApplicationEngine.synchronize2 Task.WaitAll - don't know why
			await Task.Delay(TimeSpan.FromSeconds(330 * .001));

			// ActivatedWithInfo and Failure share one glyph and differ only in tooltip.
			if (args is Activated)
			{
				LicenseButton.ToolTip = $"Software licensed to {args.license.licenseHolder}.";
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF13E);
			}
			else if (args is ActivatedWithInfo)
			{
				LicenseButton.ToolTip = $"Software licensed to {args.license.licenseHolder}.\nInformation available.";
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF13C);
			}
			else if (args is Deactivated)
			{
				LicenseButton.ToolTip = $"Software not licensed.";
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF13D);
			}
			else if (args is Failure)
			{
				LicenseButton.ToolTip = $"Failed to verify software licence.";
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF13C);
			}
			else
			{
				LicenseButton.overlayLabel.Content = char.ConvertFromUtf32(0xF142);
				Assert.fail();
			}
		}
	}
}
