/*
 * Wraps a Skype automation library in a COM-visible object whose events script clients can handle.
 * Init must run first: it locates Skype, opens the language database, runs the update and license
 * checks, subscribes to the library's events and can connect to Skype. Library callbacks are
 * passed on through the evt* events, and each subscriber call is guarded so a failing handler is
 * swallowed. Settings live under the application's HKLM key through ReadRegValue and
 * WriteRegValue. User-facing text goes through getTranslation. Further members read recorded calls
 * from an external recorder, through the registry or XML files depending on its version.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Net;
using Microsoft.Win32;
using Galvira.Utils;
using CBSkypeLib;
using System.Windows.Forms;
using System.Web;

namespace mcePhone
{
	/// <summary>
	/// ComSourceInterfaces exposes the public events below to COM clients, matched by name against
	/// the mcePhoneEvents methods, so an event and its interface method must keep the same name.
	/// </summary>
	[Guid("B79E5FFD-99D8-4019-AA12-FCF5E86C8AF3"),
	ComSourceInterfaces(typeof(mcePhoneEvents))]
	[ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class WebLib
	{
		/// <summary>
		/// Set before a public method returns false, so a caller can show why Init or CheckUpdate
		/// failed.
		/// </summary>
		public string LastError;
		/// <summary>
		/// Null until Init gets past the license checks, so members that use it must not be called
		/// before a successful Init.
		/// </summary>
		private Access mobjSkypeAccess;
		private Conversion mobjSkypeConversion;
		/// <summary>
		/// Opened by ConnectDB and kept open for reuse by every getTranslation call.
		/// </summary>
		private OleDbConnection mobjSysDataConn;
		private string sAppLicPassword = "mcePhoneCoolTool";
		string InstallDir;

		[DllImport("Kernel32.dll", EntryPoint="SetEnvironmentVariable")]
		public static extern bool SetEnvironmentVariable(string lpName, string lpValue);
		public WebLib()
		{
			// Each new instance starts a fresh log file.
			if(File.Exists(Galvira.Utils.ToolsLib.LogFileName))
				File.Delete(Galvira.Utils.ToolsLib.LogFileName);
		}
		public bool Init(bool bInitSkype, bool bUseSharedUser)
		{
			try
			{
				Galvira.Utils.ToolsLib.LogStr("Init mcePhone.WebLib 1");
				mobjSkypeConversion = new Conversion();
				// The Skype path is read from the current user's key first, and the HKLM copy
				// stored by an earlier run is only a fallback.
				string skypePath = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"SOFTWARE\skype\phone", "SkypePath", "");
				if(skypePath == "")
				{
					skypePath = ReadRegValue("", "SkypePath", "");
					if(skypePath == "")
					{
						LastError = this.getTranslation("Skype was not installed on this computer under current user account");
						return false;
					}
				}
				else
				{
					// The profile folders are saved only when not in shared-user mode, so a
					// shared-user run reuses the folders of the account that last ran without it.
					if(!bUseSharedUser)
					{
						WriteRegValue("", "DefaultAppdata", Environment.ExpandEnvironmentVariables("%APPDATA%"));
						WriteRegValue("", "DefaultUserprofile", Environment.ExpandEnvironmentVariables("%USERPROFILE%"));
						WriteRegValue("", "DefaultAllusersprofile", Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%"));
					}
					WriteRegValue("", "SkypePath", skypePath);
				}
				// The default has a trailing backslash because getUserImage appends folder names
				// to InstallDir without a separator.
				InstallDir = ReadRegValue("", "InstallDir", skypePath + @"\");
				// ConnectDB throws on failure, and the outer catch turns that into LastError and
				// false.
				ConnectDB();
				if(CheckUpdate(false) == false)
				{
					return false;
				}
				// A stored DA of "1" forces an update check that ignores the 14-day interval,
				// giving the server a chance to rewrite the flag, and a value still "1" afterwards
				// makes Init fail.
				if(ReadRegValue("", "DA", "") == "1")
				{
					if(CheckUpdate(true) == false)
					{
						return false;
					}
					if(ReadRegValue("", "DA", "") == "1")
					{
						LastError = this.getTranslation("This license key has been locked");
						return false;
					}
				}
				try
				{
					// A failure to count this run is only logged and does not stop startup.
					Galvira.Utils.OneWay.IncTimesRun(sAppLicPassword);
				}
				catch (Exception x)
				{
					Galvira.Utils.ToolsLib.LogStr("Unable to IncTimesRun: " + x.Message);
				}
				int appstatus = Galvira.Utils.OneWay.AppStatus(sAppLicPassword);
				// AppStatus of -2 makes the code set up a 30-day trial and register with the
				// stored user name and number, then read the status again. A later -1 ends Init as
				// expired.
				if(appstatus == -2)
				{
					Galvira.Utils.OneWay.AppSetupTrial(sAppLicPassword, 30);
					Galvira.Utils.OneWay.AppRegister(sAppLicPassword, "mcePhone" + ReadRegValue("", "Username", ""), ReadRegValue("", "RegNum", ""));
					appstatus = Galvira.Utils.OneWay.AppStatus(sAppLicPassword);					
				}
				if(appstatus == -1)
				{
					LastError = this.getTranslation("Trial period has expired.");
					return false;
				}
				mobjSkypeAccess = new Access();
				mobjSkypeAccess.OnAPIStatusChanged += new CBSkypeLib.Access.APIStatusChangedHandler(OnAPIStatusChanged);
				mobjSkypeAccess.OnCallHistoryChanged += new CBSkypeLib.Access.CallHistoryChangedHandler(OnCallHistoryChanged);
				mobjSkypeAccess.OnCallStatusChanged += new CBSkypeLib.Access.CallStatusChangedHandler(OnCallStatusChanged);
				mobjSkypeAccess.OnError += new CBSkypeLib.Access.ErrorHandler(onErrorOccured);
				mobjSkypeAccess.OnMuteChanged += new CBSkypeLib.Access.MuteChangedHandler(OnMuteChanged);
				mobjSkypeAccess.OnUserStatusChanged += new CBSkypeLib.Access.UserStatusChangedHandler(OnUserStatusChanged);				
				mobjSkypeAccess.OnUserChanged += new CBSkypeLib.Access.UserChangedHandler(OnUserChanged);
				mobjSkypeAccess.OnDataFromSkype += new CBSkypeLib.Access.DataFromSkypeHandler(OnDataFromSkype);
				mobjSkypeAccess.OnSendDataToSkype += new CBSkypeLib.Access.SendDataToSkypeHandler(OnSendDataToSkype);
				mobjSkypeAccess.OnVoiceMailStatusChanged +=new CBSkypeLib.Access.VoiceMailStatusChangedHandler(OnVoiceMailStatusChanged);
				onStatusMessage(this.getTranslation("Connecting to <img src='images/skype_logo_blue.gif' align=absmiddle>..."));
				if(bInitSkype)
				{
					if(bUseSharedUser)
					{
						// In shared-user mode the stored profile paths are put into this process's
						// environment before Skype is started from it, and the two-second sleep
						// gives Skype time to start before Connect.
						SetEnvironmentVariable("APPDATA", ReadRegValue("", "DefaultAppdata", ""));
						Galvira.Utils.ToolsLib.LogStr("APPDATA=" + ReadRegValue("", "DefaultAppdata", ""));
						SetEnvironmentVariable("USERPROFILE", ReadRegValue("", "DefaultUserprofile", ""));
						Galvira.Utils.ToolsLib.LogStr("USERPROFILE=" + ReadRegValue("", "DefaultUserprofile", ""));
						SetEnvironmentVariable("ALLUSERSPROFILE", ReadRegValue("", "DefaultAllusersprofile", ""));
						Galvira.Utils.ToolsLib.LogStr("ALLUSERPROFILE=" + ReadRegValue("", "DefaultAllusersprofile", ""));
						string cmdLine = "\"" + skypePath + "\" /nosplash";
						Galvira.Utils.ToolsLib.LogStr("starting skype as different user: " + cmdLine);
						Process.Start(skypePath, "/nosplash");
						System.Threading.Thread.Sleep(2000);
					}
					mobjSkypeAccess.Connect();
					// A failed attachment is thrown so that the outer catch records it in
					// LastError.
					if(mobjSkypeAccess.APIStatus != SkypeAPIAttachmentStatus.apiAttachSuccess)
						throw new Exception("Unable to connect to Skype");
					// Lets pending window messages run before returning to the caller.
					Application.DoEvents();
				}
				return true;
			}
			catch(Exception x)
			{
				Galvira.Utils.ToolsLib.LogStr("Exception in Init: " + x.ToString());
				LastError = x.Message;
				return false;				
			}
		}
		#region delegates
		/// <summary>
		/// Each event below stays null until a client subscribes, which is why every raiser checks
		/// for null first.
		/// </summary>
		public delegate void onErrorHandler(string ErrorMessage);
		public event onErrorHandler evtonError;
		
		public delegate void OnCallStatusChangedHandler(int callID, int Status);
		public event OnCallStatusChangedHandler evtOnCallStatusChanged;

		public delegate void OnCallHistoryChangedHandler();
		public event OnCallHistoryChangedHandler evtOnCallHistoryChanged;

		public delegate void OnUserStatusChangedHandler(Object SkypeUser , int Status);
		public event OnUserStatusChangedHandler evtOnUserStatusChanged;

		public delegate void OnMuteChangedHandler(bool mute);
		public event OnMuteChangedHandler evtOnMuteChanged;

		public delegate void OnStatusMessageHandler(string status);
		public event OnStatusMessageHandler evtOnStatusMessage;

		public delegate void OnStatusPercentHandler(int percent);
		public event OnStatusPercentHandler evtOnStatusPercent;

		public delegate void OnVoiceMailStatusChangedHandler(Object SkypeVoiceMail, int Status);
		public event OnVoiceMailStatusChangedHandler evtOnVoiceMailStatusChanged;

		public delegate void UserChangedHandler(Object user, int userstatus);
		public event UserChangedHandler evtOnUserChanged;
		#endregion delegates

		/// <summary>
		/// Logs every error, then raises evtonError. Exceptions thrown by the subscriber are
		/// swallowed so they don't reach the Skype library's callback.
		/// </summary>
		private void onErrorOccured(string ErrorMessage)
		{
			Galvira.Utils.ToolsLib.LogStr("error: " + ErrorMessage);
			if(evtonError != null)
			{
				try
				{
					evtonError(ErrorMessage);
				}
				catch
				{}
			}
		}
		/// <summary>
		/// DoEvents after raising lets the host repaint progress text while long steps such as Init
		/// or CheckUpdate block the thread.
		/// </summary>
		private void onStatusMessage(string message)
		{
			Galvira.Utils.ToolsLib.LogStr("status: " + message);
			if(evtOnStatusMessage != null)
			{
				try
				{
					evtOnStatusMessage(message);
					Application.DoEvents();
				}
				catch
				{}
			}
		}
		private void onStatusPercent(int percent)
		{
			if(evtOnStatusPercent != null)
			{
				try
				{
					evtOnStatusPercent(percent);
					Application.DoEvents();
				}
				catch
				{}
			}
		}
		/// <summary>
		/// Enum statuses are passed on as int so COM clients need no library types.
		/// </summary>
		private void OnVoiceMailStatusChanged(VoiceMail voicemail, SkypeVoiceMailStatus vmstatus)
		{
			if(evtOnVoiceMailStatusChanged != null)
			{
				try
				{
					evtOnVoiceMailStatusChanged(voicemail, (int)vmstatus);
				}
				catch
				{}
			}
		}
		/// <summary>
		/// An empty section reads the root key, and any other section becomes a subkey: "X" reads
		/// ...\mcePhone\X.
		/// </summary>
		public string ReadRegValue(string sSection, string sName, string sDefault)
		{
			return RegistryUtil.ReadFromRegistry(Registry.LocalMachine, @"SOFTWARE\Galvira\mcePhone" + (sSection == "" ? "" : @"\" + sSection), sName, sDefault);
		}
		public void WriteRegValue(string sSection, string sName, string sValue)
		{
			RegistryUtil.WriteToRegistry(Registry.LocalMachine, @"SOFTWARE\Galvira\mcePhone" + (sSection == "" ? "" : @"\" + sSection), sName, sValue);
		}
		private bool ConnectDB()
		{
			// The database path comes from the InstallDir registry value, not the InstallDir
			// field.
			mobjSysDataConn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ReadRegValue("", "InstallDir", "") + @"\web\langdata.mdb");
			try
			{
				mobjSysDataConn.Open();
			}
			catch(OleDbException Exp)
			{
				throw new Exception("Unable to open System Database "+ Exp.Errors[0].Message);
			}			
			return true;
		}
		/// <summary>
		/// Returns sNative unchanged when the language is 2, the default, unless Debug is "1".
		/// Otherwise it looks up the column named by the language, for example Language3, in the
		/// row whose Language2 matches. An empty cell also returns sNative. A string with no row is
		/// inserted so it can be translated later. Database errors are logged and the native text
		/// is returned.
		/// </summary>
		public string getTranslation(string sNative)
		{
			if(mobjSysDataConn == null)
			{
				ConnectDB();
			}
			string sLanguageCol = "Language" + ReadRegValue("", "Language", "2");
			if(sLanguageCol == "Language2" && ReadRegValue("", "Debug", "0") != "1")
			{
				return sNative;
			}
			string sReturnVal = sNative;
			try
			{
				string sql = "SELECT " + sLanguageCol + " FROM resstrings WHERE Language2=?";
				OleDbCommand command = new OleDbCommand(sql, mobjSysDataConn);
				command.Parameters.AddWithValue("?", sNative);
				OleDbDataReader reader = command.ExecuteReader();
				if(reader.Read())
				{
					if(reader.GetValue(0).ToString() != "")
					{
						sReturnVal = reader.GetValue(0).ToString();
					}
					reader.Close();
				}
				else
				{
					reader.Close();
					sql = "INSERT INTO resstrings (Language2) VALUES (?)";
					command = new OleDbCommand(sql, mobjSysDataConn);
					command.Parameters.AddWithValue("?", sNative);
					command.ExecuteNonQuery();
				}
			}
			catch(Exception x)
			{
				Galvira.Utils.ToolsLib.LogStr(x.Message);
			}
			return sReturnVal;
		}
		public string getTranslation1(string sNative, string sPlaceHolder1)
		{
			// "$1" in the translated text is replaced by the argument, for example "Call $1" with
			// "x" gives "Call x".
			return this.getTranslation(sNative).Replace("$1", sPlaceHolder1);
		}

		public string getTranslation2(string sNative, string sPlaceHolder1, string sPlaceHolder2)
		{
			// "$1" is replaced before "$2", so a first value that contains "$2" is also replaced
			// by the second value.
			return this.getTranslation(sNative).Replace("$1", sPlaceHolder1).Replace("$2", sPlaceHolder2);
		}

		public int OnlineContactsCount
		{
			get
			{
				// Depends on OnlineContacts being a SortedList, and any other type throws
				// InvalidCastException.
				return ((SortedList)mobjSkypeAccess.OnlineContacts).Count;
			}
		}
		public int TrialDaysLeft
		{
			get
			{
				// Returns the raw AppStatus value, which includes the -1 and -2 codes that Init
				// checks.
				return Galvira.Utils.OneWay.AppStatus(sAppLicPassword);
			}
		}
		public Access SkypeObject
		{
			get
			{
				return mobjSkypeAccess;
			}
		}
		public Conversion SkypeConversionObject
		{
			get
			{
				return mobjSkypeConversion;
			}
		}
		public void SetMCEFocus()
		{
			// When the host process is named ehshell, a new instance of its executable is started
			// after Skype is minimized.
			mobjSkypeAccess.MinimizeSkype();
			if(Process.GetCurrentProcess().ProcessName.ToLower() == "ehshell")
			{
				Process p = new Process();
				p.EnableRaisingEvents = false;
				p.StartInfo.FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
				p.Start();
			}
		}
		public string SkypeOutBalance
		{
			get
			{
				// The balance is stored in hundredths, so 1234 with currency EUR gives "12.34
				// EUR".
				return (mobjSkypeAccess.SkypeOutBalance/100f) + " " + mobjSkypeAccess.SkypeOutCurrency;
			}
		}
		/// <summary>
		/// Tries .jpg, then .gif, then .png for the handle, falls back to the unknown image and
		/// returns null if that is missing too.
		/// </summary>
		public string getUserImage(string userhandle)
		{
			string filefolder = InstallDir + @"userimages\";
			if(File.Exists(filefolder + userhandle + ".jpg"))
			{
				return filefolder + userhandle + ".jpg";
			}
			if(File.Exists(filefolder + userhandle + ".gif"))
			{
				return filefolder + userhandle + ".gif";
			}
			if(File.Exists(filefolder + userhandle + ".png"))
			{
				return filefolder + userhandle + ".png";
			}
			if(File.Exists(InstallDir + @"web\images\unknown.gif"))
			{
				return InstallDir + @"web\images\unknown.gif";
			}
			return null;
		}
		public void LogMessage(string msg)
		{
			ToolsLib.LogStr(msg);
		}

		/// <summary>
		/// Without the flag, a check made in the last 14 days returns true with no request. A check
		/// 10 days ago is after now minus 14 days, so it is skipped. The reply is read as a flat
		/// stream of elements, and a ShowMsgBox element puts its text in LastError and makes the
		/// result false.
		/// </summary>
		public bool CheckUpdate(bool bIgnoreLastCheckDate)
		{
			bool bReturnVal = true;
			if(bIgnoreLastCheckDate == false)
			{
				DateTime lastCheck = Galvira.Utils.ToolsLib.UnpackDate(ReadRegValue("", "LastUpdateCheck", "20050101"));
				if(lastCheck >= DateTime.Now.AddDays(-14))
				{
					return bReturnVal;
				}
			}
			onStatusMessage(this.getTranslation("Checking for updates..."));
			// The base address goes through getTranslation, so a translation row can change the
			// update server.
			string url = this.getTranslation("http://www.galvira.example") + 
				"/getactversion.php4?prog=mcephone&V=" +
				ReadRegValue("", "InstalledVersion", "") +
				"&r=" + HttpUtility.UrlEncode(ReadRegValue("", "RegNum", "")) +
				"|" + HttpUtility.UrlEncode(ReadRegValue("", "UserName", ""));
			WebResponse wresponse = null;
			try
			{
				HttpWebRequest request =(HttpWebRequest)
					WebRequest.Create(url);
				wresponse = request.GetResponse();
				Stream responseStream = wresponse.GetResponseStream();
				XmlTextReader reader = new XmlTextReader(responseStream);                                    
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();
				string sName = "";
				while (reader.Read())
				{
					if (reader.IsStartElement())
					{
						switch (reader.Name)
						{
							case "RegVal":
								break;
							case "Name":
								// The Name is remembered until the following Val element, which is
								// applied only when that name is DA.
								sName = reader.ReadString();
								break;
							case "Val":
								// the reply may set the lock flag alone
								if(sName == "DA")
									WriteRegValue("", sName, reader.ReadString());
								break;
							case "ShowMsgBox":
								LastError = reader.ReadString();
								bReturnVal = false;
								break;
							default:
								break;
						}
					}
				}
			}
			catch(XmlException xmlex)
			{
				LogMessage(xmlex.Message);
			}
			finally
			{
				if(wresponse != null)
					wresponse.Close();
			}

			// The check time is saved even when the reply asked to block, so the next non-forced
			// check waits another 14 days.
			WriteRegValue("", "LastUpdateCheck", Galvira.Utils.ToolsLib.PackDate(DateTime.Now));

			return bReturnVal;
		}

		/// <summary>
		/// Returns the installed version of Pamela
		/// 0 = none
		/// 1 = 1.X
		/// 2 = 2.X
		/// </summary>
		/// <returns></returns>
		public int InstalledPamelaVersion()
		{
			// The AppData folder is checked before the registry, so a machine with both reports 2.
			Galvira.Utils.ToolsLib.LogStr("userpath: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			if(System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Pamela"))
			{
				return 2; // Pamela 2.x installed
			}
			else if(RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Pamela\Settings\1.0", "m_callRecordFolder", "") != "")
			{
				return 1; // Pamela 1.x installed
			}
			return 0;
		}

		public PamCallCollection ReadPamCalls(string sRegKey)
		{
			// this is kinda tricky and depends on the version of Pamela installed!
			PamCallCollection pamCalls = new PamCallCollection();
			int itemcounter = 0;
			// Version 1 keeps each call in a numbered registry subkey, read from 0 upward until a
			// subkey has no m_id. Any other version reads every SUBITEM of the XML file picked by
			// sRegKey.
			if(InstalledPamelaVersion()  == 1)
			{
				while(RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Pamela\Settings\1.0\m_" + sRegKey + @"List\" + itemcounter.ToString(), "m_id", "") != "")
				{
					PamCall pamCall = new PamCall(sRegKey, itemcounter);
					pamCalls.Add(pamCall);
					itemcounter++;
				}
			}
			else
			{
				string sFileName;
				switch(sRegKey)
				{
					case "recordCall":
						sFileName = "recordings";
						break;
					case "pamcastCall":
						sFileName = "pamcasts";
						break;
					case "blogCall":
						sFileName = "blogs";
						break;
					case "customRecords":
						sFileName = "customrecordings";
						break;
					default:
						sFileName = "calls";
						break;
				}
				XmlDocument callsXML = new XmlDocument();
				callsXML.XmlResolver = null;
				// The file lives in a folder named after the current Skype user handle, so
				// mobjSkypeAccess must be set.
				callsXML.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Pamela\" + mobjSkypeAccess.CurrentUserHandle + @"\" + sFileName + ".xml");
				XmlNodeList itemNodes = callsXML.SelectNodes("//SUBITEM");
				foreach(XmlNode itemNode in itemNodes)
				{
					PamCall pamCall = new PamCall(sRegKey, itemcounter, itemNode);
					pamCalls.Add(pamCall);
					itemcounter++;
				}
			}
			return pamCalls;
		}
		public string getPamPath(string sRegKey)
		{
			// Pamcast, blog and custom recordings are folders next to the call recording folder,
			// reached by appending "..\" to it. Unknown keys fall back to the voice message path.
			DirectoryInfo pamPath = new DirectoryInfo(getPamSetting("m_callRecordFolder") + @"..\");
			string pamParent = pamPath.ToString();
			switch(sRegKey)
			{
				case "recordCall":
					return getPamSetting("m_callRecordFolder");
				case "pamcastCall":
					return pamParent + @"Pamcast\";
				case "blogCall":
					return pamParent + @"Blog\";
				case "customRecords":
					return pamParent + @"CustomRecord\";
			}
			return getPamSetting("m_voiceMessagePath");
		}
		/// <summary>
		/// Version 1 reads the registry and version 2 reads the value attribute of the UNICODE
		/// element with the matching name attribute in settings.xml. Other versions, or a missing
		/// element, give "".
		/// </summary>
		private string getPamSetting(string key)
		{
			if(InstalledPamelaVersion() == 1)
			{
				return RegistryUtil.ReadFromRegistry(Registry.CurrentUser, @"Software\Pamela\Settings\1.0", key, "");
			}
			if(InstalledPamelaVersion() == 2)
			{
				XmlDocument PamSettings = new XmlDocument();
				PamSettings.XmlResolver = null;
				PamSettings.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Pamela\settings.xml");
				// The key is put directly into the XPath, so a key containing an apostrophe breaks
				// the query.
				XmlNode settingNode = PamSettings.SelectSingleNode("//UNICODE[@name='" + key + "']");
				if(settingNode != null)
				{
					return settingNode.Attributes["value"].Value;
				}
			}
			return "";
		}
		#region "Skype Events"
		private void OnCommand(string SkypeCommand)
		{
			Galvira.Utils.ToolsLib.LogStr("OnCommand: " + SkypeCommand);
		}
		private void OnIMHistoryChanged()
		{
			Galvira.Utils.ToolsLib.LogStr("IMHistoryChanged");
		}
		private void OnSendDataToSkype(string strData)
		{
			ToolsLib.LogStr("OUT> " + strData);
		}
		private void OnDataFromSkype(string strData)
		{
			ToolsLib.LogStr("IN> " + strData);
		}
		private void OnCallStatusChanged(Call ChangedCall, SkypeCallProgress Status)
		{
			// Logs the status as text through the Conversion object, which Init creates before
			// anything else.
			Galvira.Utils.ToolsLib.LogStr("CallStatusChanged " + ChangedCall.CallID + ": " + mobjSkypeConversion.SkypeCallProgressAsText(Status));
			if(evtOnCallStatusChanged != null)
			{
				try
				{
					evtOnCallStatusChanged(ChangedCall.CallID, (int)Status);
				}
				catch
				{}
			}
		}
		private void OnChatMessageReceived(ChatMessage SkypeChatMessage)
		{
		}
		private void OnCallHistoryChanged()
		{
			if(evtOnCallHistoryChanged != null)
			{
				try
				{
					evtOnCallHistoryChanged();
				}
				catch
				{}
			}
		}
		private void OnMessageReceived(CBSkypeLib.Message SkypeMessage)
		{
		}
		private void OnConnectionStatusChanged(SkypeConnectionStatus Status)
		{
			Galvira.Utils.ToolsLib.LogStr("ConnectionStatusChanged: " + mobjSkypeConversion.SkypeConnectionStatusAsText(Status));
		}
		private void OnUserStatusChanged(User SkypeUser, SkypeOnlineStatus Status)
		{
			if(evtOnUserStatusChanged != null)
			{
				try
				{
					evtOnUserStatusChanged(SkypeUser, (int)Status);
				}
				catch
				{}
			}
		}
		private void OnUserChanged(User SkypeUser, SkypeBuddyStatus Status)
		{
			if(evtOnUserChanged != null)
			{
				try
				{
					evtOnUserChanged(SkypeUser, (int)Status);
				}
				catch
				{}
			}
		}
		/// <summary>
		/// Log the number, then pass only the description to the shared error path.
		/// </summary>
		private void OnError(int Number, string Description)
		{
			Galvira.Utils.ToolsLib.LogStr("OnError " + Number.ToString() + ": " + Description);
			onErrorOccured(Description);
		}
		private void OnAPIStatusChanged()
		{
			Galvira.Utils.ToolsLib.LogStr("APIStatusChanged: " + mobjSkypeConversion.SkypeAPIAttachmentStatusAsText(mobjSkypeAccess.APIStatus));
		}
		private void OnMuteChanged(bool mute)
		{
			ToolsLib.LogStr("MuteChanged: " + mute.ToString());
			if(evtOnMuteChanged != null)
			{
				try
				{
					evtOnMuteChanged(mute);
				}
				catch
				{}
			}
		}
		#endregion Skype Events
	}
	/// <summary>
	/// The DispId values are what late-bound COM clients bind to, so changing one breaks existing
	/// handlers. Method names must match the events of WebLib.
	/// </summary>
	[Guid("A2803872-E934-4d5c-81A3-3CEB89288E2E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface mcePhoneEvents
	{
		[DispId(0x60010000)]
		void evtonError(string ErrorMessage);
		[DispId(0x60010001)]
		void evtOnCallStatusChanged(int callID, int Status);
		[DispId(0x60010004)]
		void evtOnUserStatusChanged(Object SkypeUser , int Status);
		[DispId(0x60010005)]
		void evtOnVoiceMailStatusChanged(Object SkypeVoiceMail, int Status);
		[DispId(0x60010006)]
		void evtOnStatusMessage(string status);
		[DispId(0x60010007)]
		void evtOnStatusPercent(int percent);
		[DispId(0x60010008)]
		void evtOnMuteChanged(bool mute);
		[DispId(0x60010009)]
		void evtOnCallHistoryChanged();
		[DispId(0x60010010)]
		void evtOnUserChanged(Object user, int userstatus);
	 }
}
