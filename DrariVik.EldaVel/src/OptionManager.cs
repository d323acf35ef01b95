/*
 * Keeps library settings as keys in the PlainCIDLibrary section of option.ini. Each getter reads
 * the file on every call. When the stored value is empty, the getter writes a default back and
 * returns it, so just reading a property can create the file or the key. String settings are
 * trimmed on read but written as given. Enum settings are stored by member name and mapped back by
 * exact, case-sensitive name comparison, so an unknown name reads as NONE. Array settings are
 * stored joined by '|'.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DrariVik.EldaVel
{
    internal class OptionManager
    {
        /// <summary>
        /// A relative path, resolved against the process's current working directory.
        /// </summary>
        public static string KeyPath
        {
            get
            {
                return ".\\option.ini";
            }
        }

        #region 옵션 속성

        public static string CompanyID
        {
            get
            {
                string _CompanyID = GetRegistry("CompanyID", "");
                // An empty value is written back as empty, so reading the property leaves the key
                // present in the file.
                if (string.IsNullOrEmpty(_CompanyID))
                {
                    SetRegistry("CompanyID", "");

                    _CompanyID = "";
                }

                return _CompanyID.Trim();
            }
            set
            {
                SetRegistry("CompanyID", value);
            }
        }

        public static CTIServerType CTIServerType
        {
            get
            {
                CTIServerType cType = CTIServerType.NONE;
                string type = GetRegistry("CTIServerType", "");
                // A missing or empty type is stored as DrariVik_UDP and used as that type.
                if (string.IsNullOrEmpty(type))
                {
                    SetRegistry("CTIServerType", CTIServerType.DrariVik_UDP.ToString());

                    type = CTIServerType.DrariVik_UDP.ToString();
                }

                // A stored name that matches no listed member leaves NONE and is not rewritten, so
                // it reads as NONE every time.
                if (type.Equals(CTIServerType.DrariVik_UDP.ToString()))
                {
                    cType = CTIServerType.DrariVik_UDP;
                }
                else if (type.Equals(CTIServerType.DrariVik_TCP.ToString()))
                {
                    cType = CTIServerType.DrariVik_TCP;
                }
                else if (type.Equals(CTIServerType.PlainMAN_TCP.ToString()))
                {
                    cType = CTIServerType.PlainMAN_TCP;
                }
                else if (type.Equals(CTIServerType.PlainCID_LAN.ToString()))
                {
                    cType = CTIServerType.PlainCID_LAN;
                }
                else if (type.Equals(CTIServerType.SK070CID.ToString()))
                {
                    cType = CTIServerType.SK070CID;
                }
                else if (type.Equals(CTIServerType.TeniaSP_TCP.ToString()))
                {
                    cType = CTIServerType.TeniaSP_TCP;
                }

                return cType;
            }
            set
            {
                SetRegistry("CTIServerType", value.ToString());
            }
        }

        public static string CTIServerIP
        {
            get
            {
                string _CTIServerIP = GetRegistry("CTIServerIP", "");
                if (string.IsNullOrEmpty(_CTIServerIP))
                {
                    SetRegistry("CTIServerIP", string.Empty);

                    _CTIServerIP = string.Empty;
                }

                return _CTIServerIP.Trim();
            }
            set
            {
                SetRegistry("CTIServerIP", value);
            }
        }

        public static string[] CTIServerPort
        {
            get
            {
                string[] _CTIServerPort = GetArrRegistry("CTIServerPort", "");
                // An empty key splits into a single empty element, which this test treats as
                // unset. A stored "|" splits into two empty elements and is kept as it is.
                if (_CTIServerPort == null || _CTIServerPort.Length == 0
                    || (_CTIServerPort.Length == 1 && string.IsNullOrEmpty(_CTIServerPort[0])))
                {
                    // The default is a single port, "7000".
                    SetArrRegistry("CTIServerPort", new string[] { "7000" });

                    _CTIServerPort = new string[] { "7000" };
                }

                return _CTIServerPort;
            }
            set
            {
                SetArrRegistry("CTIServerPort", value);
            }
        }

        public static string LineNo
        {
            get
            {
                // This and the string settings that follow use the same pattern: read the key,
                // write an empty value back when it is missing, and trim the result.
                string _LineNo = GetRegistry("LineNo", "");
                if (string.IsNullOrEmpty(_LineNo))
                {
                    SetRegistry("LineNo", string.Empty);

                    _LineNo = string.Empty;
                }

                return _LineNo.Trim();
            }
            set
            {
                SetRegistry("LineNo", value);
            }
        }

        public static string CounselorID
        {
            get
            {
                string _CounselorID = GetRegistry("CounselorID", "");
                if (string.IsNullOrEmpty(_CounselorID))
                {
                    SetRegistry("CounselorID", string.Empty);

                    _CounselorID = string.Empty;
                }

                return _CounselorID.Trim();
            }
            set
            {
                SetRegistry("CounselorID", value);
            }
        }

        public static string CounselorPW
        {
            get
            {
                string _CounselorPW = GetRegistry("CounselorPW", "");
                if (string.IsNullOrEmpty(_CounselorPW))
                {
                    SetRegistry("CounselorPW", string.Empty);

                    _CounselorPW = string.Empty;
                }

                return _CounselorPW.Trim();
            }
            set
            {
                SetRegistry("CounselorPW", value);
            }
        }

        public static DialType PhoneDeviceType
        {
            get
            {
                DialType dType = DialType.NONE;
                string type = GetRegistry("PhoneDeviceType", "");
                // A missing type is stored as NONE. Because NONE matches none of the comparisons
                // below, it stays NONE, as does any unknown name.
                if (string.IsNullOrEmpty(type))
                {
                    SetRegistry("PhoneDeviceType", DialType.NONE.ToString());

                    type = dType.ToString();
                }

                if (type.Equals(DialType.SKT.ToString()))
                {
                    dType = DialType.SKT;
                }
                else if (type.Equals(DialType.Hexus.ToString()))
                {
                    dType = DialType.Hexus;
                }
                else if (type.Equals(DialType.KT.ToString()))
                {
                    dType = DialType.KT;
                }
                else if (type.Equals(DialType.CTI.ToString()))
                {
                    dType = DialType.CTI;
                }
                else if (type.Equals(DialType.TeniaSP.ToString()))
                {
                    dType = DialType.TeniaSP;
                }

                return dType;
            }
            set
            {
                SetRegistry("PhoneDeviceType", value.ToString());
            }
        }

        public static string PhoneDeviceIP
        {
            get
            {
                string _PhoneDeviceIP = GetRegistry("PhoneDeviceIP", "");
                if (string.IsNullOrEmpty(_PhoneDeviceIP))
                {
                    SetRegistry("PhoneDeviceIP", string.Empty);

                    _PhoneDeviceIP = string.Empty;
                }

                return _PhoneDeviceIP.Trim();
            }
            set
            {
                SetRegistry("PhoneDeviceIP", value);
            }
        }

        public static string PhoneDevicePort
        {
            get
            {
                string _PhoneDevicePort = GetRegistry("PhoneDevicePort", "");
                if (string.IsNullOrEmpty(_PhoneDevicePort))
                {
                    SetRegistry("PhoneDevicePort", string.Empty);

                    _PhoneDevicePort = string.Empty;
                }

                return _PhoneDevicePort.Trim();
            }
            set
            {
                SetRegistry("PhoneDevicePort", value);
            }
        }

        public static string PhoneDeviceNumber
        {
            get
            {
                string _PhoneDeviceNumber = GetRegistry("PhoneDeviceNumber", "");
                if (string.IsNullOrEmpty(_PhoneDeviceNumber))
                {
                    SetRegistry("PhoneDeviceNumber", string.Empty);

                    _PhoneDeviceNumber = string.Empty;
                }

                return _PhoneDeviceNumber.Trim();
            }
            set
            {
                SetRegistry("PhoneDeviceNumber", value);
            }
        }

        public static string UDPLogFlag
        {
            get
            {
                string _UDPLogFlag = GetRegistry("UDPLogFlag", "");
                if (string.IsNullOrEmpty(_UDPLogFlag))
                {
                    // The flag is kept as text; it defaults to PlainCIDGlobalArgs.f_False and is
                    // not parsed into a bool here.
                    SetRegistry("UDPLogFlag", PlainCIDGlobalArgs.f_False);

                    _UDPLogFlag = PlainCIDGlobalArgs.f_False;
                }

                return _UDPLogFlag.Trim();
            }
            set
            {
                SetRegistry("UDPLogFlag", value);
            }
        }

        public static string ErrorLogFlag
        {
            get
            {
                string _ErrorLogFlag = GetRegistry("ErrorLogFlag", "");
                if (string.IsNullOrEmpty(_ErrorLogFlag))
                {
                    SetRegistry("ErrorLogFlag", PlainCIDGlobalArgs.f_False);

                    _ErrorLogFlag = PlainCIDGlobalArgs.f_False;
                }

                return _ErrorLogFlag.Trim();
            }
            set
            {
                SetRegistry("ErrorLogFlag", value);
            }
        }

        public static string LogPath
        {
            get
            {
                string _LogPath = GetRegistry("LogPath", "");
                if (string.IsNullOrEmpty(_LogPath))
                {
                    // A missing log path is stored and returned as C:\PlainCID\PlainLIB.
                    SetRegistry("LogPath", "C:\\PlainCID\\PlainLIB");
                    _LogPath = "C:\\PlainCID\\PlainLIB";
                }

                return _LogPath.Trim();
            }
            set
            {
                SetRegistry("LogPath", value);
            }
        }

        #endregion

        #region 레지스트리

        /// <summary>
        /// Despite the name, this reads the INI file at KeyPath, not the Windows registry.
        /// sDefaultValue is returned when the key is absent.
        /// </summary>
        private static string GetRegistry(string sKeyName, string sDefaultValue)
        {
            return IniOption.GetIniValue("PlainCIDLibrary", sKeyName, sDefaultValue, KeyPath);
        }

        public static void SetRegistry(string sKeyName, string sKeyValue)
        {
            IniOption.SetIniValue("PlainCIDLibrary", sKeyName, sKeyValue, KeyPath);
        }

        /// <summary>
        /// Split never returns null. An empty value becomes one empty element, which callers must
        /// handle. Example: "7000|7001" gives {"7000", "7001"}.
        /// </summary>
        private static string[] GetArrRegistry(string sKeyName, string sDefaultValue)
        {
            string sTemp = IniOption.GetIniValue("PlainCIDLibrary", sKeyName, sDefaultValue, KeyPath);
            return sTemp.Split('|');
        }

        /// <summary>
        /// A null array is ignored and leaves the key unchanged. An element that contains '|' reads
        /// back as two elements.
        /// </summary>
        public static void SetArrRegistry(string sKeyName, string[] saKeyValue)
        {
            if (saKeyValue == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < saKeyValue.Length; i++)
            {
                sb.Append(saKeyValue[i] + "|");
            }
            // Removes the trailing separator. Example: {"7000", "7001"} is written as "7000|7001".
            // An empty array writes "", and the CTIServerPort getter then replaces that with
            // "7000".
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            IniOption.SetIniValue("PlainCIDLibrary", sKeyName, sb.ToString(), KeyPath);
        }

        #endregion
    }
}
