/*
 * Reads, writes and deletes named values under the program's key in the current user's hive,
 * turning every registry exception into a false or null result instead of throwing. Write creates
 * the key on first use. DeleteKey removes one value, not the key, and counts a missing key or
 * value as success. ReadAbsolute backs Read and also serves callers that read other roots, such as
 * HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace JX3NetAssist
{
    /// <summary>
    /// The program's own values under HKEY_CURRENT_USER\SOFTWARE\JX3NetAssist.
    /// </summary>
    public class ModifyRegistry
    {
        private const string subKey = @"SOFTWARE\JX3NetAssist";

        public string Read(string name)
        {
            return ReadAbsolute(Registry.CurrentUser, subKey, name);
        }

        public bool Write(string name, object value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    // SetValue picks the registry type from the .NET type of the value, so a
                    // string is stored as REG_SZ, which Read can return. An int would be stored as
                    // REG_DWORD, and Read would give null for it because of the 'as string' cast.
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteKey(string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true))
                {
                    if (key != null)
                    {
                        // Passing false means a missing value throws nothing.
                        key.DeleteValue(name, false);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // a value from any key, null where the key or the value is missing
        public static string ReadAbsolute(RegistryKey root, string subKey, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
