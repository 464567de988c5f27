/*
 * Holds one node's settings in a tree as a serializable data contract: continue and abort key
 * entries plus a dictionary of optional entries keyed by name. rereference links the continue and
 * abort entries to the parent's entries. It also subscribes to the Changed event of each entry
 * present, so a change is re-raised as this object's Changed event with the entry attached.
 * getOrCreate adds a missing optional entry on first request and hooks it the same way. Get
 * returns null for an absent identifier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using core.util;

namespace core.settings
{
    [DataContract(Namespace = "braralio")]
    [KnownType(typeof(SettingEntry))]
    [KnownType(typeof(KeyEntry))]
    [KnownType(typeof(ListEntry))]
    [KnownType(typeof(NumericEntry))]
    public class NodeSettings
    {
        [DataMember(Name = "Options")]
        private Dictionary<String, SettingEntry> options;
        /// <summary>
        /// The second argument is the entry that changed. In this class, handlers that raise it are
        /// attached only in rereference and getOrCreate.
        /// </summary>
        public event EventHandler<SettingEntry> Changed;
        [DataMember(Name = "Identifier")]
        public string levelIdentifier
        {
            get;
            private set;
        }

        public string parentIdentifier
        {
            get
            {
                return parent?.levelIdentifier ?? String.Empty;
            }
        }

        /// <summary>
        /// This field is not a data member, so after deserialization it stays null until
        /// rereference is called.
        /// </summary>
        private NodeSettings parent;        //settings of parent node in tree


        [DataMember(Name = "Continue")]
        public KeyEntry continuee
        {
            get;
            private set;
        }

        [DataMember(Name = "Abort")]
        public KeyEntry abort
        {
            get;
            private set;
        }


        public NodeSettings(Guid id, String identifier, NodeSettings p)
        {
            levelIdentifier = identifier;
            parent = p;
            // The entries must exist before the defaults are set and before rereference subscribes
            // to them.
            initializeMembers();
            continuee.set(KeyEntry.DEFAULT_CONTINUE);
            abort.set(KeyEntry.DEFAULT_ABORT);
            if (parent != null)
            {
                rereference(parent);
            }
        }

        /// <summary>
        /// The data contract serializer does not run constructors, so the entries are created here
        /// before the stored members are read in.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            initializeMembers();
        }

        //avoid explicit NRE anywhere
        private void initializeMembers()
        {
            continuee = new KeyEntry();
            abort = new KeyEntry();
            options = new Dictionary<String, SettingEntry>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntryType Get<EntryType>(String identifier) where EntryType : SettingEntry
        {
            SettingEntry entry;
            EntryType ret = default(EntryType);

            if (options.TryGetValue(identifier, out entry))
            {
                // The assertion requires the stored entry to have the requested type. A missing
                // identifier returns null instead.
                Assert.assert(entry is EntryType);
                return (EntryType)entry;
            }
            else
            {
                return ret;
            }
        }

        public EntryType get<EntryType>(String identifier) where EntryType : SettingEntry
        {
            return Get<EntryType>(identifier);
        }

        //retrieve and provide on-demand initialization for OPTIONAL settings
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntryType getOrCreate<EntryType>(String identifier) where EntryType : SettingEntry, new()
        {
            SettingEntry entry;

            if (!options.TryGetValue(identifier, out entry))
            {
                entry = new EntryType();
                options.Add(identifier, entry);

                entry.Changed += delegate (object sender, EventArgs e)
                {
                    ((EventHandler<SettingEntry>)Changed)?.Invoke(this, entry);
                };
            }

            Assert.assert(entry is EntryType);
            return (EntryType)entry;
        }

        public void rereference(NodeSettings parent)
        {
            this.parent = parent;

            continuee.rereference(parent.continuee);
            continuee.Changed += delegate (object sender, EventArgs e)
            {
                ((EventHandler<SettingEntry>)Changed)?.Invoke(this, continuee);
            };

            abort.rereference(parent.abort);
            abort.Changed += delegate (object sender, EventArgs e)
            {
                ((EventHandler<SettingEntry>)Changed)?.Invoke(this, abort);
            };

            // Only entries already in options are hooked here. Entries added later get their
            // handler from getOrCreate.
            foreach (var entry in options.Values)
            {
                entry.Changed += delegate (object sender, EventArgs e)
                {
                    ((EventHandler<SettingEntry>)Changed)?.Invoke(this, entry);
                };
            }
        }
    }
}
