/*
 * Keeps one project's metadata, its per-node settings and its resources, and stores them as
 * indented UTF-8 XML through DataContractSerializer at dirName plus /project/settings.el, resolved
 * by Serializer.getFullPath. Most mutators write the file at once through serialize and then raise
 * one of the three events, and resource or registered-setting changes also trigger a write. An
 * experiment setup is attached with addExperiment, checked by isLoaded and torn down by unload,
 * which saves first and then clears the setup and recordings. Loading goes through the static
 * deserialize, which checks the file's schema revision before building the Project and then sets
 * dirName, because that property is not stored in the file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;
using core.diagnostics;
using core.settings;
using core.system;
using core.util;

namespace core.project
{
    /// <summary>
    /// The contract name and namespace form the XML root element, so changing them makes existing
    /// settings.el files unreadable by deserialize.
    /// </summary>
    [DataContract(Name = "ELTopLevel", Namespace ="braralio")]
    [KnownType(typeof(ProjectResources))]
    public class Project
    {
        public event EventHandler<string> ProjectNameChanged;
        public event EventHandler<Project> ExperimentListChanged;
        public event EventHandler RecordingListChanged;

        /// <summary>
        /// resetMembers gives this a new value, and a load then replaces it with the stored one; it
        /// is also the key of the project's global entry in projectSettings.
        /// </summary>
        [DataMember(Name = "GUID", IsRequired = true)]
        public Guid guid { get; private set; }

        [DataMember(Name = "Name", IsRequired = true)]
        public string name { get; private set; }

        [DataMember(Name = "Description", IsRequired = false)]
        public string description { get; private set; }

        [DataMember(Name = "CreatedOn")]
        public DateTime createdOn { get; private set; }

        [DataMember(Name = "ModifiedOn")]
        public DateTime modifiedOn { get; private set; }

        [DataMember(Name = "ProjectResources", Order = 2)]
        public ProjectResources resources { get; private set; }

        /// <summary>
        /// Not a DataMember, so it is null after ReadObject until deserialize assigns the directory
        /// the file was read from.
        /// </summary>
        public string dirName { get; private set; }

        public Project(string name, string dirName, DateTime createdOn, DateTime modifiedOn)
        {
            // Runs first so that the collections exist and guid is set before the global setting
            // is added, because that step reads both.
            resetMembers();

            this.name = name;
            this.dirName = dirName;
            this.createdOn = createdOn;
            this.modifiedOn = modifiedOn;

            resources = new ProjectResources(this);
            resources.ResourcesChanged += resourcesChanged;

            // Adding the global entry to the new, empty dictionary also writes the project file
            // for the first time.
            addGlobalSettingsToList();
        }

        public Project(string name)
            : this(name, generateProjectFolderName(), DateTime.Now, DateTime.Now)
        {
        }

        /// <summary>
        /// Shared by the constructor and beforeDeserialize because DataContractSerializer creates
        /// the object without running a constructor, so fields that are not stored would otherwise
        /// be null; stored members read afterwards replace the values set here.
        /// </summary>
        private void resetMembers()
        {
            deserializing = false;
            latestSetup = null;
            recordingList = new List<Recording>();
            projectSettings = new Dictionary<Guid, NodeSettings>();
            guid = Guid.NewGuid();
        }

        private ExperimentSetup latestSetup;
        public IReadOnlyList<Recording> recordings { get { return recordingList.AsReadOnly(); } }
        private List<Recording> recordingList;
        public ExperimentSetup experimentSetup { get { return latestSetup; } }
        [DataMember(Name = "ProjectSettings", Order = 2)]
        private Dictionary<Guid, NodeSettings> projectSettings;
        /// <summary>
        /// Written into the file as the lowest product revision able to read it, and
        /// afterDeserialize compares it against the running revision.
        /// </summary>
        private static readonly int minRevision = 2;
        /// <summary>
        /// Appended to dirName and resolved through Serializer.getFullPath both when writing and
        /// when reading.
        /// </summary>
        private static readonly string projectFile = "/project/settings.el";
        [DataMember(Name = "SerializedRevision", IsRequired = true)]
        private int serializedRevision;
        [DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
        private int deserializingMinRevision;

        /// <summary>
        /// Gives the year as an offset from 2000, then month and day, an underscore, then hour,
        /// minute and second, each zero-padded to two digits, so two projects created in the same
        /// second get the same name.
        /// </summary>
        private static string generateProjectFolderName()
        {
            DateTime now = DateTime.Now;
            return string.Format("EL_{0:00}{1:00}{2:00}_{3:00}{4:00}{5:00}", now.Year - 2000, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        public void addExperiment(ExperimentSetup experiment)
        {
            // Only one setup per project; unload clears it so another can be added.
            Assert.assert(latestSetup == null, "addExperiment: already has experiment added", "Project.cs", "addExperiment", 113);
            latestSetup = experiment;
        }

        /// <summary>
        /// Nothing happens when the name is unchanged; otherwise the file is written before
        /// listeners are told, and they receive the caller's sender rather than this project.
        /// </summary>
        public void setName(object sender, string name)
        {
            if (this.name != name)
            {
                this.name = name;
                serialize();
                // Copying the delegate to a local means a handler removed between the null check
                // and the call cannot cause a null invocation.
                EventHandler<string> f = ProjectNameChanged;
                if (f == null) { return; }
                f(sender, this.name);
            }
        }

        public void setDescription(object sender, string description)
        {
            if (this.description != description)
            {
                this.description = description;
                serialize();
            }
        }

        private void resourcesChanged(object sender, EventArgs e)
        {
            serialize();
        }

        /// <summary>
        /// Does nothing unless a setup is loaded. The project file and Serializer.saveProjectR are
        /// written before the setup finishes its delayed node deletes and the resources clean up,
        /// and only then are the setup and recordings dropped, which turns isLoaded false.
        /// </summary>
        public void unload()
        {
            if (latestSetup != null)
            {
                serialize();
                Serializer.saveProjectR(this);

                latestSetup.finishDelayedNodeDelete();
                resources.cleanupProjectResources();

                latestSetup = null;
                recordingList.Clear();
            }
        }

        public bool isLoaded()
        {
            return latestSetup != null;
        }

        public ExperimentSetup getLatestSetup()
        {
            Assert.assert(latestSetup != null, "setName: no experiment", "Project.cs", "getLatestSetup", 166);
            return latestSetup;
        }

        /// <summary>
        /// getLatestSetup checks that a setup is loaded; only when freezeVersion returns true is
        /// the setup saved, the current resources marked read-only and ExperimentListChanged
        /// raised, with this project as both sender and argument.
        /// </summary>
        public void freezeExperimentSetup()
        {
            ExperimentSetup currentVersion = getLatestSetup();
            if (currentVersion.freezeVersion())
            {
                currentVersion.serialize();
                resources.setCurrentReadonly();

                EventHandler<Project> events = ExperimentListChanged;
                if (events == null) { return; }
                events(this, this);
            }
        }

        /// <summary>
        /// Uses the project folder layout with an ER prefix, except that the year is not
        /// zero-padded and is 0 before 2000, so the years 2000 to 2009 give a one-digit year field.
        /// </summary>
        public static string generateRecordingFolderName()
        {
            DateTime now = DateTime.Now;
            return string.Format("ER_{0}{1:00}{2:00}_{3:00}{4:00}{5:00}", now.Year >= 2000 ? now.Year - 2000 : 0, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        /// <summary>
        /// With notify false the recording is added silently, so a caller can add several and raise
        /// the event once through notifyRecordingListChanged.
        /// </summary>
        public void addRecording(Recording recording, bool notify)
        {
            recordingList.Add(recording);
            if (!notify) return;
            EventHandler events = RecordingListChanged;
            if (events == null) { return; }
            events(this, EventArgs.Empty);
        }

        public void notifyRecordingListChanged()
        {
            RecordingListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The lookup runs inside the assertion's argument; if the key is missing, setting stays
        /// null, and that is what is returned if execution continues past the assertion.
        /// </summary>
        public NodeSettings getSetting(Guid guid)
        {
            NodeSettings setting;
            Assert.assert(projectSettings.TryGetValue(guid, out setting), "getSetting: not found", "NodeSetting.cs", "addDefaultSetting", 214);
            return setting;
        }

        /// <summary>
        /// A new guid gets a NodeSettings built from the defaults template and the file is written,
        /// while an existing stored entry is rebound to the template with rereference. In both
        /// cases every later change to the setting rewrites the file, and the setting is registered
        /// with GlobalSettings.
        /// </summary>
        private void addDefaultSetting(Guid guid, string name, NodeSettings defaults)
        {
            Assert.assert(defaults != null, "addDefaultSetting: null template", "NodeSetting.cs", "addDefaultSetting", 221);
            NodeSettings setting;
            if (!projectSettings.TryGetValue(guid, out setting))
            {
                setting = new NodeSettings(guid, name, defaults);
                projectSettings.Add(guid, setting);
                serialize();
            }
            else
            {
                setting.rereference(defaults);
            }
            setting.Changed += (q, r) => { serialize(); };
            GlobalSettings.registerSetting(guid, setting);
        }

        private void addGlobalSettingsToList()
        {
            addDefaultSetting(guid, "Global settings", GlobalSettings.nodeSettings);
        }

        /// <summary>
        /// The template passed here is the project's global entry, so the chain of templates runs
        /// from GlobalSettings.nodeSettings to the project's global entry to the node's entry.
        /// </summary>
        public void registerSetting(Node node)
        {
            addDefaultSetting(node.id, node.displayName, getSetting(guid));
        }

        /// <summary>
        /// Writes the file only if the node had an entry.
        /// </summary>
        public void removeSetting(Node node)
        {
            if (projectSettings.Remove(node.id))
            {
                serialize();
            }
        }

        /// <summary>
        /// Stamps the writer's revision and the minimum reader revision into the fields just before
        /// they are written out.
        /// </summary>
        [OnSerializing]
        private void beforeSerialize(StreamingContext context)
        {
            serializedRevision = ProductInfo.revision;
            deserializingMinRevision = minRevision;
        }

        /// <summary>
        /// With onlyIfNecessary true the write is skipped while deserializing is set, which is
        /// after a load or after the last successful write; a failed write clears it so the next
        /// such call tries again. Failures are logged, not thrown.
        /// </summary>
        public void serialize(bool onlyIfNecessary = false)
        {
            if (deserializing & onlyIfNecessary)
                return;

            String destination = Serializer.getFullPath(dirName + projectFile);

            DataContractSerializer contractSerializer = new DataContractSerializer(typeof(Project));

            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            ws.Encoding = Encoding.UTF8;
            try
            {
                // Creates the project subfolder if it is missing, because XmlWriter.Create fails
                // on a path whose directory does not exist.
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                XmlWriter res = XmlWriter.Create(destination, ws);
                try
                {
                    contractSerializer.WriteObject(res, this);
                }
                finally
                {
                    if (res != null)
                    {
                        res.Dispose();
                    }
                }
                deserializing = true;
            }
            catch (Exception e)
            {
                deserializing = false;
                Logging.error(this, LogTag.braraLio, e.Message, "Project.cs", "serialize()", 75);
            }
        }

        /// <summary>
        /// True after a load or a successful write and false after a failed one; serialize(true)
        /// returns early while it is true.
        /// </summary>
        private bool deserializing;

        [OnDeserializing]
        private void beforeDeserialize(StreamingContext context)
        {
            resetMembers();
        }

        [OnDeserialized]
        private void afterDeserialize(StreamingContext context)
        {
            deserializing = true;

            // Checks that the running product is at least the lowest revision the file says can
            // read it.
            Assert.assert(deserializingMinRevision <= ProductInfo.revision, "afterDeserialize: deserializering from future revision", "Project.cs", "afterDeserialize", 94);
            // Event subscriptions are not stored, so the resources handler and the global setting,
            // with its Changed handler and GlobalSettings registration, are restored here.
            resources.ResourcesChanged += resourcesChanged;
            addGlobalSettingsToList();
        }

        /// <summary>
        /// The bytes are read once and parsed twice: first as SchemaInfo, so the schema revision is
        /// checked before the full Project graph is built, and then as Project.
        /// </summary>
        public static Project deserialize(string projectDir)
        {
            byte[] projectData = File.ReadAllBytes(Serializer.getFullPath(projectDir + projectFile));
            MemoryStream srs = new MemoryStream(projectData);
            SchemaInfo info;
            try
            {
                info = (SchemaInfo)new DataContractSerializer(typeof(SchemaInfo)).ReadObject(srs);
            }
            finally
            {
                if (srs != null)
                {
                    srs.Dispose();
                }
            }
            Assert.assert(info.deserializingSchemaRevision <= ProductInfo.revision, "deserialize: file from future revision", "Project.cs", "deserialize", 117);

            MemoryStream ms = new MemoryStream(projectData);
            Project project;
            try
            {
                project = (Project)new DataContractSerializer(typeof(Project)).ReadObject(ms);
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                }
            }

            // dirName is not part of the contract, so it is taken from the argument; until this
            // line it is null.
            project.dirName = projectDir;
            return project;
        }
    }
}
