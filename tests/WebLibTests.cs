/*
 * Tests WebLib end to end. Each test rebuilds a clean install in its own temporary folder and
 * resets the registry keys, which all tests share. It then drives the library through its public
 * calls, Skype notifications fed to the stub's Receive, and registry values, Pamela files and
 * database rows written directly. The Skype tests also read back the shared ToolsLib log.
 */
using System;
using System.IO;
using CBSkypeLib;
using Galvira.Utils;
using mcePhone;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

// Run by the README's test command: it starts stubs/update_server.py (latest version 2.0) as http_proxy.
public class WebLibTests
{
	/// <summary>
	/// The password the library keeps its OneWay entries under; SetTrialStart and the OneWay calls
	/// must use the same one to reach them.
	/// </summary>
	const string Password = "mcePhoneCoolTool";
	/// <summary>
	/// xUnit makes a new instance per test, so each test gets its own folder; the trailing slash
	/// lets paths be built by concatenation.
	/// </summary>
	string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";

	// A clean install: what the installers of Skype and mcePhone leave, with InstallDir in a new folder.
	WebLib NewLib()
	{
		// false keeps a missing key from throwing, so the first test of a run works too.
		Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Galvira", false);
		Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\skype", false);
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\Pamela", false);
		Directory.CreateDirectory(Dir + "web");
		File.Copy("../../../../web/langdata.mdb", Dir + "web/langdata.mdb", true);
		// The Pamela tests write Pamela 2.x files under this folder.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir + "config");
		RegistryUtil.WriteToRegistry(Registry.CurrentUser, @"SOFTWARE\skype\phone", "SkypePath", Dir + "skype.sh");
		WebLib lib = new WebLib();
		lib.WriteRegValue("", "InstallDir", Dir);
		lib.WriteRegValue("", "InstalledVersion", "2.0");
		return lib;
	}

	WebLib Started()
	{
		WebLib lib = NewLib();
		Assert.True(lib.Init(true, false), lib.LastError);
		return lib;
	}

	object Sql(string sql)
	{
		using(SqliteConnection conn = new SqliteConnection("Data Source=" + Dir + "web/langdata.mdb"))
		{
			conn.Open();
			// Goes straight to SQLite, the format the OleDb stub opens; ExecuteScalar gives the
			// first column of the first row, a long for COUNT(*).
			return new SqliteCommand(sql, conn).ExecuteScalar();
		}
	}

