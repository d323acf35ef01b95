/*
 * Static wrappers over the Win32 private-profile functions that read and write key=value entries
 * in named sections of INI files.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace DrariVik.EldaVel
{
    public class IniOption
    {
        #region Win32 API

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section
                                                             , string key
                                                             , string val
                                                             , string filePath);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section
                                                          , string key
                                                          , string def
                                                          , StringBuilder retVal
                                                          , int size
                                                          , string filePath);

        #endregion

        /// <summary>
        /// The 1024-character buffer includes the terminating null, so a stored value longer than
        /// 1023 characters comes back cut short. When the key is missing, defaultValue is returned.
        /// </summary>
        public static string GetIniValue(string section, string key, string defaultValue = "", string filePath = @".\")
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, temp, 1024, filePath);

            return temp.ToString();
        }

        /// <summary>
        /// The Win32 result is discarded, so a failed write goes unnoticed by the caller.
        /// </summary>
        public static void SetIniValue(string section, string key, string value, string filePath = @".\")
        {
            WritePrivateProfileString(section, key, value, filePath);
        }
    }
}
