/*
 * A project node that, when run, recalibrates and/or validates the eye tracker through a SensorEL
 * adapter and reports the outcomes as events to the executor. Its settings are stored in
 * GlobalSettings under the node id. initProject registers the node with its project and fills in
 * defaults when entries are missing, and clear undoes that registration. Because run and
 * copySettings read those settings, initProject has to be called first. The adapter is assigned
 * once, either in the constructor or during deserialization from SensorManager, and serialization
 * checks that it is the instance SensorManager holds.
 */
using static eyelogic.ELCsApi;
using core.sensors;
using core.util;
using System.Windows;
using System.Runtime.Serialization;
using core.settings;
using core.presentation;
using System.Collections.Generic;

namespace core.project
{
    /// <summary> A node in the ExperimentProject tree containing information regarding eye tracker calibration and validation. </summary>
    [DataContract(Namespace = "eyelogic")]
    public partial class NodeETCalibration : Node
    {
        public static readonly string SETTING_ID_CALIBRATION_ENABLED = "CalibrationEnabled";
        public static readonly string SETTING_ID_VALIDATION_ENABLED = "ValidationEnabled";

        /// <summary>
        /// Assigned only through setEyeTracerELAdapter, and used by run for both calibration and
        /// validation.
        /// </summary>
        private SensorEL eyeTracerELAdapter;
        private Project experimentProject;
        /// <summary>
        /// Null until initProject runs and again after clear; copySettings reads it on both the
        /// source and the target node.
        /// </summary>
        private NodeSettings calibrationSettings;
        public NodeETCalibration(SensorEL sensor)
        {
            // Going through the setter applies its guid check and its check against being set
            // twice.
            setEyeTracerELAdapter(sensor);
        }

        public override void initProject(Project project)
        {
            experimentProject = project;
            experimentProject.registerSetting(this);
            calibrationSettings = GlobalSettings.getSetting(id);

            // If any one of the three entries is missing, all three are reset. For example, a
            // stored setup that lacks only the validation entry also gets calibration turned back
            // on and the default method list.
            if (calibrationSettings.get<NumericEntry>(SETTING_ID_CALIBRATION_ENABLED) == null
                || calibrationSettings.get<NumericEntry>(SETTING_ID_VALIDATION_ENABLED) == null
                || calibrationSettings.get<ListEntry>(SensorEL.SETTING_ID_CALIBRATION) == null)
            {
                /* The settings are not correctly initiated with values (after initialization at creation). */
                calibrationSettings.getOrCreate<NumericEntry>(SETTING_ID_CALIBRATION_ENABLED).set(true);
                calibrationSettings.getOrCreate<NumericEntry>(SETTING_ID_VALIDATION_ENABLED).set(false);
                ListEntry calibrationList = calibrationSettings.getOrCreate<ListEntry>(SensorEL.SETTING_ID_CALIBRATION);
                // The default calibration options come from SensorEL's static default table, not
                // from the connected device.
                Sensor.Settings provider = SensorEL.DEFAULT_EL_SETTINGS[SensorEL.SETTING_ID_CALIBRATION];
                Assert.assert(provider != null, "provider", "ET Calibration and Validation Node constructor", "Outside the scope of applicable variables");
                calibrationList.set(provider.settings);
            }
        }

        public override void clear()
        {
            calibrationSettings = null;

            // The setting is removed before the project reference is nulled, because doing it the
            // other way round would dereference null.
            experimentProject.removeSetting(this);
            experimentProject = null;
        }

        #region serialization

        [OnSerializing]
        private void onSerializing(StreamingContext context)
        {
            // Despite its name, guid holds the Sensor that SensorManager has registered under
            // SensorEL.guid.
            Sensor guid = SensorManager.getSensor(SensorEL.guid);
            Assert.assert(guid is SensorEL, "node is SensorEL", "OnSerializing", "internal error: EyeTracer.Instance is not instanceof EyeTracerEL");
            // The object casts force a reference comparison, so the check passes only if this node
            // holds that exact registered instance.
            Assert.assert((object)eyeTracerELAdapter == (object)guid, "eyeTracerELAdapter == EyeTracer.Instance", "setConditionalActions preceeding OnSerializing", "internal error: serialisation produced at wrong moment");
        }
        [OnDeserializing]
        private void onDeserializing(StreamingContext context)
        {
            Sensor guid = SensorManager.getSensor(SensorEL.guid);
            Assert.assert(guid is SensorEL, "node is SensorEL", "OnDeserializing", "internal error: EyeTracer.Instance is not instanceof EyeTracerEL");
            // DataContract deserialization skips constructors, so the adapter field starts out
            // null here and gets the registered sensor through the same checked setter.
            setEyeTracerELAdapter((SensorEL)guid);
        }
        private void setEyeTracerELAdapter(SensorEL sensor)
        {
            Assert.assert(sensor.GetGuid() == SensorEL.guid, "Sensor guid equals expected EL guid", "setEyeTracerELAdapter", "outside the scope of applicable variables (access error)");
            // Rejects reassignment, so the setter works only on a fresh node or on one being
            // deserialized.
            Assert.assert(eyeTracerELAdapter == null, "setEyeTracerELAdapter", "attempt at illegal overwrite", "outside the scope of applicable variables (use error)");
            eyeTracerELAdapter = sensor;
        }

        #endregion

        public override void setupConditionalActions(IExperimentExecutor executor)
        {
            base.setupConditionalActions(executor);
            // This is added after the base actions; its condition always holds, so the node always
            // ends with ActionExit(0).
            _liveConditionalActions.Add(new ConditionalAction(new ConditionTrue(), new ActionExit(0)));
        }

