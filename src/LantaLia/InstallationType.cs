using System;
using VideoOS.Common.Utilities.OemResource;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using VideoOS.Analytics;
using LantaLia.Configuration.Properties;

namespace LantaLia
{
	/// <summary>
	/// Static cache of the licence state shared by the whole tool; values are read once and reused
	/// until RefreshInstallationType is called.
	/// </summary>
	public class InstallationType
	{
		// InstallationType
		// -1 = Not yet read or before reset. Never set when method is left after read
		// 0 = Trial
		// 1 = Demo
		// 2 = Full
		//
		// InstallationTypeString
		// Trial, Demo or Full. 
		private static int _instType = -1;
		private static DateTime _instDate;
		private static MilestoneLicenseChecker _lic = new MilestoneLicenseChecker();

        /// <summary>
        /// Connechtions allowed in trial version
        /// </summary>
		public static int AllowedConnectionsTrial
		{
			get { return 1; }
		}

        /// <summary>
        /// Connections allowed in demo version
        /// </summary>
		public static int AllowedConnectionsDemo
		{
			get { return 1; }
		}

        /// <summary>
        /// Installation type i.e. trial, demo or full version
        /// </summary>
		public static int InstType
		{
			get { return _instType; }
		}

        /// <summary>
        /// Load the installation type
        /// </summary>
		private static void LoadInstallationType()
		{
			// Only reloads when the cache has been reset, so repeated title bar updates do not
			// read the registry each time.
			if (_instType == -1)
			{
				_lic = new MilestoneLicenseChecker();
				string licKey = _lic.GetSoftwareLicenseCode(ConfToolGlobals.RegistryKeyPlugin);
				_instType = _lic.GetInstallationType(licKey, ConfToolGlobals.ProductCode);
				// The installation date is the start of the trial period used by GetRemainingDays.
				_instDate = _lic.GetInstallationDate(ConfToolGlobals.RegistryKeyPlugin, ConfToolGlobals.ProductMaintenanceKey);
			}
		}

		public static string GetSoftwareLicenseCode()
		{
			return _lic.GetSoftwareLicenseCode(ConfToolGlobals.RegistryKeyPlugin);
		}

		/// <summary>
		/// Update the installation type
		/// </summary>
		public static void RefreshInstallationType()
		{
			// Setting -1 forces LoadInstallationType past its cache check.
			_instType = -1;
			LoadInstallationType();
		}

		/// <summary>
		/// Set the Software License Code
		/// </summary>
		/// <param name="slc"></param>
		public static void SetSoftwareLicenseCode(string slc)
		{
			try
			{
				// CreateSubKey on LocalMachine needs write access to the hive; without it the
				// exception is shown to the user and nothing is stored.
				RegistryKey regScrKey = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
				if (regScrKey != null)
				{
					regScrKey.SetValue(ConfToolGlobals.SLCKey, slc, RegistryValueKind.String);
					// A new code can change trial, demo or full status, so the cache is reloaded
					// right after writing.
					RefreshInstallationType();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Get the installation type i.e. trial, demo or full
		/// </summary>
		/// <param name="slc"></param>
		/// <returns></returns>
		public static int GetInstallationType(string slc)
		{
			return _lic.GetInstallationType(slc, ConfToolGlobals.ProductCode);
		}

		/// <summary>
		/// Set the Connection Licence Key
		/// </summary>
		/// <param name="clk"></param>
		public static void SetConnectionLicenseKey(string clk)
		{
			try
			{
				RegistryKey regScrKey = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
				if (regScrKey != null)
				{
					regScrKey.SetValue(ConfToolGlobals.CLKKey, clk, RegistryValueKind.String);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Get the Connection License Key
		/// </summary>
		/// <returns></returns>
		public static string GetConnectionLicenseKey()
		{
			object obj = null;
			try
			{
				// Opened with CreateSubKey, so reading also creates the key when it is absent; an
				// absent value gives an empty string.
				RegistryKey regScrKey = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
				if (regScrKey != null)
				{
					obj = regScrKey.GetValue(ConfToolGlobals.CLKKey);
					if (obj != null)
						return obj.ToString();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return "";
		}

		/// <summary>
		/// Check the soduare licenece code
		/// </summary>
		/// <param name="slc"></param>
		/// <returns></returns>
		public static bool CheckSoftwareLicenseCode(string slc)
		{
			return _lic.CheckSoftwareLicenseCode(slc, ConfToolGlobals.ProductCode);
		}

		/// <summary>
		/// Get the splash image
		/// </summary>
		/// <param name="oem"></param>
		/// <returns></returns>
		public static Image GetSplashImage(OemResourcePackage oem)
		{
			Image img = null;
			LoadInstallationType();

			// Any value other than 0, 1 or 2 returns null, so callers must handle a missing splash
			// image.
			switch (_instType)
			{
			case 0:
				{
					img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImageTrial")).ResourceValue;
				}
				break;
			case 1:
				{
					img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImageDemo")).ResourceValue;
				}
				break;
			case 2:
				{
					img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImage")).ResourceValue;
				}
				break;
			}
			return img;
		}

		/// <summary>
		/// Get the remaining trial days
		/// </summary>
		/// <returns></returns>
		public static int GetRemainingDays()
		{
			// Whole elapsed days only; for example a 30-day trial installed 10.5 days ago gives 30
			// - 10 = 20.
			return _lic.GetTrialDuration() - (DateTime.Now - _instDate).Days;
		}

		/// <summary>
		/// Check for trial period validity
		/// </summary>
		/// <returns></returns>
		public static int TrialPeriodHasExpired()
		{
			int remDays = GetRemainingDays();
			// Returns 0 when the trial is over or when the result exceeds the trial length, which
			// happens if the installation date lies in the future; otherwise the remaining days.
			return ((remDays > _lic.GetTrialDuration())
				 || (remDays <= 0) ? 0 : remDays);
		}

		/// <summary>
		/// Get the Title bar text
		/// </summary>
		/// <returns></returns>
		public static string GetTitleText()
		{
			string title = "";
			LoadInstallationType();
			// Full versions and unread state add no suffix, leaving the title unchanged.
			switch (_instType)
			{
			case 0:
				{
					int days = TrialPeriodHasExpired();
					if (days > 0)
					{
						title = " - [" + string.Format(Resources.TrialVersionDays, GetRemainingDays()) + "]";
					}
					else
					{
						title = " - [" + string.Format(Resources.TrialVersionExpired) + "]";
					}
				}
				break;
			case 1:
				{
					title = " - [" + Resources.DemoVersion + "]";
				}
				break;
			}
			return title;
		}
	}
}
