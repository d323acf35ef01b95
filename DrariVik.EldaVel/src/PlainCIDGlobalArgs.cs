/*
 * Process-wide static cache of the settings that OptionManager keeps in option.ini. Getters return
 * only the cache, which stays null, empty or default until ArgsSet loads it or a setter assigns
 * it. Each setter writes through OptionManager and then reads the value back, so the cache holds
 * the value exactly as later reads will see it: trimmed, defaulted when empty, and enum names
 * mapped back. GetOldRegistry writes to the INI file but not to the cache, so it must run before
 * ArgsSet for its values to show here. The two Set...Information methods store several related
 * settings at once.
 */
using System;

namespace DrariVik.EldaVel
{
    public class PlainCIDGlobalArgs
    {
        /// <summary>
        /// Text values of the two log flags; OptionManager writes f_False as the default.
        /// </summary>
        public static readonly string f_True = "true";
        public static readonly string f_False = "false";

        private static string _CompanyID;

        private static CTIServerType _CTIServerType;

        private static string _CTIServerIP;

        /// <summary>
        /// Holds one empty element until ArgsSet or the setter replaces it.
        /// </summary>
        private static string[] _CTIServerPort = new string[]{string.Empty};

        private static string _LineNo;

        private static string _CounselorID;

        private static string _CounselorPW;

        private static DialType _PhoneDeviceType;

        private static string _PhoneDeviceIP;

        private static string _PhoneDevicePort;

        private static string _PhoneDeviceNumber;

        private static string _UDPLogFlag = string.Empty;

        private static string _ErrorLogFlag = string.Empty;

        private static string _LogPath = string.Empty;

        public static string CompanyID
        {
            get
            {
                return _CompanyID;
            }
            set
            {
                // Reading the value back applies OptionManager's trim and default rules. For
                // example, setting CTIServerPort to an empty array caches {"7000"}, and a null
                // array leaves whatever the file already holds.
                OptionManager.CompanyID = value;
                _CompanyID = OptionManager.CompanyID;
            }
        }

        public static CTIServerType CTIServerType
        {
            get
            {
                return _CTIServerType;
            }
            set
            {
                OptionManager.CTIServerType = value;
                _CTIServerType = OptionManager.CTIServerType;
            }
        }
        public static string CTIServerIP
        {
            get
            {
                return _CTIServerIP;
            }
            set
            {
                OptionManager.CTIServerIP = value;
                _CTIServerIP = OptionManager.CTIServerIP;
            }
        }

        public static string[] CTIServerPort
        {
            get
            {
                return _CTIServerPort;
            }
            set
            {
                OptionManager.CTIServerPort = value;
                _CTIServerPort = OptionManager.CTIServerPort;
            }
        }

        public static string LineNo
        {
            get
            {
                return _LineNo;
            }
            set
            {
                OptionManager.LineNo = value;
                _LineNo = OptionManager.LineNo;
            }
        }

        public static string CounselorID
        {
            get
            {
                return _CounselorID;
            }
            set
            {
                OptionManager.CounselorID = value;
                _CounselorID = OptionManager.CounselorID;
            }
        }

        public static string CounselorPW
        {
            get
            {
                return _CounselorPW;
            }
            set
            {
                OptionManager.CounselorPW = value;
                _CounselorPW = OptionManager.CounselorPW;
            }
        }

        public static DialType PhoneDeviceType
        {
            get
            {
                return _PhoneDeviceType;
            }
            set
            {
                OptionManager.PhoneDeviceType = value;
                _PhoneDeviceType = OptionManager.PhoneDeviceType;
            }
        }

        public static string PhoneDeviceIP
        {
            get
            {
                return _PhoneDeviceIP;
            }
            set
            {
                OptionManager.PhoneDeviceIP = value;
                _PhoneDeviceIP = OptionManager.PhoneDeviceIP;
            }
        }

        public static string PhoneDevicePort
        {
            get
            {
                return _PhoneDevicePort;
            }
            set
            {
                OptionManager.PhoneDevicePort = value;
                _PhoneDevicePort = OptionManager.PhoneDevicePort;
            }
        }

        public static string PhoneDeviceNumber
        {
            get
            {
                return _PhoneDeviceNumber;
            }
            set
            {
                OptionManager.PhoneDeviceNumber = value;
                _PhoneDeviceNumber = OptionManager.PhoneDeviceNumber;
            }
        }

        public static string UDPLogFlag
        {
            get
            {
                return _UDPLogFlag;
            }
            set
            {
                OptionManager.UDPLogFlag = value;
                _UDPLogFlag = OptionManager.UDPLogFlag;
            }
        }

        public static string ErrorLogFlag
        {
            get
            {
                return _ErrorLogFlag;
            }
            set
            {
                OptionManager.ErrorLogFlag = value;
                _ErrorLogFlag = OptionManager.ErrorLogFlag;
            }
        }

        public static string LogPath
        {
            get
            {
                return _LogPath;
            }
            set
            {
                OptionManager.LogPath = value;
                _LogPath = OptionManager.LogPath;
            }
        }