        /* The action of the node. Called to run the actual node (ET calibration). */
        public override void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder)
        {
            /* Record node onset via event. */
            executor.pushEvents(new EventOnset(this));

            /* Select the calibration stimuli and recalibrate the eye tracker. ELCsApi does the actual recalibration. */
            NodeSettings calproperties = GlobalSettings.getSetting(id);
            // The settings are fetched again from GlobalSettings by id rather than through the
            // calibrationSettings field.
            ListEntry calibrationmethod = calproperties.get<ListEntry>(SensorEL.SETTING_ID_CALIBRATION);
            NumericEntry isCalibrationEnabled = calproperties.get<NumericEntry>(SETTING_ID_CALIBRATION_ENABLED);
            // Only the list is asserted; the two numeric flags are read directly and rely on
            // initProject having created them.
            Assert.assert(calibrationmethod != null, "calibrationmethod", "run()", "Setting can not be null");

            /* Calibrate if they want that. */
            if (isCalibrationEnabled.asBoolean)
            {
                // The conversion runs before the options check, so a selection that cannot be
                // converted fails even when the default path would be taken. A selection of "2"
                // gives index 2.
                int calibrationmethodindex = System.Convert.ToInt32(calibrationmethod.selection, System.Globalization.CultureInfo.InvariantCulture);

                // With no options, index 0 is passed to calibrateByIndex and the selection is
                // ignored; otherwise the converted selection goes to calibrateByMethod.
                bool hasSucceeded;
                /* Select calibration stimuli. */
                if (calibrationmethod.options == null)
                    hasSucceeded = eyeTracerELAdapter.calibrateByIndex(0); /* Calibrate with default settings (0) */
                else
                    hasSucceeded = eyeTracerELAdapter.calibrateByMethod(calibrationmethodindex); /* Calibrate with settings nr [calibrationmethodindex] */

                /* Push calibration event */
                executor.pushEvents(new EventCalibration(this, hasSucceeded));
            }

            /* Check if validation is enabled and then run the validation. */
            NumericEntry isValidationEnabled = calproperties.get<NumericEntry>(SETTING_ID_VALIDATION_ENABLED);

            /* Validate if they want that. */
            if (isValidationEnabled.asBoolean)
            {
                List<ValidationPointResult> result = eyeTracerELAdapter.validate();

                /* If not all calibration points are found successfully, no validation is performed. Otherwise iterate the validation result list. */
                if (result != null)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        ValidationPointResult res = result[i];

                        // Names carry the point index; for example, three points give the names
                        // ValidationPointDeviationPx0 through 2. This variable holds the point's
                        // pixel coordinates.
                        StateVariablePoint state_diff = new StateVariablePoint("ValidationPointDeviationPx" + i, new Point(res.validationPointPxX, res.validationPointPxY));
                        StateVariableNumeric state_left = new StateVariableNumeric("ValidationPointLeftDeviationDeg" + i, res.meanDeviationLeftDeg);
                        StateVariableNumeric state_right = new StateVariableNumeric("ValidationPointRightDeviationDeg" + i, res.meanDeviationRightDeg);


                        // Three events are pushed per point in a fixed order (pixel, left, right),
                        // so n points give 3n events.
                        executor.pushEvents(new EventVariable(this, state_diff, false));
                        executor.pushEvents(new EventVariable(this, state_left, false));
                        executor.pushEvents(new EventVariable(this, state_right, false));


                    }
                }
            }
        }

        protected override Node cloneSubClass()
        {
            // The clone shares this node's adapter and the same settings object, so edits to one
            // affect the other, and the clone is not registered with any project.
            return new NodeETCalibration(eyeTracerELAdapter)
            {
                calibrationSettings = calibrationSettings
            };
        }

        protected override Node copySubClassFor(ExperimentSetup experiment)
        {
            // Unlike the clone, the copy is registered with the target project and gets its own
            // settings under its own id before the values are copied in.
            NodeETCalibration copy = new NodeETCalibration(eyeTracerELAdapter);
            copy.initProject(experiment.project);
            copySettings(this, copy);

            return copy;
        }

        private static void copySettings(NodeETCalibration source, NodeETCalibration target)
        {
            // This is the source's settings object, so listentry is the source's calibration list.
            NodeSettings number = source.calibrationSettings;
            ListEntry listentry = number.get<ListEntry>(SensorEL.SETTING_ID_CALIBRATION);

            var newsettingval = source.calibrationSettings.get<NumericEntry>(SETTING_ID_CALIBRATION_ENABLED);
            // The flags are copied by value through asBoolean, so the two nodes do not share these
            // entries afterwards.
            target.calibrationSettings.get<NumericEntry>(SETTING_ID_CALIBRATION_ENABLED).set(newsettingval.asBoolean);

            var newsettingval2 = source.calibrationSettings.get<NumericEntry>(SETTING_ID_VALIDATION_ENABLED);
            target.calibrationSettings.get<NumericEntry>(SETTING_ID_VALIDATION_ENABLED).set(newsettingval2.asBoolean);

            ListEntry listentry2 = target.calibrationSettings.get<ListEntry>(SensorEL.SETTING_ID_CALIBRATION);
            // The options are set first and the selection is written afterwards, so the copy
            // always ends up with the source's selection whatever set leaves behind.
            listentry2.set(listentry.options);
            listentry2.selection = listentry.selection;
        }
    }
}
