namespace cydetra.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cydetra.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string _0__nSoftware_licensed_could_not_be_verified_online_for__1_F0__days__Sotware_is_deactivated_ {
            get {
                return ResourceManager.GetString("{0}\\nSoftware licensed could not be verified online for {1:F0} days. Sotware is deac" +
                        "tivated.", resourceCulture);
            }
        }

        public static string _0__nThe_software_is_still_activated__Software_license_needs_online_re_verification_at_last_until__1_d__ {
            get {
                return ResourceManager.GetString("{0}\\nThe software is still activated. Software license needs online re-verificati" +
                        "on at last until {1:d}.", resourceCulture);
            }
        }

        public static string _0__Point_Calibration {
            get {
                return ResourceManager.GetString("{0} Point Calibration", resourceCulture);
            }
        }

        public static string _Add_New_Project_ {
            get {
                return ResourceManager.GetString("[Add New Project]", resourceCulture);
            }
        }

        public static string Activate {
            get {
                return ResourceManager.GetString("Activate", resourceCulture);
            }
        }

        public static string Activation_failed__nNo_free_license_available_in_your_account_ {
            get {
                return ResourceManager.GetString("Activation failed.\\nNo free license available in your account.", resourceCulture);
            }
        }

        public static string Add_AOI_element {
            get {
                return ResourceManager.GetString("Add AOI element", resourceCulture);
            }
        }

        public static string Add_Element {
            get {
                return ResourceManager.GetString("Add Element", resourceCulture);
            }
        }

        public static string Add_Node {
            get {
                return ResourceManager.GetString("Add Node", resourceCulture);
            }
        }

        public static string Add_Randomizer_Node {
            get {
                return ResourceManager.GetString("Add Randomizer Node", resourceCulture);
            }
        }

        public static string Add_Sensor_Node {
            get {
                return ResourceManager.GetString("Add Sensor Node", resourceCulture);
            }
        }

        public static string Add_Stimulus_Node {
            get {
                return ResourceManager.GetString("Add Stimulus Node", resourceCulture);
            }
        }

        public static string Analysis {
            get {
                return ResourceManager.GetString("Analysis", resourceCulture);
            }
        }

        public static string AOI {
            get {
                return ResourceManager.GetString("AOI", resourceCulture);
            }
        }

        public static string AOI_stat {
            get {
                return ResourceManager.GetString("AOI stat", resourceCulture);
            }
        }

        public static string Back_to_start {
            get {
                return ResourceManager.GetString("Back to start", resourceCulture);
            }
        }

        public static string Calibration_Methods {
            get {
                return ResourceManager.GetString("Calibration Methods", resourceCulture);
            }
        }

        public static string Cannot_load_project__Please_get_in_touch_with_BraraLio_support_ {
            get {
                return ResourceManager.GetString("Cannot load project. Please get in touch with BraraLio support.", resourceCulture);
            }
        }

        public static string Cannot_read_recordings_file___version_mismatch_ {
            get {
                return ResourceManager.GetString("Cannot read recordings file - version mismatch.", resourceCulture);
            }
        }

        public static string Change_event_parameter {
            get {
                return ResourceManager.GetString("Change event parameter", resourceCulture);
            }
        }

        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }

        public static string Contact_our_support_team {
            get {
                return ResourceManager.GetString("Contact our support team", resourceCulture);
            }
        }

        public static string Contact_us {
            get {
                return ResourceManager.GetString("Contact us", resourceCulture);
            }
        }

        public static string Copy_information_to_clipboard {
            get {
                return ResourceManager.GetString("Copy information to clipboard", resourceCulture);
            }
        }

        public static string Corrupted_experiment_file_ {
            get {
                return ResourceManager.GetString("Corrupted experiment file.", resourceCulture);
            }
        }

        public static string Corrupted_experiment_files_ {
            get {
                return ResourceManager.GetString("Corrupted experiment files.", resourceCulture);
            }
        }

        public static string Corrupted_project_files_ {
            get {
                return ResourceManager.GetString("Corrupted project files.", resourceCulture);
            }
        }

        public static string Created_on___1__0_Modified_on___2__0_Location___3_ {
            get {
                return ResourceManager.GetString("Created on: {1}{0}Modified on: {2}{0}Location: {3}", resourceCulture);
            }
        }

        public static string Current_time {
            get {
                return ResourceManager.GetString("Current time", resourceCulture);
            }
        }

        public static string Data {
            get {
                return ResourceManager.GetString("Data", resourceCulture);
            }
        }

        public static string Data_sources {
            get {
                return ResourceManager.GetString("Data sources", resourceCulture);
            }
        }

        public static string Date_of_recording {
            get {
                return ResourceManager.GetString("Date of recording", resourceCulture);
            }
        }

        public static string Deactivate {
            get {
                return ResourceManager.GetString("Deactivate", resourceCulture);
            }
        }

        public static string Deactivation_failed_ {
            get {
                return ResourceManager.GetString("Deactivation failed.", resourceCulture);
            }
        }

        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        public static string Delete_project {
            get {
                return ResourceManager.GetString("Delete project", resourceCulture);
            }
        }

        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        public static string Description___0_ {
            get {
                return ResourceManager.GetString("Description: {0}", resourceCulture);
            }
        }

        public static string Design {
            get {
                return ResourceManager.GetString("Design", resourceCulture);
            }
        }

        public static string disabled {
            get {
                return ResourceManager.GetString("disabled", resourceCulture);
            }
        }

        public static string Do_you_want_to_delete_the_existing_project_ {
            get {
                return ResourceManager.GetString("Do you want to delete the existing project?", resourceCulture);
            }
        }

        public static string Dry_Run {
            get {
                return ResourceManager.GetString("Dry Run", resourceCulture);
            }
        }

        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }

        public static string Enable_or_disable_the_validation_process_that_is_performed_immediately_after_calibration_ {
            get {
                return ResourceManager.GetString("Enable or disable the validation process that is performed immediately after calibr" +
                        "ation.", resourceCulture);
            }
        }

        public static string enabled {
            get {
                return ResourceManager.GetString("enabled", resourceCulture);
            }
        }

        public static string End_of_selected_time_interval {
            get {
                return ResourceManager.GetString("End of selected time interval", resourceCulture);
            }
        }

        public static string Error_at_the_start_of_the_recording_for_sensor__0__ {
            get {
                return ResourceManager.GetString("Error at the start of the recording for sensor {0}.", resourceCulture);
            }
        }

        public static string Error_when_connecting_with_sensor__0__ {
            get {
                return ResourceManager.GetString("Error when connecting with sensor {0}.", resourceCulture);
            }
        }

        public static string Error_when_initializing_sensor__0__ {
            get {
                return ResourceManager.GetString("Error when initializing sensor {0}.", resourceCulture);
            }
        }

        public static string Error_when_setting_active_screen_of_sensor__0__ {
            get {
                return ResourceManager.GetString("Error when setting active screen of sensor {0}.", resourceCulture);
            }
        }

        public static string Error_when_starting_sensor__0__ {
            get {
                return ResourceManager.GetString("Error when starting sensor {0}.", resourceCulture);
            }
        }

        public static string Event_parameter {
            get {
                return ResourceManager.GetString("Event parameter", resourceCulture);
            }
        }

        public static string Experiment_aborted_ {
            get {
                return ResourceManager.GetString("Experiment aborted.", resourceCulture);
            }
        }

        public static string Experiment_Design {
            get {
                return ResourceManager.GetString("Experiment Design", resourceCulture);
            }
        }

        public static string Experiment_finished_ {
            get {
                return ResourceManager.GetString("Experiment finished.", resourceCulture);
            }
        }

        public static string Experiment_Settings {
            get {
                return ResourceManager.GetString("Experiment Settings", resourceCulture);
            }
        }

        public static string Experiment_started__dry_run__ {
            get {
                return ResourceManager.GetString("Experiment started (dry run).", resourceCulture);
            }
        }

        public static string Experiment_started__recording__ {
            get {
                return ResourceManager.GetString("Experiment started (recording).", resourceCulture);
            }
        }

        public static string Experiment_version {
            get {
                return ResourceManager.GetString("Experiment version", resourceCulture);
            }
        }

        public static string Experimental_version___1__0_Stimulus_count___2__0_Recordings___3__0_Participants___4_ {
            get {
                return ResourceManager.GetString("Experimental version: {1}{0}Stimulus count: {2}{0}Recordings: {3}{0}Participants: {4" +
                        "}", resourceCulture);
            }
        }

        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }

        public static string Export_recordings {
            get {
                return ResourceManager.GetString("Export recordings", resourceCulture);
            }
        }

        public static string Failed_to_connect_to_BraraLio_server___0___error_ID___1__ {
            get {
                return ResourceManager.GetString("Failed to connect to BraraLio server: {0} (error ID: {1})", resourceCulture);
            }
        }

        public static string Failed_to_connect_to_LSL___0_ {
            get {
                return ResourceManager.GetString("Failed to connect to LSL: {0}", resourceCulture);
            }
        }

        public static string Failed_to_connect_with_license_server_ {
            get {
                return ResourceManager.GetString("Failed to connect with license server.", resourceCulture);
            }
        }

        public static string Failed_to_connect_with_license_server_for_activation_ {
            get {
                return ResourceManager.GetString("Failed to connect with license server for activation.", resourceCulture);
            }
        }

        public static string Failed_to_connect_with_license_server_for_online_verification_ {
            get {
                return ResourceManager.GetString("Failed to connect with license server for online verification.", resourceCulture);
            }
        }

        public static string Failed_to_initialize_BraraLio_API___0___error_ID___1__ {
            get {
                return ResourceManager.GetString("Failed to initialize BraraLio API: {0} (error ID: {1})", resourceCulture);
            }
        }

        public static string Failed_to_start_data_acquisition___0_ {
            get {
                return ResourceManager.GetString("Failed to start data acquisition: {0}", resourceCulture);
            }
        }

        public static string Failed_to_start_tracking___0_ {
            get {
                return ResourceManager.GetString("Failed to start tracking: {0}", resourceCulture);
            }
        }

        public static string Failed_to_start_tracking___0___error_ID___1__ {
            get {
                return ResourceManager.GetString("Failed to start tracking: {0} (error ID: {1})", resourceCulture);
            }
        }

        public static string Failed_to_unload_BraraLio_API__API_not_loaded__ {
            get {
                return ResourceManager.GetString("Failed to unload BraraLio API (API not loaded).", resourceCulture);
            }
        }

        public static string File_export__0__failed {
            get {
                return ResourceManager.GetString("File export {0} failed", resourceCulture);
            }
        }

        public static string Filename_is_invalid___0_ {
            get {
                return ResourceManager.GetString("Filename is invalid: {0}", resourceCulture);
            }
        }

        public static string Forward_to_end {
            get {
                return ResourceManager.GetString("Forward to end", resourceCulture);
            }
        }

        public static string Heat_Map {
            get {
                return ResourceManager.GetString("Heat Map", resourceCulture);
            }
        }

        public static string Identifier {
            get {
                return ResourceManager.GetString("Identifier", resourceCulture);
            }
        }

        public static string Image_could_not_be_loaded__Please_check_the_image_format_ {
            get {
                return ResourceManager.GetString("Image could not be loaded. Please check the image format.", resourceCulture);
            }
        }

        public static string Image_import {
            get {
                return ResourceManager.GetString("Image import", resourceCulture);
            }
        }

        public static string Include_header {
            get {
                return ResourceManager.GetString("Include header", resourceCulture);
            }
        }

        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }

        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }

        public static string Invalid_or_corrupted_license_file__Please_get_in_touch_with_BraraLio_support_ {
            get {
                return ResourceManager.GetString("Invalid or corrupted license file. Please get in touch with BraraLio support.", resourceCulture);
            }
        }

        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }

        public static string License_Holder {
            get {
                return ResourceManager.GetString("License Holder", resourceCulture);
            }
        }

        public static string License_is_either_time_limited_or_requires_re_verification_online_by_the_specified_date_at_the_latest_ {
            get {
                return ResourceManager.GetString("License is either time-limited or requires re-verification online by the specified " +
                        "date at the latest.", resourceCulture);
            }
        }

        public static string License_is_valid_until__0_d__ {
            get {
                return ResourceManager.GetString("License is valid until {0:d}.", resourceCulture);
            }
        }

        public static string License_Login {
            get {
                return ResourceManager.GetString("License Login", resourceCulture);
            }
        }

        public static string License_needs_re_verification_at_last_until__0_d__ {
            get {
                return ResourceManager.GetString("License needs re-verification at last until {0:d}.", resourceCulture);
            }
        }

        public static string License_Status {
            get {
                return ResourceManager.GetString("License Status", resourceCulture);
            }
        }

        public static string License_valid_indefinitely_ {
            get {
                return ResourceManager.GetString("License valid indefinitely.", resourceCulture);
            }
        }

        public static string License_verified_on__0_d__ {
            get {
                return ResourceManager.GetString("License verified on {0:d}.", resourceCulture);
            }
        }

        public static string Line_chart {
            get {
                return ResourceManager.GetString("Line chart", resourceCulture);
            }
        }

        public static string List_of_all_recordings {
            get {
                return ResourceManager.GetString("List of all recordings", resourceCulture);
            }
        }

        public static string Live_Monitoring {
            get {
                return ResourceManager.GetString("Live Monitoring", resourceCulture);
            }
        }

        public static string Login_failed__nInvalid_username_or_password_ {
            get {
                return ResourceManager.GetString("Login failed.\\nInvalid username or password.", resourceCulture);
            }
        }

        public static string Machine___0_ {
            get {
                return ResourceManager.GetString("Machine: {0}", resourceCulture);
            }
        }

        public static string Monitor_setup {
            get {
                return ResourceManager.GetString("Monitor setup", resourceCulture);
            }
        }

        public static string Monitor_size {
            get {
                return ResourceManager.GetString("Monitor size", resourceCulture);
            }
        }

        public static string Node_Name {
            get {
                return ResourceManager.GetString("Node Name", resourceCulture);
            }
        }

        public static string Node_Settings {
            get {
                return ResourceManager.GetString("Node Settings", resourceCulture);
            }
        }

        public static string Nodes_graph_disconnected__processing_cannot_reach_the_terminal_node_ {
            get {
                return ResourceManager.GetString("Nodes graph disconnected; processing cannot reach the terminal node.", resourceCulture);
            }
        }

        public static string Online_activation_failed_ {
            get {
                return ResourceManager.GetString("Online activation failed.", resourceCulture);
            }
        }

        public static string Online_verification_failed_ {
            get {
                return ResourceManager.GetString("Online verification failed.", resourceCulture);
            }
        }

        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }

        public static string Open_project {
            get {
                return ResourceManager.GetString("Open project", resourceCulture);
            }
        }

        public static string Open_settings {
            get {
                return ResourceManager.GetString("Open settings", resourceCulture);
            }
        }

        public static string Open_storage_location {
            get {
                return ResourceManager.GetString("Open storage location", resourceCulture);
            }
        }

        public static string Operation_system___0_ {
            get {
                return ResourceManager.GetString("Operation system: {0}", resourceCulture);
            }
        }

        public static string Parsing_invalid_data_format_ {
            get {
                return ResourceManager.GetString("Parsing invalid data format.", resourceCulture);
            }
        }

        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }

        public static string Play_Pause {
            get {
                return ResourceManager.GetString("Play/Pause", resourceCulture);
            }
        }

        public static string Project_name {
            get {
                return ResourceManager.GetString("Project name", resourceCulture);
            }
        }

        public static string Projects {
            get {
                return ResourceManager.GetString("Projects", resourceCulture);
            }
        }

        public static string Raw_data {
            get {
                return ResourceManager.GetString("Raw data", resourceCulture);
            }
        }

        public static string Recording_stored___0_ {
            get {
                return ResourceManager.GetString("Recording stored: {0}", resourceCulture);
            }
        }

        public static string Recordings {
            get {
                return ResourceManager.GetString("Recordings", resourceCulture);
            }
        }

        public static string Resolution {
            get {
                return ResourceManager.GetString("Resolution", resourceCulture);
            }
        }

        public static string Run {
            get {
                return ResourceManager.GetString("Run", resourceCulture);
            }
        }

        public static string Run_Experiment {
            get {
                return ResourceManager.GetString("Run Experiment", resourceCulture);
            }
        }

        public static string Run_Recording {
            get {
                return ResourceManager.GetString("Run Recording", resourceCulture);
            }
        }

        public static string Sample_count {
            get {
                return ResourceManager.GetString("Sample count", resourceCulture);
            }
        }

        public static string Sampling_rate {
            get {
                return ResourceManager.GetString("Sampling rate", resourceCulture);
            }
        }

        public static string Scan_Path {
            get {
                return ResourceManager.GetString("Scan Path", resourceCulture);
            }
        }

        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }

        public static string Select_a_calibration_method_which_will_be_used_in_this_node_during_experiment_execution_ {
            get {
                return ResourceManager.GetString("Select a calibration method which will be used in this node during experiment execut" +
                        "ion.", resourceCulture);
            }
        }

        public static string Selected_ {
            get {
                return ResourceManager.GetString("Selected:", resourceCulture);
            }
        }

        public static string Selected_time_period {
            get {
                return ResourceManager.GetString("Selected time period", resourceCulture);
            }
        }

        public static string Sensor_stopped___0_ {
            get {
                return ResourceManager.GetString("Sensor stopped: {0}", resourceCulture);
            }
        }

        public static string Set_number_of_stimuli_to_be_shown_in_a_presentation_ {
            get {
                return ResourceManager.GetString("Set number of stimuli to be shown in a presentation.", resourceCulture);
            }
        }

        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        public static string Show__0__of_all_stimuli {
            get {
                return ResourceManager.GetString("Show {0} of all stimuli", resourceCulture);
            }
        }

        public static string Show_AOI_statistics {
            get {
                return ResourceManager.GetString("Show AOI statistics", resourceCulture);
            }
        }

        public static string Show_event_Scan_Path {
            get {
                return ResourceManager.GetString("Show event Scan Path", resourceCulture);
            }
        }

        public static string Show_Heat_Map {
            get {
                return ResourceManager.GetString("Show Heat Map", resourceCulture);
            }
        }

        public static string Show_Line_chart {
            get {
                return ResourceManager.GetString("Show Line chart", resourceCulture);
            }
        }

        public static string Show_raw_data {
            get {
                return ResourceManager.GetString("Show raw data", resourceCulture);
            }
        }

        public static string Software_is_activated_ {
            get {
                return ResourceManager.GetString("Software is activated.", resourceCulture);
            }
        }

        public static string Software_is_not_activated_ {
            get {
                return ResourceManager.GetString("Software is not activated.", resourceCulture);
            }
        }

        public static string Software_License {
            get {
                return ResourceManager.GetString("Software License", resourceCulture);
            }
        }

        public static string Software_license_deactivated_ {
            get {
                return ResourceManager.GetString("Software license deactivated.", resourceCulture);
            }
        }

        public static string Software_license_is_not_active_ {
            get {
                return ResourceManager.GetString("Software license is not active.", resourceCulture);
            }
        }

        public static string Software_version___0_ {
            get {
                return ResourceManager.GetString("Software version: {0}", resourceCulture);
            }
        }

        public static string Start_calibration_error___0_ {
            get {
                return ResourceManager.GetString("Start calibration error: {0}", resourceCulture);
            }
        }

        public static string Start_of_selected_time_interval {
            get {
                return ResourceManager.GetString("Start of selected time interval", resourceCulture);
            }
        }

        public static string Stimuli_Shown {
            get {
                return ResourceManager.GetString("Stimuli Shown", resourceCulture);
            }
        }

        public static string Stimulus {
            get {
                return ResourceManager.GetString("Stimulus", resourceCulture);
            }
        }

        public static string Stimulus_Design {
            get {
                return ResourceManager.GetString("Stimulus Design", resourceCulture);
            }
        }

        public static string Stimulus_Version {
            get {
                return ResourceManager.GetString("Stimulus Version", resourceCulture);
            }
        }

        public static string Stop_Dry_Run {
            get {
                return ResourceManager.GetString("Stop Dry Run", resourceCulture);
            }
        }

        public static string Stop_Recording {
            get {
                return ResourceManager.GetString("Stop Recording", resourceCulture);
            }
        }

        public static string Storage_Location {
            get {
                return ResourceManager.GetString("Storage Location", resourceCulture);
            }
        }

        public static string Support {
            get {
                return ResourceManager.GetString("Support", resourceCulture);
            }
        }

        public static string The_experiment_version_is_more_recent_than_this_software_version__Please_update_this_software_to_open_this_experiment_ {
            get {
                return ResourceManager.GetString("The experiment version is more recent than this software version. Please update this " +
                        "software to open this experiment.", resourceCulture);
            }
        }

        public static string This_software_has_not_been_activated_on_this_machine_ {
            get {
                return ResourceManager.GetString("This software has not been activated on this machine.", resourceCulture);
            }
        }

        public static string This_software_has_not_been_activated_on_this_machine__nNo_free_license_available_in_your_account_ {
            get {
                return ResourceManager.GetString("This software has not been activated on this machine.\\nNo free license available in" +
                        " your account.", resourceCulture);
            }
        }

        public static string This_software_has_not_been_activated_on_this_machine__nPlease_activate_the_software_using_a_free_license_in_your_account_ {
            get {
                return ResourceManager.GetString("This software has not been activated on this machine.\\nPlease activate the software" +
                        " using a free license in your account.", resourceCulture);
            }
        }

        public static string This_software_is_outdated__Please_update_your_software_to_ensure_protocol_compatibility_ {
            get {
                return ResourceManager.GetString("This software is outdated. Please update your software to ensure protocol compatibil" +
                        "ity.", resourceCulture);
            }
        }

        public static string Tracking_disabled {
            get {
                return ResourceManager.GetString("Tracking disabled", resourceCulture);
            }
        }

        public static string Tracking_enabled {
            get {
                return ResourceManager.GetString("Tracking enabled", resourceCulture);
            }
        }

        public static string Trailer_length {
            get {
                return ResourceManager.GetString("Trailer length", resourceCulture);
            }
        }

        public static string User___0_ {
            get {
                return ResourceManager.GetString("User: {0}", resourceCulture);
            }
        }

        public static string Validation {
            get {
                return ResourceManager.GetString("Validation", resourceCulture);
            }
        }

        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        public static string Video_could_not_be_loaded_ {
            get {
                return ResourceManager.GetString("Video could not be loaded.", resourceCulture);
            }
        }

        public static string Video_could_not_be_loaded__Please_check_the_video_format_ {
            get {
                return ResourceManager.GetString("Video could not be loaded. Please check the video format.", resourceCulture);
            }
        }

        public static string Video_import {
            get {
                return ResourceManager.GetString("Video import", resourceCulture);
            }
        }
    }
}
