/*
 * Keeps the application's persisted user settings and the defaults they fall back to.
 * ApplicationSettings is a data contract whose backing fields are nullable, so an unset value
 * reads as a Default value, and each setter raises Changed only when the stored value actually
 * changes. Hotkey changes are forwarded into that same Changed event. DataContract deserialization
 * does not run constructors, so the hotkeys are created in OnDeserializing and subscribed in
 * OnDeserialized. DisplaySettings is a plain record of monitor data, and SettingEntry is a base
 * class that supplies a Changed event and a null-aware list comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using core.project;
using core.system;
using core.util;
using static core.util.TunedInvariant;
using static System.Environment;


namespace core.settings
{
    [DataContract(Namespace="braralio")]
    [KnownType(typeof(ApplicationHotkeys))]
    public class ApplicationSettings
    {
        public event EventHandler Changed;

        [DataMember(Name="Location")]
        Point? _location;
        public Point location
        {
            // An unset location reads as (NaN, NaN) rather than (0, 0), which keeps it distinct
            // from a real origin.
            get => _location ?? new Point(double.NaN, double.NaN);
            set
            {
                Assert.assert(value != null);

                // Nullable Equals is false while _location is null, so the first assignment always
                // stores the value and raises Changed.
                if (_location.Equals(value))
                    return;

                _location = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="Size")]
        Size? _size;
        public Size size
        {
            get => _size ?? Default.ApplicationSize;
            set
            {
                Assert.assert(value != null);

                if (_size.Equals(value))
                    return;

                _size = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="WindowState")]
        WindowState? _windowState;
        public WindowState windowState
        {
            get => (_windowState ?? WindowState.Normal);
            set
            {
                // While _windowState is unset, any assignment is stored and raises Changed, even
                // one of Normal, which is also the getter's fallback.
                if (_windowState.HasValue && _windowState.Equals(value))
                    return;

                _windowState = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="DisplaySelected")]
        string _display;
        public string display
        {
            get => (_display ?? Default.Display);
            set
            {
                // Assigning null clears the stored string, so the getter returns the default
                // again, and Changed is raised if a value was set before.
                if (!string.Equals(_display, value))
                {
                    _display=value;
                    Changed?.Invoke(this,EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="LanguageSelected")]
        string _language;
        public string language
        {
            get => (_language ?? Default.UICulture.ToString());
            set
            {
                if (!string.Equals(_language, value))
                {
                    _language = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="DefaultExportLocation")]
        string _exportLocation;
        public string exportLocation
        {
            // The fallback is resolved on each read, as the current user's profile folder.
            get => (_exportLocation ?? GetFolderPath(Default.ExportLocation));
            set
            {
                if (!string.Equals(_exportLocation, value))
                {
                    _exportLocation=value;
                    Changed?.Invoke(this,EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="ExportFilterIndex")]
        int? _exportFilterIndex;
        public int exportFilterIndex
        {
            get => _exportFilterIndex ?? 1;
            set
            {
                // The null test is needed because GetValueOrDefault gives 0 when unset; setting 0
                // on an unset field would otherwise be skipped, and the getter would keep
                // returning 1.
                if (_exportFilterIndex.GetValueOrDefault()!=value || _exportFilterIndex==null)
                {
                    _exportFilterIndex = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // the licence server's address; none: the address the licensing protocol names
        [DataMember(Name="LicenseServer")]
        string ahm;
        /// <summary>
        /// There is no setter, so ahm is filled only from deserialized data; a freshly constructed
        /// instance returns null.
        /// </summary>
        public string licenseServer => ahm;

        [DataMember(Name = "Hotkeys")]
        public ApplicationHotkeys hotkeys;

        public ApplicationSettings()
        {
            createHotkeys();
            subscribeHotkeys();
        }

        /// <summary>
        /// This creates hotkeys before the members are read. If the stored data holds a Hotkeys
        /// member, the serializer replaces this instance, so subscribing waits for OnDeserialized
        /// and attaches to the final object.
        /// </summary>
        [OnDeserializing]
        void onDeserializing(StreamingContext a)
        {
            createHotkeys();
        }

        [OnDeserialized]
        void onDeserialized(StreamingContext a)
        {
            subscribeHotkeys();
        }

        void createHotkeys()
        {
            hotkeys = new ApplicationHotkeys();
        }
        void subscribeHotkeys()
        {
            // subscribes to the changed event of hotkeys 
            hotkeys.Changed += (a, b) => Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    public class Default
    {
        public static readonly double StimulusWidth = 890;
        public static readonly double StimulusHeight = 500;
        public static readonly TimeSpan AutoVerificationInterval = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan AutoDeactivateInterval = TimeSpan.FromSeconds(60);

        public static readonly string LicenseFilePath = Path.Combine(ProductInfo.commonAppDir, "License", string.Concat(Keys.SerializationFileGuid, ".lic"));

        /// <summary>
        /// Returns a new Size on every read.
        /// </summary>
        public static Size ApplicationSize => new Size(1400, 900);
        public static readonly string Display = nameof(Display);
        public static readonly CultureInfo UICulture = CultureInfo.GetCultureInfo("en-US");
        public static readonly CultureInfo ExportFormatCulture = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// Gives a timestamp such as 2020/01/31 13:05:09:1234+01:00, with ten-thousandths of a
        /// second after the last colon.
        /// </summary>
        public static readonly string ExportDateTimeFormat = "yyyy/MM/dd HH:mm:ss:ffffzzz";
        public static readonly SpecialFolder ExportLocation = SpecialFolder.UserProfile;

        /// <summary>
        /// A node whose id is 42 gives "record-42".
        /// </summary>
        public static string getRecordFileName(Node node)
            => string.Concat("record-", node.id);
    }
    public class DisplaySettings
    {
        public int Bpp;
        public System.Drawing.Rectangle Bounds;
        public string RenderingName;
        public string IdentifierName;
        public bool isPrimary;
        public System.Drawing.Rectangle WorkingArea;
        public System.Drawing.Size PhysicalSize;
        public double DiagonalInch;
        public System.Drawing.Size Resolution;
        public int Dpi;
        public double DpiScale;
    }
    [DataContract(Namespace="braralio")]
    public abstract class SettingEntry
    {
        public event EventHandler Changed;
        /// <summary>
        /// The sender is passed in rather than fixed to this, so a subclass can report another
        /// object as the source.
        /// </summary>
        protected void notifyChanged(object sender)
        {
            Changed?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Two null lists compare equal and one null compares unequal. Otherwise the counts are
        /// compared first, then the elements are compared in order with the default equality
        /// comparer.
        /// </summary>
        public static bool equals<T>(List<T> values, IReadOnlyList<T> other)
        {
            if (values==null || other==null)
                return values==other;

            if (values.Count!=other.Count)
                return false;

            return values.SequenceEqual(other);
        }
    }
}
