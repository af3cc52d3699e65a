using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace TVPlayer
{
    /// <summary>
    /// Finds the program's folder and keeps its settings under HKEY_CURRENT_USER\Software.
    /// </summary>
    public class RegistryTools
    {
        private const string KEY = @"Software\PlayBOX - TV Player";

        /// <summary>
        /// The folder of the program's exe, ending with the separator so a file name can be
        /// appended straight to it.
        /// </summary>
        public string GetMyAppData()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The stored value, or null when none is stored.
        /// </summary>
        public object Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public void Write(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                key.SetValue(name, value);
            }
        }
    }
}
