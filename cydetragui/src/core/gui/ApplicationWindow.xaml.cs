/*
 * Hosts the borderless main window: a custom caption bar, a left main menu, a notification strip,
 * and a content area where one panel at a time is shown. Window position, size and state come from
 * the global settings at construction and are written back when the window moves or closes.
 * OnInitialized wires menu buttons to panels, loads the project list, creates each panel once for
 * reuse, and starts loading the license, whose status events can force the license panel into
 * view. Closing the window in any way ends the whole application.
 */
using core.engine;
using core.licenses;
using core.project;
using core.util;
using core.settings;
using core.system;
using cydetra.gui;
using cydetra.localization;
using cydetra.gui.menu;
using cydetra.gui.design;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using cydetra.gui.project;
using System.Windows.Controls;
using core.diagnostics;
using core.input;

namespace core.gui
{
    public partial class ApplicationWindow : Window
    {
        /// <summary>
        /// Each panel is created once in OnInitialized and reused, so its state survives switching
        /// between panels.
        /// </summary>
        ProjectPage _panelProjectPage;
        LicenseControl _licenseControl;
        SearchControl _searchControl;
        SettingsControl _settingsControl;
        SupportControl _supportControl;
        InformationControl _informationControl;
        UnusedControl _underConstructionControl;

        /// <summary>
        /// Panel currently in the grid; showPanel removes it before adding the next one.
        /// </summary>
        UIElement _activePanel;


        #region events

