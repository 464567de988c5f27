/*
 * Starts the program as a single instance, prepares its data folders and settings, and handles
 * assertion failures by offering a crash report upload and a restart. A named mutex, taken in
 * OnStartup and released in OnExit on the same dispatcher thread, keeps a second copy from
 * running. The wait for that mutex is 90 + 2 = 92 seconds, while a report upload is given at most
 * 90 - 2 = 88 seconds.
 */
using System;
using System.Windows;

using core.settings;
using core.system;
using core.util;
using core.diagnostics;
using core.licenses;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Threading;
using core.gui;

namespace core
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public partial class App : Application
    {
        /// <summary>
        /// Base for both waits: a new instance waits this long plus the tolerance for the mutex,
        /// and a report upload is cut off at this long minus the tolerance.
        /// </summary>
        private static readonly TimeSpan RESTART_TIMEOUT = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan TOLERANCE = TimeSpan.FromSeconds(2);
        
        /// <summary>
        /// Set only after startup succeeds; OnExit releases it.
        /// </summary>
        private Mutex _singleInstanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Core texts (Tx) are translated by the GUI's translation source from here on.
            Tx.setSource(key => cydetra.localization.Tr.t[key]);

            // Prevent multiple instances.
            Mutex singleInstanceMutex = aquireSingletonMutex();
            if (singleInstanceMutex == null)
            {
                // Another instance kept the mutex past the 92-second wait, or creating it failed.
                Environment.Exit(1);
            }

            // Do not show a window if loading deserializing settings fails.
            try
            {
                // Both folders must exist before settings are read; any failure in this block
                // exits without showing a window.
                System.IO.Directory.CreateDirectory(ProductInfo.commonAppDir);
                System.IO.Directory.CreateDirectory(ProductInfo.localAppDir);

                ZipDLL.load();
                Assert.init(isTopmost: true);
                GlobalSettings.deserialize();
            }
            catch (Exception ex)
            {
                Logging.error(null, LogTag.INIT_ERROR, ex.Message);
                // The mutex is released before exiting so a later start does not have to wait for
                // it.
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Dispose();
                Environment.Exit(-1);
            }

            _singleInstanceMutex = singleInstanceMutex;
            // Subscribed only after settings load, so an assertion failure during startup does not
            // open the error dialog.
            Assert.AssertEvent += onAssertEvent;

            base.OnStartup(e);
        }

        /// <summary>
        /// Acquires a the application-wide mutex.
        /// </summary>
        /// <returns>The mutex if acquiring was successful or null otherwise.</returns>
        /// <remarks>
        /// When an application crashes, Windows does not always automatically free
        /// the application mutex and therefore sometimes (erroneously) declares new
        /// application instances as multiple instances.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("InvokeAsynchCallsCorrectly", "CA2008:InvokeAsynchCallsCorrectly")]
        private static Mutex aquireSingletonMutex()
        {
            Mutex singleInstanceMutex = null;

            try
            {
                singleInstanceMutex = new Mutex(false, Keys.SingleInstanceKey);

                // Blocks up to 92 seconds, giving a previous instance that is still closing time
                // to release the mutex.
                if (!singleInstanceMutex.WaitOne(RESTART_TIMEOUT + TOLERANCE))
                {
                    singleInstanceMutex.Dispose();
                    return null;
                }
            }
            catch (AbandonedMutexException) {}
            catch
            {
                singleInstanceMutex?.Dispose();
                return null;
            }
            return singleInstanceMutex;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void onAssertEvent(object sender, AssertEventArgs args)
        {
            // Assertions may be raised off the UI thread; Invoke runs the dialog on the UI thread
            // and blocks the caller until the user's choice is handled.
            Dispatcher.Invoke(() =>
            {
                var errorWindow = new ExceptionWindow();
                errorWindow.ShowDialog();
                MainWindow.Hide();

                // A report is sent only when the box is ticked and the dialog ended with a known
                // status.
                bool hasReported = errorWindow.SendErrorReport == true && errorWindow.Status != ExceptionWindow.StatusValue.Undefined;
                bool hasRestarted = errorWindow.Status == ExceptionWindow.StatusValue.RestartClicked;

                if (hasReported)
                {
                    using (ErrorReport report = new ErrorReport(args))
                    {
                        // Upload the error report, waiting at most until the timeout.
                        if (!uploadAsync(report.zippedReportFilePath).Wait(RESTART_TIMEOUT - TOLERANCE))
                        {
                            Logging.error(this, LogTag.INIT_ERROR, "Upload of error report canceled by time out.");
                        }
                    }
                }

                if (hasRestarted)
                {
                    restartProcess();
                }
            });
        }

        [SuppressMessage("InvokeAsynchCallsCorrectly", "CA2008:InvokeAsynchCallsCorrectly")]
        private async Task uploadAsync(string filePath)
        {
            try
            {
                // Resuming off the captured context keeps the upload from needing the UI thread,
                // which is blocked in Wait meanwhile.
                await UploadUtil.uploadToDropboxAsync(filePath).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (TaskCanceledException exc)
            {
                // All errors are logged and swallowed, so the task always completes normally and
                // only the timeout can make the wait fail.
                Logging.error(this, LogTag.INIT_ERROR, $"Upload canceled by timeout ({exc.Message}).");
            }
            catch (Exception exc)
            {
                Logging.error(this, LogTag.INIT_ERROR, $"Failed to upload error report ({exc.Message}).");
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We terminate anyway.")]
        private void restartProcess()
        {
            try
            {
                // Start a new process.
                System.Diagnostics.Process.Start(ProductInfo.executableFilePath);
                Logging.info(this, LogTag.INFO, "Restart program");
            }
            catch (Exception exc)
            {
                // A failed restart is only logged; the running process carries on as before.
                Logging.error(this, LogTag.INIT_ERROR, $"Failed to restart program ({exc.Message}).");
            }
        }

        /// <summary>
        /// All operations that have to be performed before exiting this application.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Logging.info(this, LogTag.INFO, "Exit Program");
            Assert.close();

            // The mutex is released on the dispatcher thread, the thread that acquired it in
            // OnStartup, since only the owning thread may release it.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    _singleInstanceMutex.ReleaseMutex();
                    _singleInstanceMutex.Dispose();
                }
                catch
                {
                    // If release or dispose throws, the process ends at once with -1 instead of
                    // finishing normal shutdown.
                    Environment.Exit(-1);
                }

                base.OnExit(e);
            });
        }
    }
}
