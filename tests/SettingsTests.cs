/*
 * Tests that the static PlainCIDGlobalArgs settings are saved to option.ini and loaded back from
 * it. Setter calls such as SetCTIInformation and SetDialInformation write values, and ArgsSet
 * reloads them from the file. A missing file makes ArgsSet write default values. GetOldRegistry
 * copies settings from an older registry key into the file, but only while no CompanyID is saved
 * yet. Each test relies on starting with no option.ini.
 */
using System;
using System.IO;
using DrariVik.EldaVel;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Key that GetOldRegistry reads from; the registry test creates it under LocalMachine and
        /// removes its parent again in finally.
        /// </summary>
        private const string OldRegistryKey = @"SOFTWARE\DrariVik\PlainLIB";

        /// <summary>
        /// xUnit builds a new instance for each test, so option.ini is deleted before every test
        /// and each one starts with no saved file.
        /// </summary>
        public SettingsTests()
        {
            File.Delete("option.ini");
        }

        [Fact]
        public void SetCTIInformationIsWrittenToOptionIniAndReadBack()
        {
            // The port is passed as one string, but CTIServerPort reads back as an array, here
            // with the single element "7100".
            PlainCIDGlobalArgs.SetCTIInformation("C001", "PlainMAN_TCP", "127.0.0.1", "7100", "L7", "agent", "pw");
            PlainCIDGlobalArgs.ArgsSet();

            Assert.Equal("C001", PlainCIDGlobalArgs.CompanyID);
            Assert.Equal(CTIServerType.PlainMAN_TCP, PlainCIDGlobalArgs.CTIServerType);
            Assert.Equal("127.0.0.1", PlainCIDGlobalArgs.CTIServerIP);
            Assert.Equal(new[] { "7100" }, PlainCIDGlobalArgs.CTIServerPort);
            Assert.Equal("L7", PlainCIDGlobalArgs.LineNo);
            Assert.Equal("agent", PlainCIDGlobalArgs.CounselorID);
            Assert.Equal("pw", PlainCIDGlobalArgs.CounselorPW);
            // The first line must be the section header; the key=value lines after it are matched
            // with Contains because the test does not fix their order.
            string[] lines = File.ReadAllLines("option.ini");
            Assert.Equal("[PlainCIDLibrary]", lines[0]);
            Assert.Contains("CompanyID=C001", lines);
            Assert.Contains("CTIServerType=PlainMAN_TCP", lines);
            Assert.Contains("CTIServerIP=127.0.0.1", lines);
            Assert.Contains("CTIServerPort=7100", lines);
            Assert.Contains("LineNo=L7", lines);
            Assert.Contains("CounselorID=agent", lines);
            Assert.Contains("CounselorPW=pw", lines);

            // An unrecognized server type name becomes CTIServerType.NONE, and the change shows
            // without another ArgsSet call.
            PlainCIDGlobalArgs.SetCTIInformation("C001", "Unknown_TCP", "127.0.0.1", "7100", "L7", "agent", "pw");
            Assert.Equal(CTIServerType.NONE, PlainCIDGlobalArgs.CTIServerType);
        }

        [Fact]
        public void ArgsSetWritesTheDefaultsOnFirstRead()
        {
            // With option.ini just deleted, ArgsSet falls back to defaults and also writes them to
            // the file, which the asserts on the lines below check.
            PlainCIDGlobalArgs.ArgsSet();

            Assert.Equal(CTIServerType.DrariVik_UDP, PlainCIDGlobalArgs.CTIServerType);
            Assert.Equal(new[] { "7000" }, PlainCIDGlobalArgs.CTIServerPort);
            Assert.Equal("false", PlainCIDGlobalArgs.UDPLogFlag);
            Assert.Equal("false", PlainCIDGlobalArgs.ErrorLogFlag);
            Assert.Equal(DialType.NONE, PlainCIDGlobalArgs.PhoneDeviceType);
            string[] lines = File.ReadAllLines("option.ini");
            Assert.Contains("CTIServerType=DrariVik_UDP", lines);
            Assert.Contains("CTIServerPort=7000", lines);
            Assert.Contains("UDPLogFlag=false", lines);
        }

        [Fact]
        public void SetDialInformationReadsBackCTI()
        {
            // "CTI" maps to DialType.CTI at once; the ArgsSet call below shows that the value and
            // the IP, port and number also survive a reload from the file.
            PlainCIDGlobalArgs.SetDialInformation("C001", "CTI", "127.0.0.1", "5000", "1234");
            Assert.Equal(DialType.CTI, PlainCIDGlobalArgs.PhoneDeviceType);

            PlainCIDGlobalArgs.ArgsSet();
            Assert.Equal(DialType.CTI, PlainCIDGlobalArgs.PhoneDeviceType);
            Assert.Equal("127.0.0.1", PlainCIDGlobalArgs.PhoneDeviceIP);
            Assert.Equal("5000", PlainCIDGlobalArgs.PhoneDevicePort);
            Assert.Equal("1234", PlainCIDGlobalArgs.PhoneDeviceNumber);
        }

        [Fact]
        public void GetOldRegistryMovesTheRegistryValuesOnlyWhileCompanyIDIsEmpty()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(OldRegistryKey);
            try
            {
                key.SetValue("CompanyID", "R001");
                key.SetValue("CTIServerType", "DrariVik_TCP");
                key.SetValue("CTIServerIP", "127.0.0.1");
                // Two ports stored as a MultiString come back as a two-element array and are
                // written to the file joined by "|", as "7001|7002".
                key.SetValue("CTIServerPort", new[] { "7001", "7002" }, RegistryValueKind.MultiString);
                key.SetValue("LineNo", "L9");
                key.SetValue("PhoneDeviceType", "CTI");
                key.SetValue("UDPLogFlag", "true");

                PlainCIDGlobalArgs.GetOldRegistry();
                PlainCIDGlobalArgs.ArgsSet();
                Assert.Equal("R001", PlainCIDGlobalArgs.CompanyID);
                Assert.Equal(CTIServerType.DrariVik_TCP, PlainCIDGlobalArgs.CTIServerType);
                Assert.Equal("127.0.0.1", PlainCIDGlobalArgs.CTIServerIP);
                Assert.Equal(new[] { "7001", "7002" }, PlainCIDGlobalArgs.CTIServerPort);
                Assert.Equal("L9", PlainCIDGlobalArgs.LineNo);
                Assert.Equal(DialType.CTI, PlainCIDGlobalArgs.PhoneDeviceType);
                Assert.Equal("true", PlainCIDGlobalArgs.UDPLogFlag);
                Assert.Contains("CTIServerPort=7001|7002", File.ReadAllLines("option.ini"));

                // CompanyID R001 is now saved in option.ini, so this second GetOldRegistry call
                // copies nothing, and CompanyID and LineNo keep R001 and L9.
                key.SetValue("CompanyID", "R002");
                key.SetValue("LineNo", "L10");
                PlainCIDGlobalArgs.GetOldRegistry();
                PlainCIDGlobalArgs.ArgsSet();
                Assert.Equal("R001", PlainCIDGlobalArgs.CompanyID);
                Assert.Equal("L9", PlainCIDGlobalArgs.LineNo);
            }
            finally
            {
                key.Close();
                // The key is closed first; passing false means cleanup does not throw if the tree
                // is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DrariVik", false);
            }
        }
    }
}
