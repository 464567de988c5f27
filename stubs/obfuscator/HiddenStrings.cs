// Stand-in for the obfuscator's string runtime (Module1, RandomState, Module, Cryptography). The program's own
// strings were taken out by the obfuscator and are not to be had: each resolver returns a placeholder that names
// the id it was asked for ("[hidden <id>]"), the same id always giving the same placeholder. Nothing is decoded.
using System;

namespace core
{
    internal static class Hidden
    {
        internal static string placeholder(object id) => "[hidden " + id + "]";
    }

    /// <summary>
    /// The per-call key state of the string runtime. The real key is not reproduced: ctc adds nothing,
    /// so the id a placeholder names is the constant written at the call site.
    /// </summary>
    public class RandomState
    {
        public RandomState(uint seed) { }

        public uint ctc(int index, uint key) => 0u;
    }

    public static class Module1
    {
        private static T resolve<T>(int id) => (T)(object)Hidden.placeholder(id);

        public static T wa<T>(int id) => resolve<T>(id);
        public static T wc<T>(int id) => resolve<T>(id);
        public static T wd<T>(int id) => resolve<T>(id);
        public static T we<T>(int id) => resolve<T>(id);
        public static T wf<T>(int id) => resolve<T>(id);
        public static T wg<T>(int id) => resolve<T>(id);
        public static T wh<T>(int id) => resolve<T>(id);
        public static T vy<T>(int id) => resolve<T>(id);
        public static T vz<T>(int id) => resolve<T>(id);
        public static T ResolveA<T>(int id) => resolve<T>(id);
    }

    public static class Module
    {
        public static string global(string id) => Hidden.placeholder(id);
    }

    public static class Cryptography
    {
        public static string tbi(int id, uint key1, uint key2) => Hidden.placeholder(id + "," + key1 + "," + key2);
    }
}
