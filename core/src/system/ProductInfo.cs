/*
 * Exposes product metadata for the running program, read once from the entry assembly and its file
 * version resource. The static constructor loads both first, because companyName and productName
 * read that resource on each access. It then derives the remaining readonly fields from them, in
 * the order their dependencies require. SchemaInfo is a data contract carrying two required
 * revision numbers.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows;
using System.Runtime;
using System.Security.Cryptography;

using core.util;

namespace core.system
{
    public static class ProductInfo 
    {
        private static readonly Assembly Assembly;
        private static readonly FileVersionInfo FileVersionInfo;

        public static string companyName{ get{ return FileVersionInfo.CompanyName; } }

        public static readonly string companyNameExLegal;

        static ProductInfo()
        {
            Assembly = Assembly.GetEntryAssembly();
            FileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.Location);

            // Removing Strings.legal from the company name gives the folder name used by
            // localAppDir and commonAppDir below.
            companyNameExLegal = companyName.Replace(Strings.legal, String.Empty);

            revision = Assembly.GetName().Version.Revision;
            // Taken from the assembly file's last write time in UTC, so it follows the file on
            // disk rather than any version field.
            year = File.GetLastWriteTimeUtc(Assembly.Location).Year;

            // versionStr reads the informational version attribute on each access; this combined
            // string captures it once, at type initialization.
            versionAndRevisionStr = String.Format(Strings.appVersionReviFmt, versionStr, revision);
            executableFilePath = Path.Combine(Path.GetDirectoryName(Assembly.Location), Strings.exeFileName);
           
            // Both folders are laid out as special folder, then company name without legal text,
            // then product name; LocalApplicationData is per user, CommonApplicationData is shared
            // by all users.
            localAppDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyNameExLegal, productName);
            commonAppDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyNameExLegal, productName);
            braraLioURL = new Uri(Strings.braralioURL);
        }

        public static string productName { get{ return FileVersionInfo.ProductName; } }

        public static string copyRight{ get{ return FileVersionInfo.LegalCopyright; } }

        public static readonly int revision;

        // year the program was built
        public static readonly int year;

        public static string versionStr
        {
            get
            {
                var info = Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();

                return info.InformationalVersion;
            }
        }

        public static readonly string versionAndRevisionStr;

        public static readonly string executableFilePath;
        public static readonly string localAppDir;
        public static readonly string commonAppDir;
        public static readonly Uri braraLioURL;
    }

	/// <summary>
	/// Both members are marked IsRequired, so deserializing input that lacks either one throws
	/// instead of leaving it at zero.
	/// </summary>
	[DataContract(Name = "ELTopLevel", Namespace = "braralio")]
	public class SchemaInfo
	{
		[DataMember(Name = "SerializedRevision", IsRequired = true)]
		public int serializedSoftwareRevision{ get; private set; }

        [DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
		public int deserializingSchemaRevision{ get; private set; }

		[OnSerializing]
		void SetSoftwareRevision(StreamingContext ctx)
		{
			Assert.fail(Strings.iso_8601, Strings.SchemaInfo, Strings.upWithJSONWPrivate, 41);
		}
	}
}
