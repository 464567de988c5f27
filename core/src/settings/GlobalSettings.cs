namespace core.settings
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Xml;
	using core.diagnostics;
	using core.system;
	using core.util;

	// Top level structure to hold all global settings for threads/ propertygrids, thread-unsafe
	[DataContract(Name = "ELTopLevel", Namespace = "braralio")]
	public class GlobalSettings {
		// one global instance
		static GlobalSettings glbSettingsInstance = new GlobalSettings();

		// root setting node (not serialized, only exists while GlobalSettings instance lives)
		NodeSettings rootNode;

		// dictionary of all nodes, keyed by GUID
		// PropertyGrids index their settings nodes (only) using GUID!
		// Nodes in this dictionary are not unique; they can specify the same
		// name, but exist separately with different GUIDs!
		Dictionary<Guid, NodeSettings> nameValueNodes;

		// serialized: reference to root of display settings, contains everything visited by GlobalSettings
		[DataMember(Name = "GlobalSetting", Order = 2)]
		NodeSettings globalSettingTree;
		[DataMember(Name = "ApplicationSetting", Order = 2)]
		ApplicationSettings appSettingTree;

		// serialized: Schema revision when serialized is written, must be IsRequired to work
		[DataMember(Name = "SerializedRevision", IsRequired = true)]
		int serializedRevision;

		// serialized: If deserializing, minimal supported version of schema ("forward compatibility")
		[DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
		int deserializingMinRevision;

		private const int DefaultSchemaRevision = 2;

		private const string SettingsFile = "{C2FE7535-9E54-419-9A3D-29E0A145DE3C}.xml";

		static object displayListener_;

		// System setting-tree structure AND global settings combined together, accessed from system
		public static NodeSettings nodeSettings {
			get { return glbSettingsInstance.globalSettingTree; }
		}

		// GlobalSettings-instance shortcuts for accessing application, global settings
		public static ApplicationSettings appSettings {
			get { return glbSettingsInstance.appSettingTree; }
		}
		
		
		GlobalSettings() {
			reloadConstructor();

			initialize();
		}

		// OnSerializing and onDeserializing are called before OnSerialized and onDeserialized
		[OnDeserializing]
		void onDeserializing(StreamingContext ctx) {
			reloadConstructor();
		}

		// OnDeserialized` Predefined for [OnDeserialized]`<br/>
		// performs post-processing after deserialization is complete
		[OnDeserialized]
		void onDeserialized(StreamingContext ctx) {
			initialize();
		}

		// creates the root node, the top level node, the node dictionary and the application settings
		void reloadConstructor() {
			// every node has rootNode as parent
			rootNode = new NodeSettings(Guid.Empty, "{ROOT}", null);

			// all child nodes (of TreeRoot) added on top level by default
			globalSettingTree = new NodeSettings(Guid.Empty, "{TOPLEVEL}", rootNode);

			nameValueNodes = new Dictionary<Guid, NodeSettings>();

			// top level sub class instances
			appSettingTree = new ApplicationSettings();
		}

		// links the setting tree to the root node and saves the settings on every change
		void initialize() {
			globalSettingTree.rereference(rootNode);

			globalSettingTree.Changed += this.displayChanged;
			appSettingTree.Changed += (a, b) => serialize();
		}


		// globally accessibly settings nodes
		// unique GUIDs identify PropertyGrids and also display settings elements which are grouped in a "category."
		// SettingNodes store their settings by their GUIDs
		// Such elements are either singular (under this displaySettings node),
		// or in an array (serve them the same GUID, just a different name)
		public static NodeSettings getSetting(Guid guid) {
			NodeSettings node_;
			if (glbSettingsInstance.nameValueNodes.TryGetValue(guid, out node_)) // TryGetValue doesn't throw an exception if nothing exists there
			{
				// node exists, return reference
				return node_;
			}

			// node not exists, return null (indicating nonexistence)
			return null;
		}

		public static void registerSetting(Guid guid, NodeSettings setting) {
			// Overwrite (if exists) or create a new one with the given Guid
			glbSettingsInstance.nameValueNodes[guid] = setting;
		}

		public static object DisplayListener {
			get { return displayListener_; }
			private set { displayListener_ = value; }
		}


		private void displayChanged(object sender, SettingEntry s) {
			serialize();
		}

		/// OnSerializing Predefined for [OnSerializing]<br/>
		/// performs some preprocessing of the instance data to be serialized
		[OnSerializing]
		void preSerialize(StreamingContext ctx) {
			serializedRevision = ProductInfo.revision;
			deserializingMinRevision = DefaultSchemaRevision;
		}

		/// <summary>Serializes this object instance to file outside the binary.</summary>
		public static void serialize() {
			string settingsPath = Path.Combine(ProductInfo.commonAppDir, SettingsFile);

			// Set our settings
			DataContractSerializer ser = new DataContractSerializer(typeof(GlobalSettings));
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";

			// Serialize the configuration section to the file
			try {
				// create a file
				using (XmlWriter writer = XmlWriter.Create(settingsPath, settings)) {
					ser.WriteObject(writer, glbSettingsInstance);
				}
			} catch (Exception ex) {
				Logging.error(glbSettingsInstance, LogTag.CONFIG, ex.ToString(),
					$"Failed to serialize GlobalSettings to file \"{settingsPath}\"");
			}
		}

		/// <summary>Deserializes this object instance from file.</summary>
		public static void deserialize() {
			try {
				byte[] data = File.ReadAllBytes(Path.Combine(ProductInfo.commonAppDir, SettingsFile));

				SchemaInfo s;
				using (MemoryStream ms = new MemoryStream(data)) {
					// load only the schema info
					s = (SchemaInfo)new DataContractSerializer(typeof(SchemaInfo)).ReadObject(ms);
				}

				Assert.assert(s.deserializingSchemaRevision <= ProductInfo.revision,
					$"Selected \"{nameof(deserializingMinRevision)}={s.deserializingSchemaRevision}\" " +
					$"newer than supported schema ("
					+ $"{nameof(ProductInfo.revision)}={ProductInfo.revision}," +
					$" {nameof(ProductInfo.year)}={ProductInfo.year}).");

				using (MemoryStream ms = new MemoryStream(data)) {
					// now load the real data
					glbSettingsInstance = (GlobalSettings)new DataContractSerializer(typeof(GlobalSettings)).ReadObject(ms);
				}
			} catch (FileNotFoundException) {
				// just continue with default settings
				glbSettingsInstance = new GlobalSettings();
			} catch (Exception e) {
				// some other error
				Logging.error(null, LogTag.CONFIG, e.ToString(),
					$"Failed to serialize GlobalSettings to file \"{SettingsFile}\"");

				// Upon exception always setup default settings
				glbSettingsInstance = new GlobalSettings();
			}
		}
	} // class GlobalSettings
} // namespace settings
