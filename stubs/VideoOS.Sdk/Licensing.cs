// Stand-in for the video system's licence checker (outside code). It accepts no licence code at
// all: every code is installation type 0 (trial), CheckSoftwareLicenseCode is false and
// Check.LicensCheck allows 0 connections. The trial lasts 30 days from the installation date,
// which is read from the registry key it is given and recorded there, as the current date, when
// none is stored.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace VideoOS.Analytics
{
    public class MilestoneLicenseChecker
    {
        private const int TrialDays = 30;

        public string GetSoftwareLicenseCode(string regKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
            {
                object code = key == null ? null : key.GetValue("SLC");
                return code == null ? "" : code.ToString();
            }
        }

        public int GetInstallationType(string softwareLicenseCode, string productCode)
        {
            return 0;
        }

        public bool CheckSoftwareLicenseCode(string softwareLicenseCode, string productCode)
        {
            return false;
        }

        public DateTime GetInstallationDate(string regKey, string maintenanceKey)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(regKey))
            {
                DateTime date;
                object stored = key.GetValue(maintenanceKey);
                if (stored != null && DateTime.TryParse(stored.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                    return date;
                date = DateTime.Now;
                key.SetValue(maintenanceKey, date.ToString("o", CultureInfo.InvariantCulture));
                return date;
            }
        }

        public int GetTrialDuration()
        {
            return TrialDays;
        }
    }

    public class Check
    {
        public int LicensCheck(string connectionLicenseKey, string serialNumber)
        {
            return 0;
        }
    }
}
