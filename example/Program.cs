// Does a host page's part: creates mcePhone.WebLib, prints its events and figures, and hands each line of
// standard input to the Skype stand-in as a notification from Skype. Usage: example.exe INSTALLED_VERSION
using System;
using CBSkypeLib;
using Galvira.Utils;
using Microsoft.Win32;

class Program
{
	static void Print(string name, params object[] args)
	{
		Console.WriteLine(name + " " + string.Join(" ", args));
	}

	static int Main(string[] args)
	{
		mcePhone.WebLib lib = new mcePhone.WebLib();
		// what the installers of Skype and mcePhone leave in the registry
		RegistryUtil.WriteToRegistry(Registry.CurrentUser, @"SOFTWARE\skype\phone", "SkypePath", "/usr/bin/skype");
		lib.WriteRegValue("", "InstallDir", Environment.CurrentDirectory + "/");
		lib.WriteRegValue("", "InstalledVersion", args[0]);

		lib.evtonError += (message) => Print("evtonError", message);
		lib.evtOnCallStatusChanged += (callID, status) => Print("evtOnCallStatusChanged", callID, (SkypeCallProgress)status);
		lib.evtOnCallHistoryChanged += () => Print("evtOnCallHistoryChanged");
		lib.evtOnUserStatusChanged += (user, status) => Print("evtOnUserStatusChanged", ((User)user).Handle, (SkypeOnlineStatus)status);
		lib.evtOnUserChanged += (user, status) => Print("evtOnUserChanged", ((User)user).Handle, (SkypeBuddyStatus)status);
		lib.evtOnMuteChanged += (mute) => Print("evtOnMuteChanged", mute);
		lib.evtOnVoiceMailStatusChanged += (voicemail, status) => Print("evtOnVoiceMailStatusChanged", ((VoiceMail)voicemail).ID, (SkypeVoiceMailStatus)status);
		lib.evtOnStatusMessage += (status) => Print("evtOnStatusMessage", status);
		lib.evtOnStatusPercent += (percent) => Print("evtOnStatusPercent", percent);

		bool ok = lib.Init(true, false);
		Print("Init", ok);
		if(!ok)
		{
			Print("LastError", lib.LastError);
			return 1;
		}
		Print("TrialDaysLeft", lib.TrialDaysLeft);
		Print("SkypeOutBalance", lib.SkypeOutBalance);
		Print("OnlineContactsCount", lib.OnlineContactsCount);
		Print("getTranslation", lib.getTranslation("Call"));
		string line;
		while((line = Console.ReadLine()) != null)
		{
			try
			{
				lib.SkypeObject.Receive(line);
			}
			catch(Exception x)
			{
				Print("not understood:", x.Message);
			}
		}
		return 0;
	}
}
