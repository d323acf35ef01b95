/*
 * Reads and writes this library's settings as values under one registry key in HKEY_LOCAL_MACHINE,
 * exposed as static properties. Every string getter goes through GetRegistry and turns a missing
 * or non-string value into an empty, trimmed string. The two enum getters match the stored text
 * against enum names and fall back to NONE. Setters write straight through SetRegistry or
 * SetArrRegistry, and each get reads the registry afresh, so nothing is cached.
 */
using System;
using Microsoft.Win32;

namespace DrariVik.EldaVel
{
    /// <summary>
    /// Has no instance members, so it is used only through its static properties and methods.
    /// </summary>
    class RegistryManager
    {
        /// <summary>
        /// 레지스트리의 Path
        /// </summary>
        private static string KeyPath
        {
            // Registry.LocalMachine renders as its hive name, so this yields a full path such as
            // HKEY_LOCAL_MACHINE\SOFTWARE\DrariVik\PlainLIB, the form Registry.GetValue and
            // SetValue expect.
            get { return "" + Registry.LocalMachine + @"\SOFTWARE\DrariVik\PlainLIB"; }
        }

        /// <summary>
        /// 상담원사 ID 반환
        /// </summary>
        public static string CompanyID
        {
            // GetRegistry can return null, so the null check comes before Trim; leading and
            // trailing spaces in the stored value are dropped, and the other string properties
            // follow the same pattern.
            get { string sValue = GetRegistry("CompanyID", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("CompanyID", value); }
        }

        /// <summary>
        /// CTI Server 타입
        /// </summary>
        public static CTIServerType CTIServerType
        {
            get
            {
                // Stays NONE unless the stored text equals an enum name exactly; the comparison is
                // ordinal and case-sensitive and the text is not trimmed, so "drarivik_udp" or "
                // DrariVik_UDP" gives NONE.
                CTIServerType type = CTIServerType.NONE;

                string sValue = GetRegistry("CTIServerType", "");
                if (sValue == null)
                {
                    sValue = string.Empty;
                }

                if (sValue.Equals(CTIServerType.DrariVik_UDP.ToString()))
                {
                    type = CTIServerType.DrariVik_UDP;
                }
                else if (sValue.Equals(CTIServerType.DrariVik_TCP.ToString()))
                {
                    type = CTIServerType.DrariVik_TCP;
                }
                else if (sValue.Equals(CTIServerType.PlainMAN_TCP.ToString()))
                {
                    type = CTIServerType.PlainMAN_TCP;
                }
                else if (sValue.Equals(CTIServerType.PlainCID_LAN.ToString()))
                {
                    type = CTIServerType.PlainCID_LAN;
                }
                else if (sValue.Equals(CTIServerType.SK070CID.ToString()))
                {
                    type = CTIServerType.SK070CID;
                }
                else if (sValue.Equals(CTIServerType.TeniaSP_TCP.ToString()))
                {
                    type = CTIServerType.TeniaSP_TCP;
                }

                return type;
            }
            // Writes the enum name, such as "PlainCID_LAN", which the getter maps back; NONE is
            // stored as "NONE", which matches no branch and so also reads back as NONE.
            set { SetRegistry("CTIServerType", value.ToString()); }
        }

        /// <summary>
        /// CTI Server IP 리턴
        /// </summary>
        public static string CTIServerIP
        {
            get { string sValue = GetRegistry("CTIServerIP", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("CTIServerIP", value); }
        }

        /// <summary>
        /// CTI Server 포트 리턴
        /// </summary>
        public static string[] CTIServerPort
        {
            // Held as a multi-string value. When it or the key is missing, the string default
            // cannot cast to string[], so this returns null rather than an empty array; a plain
            // string value also yields null.
            get { return GetArrRegistry("CTIServerPort", ""); }
            set { SetArrRegistry("CTIServerPort", value); }
        }

        /// <summary>
        /// 상담원 회선 번호
        /// </summary>
        public static string LineNo
        {
            get { string sValue = GetRegistry("LineNo", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("LineNo", value); }
        }

        /// <summary>
        /// 상담원 ID
        /// </summary>
        public static string CounselorID
        {
            get { string sValue = GetRegistry("CounselorID", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("CounselorID", value); }
        }

        /// <summary>
        /// 상담원 PW
        /// </summary>
        public static string CounselorPW
        {
            get { string sValue = GetRegistry("CounselorPW", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("CounselorPW", value); }
        }

        /// <summary>
        /// Phone Device 타입
        /// </summary>
        public static DialType PhoneDeviceType
        {
            get 
            {
                // Same matching as CTIServerType: an exact, case-sensitive name match, otherwise
                // NONE.
                DialType type = DialType.NONE;

                string sValue = GetRegistry("PhoneDeviceType", "");
                if (sValue == null)
                {
                    sValue = string.Empty;
                }

                if (sValue.Equals(DialType.SKT.ToString()))
                {
                    type = DialType.SKT;
                }
                else if (sValue.Equals(DialType.Hexus.ToString()))
                {
                    type = DialType.Hexus;
                }
                else if (sValue.Equals(DialType.KT.ToString()))
                {
                    type = DialType.KT;
                }
                else if (sValue.Equals(DialType.CTI.ToString()))
                {
                    type = DialType.CTI;
                }
                else if (sValue.Equals(DialType.TeniaSP.ToString()))
                {
                    type = DialType.TeniaSP;
                }

                return type;
            }
            // Writes the enum name so the getter can match it back.
            set { SetRegistry("PhoneDeviceType", value.ToString()); }
        }

        /// <summary>
        /// Phone Device IP 리턴
        /// </summary>
        public static string PhoneDeviceIP
        {
            get { string sValue = GetRegistry("PhoneDeviceIP", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("PhoneDeviceIP", value); }
        }

        /// <summary>
        /// Phone Device 포트 리턴
        /// </summary>
        public static string PhoneDevicePort
        {
            // Kept as text; callers needing a number must parse it and handle the empty string
            // returned when it is missing.
            get { string sValue = GetRegistry("PhoneDevicePort", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("PhoneDevicePort", value); }
        }

        /// <summary>
        /// Phone Device 번호
        /// </summary>
        public static string PhoneDeviceNumber
        {
            get { string sValue = GetRegistry("PhoneDeviceNumber", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("PhoneDeviceNumber", value); }
        }

        /// <summary>
        /// UDP_Log Flag
        /// </summary>
        public static string UDPLogFlag
        {
            get { string sValue = GetRegistry("UDPLogFlag", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("UDPLogFlag", value); }
        }

        /// <summary>
        /// Error Log Flag
        /// </summary>
        public static string ErrorLogFlag
        {
            get { string sValue = GetRegistry("ErrorLogFlag", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("ErrorLogFlag", value); }
        }

        /// <summary>
        /// 로그 파일 PATH
        /// </summary>
        public static string LogPath
        {
            get { string sValue = GetRegistry("LogPath", ""); return (sValue == null ? string.Empty : sValue).Trim(); }
            set { SetRegistry("LogPath", value); }
        }

        /// <summary>
        /// 해당 KEY의 REGISTRY 값을 반환한다.
        /// </summary>
        /// <param name="sKeyName">KEY 이름</param>
        /// <param name="sDefaultValue">없을때 Default값</param>
        /// <returns>해당 KEY의 REGISTRY 값</returns>
        private static string GetRegistry(string sKeyName, string sDefaultValue)
        {
            // Registry.GetValue returns null if the key does not exist and the default if only the
            // value is missing; the as-cast also turns a non-string value, such as a DWORD, into
            // null.
            return (Registry.GetValue(KeyPath, sKeyName, sDefaultValue) as string);
        }

        /// <summary>
        /// SubKey에 특정 Value를 셋팅
        /// </summary>
        public static void SetRegistry(string sKeyName, string sKeyValue)
        {
            // Registry.SetValue creates the key if it is absent and stores a string as REG_SZ;
            // writing under HKEY_LOCAL_MACHINE usually needs administrator rights, and a null
            // value throws.
            Registry.SetValue(KeyPath, sKeyName, sKeyValue);
        }

        /// <summary>
        /// 해당 KEY의 REGISTRY 값을 반환한다.
        /// </summary>
        /// <param name="sKeyName">KEY 이름</param>
        /// <param name="sDefaultValue">없을때 Default값</param>
        /// <returns>해당 KEY의 REGISTRY 값</returns>
        private static string[] GetArrRegistry(string sKeyName, string sDefaultValue)
        {
            // The default is a string, so this yields null whenever the value is missing; only a
            // REG_MULTI_SZ value comes back as string[].
            return (Registry.GetValue(KeyPath, sKeyName, sDefaultValue) as string[]);
        }

        /// <summary>
        /// SubKey에 특정 Array Value를 셋팅
        /// </summary>
        public static void SetArrRegistry(string sKeyName, string[] saKeyValue)
        {
            // Stored explicitly as REG_MULTI_SZ so that GetArrRegistry reads it back as string[].
            Registry.SetValue(KeyPath, sKeyName, saKeyValue, RegistryValueKind.MultiString);
        }
    }
}
