using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace LantaLia
{
    /// <summary>
    /// Names, registry keys, folders and defaults shared by the whole tool. InitializeValues fills
    /// them once at start-up; the two folders come from the appSettings ConfigurationPath and
    /// ServerConfigurationPath, relative to the program's folder, and fall back to folders under
    /// the common application data folder when a setting is missing or empty.
    /// </summary>
    public static class ConfToolGlobals
    {
        public static Icon ApplicationIcon { get; private set; }
        public static string AppTitle { get; private set; }
        public static string RegistryKeyPlugin { get; private set; }
        public static string SLCKey { get; private set; }
        public static string CLKKey { get; private set; }
        public static string ProductCode { get; private set; }
        public static string ProductMaintenanceKey { get; private set; }
        public static string ConfigurationPath { get; private set; }
        public static string ConfigurationFile { get; private set; }
        public static string ServerConfigurationPath { get; private set; }
        public static string DefaultServerAdress { get; private set; }
        public static string DefaultThreshold { get; private set; }
        public static string ServiceName { get; private set; }
        public static string HelpFile { get; private set; }
        public static string IntradaRegKey { get; private set; }
        public static string IntradaSettingsEditor { get; private set; }
        public static string RenbedorDefaultSettings { get; private set; }
        public static string EncryptionKey { get; private set; }
        public static string SerialNumber { get; private set; }

        public static void InitializeValues()
        {
            string programFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam");

            ApplicationIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            AppTitle = "Fabrikam LPR Administrator";
            RegistryKeyPlugin = @"SOFTWARE\Fabrikam\RenbedorLPR";
            SLCKey = "SLC";
            CLKKey = "CLK";
            ProductCode = "RenbedorLPR";
            ProductMaintenanceKey = "InstallationDate";
            ConfigurationPath = GetFolderSetting("ConfigurationPath", programFolder, Path.Combine(dataFolder, "RenbedorLPR"));
            ConfigurationFile = "RenbedorLPR.xml";
            ServerConfigurationPath = GetFolderSetting("ServerConfigurationPath", programFolder, Path.Combine(dataFolder, "AnalyticsServer"));
            DefaultServerAdress = "http://localhost/";
            DefaultThreshold = "500";
            ServiceName = "AnalyticsServer";
            HelpFile = Path.Combine(programFolder, "LantaLia.htm");
            IntradaRegKey = @"Software\Fabrikam\RenbedorSettingsEditor";
            IntradaSettingsEditor = "RenbedorSettingsEditor.exe";
            RenbedorDefaultSettings = "defaults.txt";
            EncryptionKey = "LantaLia.RenbedorLPR";
            SerialNumber = Environment.MachineName;
        }

        private static string GetFolderSetting(string name, string programFolder, string defaultFolder)
        {
            string folder = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(folder) ? defaultFolder : Path.GetFullPath(Path.Combine(programFolder, folder));
        }
    }
}
