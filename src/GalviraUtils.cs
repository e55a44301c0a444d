/*
 * Registry and log helpers, and a licence check built on them. OneWay keeps its trial and
 * registration values as strings under a registry key named after the password. It reads them
 * through RegistryUtil with "" as the default, so an absent value reads as empty. Dates go in and
 * out in ToolsLib's invariant yyyyMMdd form. AppSetupTrial has to run before AppStatus can report
 * days left.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Galvira.Utils
{
	public class ToolsLib
	{
		public static string LogFileName = Path.Combine(Path.GetTempPath(), "mcePhone.log");

		public static void LogStr(string sMessage)
		{
			// Appends one line, prefixed with the local time as yyyy-MM-dd HH:mm:ss and a space,
			// and creates the file if it is absent.
			File.AppendAllText(LogFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + sMessage + Environment.NewLine);
		}
		public static string PackDate(DateTime date)
		{
			return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}
		public static DateTime UnpackDate(string sDate)
		{
			return DateTime.ParseExact(sDate, "yyyyMMdd", CultureInfo.InvariantCulture);
		}
	}

	public class RegistryUtil
	{
		public static string ReadFromRegistry(RegistryKey root, string sPath, string sName, string sDefault)
		{
			using(RegistryKey key = root.OpenSubKey(sPath))
			{
				// A missing key or value gives sDefault; any other stored value comes back through
				// ToString.
				object val = key == null ? null : key.GetValue(sName);
				return val == null ? sDefault : val.ToString();
			}
		}
		public static void WriteToRegistry(RegistryKey root, string sPath, string sName, string sValue)
		{
			using(RegistryKey key = root.CreateSubKey(sPath))
			{
				key.SetValue(sName, sValue);
			}
		}
	}

	// The licence helper: a trial of some days, or a registration whose number is the one-way code of the
	// name under the application's password. Its state is kept in HKLM\SOFTWARE\Galvira\OneWay\<password>.
	public class OneWay
	{
		/// <returns>-2 no trial set up, -1 trial over, 0 registered, else the trial's days left</returns>
		public static int AppStatus(string sPassword)
		{
			string regNum = Read(sPassword, "RegNum");
			if(regNum != "" && regNum == Code(sPassword, Read(sPassword, "RegName")))
			{
				return 0;
			}
			string start = Read(sPassword, "TrialStart");
			if(start == "")
			{
				return -2;
			}
			// Throws if TrialStart exists but TrialDays is absent or not a number.
			int days = int.Parse(Read(sPassword, "TrialDays"));
			int left = days - (DateTime.Today - ToolsLib.UnpackDate(start)).Days;
			// Example: 30 days begun 10 days ago leave 20; begun 30 days ago they leave 0, which
			// gives -1; a start in the future gives more than days, also -1.
			return left > 0 && left <= days ? left : -1;
		}
		public static void AppSetupTrial(string sPassword, int days)
		{
			if(Read(sPassword, "TrialStart") == "")
			{
				Write(sPassword, "TrialDays", days.ToString());
				Write(sPassword, "TrialStart", ToolsLib.PackDate(DateTime.Today));
			}
		}
		public static void AppRegister(string sPassword, string sName, string sRegNum)
		{
			if(sRegNum != "" && sRegNum == Code(sPassword, sName))
			{
				Write(sPassword, "RegName", sName);
				Write(sPassword, "RegNum", sRegNum);
			}
		}
		public static void IncTimesRun(string sPassword)
		{
			// The "0" prefix turns an absent count into 0, so the first run stores 1; a stored "7"
			// becomes "07", then 8.
			Write(sPassword, "TimesRun", (int.Parse("0" + Read(sPassword, "TimesRun")) + 1).ToString());
		}
		private static string Code(string sPassword, string sName)
		{
			using(HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(sPassword)))
			{
				// Keeps the first 20 uppercase hex digits, that is the first 10 of the 20
				// HMAC-SHA1 bytes.
				return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(sName))).Replace("-", "").Substring(0, 20);
			}
		}
		private static string Read(string sPassword, string sName)
		{
			return RegistryUtil.ReadFromRegistry(Registry.LocalMachine, @"SOFTWARE\Galvira\OneWay\" + sPassword, sName, "");
		}
		private static void Write(string sPassword, string sName, string sValue)
		{
			RegistryUtil.WriteToRegistry(Registry.LocalMachine, @"SOFTWARE\Galvira\OneWay\" + sPassword, sName, sValue);
		}
	}
}
