/*
 * Holds the settings an experiment run needs. Each value is stored by a plain setter and checked
 * when it is read. Every getter except recordTimeIdentifier and the two path properties calls
 * Assert.assert on its backing field before returning it. Callers must therefore assign dryRun,
 * participantID, presentationDisplay, prefetchProgressCallback, presentation, experiment and,
 * outside dry runs, recorder before reading them. The recording folder name is fixed at
 * construction, and the path properties join it with the recordings path of the assigned
 * experiment's project.
 */
using core.project;
using core.settings;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using core.util;
namespace core.presentation
{
    ///<summary>
    ///A data class for configuring an <seealso cref="Experiment"/>
    ///</summary>
    public class ExecutorConfigurator
    {
        ///<summary>
        ///The record time identifier formatted like this YYYY_DD_MM_HH_MM_SS.
        ///May be used for example as name of folder for recordings
        ///</summary>
        private String _recordTimeIdentifier;
        public String recordTimeIdentifier => _recordTimeIdentifier;
        /// <summary>
        /// Reads experiment, so that getter's assertion applies here too; the path is recomputed on
        /// every read from the current experiment's project.
        /// </summary>
        public String projectsRecordingsDirPath =>
            Serializer.getRecordingsPath(experiment.project);
        /// <summary>
        /// The folder for this run sits under the project's recordings directory and is named by
        /// the identifier fixed in the constructor, so repeated reads give the same path while
        /// experiment stays the same.
        /// </summary>
        public String currentRecordDirPath =>
            Path.Combine(projectsRecordingsDirPath, recordTimeIdentifier);

        public ExecutorConfigurator()
        {
            // Generated once here and never reassigned, so every path built from this instance
            // uses one folder name.
            _recordTimeIdentifier = Project.generateRecordingFolderName();
        }

        /// <summary>
        /// Should the experiment be run in dry mode?
        /// In dry mode experiment will be setuped faster and
        /// will not be recorded in CSV file, video recording,
        /// will not affect badges
        /// </summary>
        private Boolean? _dryRun;
        /// <summary>
        /// The nullable backing field tells "never assigned" apart from false, so reading before
        /// assignment trips the assertion instead of quietly yielding false.
        /// </summary>
        public Boolean dryRun
        {
            set => _dryRun = value;
            [MethodImpl(MethodImplOptions.NoInlining)] get
            {
                var state = new RandomState(1353741121);
                // The check is whether a value was assigned at all; the other arguments to
                // Assert.assert are computed from state.
                Assert.assert(
                    _dryRun.HasValue, Module1.we<String>(-1439292338 ^ (Int32)state.ctc(9, 2160923390)),
                Module1.wh<String>(-1267442423 ^ (Int32)state.ctc(5, 1055340538)),
                Module1.wa<String>(1180811173 ^ (Int32)state.ctc(10, 2338443677)), 36);
                return _dryRun.Value;
            }
        }
        private String _participantID;
        /// <summary>
        /// Identifier of the paricipant.
        /// "user" for someone unknown.
        /// </summary>
        public String participantID
        {
            set => _participantID = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(1068535848);
                // Null, empty and whitespace-only identifiers all fail this check, so even an
                // unknown participant needs a non-blank value.
                Assert.assert(
                    !string.IsNullOrWhiteSpace(_participantID), Module1.ResolveA<String>(-348936407 ^ (Int32)state.ctc(1, 3134748340)),
                    Module1.vy<String>(-2023884773 ^ (Int32)state.ctc(6, 1773570169)),
                    Module1.wc<String>(-198688208 ^ (Int32)state.ctc(8, 2035987141)),
                    46
                );
                return _participantID;
            }
        }
        private DisplaySettings _presentationDisplay;
        public DisplaySettings presentationDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(3398098821);
                // Only a null display is rejected; nothing inside the settings object is checked.
                Assert.assert(
                    _presentationDisplay != null, Module1.wf<String>(860269713 ^ (Int32)state.ctc(8, 3942809309)),
                Module1.wa<String>(-1662874520 ^ (Int32)state.ctc(5, 2377646080)),
                Module1.wg<String>(1546990753 ^ (Int32)state.ctc(2, 1214001129)), 56
                );
                return _presentationDisplay;
            }
            set => _presentationDisplay = value;
        }
        private Progress<Double> _prefetchProgressCallback;
        public Progress<Double> prefetchProgressCallback
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(4170478411);
                // Only presence is checked; a Progress<Double> instance must be assigned before
                // anything reads this property.
                Assert.assert(
                    _prefetchProgressCallback != null, Module1.ResolveA<String>(95329386 ^ (Int32)state.ctc(9, 3951099083)),
                    Module1.vz<String>(589055198 ^ (Int32)state.ctc(8, 1127110935)),
                    Module1.we<String>(669398231 ^ (Int32)state.ctc(9, 2248138809)), 66
                );
                return _prefetchProgressCallback;
            }
            set => _prefetchProgressCallback = value;
        }
        private IPresentation _presentation;
        public IPresentation presentation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(284960774);
                Assert.assert(
                    _presentation != null, Module1.wg<String>(-574554527 ^ (Int32)state.ctc(5, 444562041)),
                Module1.wg<String>(1631750248 ^ (Int32)state.ctc(10, 2374131467)),
                Module1.vy<String>(1119522860 ^ (Int32)state.ctc(0, 3915797744)), 76
                );
                return _presentation;
            }
            set => _presentation = value;
        }
        private IExperimentRecorder _recorder;
        public IExperimentRecorder recorder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(2760253879);
                Boolean recorderAvailable;
                // Reading dryRun here applies its own assertion, so dryRun must be assigned before
                // recorder is read.
                if (!dryRun)
                {
                    // The two branches call state.ctc with different first arguments before the
                    // assertion's other arguments are computed from the same state.
                    state.ctc(10, 2066132203);
                    recorderAvailable = _recorder != null;
                }
                else
                {
                    state.ctc(6, 2066132203);
                    // In a dry run the check is waived, so this getter can return null when no
                    // recorder was set; dry-run callers must not assume one exists.
                    recorderAvailable = true;
                }
                Assert.assert(
                    recorderAvailable, Module1.vz<String>(941614771 ^ (Int32)state.ctc(5, 4026698348)),
                Module1.vz<String>(1685860130 ^ (Int32)state.ctc(2, 3306469048)),
                Module1.we<String>(-1900925232 ^ (Int32)state.ctc(6, 66002388)), 86
                );
                return _recorder;
            }
            set => _recorder = value;
        }
        private project.ExperimentSetup _experiment;
        public project.ExperimentSetup experiment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var state = new RandomState(2519906014);
                // Both path properties depend on this getter through experiment.project, so an
                // unassigned experiment also blocks reading those paths.
                Assert.assert(
                    _experiment != null, Module1.we<String>(97223508 ^ (Int32)state.ctc(10, 1953613733)),
                Module1.wa<String>(-1955333866 ^ (Int32)state.ctc(8, 2933779661)),
                Module1.wa<String>(-95755442 ^ (Int32)state.ctc(2, 3997263892)), 96
                );
                return _experiment;
            }
            set => _experiment = value;
        }
    }
}
