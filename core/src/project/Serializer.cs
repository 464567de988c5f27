/*
 * Maps each project to folders under PROJECT_PATH for experiments, generated resources and
 * recordings, creates them when saving, and loads every matching project folder into a
 * ProjectList. Loading takes one of two paths per folder: if ProjectLoaderVersion0's project file
 * exists, the project is converted by loading it, re-serializing it and deleting that file;
 * otherwise Project.deserialize is used. loadExperiments is called separately for a project that
 * is not yet loaded. It reads the last experiment file found, adds it with its recordings, and
 * deletes the earlier files.
 */
using core.diagnostics;
using core.system;
using core.util;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace core.project
{
    public class Serializer {

        /// <summary>
        /// Computed once when the type is first used, so every path below shares this root.
        /// </summary>
        public static readonly string PROJECT_PATH = IOUtil.combinePath(ProductInfo.commonAppDir, "path.serializer.DIR_PROJECT");

        /// <summary>
        /// Resolves a path relative to PROJECT_PATH, after the assert checks that it does not
        /// contain the given part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getFullPath(string path) {
            Assert.assert(!path.Contains("path.serializer.INVALID_PATH_PART"), "general.misc.path", "File.Exists(path)", "core.project.Serializer", 36);
            return IOUtil.combinePath(PROJECT_PATH, path);
        }
        /// <summary>
        /// Built straight from PROJECT_PATH, so unlike getExperimentsPath it skips the assert in
        /// getFullPath.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getRecordingsPath(Project project) {
            return IOUtil.combinePath(PROJECT_PATH, project.dirName, "path.serializer.DIR_RECORDINGS");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getExperimentsPath(Project project) {
            return getFullPath(IOUtil.combinePath(project.dirName, "path.serializer.DIR_EXPERIMENTS"));
        }
        /// <summary>
        /// Returns a path relative to PROJECT_PATH; callers wrap it with getFullPath before
        /// touching the disk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string getRelativeResourcsPath(Project project) {
            return IOUtil.combinePath(project.dirName, "path.serializer.DIR_GENERATEDTEMPLATEs");
        }
        /// <summary>
        /// Deletes the project folder recursively; any exception is swallowed and reported as
        /// false.
        /// </summary>
        public static bool deleteProject(Project project) {
            try {
                IOUtil.deleteFolder(IOUtil.combinePath(PROJECT_PATH, project.dirName), true);
            } catch(Exception) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A null project is ignored. The three folders are created before anything is written, so
        /// the serialize calls and saveRecording find their target folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void saveProjectR(Project project) {
            if (project == null) {
                return;
            }
            IOUtil.createFolder(getExperimentsPath(project));
            IOUtil.createFolder(getFullPath(getRelativeResourcsPath(project)));
            IOUtil.createFolder(getRecordingsPath(project));
            Assert.assert(IOUtil.isFolder(getExperimentsPath(project)), "general.assert.directoryExists", "IOUtil.isFolder(getExperimentsPath(project))", "core.project.Serializer", 78);
            project.serialize(true);
            project.experimentSetup.serialize(false);
            var recordingsPath = getRecordingsPath(project); 
            
            // Every recording goes into the same recordings folder, computed once above.
            foreach (var recording in project.recordings) {
                RecordingSerialization.saveRecording(recording, recordingsPath);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectList loadProjects() {
            // On first run the root is created and null is returned rather than an empty list, so
            // callers must handle null.
            if (!IOUtil.isFolder(PROJECT_PATH)) {
                IOUtil.createFolder(PROJECT_PATH);
                return null;
            }

            DirectoryInfo[] projectDirs = new DirectoryInfo(PROJECT_PATH).GetDirectories("info.project.projectSearchPattern", SearchOption.TopDirectoryOnly);
            
            ProjectList projectList = new ProjectList();
            for (int i = 0; i < projectDirs.Length; i++) {
                DirectoryInfo projectDir = projectDirs[i];
                try {
                    Project project = null;
                    // The presence of the old-format project file decides between converting and
                    // loading directly.
                    if (IOUtil.isFile(ProjectLoaderVersion0.getProjectFilePath(projectDir.Name))) {
                        project = deserialize(projectDir.Name);
                    } else {
                        project = Project.deserialize(projectDir.Name);
                    }
                    Assert.assert(project != null, "general.misc.reference", "project != null", "core.project.Serializer", 109);
                    projectList.addProject(project);
                } catch (Exception e) {
                    Logging.error(null, LogTag.Project, e.Message, "logging.serializer.FAILED_TO_LOAD_PROJECT", "loadProjects", 112);
                }
                
            }

            return projectList;
        }
        /// <summary>
        /// Converts an old-format project. Deleting its project file at the end means the next
        /// loadProjects call takes the Project.deserialize branch for this folder.
        /// </summary>
        private static Project deserialize(string folderName) {
            Project project = ProjectLoaderVersion0.loadProject(folderName);
            IOUtil.createFolder(getExperimentsPath(project));
            IOUtil.createFolder(getFullPath(getRelativeResourcsPath(project)));
            IOUtil.createFolder(getRecordingsPath(project));
            project.serialize(false);
            loadExperimentsCompat(project);
            RecordingSerialization.loadRecordings(project);
            // Only a project that already has recordings gets its experiment setup frozen,
            // re-saved and its current resources made read-only.
            if (project.recordings.Count != 0) {
                project.freezeExperimentSetup();
                project.experimentSetup.serialize(false);
                project.resources.setCurrentReadonly();
            }
            project.unload();
            IOUtil.deleteFile(ProjectLoaderVersion0.getProjectFilePath(folderName));
            return project;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void loadExperimentsCompat(Project project) {
            // Takes the last directory returned. After experimentSetup.serialize(true) runs, all
            // directories are deleted, including the one just loaded; with three directories,
            // index 2 is loaded and indices 0 to 2 are removed.
            DirectoryInfo[] experimentDirs = new DirectoryInfo(getExperimentsPath(project)).GetDirectories("info.project.experimentSearchPattern", SearchOption.TopDirectoryOnly);
            if (experimentDirs.Length == 0) {
                throw new file_deserialization_error_assert(Tx.t["exception.serializer.MISSING_EXPERIMENT_LIST"]);
            }
            ExperimentSetup experimentSetup = ProjectLoaderVersion0.loadExperiment(project, experimentDirs[experimentDirs.Length - 1]);
            if (experimentSetup == null) {
                throw new file_deserialization_error_assert(Tx.t["exception.serializer.EXPERIMENT_NOT_FOUND"]);
            }
            project.addExperiment(experimentSetup);
            experimentSetup.serialize(true);
            for (int i = 0; i < experimentDirs.Length; i++) {
                IOUtil.deleteFolder(experimentDirs[i].FullName, true);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void loadExperiments(Project project) {
            Assert.assert(project != null, "general.misc.argumentNull", "project != null", "core.project.Serializer", 175);
            // Already-loaded projects return early, so the experiment is not added twice.
            if (project.isLoaded()) {
                return;
            }
            FileInfo[] experimentFiles = new DirectoryInfo(getExperimentsPath(project)).GetFiles("info.project.experimentSearchPattern", SearchOption.TopDirectoryOnly);
            if (experimentFiles.Length == 0) {
                throw new file_deserialization_error_assert(Tx.t["exception.serializer.MISSING_EXPERIMENT_LIST"]);
            }
            int experimentCount = experimentFiles.Length;
            // Uses the last file returned; with three files, index 2 is loaded.
            ExperimentSetup experimentSetup = ExperimentSetup.deserialize(project, experimentFiles[experimentCount - 1]);
            if (experimentSetup == null) {
                throw new file_deserialization_error_assert(Tx.t["exception.serializer.EXPERIMENT_NOT_FOUND"]);
            }
            project.addExperiment(experimentSetup);
            RecordingSerialization.loadRecordings(project);
            experimentSetup.serialize(false);
            // Keeps the loaded last file and deletes the rest; with three files, indices 0 and 1
            // are deleted.
            for (int i = 0; i < experimentFiles.Length - 1; i++) {
                IOUtil.deleteFile(experimentFiles[i].FullName);
            }
        }
    }
}
