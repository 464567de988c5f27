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
        Point? ahb;
        public Point location
        {
            get => ahb ?? new Point(double.NaN, double.NaN);
            set
            {
                Assert.assert(value != null);

                if (ahb.Equals(value))
                    return;

                ahb = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="Size")]
        Size? ahc;
        public Size size
        {
            get => ahc ?? Default.ApplicationSize;
            set
            {
                Assert.assert(value != null);

                if (ahc.Equals(value))
                    return;

                ahc = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="WindowState")]
        WindowState? ahd;
        public WindowState windowState
        {
            get => (ahd ?? WindowState.Normal);
            set
            {
                if (ahd.HasValue && ahd.Equals(value))
                    return;

                ahd = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember(Name="DisplaySelected")]
        string ahe;
        public string display
        {
            get => (ahe ?? Default.Display);
            set
            {
                if (!string.Equals(ahe, value))
                {
                    ahe=value;
                    Changed?.Invoke(this,EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="LanguageSelected")]
        string ahf;
        public string language
        {
            get => (ahf ?? Default.UICulture.ToString());
            set
            {
                if (!string.Equals(ahf, value))
                {
                    ahf = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="DefaultExportLocation")]
        string ahg;
        public string exportLocation
        {
            get => (ahg ?? GetFolderPath(Default.ExportLocation));
            set
            {
                if (!string.Equals(ahg, value))
                {
                    ahg=value;
                    Changed?.Invoke(this,EventArgs.Empty);
                }
            }
        }

        [DataMember(Name="ExportFilterIndex")]
        int? ahh;
        public int exportFilterIndex
        {
            get => ahh ?? 1;
            set
            {
                if (ahh.GetValueOrDefault()!=value || ahh==null)
                {
                    ahh = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // the licence server's address; none: the address the licensing protocol names
        [DataMember(Name="LicenseServer")]
        string ahm;
        public string licenseServer => ahm;

        [DataMember(Name = "Hotkeys")]
        public ApplicationHotkeys hotkeys;

        public ApplicationSettings()
        {
            ahk();
            ahl();
        }

        [OnDeserializing]
        void ahi(StreamingContext a)
        {
            ahk();
        }

        [OnDeserialized]
        void ahj(StreamingContext a)
        {
            ahl();
        }

        void ahk()
        {
            hotkeys = new ApplicationHotkeys();
        }
        void ahl()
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

        public static Size ApplicationSize => new Size(1400, 900);
        public static readonly string Display = nameof(Display);
        public static readonly CultureInfo UICulture = CultureInfo.GetCultureInfo("en-US");
        public static readonly CultureInfo ExportFormatCulture = CultureInfo.GetCultureInfo("en-US");
        public static readonly string ExportDateTimeFormat = "yyyy/MM/dd HH:mm:ss:ffffzzz";
        public static readonly SpecialFolder ExportLocation = SpecialFolder.UserProfile;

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
        protected void notifyChanged(object sender)
        {
            Changed?.Invoke(sender, EventArgs.Empty);
        }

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
