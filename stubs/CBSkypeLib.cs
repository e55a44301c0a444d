// Stand-in for CBSkypeLib, the library that drives the Skype client (a host program that can't be had here).
// Skype's side is Access.Receive: it takes Skype's notifications in the Skype API's text form.
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace CBSkypeLib
{
	public enum SkypeAPIAttachmentStatus { apiAttachUnknown = -1, apiAttachSuccess, apiAttachPendingAuthorization, apiAttachRefused, apiAttachNotAvailable, apiAttachAvailable }
	public enum SkypeConnectionStatus { conUnknown, conOffline, conConnecting, conPausing, conOnline }
	public enum SkypeCallProgress { prgUnknown, prgUnplaced, prgRouting, prgEarlyMedia, prgFailed, prgRinging, prgInProgress, prgOnHold, prgFinished, prgMissed, prgRefused, prgBusy, prgCancelled }
	public enum SkypeOnlineStatus { olsUnknown, olsOffline, olsOnline, olsAway, olsNA, olsDND, olsInvisible, olsSkypeOut, olsSkypeMe }
	public enum SkypeBuddyStatus { budNeverBeenFriend, budDeletedFriend, budPendingAuthorization, budFriend }
	public enum SkypeVoiceMailStatus { vmsUnknown, vmsNotDownloaded, vmsDownloading, vmsUnplayed, vmsBuffering, vmsPlaying, vmsPlayed, vmsBlank, vmsRecording, vmsRecorded, vmsUploading, vmsUploaded, vmsDeleting, vmsFailed }

	public class Call
	{
		public int CallID;
	}
	public class User
	{
		public string Handle;
	}
	public class VoiceMail
	{
		public int ID;
	}
	public class ChatMessage
	{
	}
	public class Message
	{
	}

	public class Conversion
	{
		public string SkypeCallProgressAsText(SkypeCallProgress status)
		{
			return AsText(status);
		}
		public string SkypeConnectionStatusAsText(SkypeConnectionStatus status)
		{
			return AsText(status);
		}
		public string SkypeAPIAttachmentStatusAsText(SkypeAPIAttachmentStatus status)
		{
			return AsText(status);
		}
		// prgEarlyMedia -> Early Media
		private static string AsText(Enum value)
		{
			return Regex.Replace(value.ToString().Substring(3), "\\B[A-Z]", " $0");
		}
	}

	public class Access
	{
		public delegate void APIStatusChangedHandler();
		public delegate void CallHistoryChangedHandler();
		public delegate void CallStatusChangedHandler(Call call, SkypeCallProgress status);
		public delegate void ErrorHandler(string message);
		public delegate void MuteChangedHandler(bool mute);
		public delegate void UserStatusChangedHandler(User user, SkypeOnlineStatus status);
		public delegate void UserChangedHandler(User user, SkypeBuddyStatus status);
		public delegate void DataFromSkypeHandler(string data);
		public delegate void SendDataToSkypeHandler(string data);
		public delegate void VoiceMailStatusChangedHandler(VoiceMail voicemail, SkypeVoiceMailStatus status);

		public event APIStatusChangedHandler OnAPIStatusChanged;
		public event CallHistoryChangedHandler OnCallHistoryChanged;
		public event CallStatusChangedHandler OnCallStatusChanged;
		public event ErrorHandler OnError;
		public event MuteChangedHandler OnMuteChanged;
		public event UserStatusChangedHandler OnUserStatusChanged;
		public event UserChangedHandler OnUserChanged;
		public event DataFromSkypeHandler OnDataFromSkype;
		public event SendDataToSkypeHandler OnSendDataToSkype;
		public event VoiceMailStatusChangedHandler OnVoiceMailStatusChanged;

		public SkypeAPIAttachmentStatus APIStatus = SkypeAPIAttachmentStatus.apiAttachUnknown;
		public SortedList OnlineContacts = new SortedList();
		public int SkypeOutBalance;
		public string SkypeOutCurrency = "";
		public string CurrentUserHandle = "";

		public void Connect()
		{
			Send("NAME mcePhone");
			Send("PROTOCOL 5");
			APIStatus = SkypeAPIAttachmentStatus.apiAttachSuccess;
			OnAPIStatusChanged?.Invoke();
		}
		public void MinimizeSkype()
		{
			Send("MINIMIZE");
		}
		private void Send(string command)
		{
			OnSendDataToSkype?.Invoke(command);
		}

		// One notification from Skype, e.g. "CALL 12 STATUS RINGING".
		public void Receive(string notification)
		{
			OnDataFromSkype?.Invoke(notification);
			string[] w = notification.Split(new char[] { ' ' }, 4);
			string last = w.Length > 1 ? w[w.Length - 1] : "";
			switch(w.Length == 4 && w[0] != "ERROR" ? w[0] + " " + w[2] : w[0])
			{
				case "CALL STATUS":
					OnCallStatusChanged?.Invoke(new Call { CallID = int.Parse(w[1]) }, Parse<SkypeCallProgress>("prg", last));
					break;
				case "CALLHISTORYCHANGED":
					OnCallHistoryChanged?.Invoke();
					break;
				case "USER ONLINESTATUS":
					User user = new User { Handle = w[1] };
					SkypeOnlineStatus status = Parse<SkypeOnlineStatus>("ols", last);
					OnlineContacts.Remove(user.Handle);
					if(status != SkypeOnlineStatus.olsOffline)
						OnlineContacts.Add(user.Handle, user);
					OnUserStatusChanged?.Invoke(user, status);
					break;
				case "USER BUDDYSTATUS":
					OnUserChanged?.Invoke(new User { Handle = w[1] }, (SkypeBuddyStatus)int.Parse(last));
					break;
				case "MUTE":
					OnMuteChanged?.Invoke(last == "ON");
					break;
				case "VOICEMAIL STATUS":
					OnVoiceMailStatusChanged?.Invoke(new VoiceMail { ID = int.Parse(w[1]) }, Parse<SkypeVoiceMailStatus>("vms", last));
					break;
				case "PROFILE":
					if(w[1] == "PSTN_BALANCE")
						SkypeOutBalance = int.Parse(w[2]);
					else if(w[1] == "PSTN_BALANCE_CURRENCY")
						SkypeOutCurrency = w[2];
					break;
				case "CURRENTUSERHANDLE":
					CurrentUserHandle = last;
					break;
				case "ERROR":
					OnError?.Invoke(Regex.Replace(notification, "^ERROR \\S+ ?", ""));
					break;
			}
		}
		// "INPROGRESS" -> prgInProgress; what Skype sends that the enum lacks is its first value.
		private static T Parse<T>(string prefix, string text)
		{
			try
			{
				return (T)Enum.Parse(typeof(T), prefix + text, true);
			}
			catch(ArgumentException)
			{
				return default(T);
			}
		}
	}
}
