/*
 * Provides static lookups into two embedded string resource tables, one for localized strings and
 * one for non-localized strings, each loaded once from this assembly when the class is first used.
 */
using System;
using System.Resources;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class ResourceLoader
    {
        private static ResourceManager _rm;
        private static Type _baseType;
        static ResourceLoader()
        {
            _baseType = typeof(ResourceLoader);
            // Localized lookups follow the current UI culture through ResourceManager.
            _rm = new ResourceManager("Cyrofen.GoldenGate.Share.Email.Resources.Strings",_baseType.Assembly);
        }
        public static string LoadString(string ID)
        {
            return _rm.GetString(ID);
        }
        public static object LoadObject(string ID)
        {
            return _rm.GetObject(ID);
        }
    }
    /// <summary>
    /// Same lookups as ResourceLoader but against the NonLocStrings table; it locates the assembly
    /// through ResourceLoader's type, which is the same assembly.
    /// </summary>
    public class NonLocResourceLoader
    {
        private static ResourceManager _rm;
        private static Type _baseType;
        static NonLocResourceLoader()
        {
            _baseType = typeof(ResourceLoader);
            _rm = new ResourceManager("Cyrofen.GoldenGate.Share.Email.Resources.NonLocStrings", _baseType.Assembly);
        }
        public static string LoadString(string ID)
        {
            return _rm.GetString(ID);
        }
        public static object LoadObject(string ID)
        {
            return _rm.GetObject(ID);
        }
    }
}