        /// <summary>
        /// Loads every setting from option.ini into the cache. Because the OptionManager getters
        /// write defaults for missing keys, the first call also fills the file with those defaults.
        /// </summary>
        public static void ArgsSet()
        {
            _CompanyID = OptionManager.CompanyID;
            _CTIServerType = OptionManager.CTIServerType;
            _CTIServerIP = OptionManager.CTIServerIP;
            _CTIServerPort = OptionManager.CTIServerPort;
            _LineNo = OptionManager.LineNo;
            _CounselorID = OptionManager.CounselorID;
            _CounselorPW = OptionManager.CounselorPW;
            _PhoneDeviceType = OptionManager.PhoneDeviceType;
            _PhoneDeviceIP = OptionManager.PhoneDeviceIP;
            _PhoneDevicePort = OptionManager.PhoneDevicePort;
            _PhoneDeviceNumber = OptionManager.PhoneDeviceNumber;
            _UDPLogFlag = OptionManager.UDPLogFlag;
            _ErrorLogFlag = OptionManager.ErrorLogFlag;
            _LogPath = OptionManager.LogPath;
        }

        /// <summary>
        /// Copies the RegistryManager values into option.ini only when the INI CompanyID is empty.
        /// If the copied CompanyID is itself empty, the copy runs again on every call. The cache is
        /// not refreshed, so ArgsSet must follow.
        /// </summary>
        public static void GetOldRegistry()
        {
            if (string.IsNullOrEmpty(OptionManager.CompanyID))
            {
                OptionManager.CompanyID = RegistryManager.CompanyID;
                OptionManager.CTIServerType = RegistryManager.CTIServerType;
                OptionManager.CTIServerIP = RegistryManager.CTIServerIP;
                OptionManager.CTIServerPort = RegistryManager.CTIServerPort;
                OptionManager.LineNo = RegistryManager.LineNo;
                OptionManager.CounselorID = RegistryManager.CounselorID;
                OptionManager.CounselorPW = RegistryManager.CounselorPW;
                OptionManager.PhoneDeviceType = RegistryManager.PhoneDeviceType;
                OptionManager.PhoneDeviceIP = RegistryManager.PhoneDeviceIP;
                OptionManager.PhoneDevicePort = RegistryManager.PhoneDevicePort;
                OptionManager.PhoneDeviceNumber = RegistryManager.PhoneDeviceNumber;
                OptionManager.UDPLogFlag = RegistryManager.UDPLogFlag;
                OptionManager.ErrorLogFlag = RegistryManager.ErrorLogFlag;
                OptionManager.LogPath = RegistryManager.LogPath;
            }
        }

        /// <summary>
        /// Each assignment goes through a property setter and is written to the INI file
        /// immediately. An exception part way through, such as a null ctiServer after CompanyID is
        /// already stored, leaves the earlier settings written. A server name that matches no
        /// listed member is stored as NONE, and the single port becomes a one-element array.
        /// </summary>
        public static void SetCTIInformation(string companyID, string ctiServer, string ctiIP, string ctiPort,
            string lineNo, string counselorID, string counselorPW)
        {
            try
            {
                CompanyID = companyID;
                CTIServerType cType = CTIServerType.NONE;
                if (ctiServer.Equals(CTIServerType.DrariVik_UDP.ToString()))
                {
                    cType = CTIServerType.DrariVik_UDP;
                }
                else if (ctiServer.Equals(CTIServerType.DrariVik_TCP.ToString()))
                {
                    cType = CTIServerType.DrariVik_TCP;
                }
                else if (ctiServer.Equals(CTIServerType.PlainMAN_TCP.ToString()))
                {
                    cType = CTIServerType.PlainMAN_TCP;
                }
                else if (ctiServer.Equals(CTIServerType.PlainCID_LAN.ToString()))
                {
                    cType = CTIServerType.PlainCID_LAN;
                }
                else if (ctiServer.Equals(CTIServerType.SK070CID.ToString()))
                {
                    cType = CTIServerType.SK070CID;
                }
                else if (ctiServer.Equals(CTIServerType.TeniaSP_TCP.ToString()))
                {
                    cType = CTIServerType.TeniaSP_TCP;
                }                
                CTIServerType = cType;

                CTIServerIP = ctiIP;
                CTIServerPort = new string[] { ctiPort };
                LineNo = lineNo;
                CounselorID = counselorID;
                CounselorPW = counselorPW;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Stores settings the same way as SetCTIInformation, one at a time and immediately. A dial
        /// name that matches no listed member is stored as NONE, and a null dial fails after
        /// CompanyID has already been written.
        /// </summary>
        public static void SetDialInformation(string companyID, string dial, string deviceIP, string devicePort, string deviceNumber)
        {
            try
            {
                CompanyID = companyID;
                DialType dt = DialType.NONE;
                if (dial.Equals(DialType.SKT.ToString()))
                {
                    dt = DialType.SKT;
                }
                else if (dial.Equals(DialType.Hexus.ToString()))
                {
                    dt = DialType.Hexus;
                }
                else if (dial.Equals(DialType.KT.ToString()))
                {
                    dt = DialType.KT;
                }
                else if (dial.Equals(DialType.CTI.ToString()))
                {
                    dt = DialType.CTI;
                }
                else if (dial.Equals(DialType.TeniaSP.ToString()))
                {
                    dt = DialType.TeniaSP;
                }
                PhoneDeviceType = dt;

                PhoneDeviceIP = deviceIP;
                PhoneDevicePort = devicePort;
                PhoneDeviceNumber = deviceNumber;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }
}
