using System.Media;
using Microsoft.Win32;

namespace AlnoZa.Utils
{
    /// <summary>A key of the registry, opened for reading or for writing.</summary>
    public class Regedit
    {
        public enum HKEY { HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE }

        private readonly RegistryKey key;

        public Regedit(string subKey, HKEY root, bool writable)
        {
            var hive = root == HKEY.HKEY_LOCAL_MACHINE ? Registry.LocalMachine : Registry.CurrentUser;
            key = writable ? hive.CreateSubKey(subKey) : hive.OpenSubKey(subKey);
        }

        /// <summary>The value, or the default when the key or the value is missing.</summary>
        public object GetValue(string name, object defaultValue)
        {
            return key == null ? defaultValue : key.GetValue(name, defaultValue);
        }
    }

    public static class Programs
    {
        /// <summary>The key under HKEY_LOCAL_MACHINE where the maker's programs record their paths.</summary>
        public const string APP_PATHS_REG_KEY = @"SOFTWARE\AlnoZa\AppPaths";

        /// <summary>The names of the values under APP_PATHS_REG_KEY.</summary>
        public enum ID { DVD_NavigatorSD }
    }

    public static class Functions
    {
        public enum FinishSound { Success, Error }

        public static void PlayFinishSound(FinishSound sound)
        {
            (sound == FinishSound.Success ? SystemSounds.Asterisk : SystemSounds.Exclamation).Play();
        }
    }
}
