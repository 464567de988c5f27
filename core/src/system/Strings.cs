namespace core.system
{
    /// <summary>
    /// String table of ProductInfo. exeFileName is fixed by the project itself (the program's own file name,
    /// AssemblyName of cydetragui). The others are hidden resources: each stands here as a placeholder
    /// that names its id, in a form that does not throw where it is used (braralioURL is a valid URI on this machine).
    /// </summary>
    public static class Strings
    {
        public const string exeFileName = "cydetra.exe";

        public const string legal = "[hidden core.system.Strings.legal]";
        public const string appVersionReviFmt = "[hidden core.system.Strings.appVersionReviFmt]";
        public const string braralioURL = "http://localhost/hidden/core.system.Strings.braralioURL";
        public const string iso_8601 = "[hidden core.system.Strings.iso_8601]";
        public const string SchemaInfo = "[hidden core.system.Strings.SchemaInfo]";
        public const string upWithJSONWPrivate = "[hidden core.system.Strings.upWithJSONWPrivate]";
    }
}
