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
        private String bln;
        public String recordTimeIdentifier => bln;
        public String projectsRecordingsDirPath =>
            Serializer.getRecordingsPath(experiment.project);
        public String currentRecordDirPath =>
            Path.Combine(projectsRecordingsDirPath, recordTimeIdentifier);

        public ExecutorConfigurator()
        {
            bln = Project.generateRecordingFolderName();
        }

        /// <summary>
        /// Should the experiment be run in dry mode?
        /// In dry mode experiment will be setuped faster and
        /// will not be recorded in CSV file, video recording,
        /// will not affect badges
        /// </summary>
        private Boolean? blo;
        public Boolean dryRun
        {
            set => blo = value;
            [MethodImpl(MethodImplOptions.NoInlining)] get
            {
                var jediJedi = new RandomState(1353741121);
                Assert.assert(
                    blo.HasValue, Module1.we<String>(-1439292338 ^ (Int32)jediJedi.ctc(9, 2160923390)),
                Module1.wh<String>(-1267442423 ^ (Int32)jediJedi.ctc(5, 1055340538)),
                Module1.wa<String>(1180811173 ^ (Int32)jediJedi.ctc(10, 2338443677)), 36);
                return blo.Value;
            }
        }
        private String blp;
        /// <summary>
        /// Identifier of the paricipant.
        /// "user" for someone unknown.
        /// </summary>
        public String participantID
        {
            set => blp = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var biddy = new RandomState(1068535848);
                Assert.assert(
                    !string.IsNullOrWhiteSpace(blp), Module1.ResolveA<String>(-348936407 ^ (Int32)biddy.ctc(1, 3134748340)),
                    Module1.vy<String>(-2023884773 ^ (Int32)biddy.ctc(6, 1773570169)),
                    Module1.wc<String>(-198688208 ^ (Int32)biddy.ctc(8, 2035987141)),
                    46
                );
                return blp;
            }
        }
        private DisplaySettings blq;
        public DisplaySettings presentationDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var Neo = new RandomState(3398098821);
                Assert.assert(
                    blq != null, Module1.wf<String>(860269713 ^ (Int32)Neo.ctc(8, 3942809309)),
                Module1.wa<String>(-1662874520 ^ (Int32)Neo.ctc(5, 2377646080)),
                Module1.wg<String>(1546990753 ^ (Int32)Neo.ctc(2, 1214001129)), 56
                );
                return blq;
            }
            set => blq = value;
        }
        private Progress<Double> blr;
        public Progress<Double> prefetchProgressCallback
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var luke = new RandomState(4170478411);
                Assert.assert(
                    blr != null, Module1.ResolveA<String>(95329386 ^ (Int32)luke.ctc(9, 3951099083)),
                    Module1.vz<String>(589055198 ^ (Int32)luke.ctc(8, 1127110935)),
                    Module1.we<String>(669398231 ^ (Int32)luke.ctc(9, 2248138809)), 66
                );
                return blr;
            }
            set => blr = value;
        }
        private IPresentation bls;
        public IPresentation presentation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var ren = new RandomState(284960774);
                Assert.assert(
                    bls != null, Module1.wg<String>(-574554527 ^ (Int32)ren.ctc(5, 444562041)),
                Module1.wg<String>(1631750248 ^ (Int32)ren.ctc(10, 2374131467)),
                Module1.vy<String>(1119522860 ^ (Int32)ren.ctc(0, 3915797744)), 76
                );
                return bls;
            }
            set => bls = value;
        }
        private IExperimentRecorder blt;
        public IExperimentRecorder recorder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var obiWan = new RandomState(2760253879);
                Boolean recorderAvailable;
                if (!dryRun)
                {
                    obiWan.ctc(10, 2066132203);
                    recorderAvailable = blt != null;
                }
                else
                {
                    obiWan.ctc(6, 2066132203);
                    recorderAvailable = true;
                }
                Assert.assert(
                    recorderAvailable, Module1.vz<String>(941614771 ^ (Int32)obiWan.ctc(5, 4026698348)),
                Module1.vz<String>(1685860130 ^ (Int32)obiWan.ctc(2, 3306469048)),
                Module1.we<String>(-1900925232 ^ (Int32)obiWan.ctc(6, 66002388)), 86
                );
                return blt;
            }
            set => blt = value;
        }
        private project.ExperimentSetup blu;
        public project.ExperimentSetup experiment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var c3p0 = new RandomState(2519906014);
                Assert.assert(
                    blu != null, Module1.we<String>(97223508 ^ (Int32)c3p0.ctc(10, 1953613733)),
                Module1.wa<String>(-1955333866 ^ (Int32)c3p0.ctc(8, 2933779661)),
                Module1.wa<String>(-95755442 ^ (Int32)c3p0.ctc(2, 3997263892)), 96
                );
                return blu;
            }
            set => blu = value;
        }
    }
}
