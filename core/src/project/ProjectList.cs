/*
 * Keeps an ordered list of projects and the index of the open one, with -1 meaning none is open.
 * Opening a project first closes the current one, which unloads it, then loads its experiments
 * through the Serializer. Deleting removes the stored project before its list entry. List changes
 * raise eventProjectListChanged; a change of open project, or a rename of it, raises
 * eventSelectedProjectChanged.
 */
using System;
using System.Collections.Generic;
using core.util;

namespace core.project {
    //Contains the list of projects
    public class ProjectList {
        private List<Project> projList;
        public event EventHandler eventProjectListChanged;
        /// <summary>
        /// Index into projList of the open project, or -1 when none is open; deleteProject shifts
        /// it to stay in step with removals.
        /// </summary>
        private int currIndex;
        private int currentProjectUid;

        public int CurrentProjectUid {
            get => currentProjectUid;
            set => currentProjectUid = value;
        }

        public event EventHandler eventSelectedProjectChanged;

        public ProjectList() {
            projList = new List<Project>();
            currIndex = -1;
        }

        public void closeProject() {
            if (currIndex >= 0) {
                projList[currIndex].unload();
                currIndex = -1;
                eventSelectedProjectChanged?.Invoke(this, null);
            }
        }

        public void openProject(int projectIndex) {
            // Asking for the index that is already open does nothing, so that project is neither
            // unloaded nor reloaded.
            if (currIndex != projectIndex) {
                closeProject();
                Serializer.loadExperiments(projList[projectIndex]);
                // The previous project has already been closed here, so if this throws, currIndex
                // stays -1 and nothing is open.
                if(projList[projectIndex].experimentSetup == null)
                    throw new Exception(Tx.t["load.exception.general"]);
                currIndex = projectIndex;
                eventSelectedProjectChanged?.Invoke(this, null);
            }
        }

        public bool renameProject(int projectIndex, string newName) {
            if (projList.Count <= projectIndex)
                return false;
            projList[projectIndex].setName(this, newName);
            if (currIndex == projectIndex)
                eventSelectedProjectChanged?.Invoke(this, null);
            eventProjectListChanged?.Invoke(this, null);
            return true;
        }

        public bool deleteProject(int projectIndex) {
            if (projectIndex >= projList.Count)
                return false;
            // If the stored project cannot be deleted, the list and current index are left
            // unchanged.
            if(!Serializer.deleteProject(projList[projectIndex]))
                return false;
            projList.RemoveAt(projectIndex);
            // Removing an entry shifts later ones down: with project 3 open, deleting index 1
            // makes it index 2, while deleting the open one leaves nothing open.
            if (currIndex == projectIndex) {
                currIndex = -1;
                eventSelectedProjectChanged?.Invoke(this, null);
            }
            else if (currIndex > projectIndex)
                currIndex--;
            
            eventProjectListChanged?.Invoke(this, null);
            
            return true;
        }

        public int getCurrentProjectInd() {
            return currIndex;
        }

        public int getNumProjects() {
            return projList.Count;
        }

        public Project getProject(int projectIndex) {
            return projList[projectIndex];
        }

        public void addProject(Project newProject) {
            projList.Add(newProject);
            eventProjectListChanged?.Invoke(this, null);
        }
    }
}