	void SetTrialStart(int daysAgo)
	{
		RegistryUtil.WriteToRegistry(Registry.LocalMachine, @"SOFTWARE\Galvira\OneWay\" + Password, "TrialStart", ToolsLib.PackDate(DateTime.Today.AddDays(-daysAgo)));
	}

	void SetPamela(string sName, string sValue)
	{
		RegistryUtil.WriteToRegistry(Registry.CurrentUser, @"Software\Pamela\Settings\1.0", sName, sValue);
	}

	[Fact]
	public void SettingsAreReadBackWithAndWithoutSection()
	{
		WebLib lib = NewLib();
		// The "" section and the Skype section keep separate Language values; a missing value or
		// section gives the default.
		lib.WriteRegValue("", "Language", "1");
		lib.WriteRegValue("Skype", "Language", "3");
		Assert.Equal("1", lib.ReadRegValue("", "Language", "2"));
		Assert.Equal("3", lib.ReadRegValue("Skype", "Language", "2"));
		Assert.Equal("x", lib.ReadRegValue("", "Missing", "x"));
		Assert.Equal("x", lib.ReadRegValue("Missing", "Language", "x"));
	}

	[Fact]
	public void LogMessageLandsInTheLogAndANewWebLibStartsANewLog()
	{
		WebLib lib = NewLib();
		lib.LogMessage("first");
		// LogStr's timestamp ends with a space, hence the space before the message.
		Assert.EndsWith(" first" + Environment.NewLine, File.ReadAllText(ToolsLib.LogFileName));
		new WebLib().LogMessage("second");
		Assert.DoesNotContain("first", File.ReadAllText(ToolsLib.LogFileName));
	}

	[Fact]
	public void InitSetsUpTheTrialAndFailsOnceItHasRunOut()
	{
		WebLib lib = Started();
		Assert.Equal(30, lib.TrialDaysLeft);
		SetTrialStart(31);
		// The trial now began 31 days ago, so 30 - 31 = -1 days are left and Init refuses.
		Assert.False(lib.Init(true, false));
		Assert.Equal("Trial period has expired.", lib.LastError);
	}

	[Fact]
	public void TrialIsNotRestartedNorPassedByAWrongNumberAndEndsOnItsLastDay()
	{
		NewLib();
		Assert.Equal(-2, OneWay.AppStatus(Password));
		OneWay.AppSetupTrial(Password, 30);
		SetTrialStart(10);
		// A second setup keeps the start moved 10 days back instead of restarting the trial.
		OneWay.AppSetupTrial(Password, 30);
		OneWay.AppRegister(Password, "mcePhoneAnn", "0123456789ABCDEF0123");
		// AppRegister rejects an empty number and a number that is not the name's code, so the
		// trial still counts: 30 - 10 = 20.
		OneWay.AppRegister(Password, "mcePhoneAnn", "");
		Assert.Equal(20, OneWay.AppStatus(Password));
		SetTrialStart(30);
		// After exactly 30 days, 0 days are left, which AppStatus treats as over.
		Assert.Equal(-1, OneWay.AppStatus(Password));
	}

	[Fact]
	public void SkypeNotificationsReachThePageEvents()
	{
		WebLib lib = Started();
		string seen = "";
		lib.evtOnCallStatusChanged += (callID, status) => seen += "call " + callID + " " + (SkypeCallProgress)status + ";";
		lib.evtOnCallHistoryChanged += () => seen += "history;";
		lib.evtOnUserStatusChanged += (user, status) => seen += "status " + ((User)user).Handle + " " + (SkypeOnlineStatus)status + ";";
		lib.evtOnUserChanged += (user, status) => seen += "buddy " + ((User)user).Handle + " " + (SkypeBuddyStatus)status + ";";
		lib.evtOnMuteChanged += (mute) => seen += "mute " + mute + ";";
		lib.evtOnVoiceMailStatusChanged += (voicemail, status) => seen += "voicemail " + ((VoiceMail)voicemail).ID + " " + (SkypeVoiceMailStatus)status + ";";
		lib.evtonError += (message) => seen += "error " + message + ";";
		// Four-word lines are keyed on their first and third words, so "CALL 12 STATUS INPROGRESS"
		// becomes CALL STATUS, call 12, prgInProgress. BUDDYSTATUS 3 is cast to budFriend, and the
		// ERROR line loses "ERROR 9 ".
		foreach(string notification in new string[] { "CALL 12 STATUS INPROGRESS", "CALLHISTORYCHANGED", "USER bob ONLINESTATUS AWAY",
			"USER bob BUDDYSTATUS 3", "MUTE ON", "VOICEMAIL 4 STATUS UNPLAYED", "ERROR 9 No such user" })
		{
			lib.SkypeObject.Receive(notification);
		}
		Assert.Equal("call 12 prgInProgress;history;status bob olsAway;buddy bob budFriend;mute True;voicemail 4 vmsUnplayed;error No such user;", seen);
		string log = File.ReadAllText(ToolsLib.LogFileName);
		// NAME mcePhone is the first command the stub's Connect sends; outgoing lines are expected
		// with OUT> and incoming ones with IN>.
		Assert.Contains("OUT> NAME mcePhone", log);
		Assert.Contains("IN> MUTE ON", log);
	}

	[Fact]
	public void SkypeFiguresFollowNotificationsAndSetMCEFocusMinimizesSkype()
	{
		WebLib lib = Started();
		foreach(string notification in new string[] { "USER bob ONLINESTATUS ONLINE", "USER eve ONLINESTATUS DND", "USER bob ONLINESTATUS OFFLINE",
			"PROFILE PSTN_BALANCE 1234", "PROFILE PSTN_BALANCE_CURRENCY EUR" })
		{
			lib.SkypeObject.Receive(notification);
		}
		// bob goes offline and leaves OnlineContacts, while eve stays in DND, leaving 1.
		Assert.Equal(1, lib.OnlineContactsCount);
		// The balance 1234 is expected as hundredths, 12.34, followed by the currency.
		Assert.Equal("12.34 EUR", lib.SkypeOutBalance);
		lib.SetMCEFocus();
		Assert.Contains("OUT> MINIMIZE", File.ReadAllText(ToolsLib.LogFileName));
	}

	[Fact]
	public void TranslationsComeFromTheDatabaseAndUnknownTextsAreAdded()
	{
		WebLib lib = Started();
		Sql("INSERT INTO resstrings (Language1, Language2) VALUES ('Anrufen', 'Call')");
		Assert.Equal("Hi $1", lib.getTranslation("Hi $1"));
		lib.WriteRegValue("", "Language", "1");
		// With Language 1, the row whose Language2 is Call gives its Language1 text.
		Assert.Equal("Anrufen", lib.getTranslation("Call"));
		Assert.Equal("Ann calls Bob", lib.getTranslation2("$1 calls $2", "Ann", "Bob"));
		lib.WriteRegValue("", "Language", "2");
		lib.WriteRegValue("", "Debug", "1");
		Assert.Equal("Hi Ann", lib.getTranslation1("Hi $1", "Ann"));
		// Counts the inserted row and the unknown texts expected to have been added with no
		// Language1, 3 in all.
		Assert.Equal(3L, Sql("SELECT COUNT(*) FROM resstrings WHERE Language1 IS NULL OR Language2 = 'Call'"));
		File.Delete(Dir + "web/langdata.mdb");
		Assert.False(lib.Init(true, false));
		// Without the file the OleDb stub's Open throws, and Init is expected to fail with this
		// prefix.
		Assert.StartsWith("Unable to open System Database", lib.LastError);
	}

	[Fact]
	public void UserImageIsJpgThenGifThenPngThenUnknown()
	{
		WebLib lib = Started();
		Assert.Null(lib.getUserImage("bob"));
		Directory.CreateDirectory(Dir + "web/images");
		File.WriteAllText(Dir + "web/images/unknown.gif", "");
		// The path comes back with backslashes on any platform.
		Assert.Equal(Dir + @"web\images\unknown.gif", lib.getUserImage("bob"));
		Directory.CreateDirectory(Dir + "userimages");
		// Each file added must win over those before it: png over unknown, gif over png, jpg over
		// gif.
		foreach(string ext in new string[] { "png", "gif", "jpg" })
		{
			File.WriteAllText(Dir + "userimages/bob." + ext, "");
			Assert.Equal(Dir + @"userimages\bob." + ext, lib.getUserImage("bob"));
		}
	}

	[Fact]
	public void CheckUpdateStoresOnlyTheLockFlagAndReportsANewVersion()
	{
		WebLib lib = Started();
		// The server reports 2.0, the installed version, so nothing new is found.
		Assert.True(lib.CheckUpdate(true));
		Assert.Equal("", lib.ReadRegValue("", "ActVersion", ""));
		Assert.Equal(ToolsLib.PackDate(DateTime.Now), lib.ReadRegValue("", "LastUpdateCheck", ""));
		lib.WriteRegValue("", "InstalledVersion", "1.9");
		Assert.True(lib.CheckUpdate(false));
		Assert.False(lib.CheckUpdate(true));
		// With 1.9 installed the server's 2.0 is newer, and the failing call names it in
		// LastError.
		Assert.Contains("2.0", lib.LastError);
	}

	[Fact]
	public void InitFailsOnANewVersionAndOnALockedKey()
	{
		WebLib lib = NewLib();
		lib.WriteRegValue("", "InstalledVersion", "1.9");
		Assert.False(lib.Init(true, false));
		Assert.Contains("2.0", lib.LastError);
		lib = NewLib();
		lib.WriteRegValue("", "RegNum", "12345");
		Assert.False(lib.Init(true, false));
		Assert.Equal("This license key has been locked", lib.LastError);
	}

	[Fact]
	public void PamelaCallListsOfBothVersions()
	{
		WebLib lib = Started();
		Assert.Equal(0, lib.InstalledPamelaVersion());
		for(int i = 0; i < 2; i++)
		{
			RegistryUtil.WriteToRegistry(Registry.CurrentUser, @"Software\Pamela\Settings\1.0\m_recordCallList\" + i, "m_id", "id" + i);
		}
		SetPamela("m_callRecordFolder", "/p/Recordings/");
		Assert.Equal(1, lib.InstalledPamelaVersion());
		PamCallCollection calls = lib.ReadPamCalls("recordCall");
		Assert.Equal(2, calls.Count);
		Assert.Equal("id1", calls[1].getValue("m_id"));

		// Sets the stub's CurrentUserHandle, which names the per-user folder the Pamela 2.x files
		// are read from.
		lib.SkypeObject.Receive("CURRENTUSERHANDLE ann");
		Directory.CreateDirectory(Dir + "config/Pamela/ann");
		File.WriteAllText(Dir + "config/Pamela/ann/recordings.xml", "<R><SUBITEM><UNICODE name='m_id' value='r0'/></SUBITEM></R>");
		File.WriteAllText(Dir + "config/Pamela/ann/calls.xml", "<C><SUBITEM><UNICODE name='m_id' value='c0'/></SUBITEM><SUBITEM><UNICODE name='m_id' value='c1'/></SUBITEM></C>");
		Assert.Equal(2, lib.InstalledPamelaVersion());
		// recordCall is read from recordings.xml and missedCall from calls.xml, one PamCall per
		// SUBITEM.
		Assert.Equal("r0", lib.ReadPamCalls("recordCall")[0].getValue("m_id"));
		calls = lib.ReadPamCalls("missedCall");
		Assert.Equal(2, calls.Count);
		Assert.Equal("c1", calls[1].getValue("m_id"));
	}

	[Fact]
	public void PamelaPathsOfBothVersions()
	{
		WebLib lib = Started();
		SetPamela("m_callRecordFolder", "/p1/Recordings/");
		SetPamela("m_voiceMessagePath", "/p1/Voice/");
		Assert.Equal("/p1/Recordings/", lib.getPamPath("recordCall"));
		// Pamcast is expected beside the record folder, reached by a Windows-style relative part.
		Assert.Equal(@"/p1/Recordings/..\Pamcast\", lib.getPamPath("pamcastCall"));
		Assert.Equal("/p1/Voice/", lib.getPamPath("missedCall"));
		Directory.CreateDirectory(Dir + "config/Pamela");
		File.WriteAllText(Dir + "config/Pamela/settings.xml", "<S><UNICODE name='m_callRecordFolder' value='/p2/Rec/'/></S>");
		// Once settings.xml exists, its values replace the registry's, so missedCall, absent
		// there, gives "".
		Assert.Equal(@"/p2/Rec/..\CustomRecord\", lib.getPamPath("customRecords"));
		Assert.Equal("", lib.getPamPath("missedCall"));
	}

	[Fact]
	public void SharedUserStartsSkypeWithTheStoredProfile()
	{
		WebLib lib = NewLib();
		// The script writes its first argument and three profile variables to skype.sh.out,
		// replacing what any earlier run wrote.
		File.WriteAllText(Dir + "skype.sh", "#!/bin/sh\necho \"$1 $APPDATA $USERPROFILE $ALLUSERSPROFILE\" > \"$0.out\"\n");
		System.Diagnostics.Process.Start("chmod", "+x " + Dir + "skype.sh").WaitForExit();
		foreach(string name in new string[] { "APPDATA", "USERPROFILE", "ALLUSERSPROFILE" })
		{
			Environment.SetEnvironmentVariable(name, "/stored/" + name);
		}
		Assert.True(lib.Init(true, false), lib.LastError);
		Environment.SetEnvironmentVariable("APPDATA", "/other");
		// APPDATA changed after the first Init, yet the output shows the first values, so a true
		// second argument is expected to start Skype with the stored profile.
		Assert.True(lib.Init(true, true), lib.LastError);
		Assert.Equal("/nosplash /stored/APPDATA /stored/USERPROFILE /stored/ALLUSERSPROFILE", File.ReadAllText(Dir + "skype.sh.out").Trim());
	}
}
