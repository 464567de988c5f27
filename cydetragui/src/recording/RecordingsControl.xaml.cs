/*
 * Lists the recordings of the selected project in a table where every row starts checked for
 * export. The export button collects the checked rows and asks for a target file in a save dialog
 * that rejects invalid paths. It stores the chosen folder and format in the app settings, then
 * writes the file on a background task. Each task is kept in _exports so that application exit
 * waits for it, and any export failure is shown as a message on the UI thread.
 */
using core.project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using core.diagnostics;
using core.recording;
using core.settings;
using cydetra.gui.windows;
using cydetra.localization;
using Task = System.Threading.Tasks.Task;

namespace cydetra.gui.recording
{
    public partial class RecordingsControl : UserControl
    {
        /// <summary>
        /// Table row that reads recording.formatted once, in its constructor, so a row keeps the
        /// info from the time the list was built.
        /// </summary>
        private class RecordingsTableEntry
        {
            public RecordingsTableEntry(Recording recording)
            {
                this.recording = recording;
                this.recordInfo = recording.formatted;
                selectedForExport = true;
            }
            public Recording recording { get; private set; }
            public Recording.Formatted recordInfo { get; private set; }
            public bool selectedForExport { get; set; }
        }
        private Project _project;
        /// <summary>
        /// Background export tasks, added on each confirmed export and awaited when the application
        /// exits.
        /// </summary>
        private readonly List<Task> _exports;

        public RecordingsControl()
        {
            InitializeComponent();

            _exports = new List<Task>();
            // Hooks application exit so running exports can finish writing their files before the
            // process ends.
            Application.Current.Exit += finishExportsOnExit;
            checkBoxIncludeHeader.IsChecked = true;
        }

        private void finishExportsOnExit(object sender, ExitEventArgs args)
        {
            // Waits at most ten minutes in total, and the empty catch lets exit continue whatever
            // the tasks throw.
            try { Task.WaitAll(_exports.ToArray(), TimeSpan.FromMinutes(10)); }
            catch { }
        }

        private void updateRecordingList()
        {
            // Rebuilds the rows from scratch, which also drops any export checkboxes the user
            // changed; with no project the list stays empty.
            recordingList.Items.Clear();

            if(_project != null) {
                foreach(var recording in _project.recordings) {
                    recordingList.Items.Add(new RecordingsTableEntry(recording));
                }
            }
        }

        public void onProjectSelected(object sender, Project project)
        {
            Logging.info(this);

            _project = project;
            updateRecordingList();
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);

            updateRecordingList();
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
        }

        private void onExportButtonClicked(object sender, RoutedEventArgs e)
        {
            var selectedRecords = new List<Recording>();
            foreach (RecordingsTableEntry tableEntry in recordingList.Items) {
                if (tableEntry.selectedForExport)
                    selectedRecords.Add(tableEntry.recording);
            }
            // An indeterminate (null) checkbox counts as excluding the header.
            bool includeHeader = checkBoxIncludeHeader.IsChecked ?? false;

            string name;
            // Builds the tail of the suggested file name, for example three checked rows give "3
            // records", and zero rows give "header" or "empty file" depending on the checkbox.
            switch (selectedRecords.Count) {
                case 0:
                    name = includeHeader ? "header" : "empty file";
                    break;
                case 1:
                    name = $"record '{selectedRecords[0].Name}'";
                    break;
                default:
                    name = $"{selectedRecords.Count} records";
                    break;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Export recordings as...";
            dialog.Filter = "XLSX File|*.xlsx|CSV File|*.csv";
            dialog.FilterIndex = GlobalSettings.appSettings.exportFilterIndex;
            dialog.InitialDirectory = GlobalSettings.appSettings.exportLocation;
            // Expects a project to be selected, since _project.name is read here.
            dialog.FileName = $"{DateTime.Now:yyyy-MM-dd} '{_project.name}' export {name}";
            dialog.FileOk += delegate (object dialogSender, CancelEventArgs args) {
                // Setting Cancel keeps the dialog open, so the user can pick another name after
                // the error message.
                args.Cancel = !TableExporterFactory.isValidFilePath(dialog.FileName);
                if (args.Cancel) {
                    MessageWindow window = new MessageWindow() {
                        Owner = System.Windows.Window.GetWindow(this),
                        MessageIcon = MessageWindow.AssetValue.Error,
                        CancelButtonVisible = false,
                    };

                    Tr.bind(window, MessageWindow.WindowTitleProperty, "Export recordings");
                    Tr.bind(window, MessageWindow.MessageProperty, "Filename is invalid: {0}", dialog.FileName);
                    window.ShowDialog();
                }
            };

            if (dialog.ShowDialog() == true) {
                string fileName = dialog.FileName;

                GlobalSettings.appSettings.exportLocation = Path.GetDirectoryName(fileName);
                // Maps the chosen extension back to its position in Filter: ".csv" gives 2,
                // anything else gives 1 (XLSX).
                GlobalSettings.appSettings.exportFilterIndex = Path.GetExtension(fileName).EndsWith("csv") ? 2 : 1;

                // The lambda uses only the local copies of the file name, header flag and record
                // list, so the worker thread never reads the UI controls.
                var task = Task.Run(() =>
                {
                    export(fileName, includeHeader, selectedRecords);
                });
                _exports.Add(task);
            }
        }

        private static void export(string fileName, bool includeHeader, List<Recording> records)
        {
            try {
                // Disposing the exporter at the end of the using block completes the file, and an
                // exception from create or from any record aborts the rest.
                using (TableExporter exporter = TableExporterFactory.create(fileName, includeHeader))
                    foreach (var record in records)
                        exporter.export(record);
            }
            catch (Exception) {
                // The error window is created through the dispatcher because this method runs on a
                // worker thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    MessageWindow window = new MessageWindow() {
                        Owner = System.Windows.Window.GetWindow(Application.Current.MainWindow),
                        MessageIcon = MessageWindow.AssetValue.Error,
                        CancelButtonVisible = false,
                    };

                    Tr.bind(window, MessageWindow.WindowTitleProperty, "Export recordings");
                    Tr.bind(window, MessageWindow.MessageProperty, "File export {0} failed", fileName);
                    window.ShowDialog();
                }));
            }
        }
    }
}