        /// <summary>
        /// Registered under the name the window template binds to, so this value becomes the
        /// padding around the window content that leaves room for a shadow.
        /// </summary>
        public static readonly DependencyProperty ShadowBorderProperty =
        DependencyProperty.Register("ShadowBorderBinding", typeof(double), typeof(ApplicationWindow), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public double ShadowBorderThickness
        {
            get { return (double)GetValue(ShadowBorderProperty); }
            set { SetValue(ShadowBorderProperty, value); }
        }

        /// <summary>
        /// Registered under the name bound by the notification text, so setting it changes the
        /// shown text.
        /// </summary>
        public static readonly DependencyProperty NotificationInformationProperty =
       DependencyProperty.Register("NotificationInformationBinding", typeof(String), typeof(ApplicationWindow), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public string NotificationInformation
        {
            get { return (string)GetValue(NotificationInformationProperty); }
            set
            {
                SetValue(NotificationInformationProperty, value);
                // Only an empty string collapses the strip; any other value, null included, opens
                // it to 30 px. SetValue called directly skips this resizing.
                if (value != string.Empty)
                {
                    NotificationPanel.Height = 30;
                }
                else
                {
                    NotificationPanel.Height = 0;
                }
            }
        }
        #endregion

        public ApplicationWindow()
        {
            // Connect the current language to global instance.
            Tr.currentCultureCode = GlobalSettings.appSettings.language;

            InitializeComponent();
            // Applied before position and size so maximized mode sets its borders and resize mode
            // first; ActualHeight is still 0 here, so no height cap is set yet.
            changeWindowState(GlobalSettings.appSettings.windowState);
            Left = GlobalSettings.appSettings.location.X;
            Top = GlobalSettings.appSettings.location.Y;

            Width = GlobalSettings.appSettings.size.Width;
            Height = GlobalSettings.appSettings.size.Height;

            Title = ProductInfo.companyNameExLegal + " " + ProductInfo.productName;


        }



        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // handle caption events
            caption.OnCloseEvent += onCaptionCloseEvent;
            caption.OnMinimizeEvent += onCaptionMinimizeEvent;
            caption.OnMaximizeEvent += onCaptionMaximizeEvent;
            // A double click on the caption toggles maximize just like the maximize button.
            caption.OnDoubleClickEvent += onCaptionMaximizeEvent;
            caption.ApplicationCaption = ProductInfo.companyNameExLegal + " " + ProductInfo.productName;

            mainMenu.LicenseButton.ButtonClicked += onLicenseButtonClicked;
            mainMenu.DashboardButton.ButtonClicked += onClickDashboard;
            mainMenu.ProjectButton.ButtonClicked += onClickExperiment;
            mainMenu.UsersButton.ButtonClicked += onClickUser;
            mainMenu.SearchButton.ButtonClicked += onClickSearch;
            mainMenu.SettingsButton.ButtonClicked += onClickSettings;
            mainMenu.SupportButton.ButtonClicked += onClickSupport;
            mainMenu.InfoButton.ButtonClicked += onClickInfo;
            ApplicationEngine.instance.NotificationChangedEvent += onNotificationChanged;
            ApplicationEngine.instance.licensing.licenseChanged += onLicenseStatusChanged;
            ApplicationEngine.instance.licensing.synchronizing += mainMenu.onSynchronizingStarted;
            // Commands that no control handles end here and are reported in the notification strip.
            CydeTraCommands.registerDefaultEventHandlersWithRoot(this);
            // Projects are loaded into the engine before any panel is created.
            ApplicationEngine.instance.projectList = Serializer.loadProjects();

            // Create Panels
            _panelProjectPage = new ProjectPage();
            _licenseControl = new LicenseControl();
            _settingsControl = new SettingsControl();
            _supportControl = new SupportControl();
            _searchControl = new SearchControl();
            _informationControl = new InformationControl();
            _underConstructionControl = new UnusedControl();


            showPanel(_panelProjectPage);

            mainMenu.ProjectButton.IsChecked = true;
            mainMenu.LicenseButton.IsChecked = false;

            // Not awaited; the result arrives later through the licenseChanged handler.
            ApplicationEngine.instance.licensing.loadAsync().ConfigureAwait(true);
        }

        private void onNotificationChanged(object sender, string e)
        {
            NotificationInformation = e;
        }

        #region window events

        /// <summary>
        /// Called when maximizing/restoring window size.
        /// </summary>
        private void onCaptionMaximizeEvent(object sender, EventArgs e)
        {
            //If window is in normal state.
            if (WindowState == WindowState.Normal)
            {
                changeWindowState(WindowState.Maximized);
            }
            else
            {
                changeWindowState(WindowState.Normal);
            }
        }
        /// <summary>
        /// Called when minimizing window.
        /// </summary>
        private void onCaptionMinimizeEvent(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Called when closing window.
        /// </summary>
        private void onCaptionCloseEvent(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        #endregion

        #region panel events

        /// <summary>
        /// Shows the given panel.
        /// </summary>
        /// <param name="panel">The panel that will be shown. If the panel is already shown, nothing changes. If panel is null, the previous panel will be hidden, but nothing new shown.</param>
        private void showPanel(UIElement panel)
        {
            if (_activePanel != null)
            {
                // Removing a child that is no longer in the grid does nothing, so repeated calls
                // and the same panel twice are harmless.
                grid.Children.Remove(_activePanel);
            }
            if (panel != null)
            {
                // Panels fill row 1 and 2 of the right column beneath the notification strip,
                // which has a higher z-index and overlaps the top of the panel when open.
                Grid.SetRow(panel, 1);
                Grid.SetColumn(panel, 1);
                Grid.SetRowSpan(panel, 2);
                Panel.SetZIndex(panel, 1);
                grid.Children.Add(_activePanel = panel);
            }
        }

        #endregion 

        #region license button events

        /// <summary>
        /// Called when license button is clicked.
        /// </summary>
        private void onLicenseButtonClicked(object sender, RoutedEventArgs e)
        {
            showPanel(_licenseControl);

        }

        /// <summary>
        /// Called when a license status is changed.
        /// </summary>
        private void onLicenseStatusChanged(object sender, LicensingProtocol.LicenseStatus args)
        {
            // Activation or failure leave the current panel as it is.
            if (args is LicensingProtocol.Activated || args is LicensingProtocol.ActivatedWithInfo || args is LicensingProtocol.Failure)
            {
            }
            else if (args is LicensingProtocol.Deactivated)
            {
                // On deactivation the license panel is forced into view and the menu's checked
                // state is changed to match.
                showPanel(_licenseControl);
                mainMenu.ProjectButton.IsChecked = false;
                mainMenu.LicenseButton.IsChecked = true;
            }
            else
            {
                // Any other status type is reported as an assertion failure.
                Assert.fail("");
            }
        }

        #endregion

        #region menu events

        private void onClickDashboard(object sender, RoutedEventArgs e)
        {
            // Dashboard, Users and Search all show the same placeholder panel.
            showPanel(_underConstructionControl);
        }
        private void onClickExperiment(object sender, RoutedEventArgs e)
        {
                showPanel(_panelProjectPage);
        }
        private void onClickUser(object sender, RoutedEventArgs e)
        {
            showPanel(_underConstructionControl);
        }
        private void onClickSearch(object sender, RoutedEventArgs e)
        {
            showPanel(_underConstructionControl);
        }
        private void onClickSettings(object sender, RoutedEventArgs e)
        {
            showPanel(_settingsControl);
        }
        private void onClickSupport(object sender, RoutedEventArgs e)
        {
            showPanel(_supportControl);
        }
        private void onClickInfo(object sender, RoutedEventArgs e)
        {
            showPanel(_informationControl);
        }

        #endregion

        /// <summary>
        /// Allows the window to be moved.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void onWindowsDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove returns when the mouse button is released, so the saved location is
                // where the window was dropped.
                DragMove();
                GlobalSettings.appSettings.location = new Point(Left, Top);
            }
            catch (Exception)
            {
                // Exception can be thrown if the ApplicationWindow is moved fast.
            }
        }

        #region Notification

        /// <summary>
        /// Called when notification close button is clicked.
        /// </summary>
        private void onNotificationPanelCloseClicked(object sender, RoutedEventArgs e)
        {
            NotificationPanel.Height = 0;
        }

        #endregion
        /// <summary>
        /// Called when ApplicationWindow is closed
        /// </summary>
        private void onWindowClosed(object sender, EventArgs e)
        {
            // Position and size are saved only in normal state, so a maximized or minimized window
            // does not overwrite the restore bounds.
            if (WindowState == WindowState.Normal)
            {
                GlobalSettings.appSettings.location = new Point(Left, Top);
                GlobalSettings.appSettings.size = new Size(Width, Height);
            }

            GlobalSettings.appSettings.windowState = WindowState;

        }

        /// <summary>
        /// Changes the window's rendering settings according to the given window state.
        /// </summary>
        /// <remarks>
        /// Maximized windows have invisible resize borders. Here, we hide window effects.
        /// </remarks>
        private void changeWindowState(WindowState state)
        {
            switch (state)
            {
                case WindowState.Normal:
                    // Normal state lifts any height cap set while maximized and restores the 7 px
                    // shadow margin and 10 px resize borders.
                    MaxHeight = Double.PositiveInfinity;
                    ShadowBorderThickness = 7.0;
                    windowChrome.ResizeBorderThickness = new Thickness(10);
                    ResizeMode = ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                    break;

                // Minimizing leaves borders and shadow as they were so restoring returns to the
                // previous look.
                case WindowState.Minimized:
                    break;

                case WindowState.Maximized:
                    windowChrome.ResizeBorderThickness = new Thickness(0);
                    ShadowBorderThickness = 0.0;
                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                    // The cap is set only once the window has a laid-out height.
                    if (this.ActualHeight > 0)
                    {
                        // Taskbar height is what remains of the screen after the full-screen
                        // client height and the caption; e.g. 1080 - 1017 - 23 = 40, giving a cap
                        // of ActualHeight - 40.
                        Double taskBarHeight = SystemParameters.PrimaryScreenHeight - SystemParameters.FullPrimaryScreenHeight - SystemParameters.WindowCaptionHeight;
                        MaxHeight = this.ActualHeight - taskBarHeight;
                    }
                    break;
            }
        }

        /// <summary>
        /// called when closing the app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onClosing(object sender, CancelEventArgs e)
        {
            // The window's own close is cancelled and the whole application is shut down instead,
            // the same path as the caption close button, so OnExit runs.
            e.Cancel = true;

            System.Windows.Application.Current.Shutdown();
        }
    }
}
