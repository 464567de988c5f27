/*
 * Wraps an annotations window that follows the presentation display during a run. It is owned by
 * the application's main window and receives this control and the sensor. startDuplicate enables
 * it for a chosen display, status changes are passed through to it, and stopAsync disables it and
 * then clears the status text.
 */
using core.presentation;
using core.sensors;
using core.settings;
using cydetra.gui.windows;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace cydetra.gui.presentation
{
    public partial class ObserverControl : UserControl
    {
        private ObserverAnnotationsWindow _annotationsWindow;

        public ObserverControl()
        {
            InitializeComponent();
            var sensor = SensorManager.getSensor(SensorEL.guid);
            // The as cast yields null when the registered sensor is not a SensorEL.
            _annotationsWindow = new ObserverAnnotationsWindow(System.Windows.Application.Current.MainWindow, this, sensor as SensorEL);
        }

        public void startDuplicate(DisplaySettings presentationDisplay, string screenRecordFilePath = null)
        {
            _annotationsWindow.enable(presentationDisplay);
            
        }

        public Task notifyStatusChangeAsync(IExperimentExecutor.Status status)
        {
           return _annotationsWindow.notifyStatusChange(status);
        }

        public async Task stopAsync()
        {
            await _annotationsWindow.disableAsync();

            // The status text is cleared only after disabling has finished.
            statusLabel.Text = string.Empty;
        }
    }
}
