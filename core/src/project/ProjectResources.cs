/*
 * Keeps reference-counted records of files copied into the project's managed resource folder,
 * keyed by the hash SecurityUtil.getHashSHA256 gives for the origin path. createProjectResource
 * copies a file in and returns a Resource, but only AddResource records it in the storage. remove
 * lowers a count, and cleanupProjectResources later deletes the files whose count has reached
 * zero. After setCurrentReadonly, AddResource and remove leave the existing entries unchanged.
 * ResourcesChanged fires after setCurrentReadonly and after each count change.
 */
using core.diagnostics;
using core.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace core.project
{
    [DataContract(Namespace = "braralio")]
    public class ProjectResources
    {
        [DataMember(Name = "ManagedPath")]
        private string managedPath;

        [DataMember(Name = "ResourceStorage")]
        private Dictionary<string, ResourceEntry> resourcesStorage;

        public event EventHandler ResourcesChanged;

        public ProjectResources(Project project)
        {
            this.managedPath = Serializer.getRelativeResourcsPath(project);
            this.resourcesStorage = new Dictionary<string, ResourceEntry>();
        }

        /// <summary>
        /// Freezes every entry that exists now, so later AddResource and remove calls leave its
        /// count unchanged. Entries added after this call start writable.
        /// </summary>
        public void setCurrentReadonly()
        {
            foreach (ResourceEntry element in this.resourcesStorage.Values)
            {
                element.IsReadOnly = true;
            }
            ResourcesChanged?.Invoke(this, EventArgs.Empty);
        }

        public Resource createProjectResource(string originFilePath)
        {
            var hash = SecurityUtil.getHashSHA256(originFilePath);
            string relativePath;
            if (this.resourcesStorage.TryGetValue(hash, out ResourceEntry rinfo))
            {
                relativePath = rinfo.RelativePath;
                // A known entry whose file still exists is reused without copying. If its file is
                // gone, control falls through and the origin is copied back to the same relative
                // path.
                if (File.Exists(Serializer.getFullPath(relativePath)))
                {
                    return new Resource(hash, relativePath);
                }
            }
            else
            {
                var guid = Guid.NewGuid();
                // For example, an origin of "photo.png" gives "<new guid>.png", stored under
                // managedPath.
                var path = guid.ToString() + Path.GetExtension(originFilePath);
                relativePath = Path.Combine(this.managedPath, path);
            }
            File.Copy(originFilePath, Serializer.getFullPath(relativePath), true);

            // The storage is not changed here, so the caller must pass this Resource to
            // AddResource for it to be counted.
            return new Resource(hash, relativePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void cleanupProjectResources()
        {
            // Only entries whose count remove has brought down to zero are selected.
            var zeroRefResInfos = this.resourcesStorage.Where(item => item.Value.RefCount == 0);
            foreach (var item in zeroRefResInfos)
            {
                (string hash, ResourceEntry resInfo) = item;
                Assert.assert(!resInfo.IsReadOnly, nameof(resInfo.IsReadOnly) + " should always be false");
                Assert.assert(resInfo.RefCount == 0, nameof(resInfo.RefCount) + " should be zero");
                FileUtil.DeleteFromExperimentFolder(Serializer.getFullPath(resInfo.RelativePath));
                // Dropping the hash means a later createProjectResource for the same origin picks
                // a new GUID file name.
                this.resourcesStorage.Remove(hash);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddResource(Resource resource)
        {
            Assert.assert(resource != null, nameof(resource) + " should not be null");
            ResourceEntry resInfo;
            if (this.resourcesStorage.TryGetValue(resource.Hash, out resInfo))
            {
                if (resInfo.IsReadOnly)
                {
                    // A read-only entry keeps its count, so the event does not fire.
                    return;
                }
                resInfo.RefCount++;
                ResourcesChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                resInfo = new ResourceEntry
                {
                    RelativePath = resource.projectRelPath,
                    RefCount = 1
                };
                this.resourcesStorage.Add(resource.Hash, resInfo);
                ResourcesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void remove(Resource resource)
        {

            if (!this.resourcesStorage.TryGetValue(resource.Hash, out ResourceEntry resInfo))
            {
                // An unknown hash is logged and ignored rather than thrown.
                Logging.info(this, LogTag.Exception, "The resource does not exist. path: " + resource.projectRelPath + " the project may be corrupt.");
                return;
            }
            Assert.assert(0 < resInfo.RefCount, "There was a problem removing the resource.");
            if (resInfo.IsReadOnly)
            {
                return;
            }
            // At zero the entry and its file stay until cleanupProjectResources removes them, so a
            // later AddResource can raise the count again.
            resInfo.RefCount--;
            ResourcesChanged?.Invoke(this, EventArgs.Empty);
        }

        [DataContract(Namespace = "braralio")]
        private class ResourceEntry
        {
            [DataMember(Name = "Path")]
            public string RelativePath;

            [DataMember(Name = "IsReadOnly")]
            public bool IsReadOnly;

            [DataMember(Name = "RefCount")]
            public int RefCount = 1;
        }
    }
}
