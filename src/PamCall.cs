using System.Collections;
using System.Xml;
using Microsoft.Win32;

namespace mcePhone
{
	/// <summary>
	/// One item of a Pamela call list, with its values by name (m_id and the others)
	/// </summary>
	public class PamCall
	{
		public string sRegKey;
		public int Index;
		private Hashtable mValues = new Hashtable();

		/// <summary>Pamela 1.x: HKCU\Software\Pamela\Settings\1.0\m_[sRegKey]List\[index]</summary>
		public PamCall(string sRegKey, int index)
		{
			this.sRegKey = sRegKey;
			Index = index;
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Pamela\Settings\1.0\m_" + sRegKey + @"List\" + index.ToString()))
			{
				foreach(string name in key.GetValueNames())
				{
					mValues[name] = key.GetValue(name).ToString();
				}
			}
		}
		/// <summary>Pamela 2.x: a SUBITEM node whose children carry name and value attributes</summary>
		public PamCall(string sRegKey, int index, XmlNode itemNode)
		{
			this.sRegKey = sRegKey;
			Index = index;
			foreach(XmlNode node in itemNode.SelectNodes("*[@name]"))
			{
				mValues[node.Attributes["name"].Value] = node.Attributes["value"] == null ? "" : node.Attributes["value"].Value;
			}
		}
		public string getValue(string name)
		{
			return mValues.Contains(name) ? (string)mValues[name] : "";
		}
	}

	public class PamCallCollection : CollectionBase
	{
		public int Add(PamCall pamCall)
		{
			return List.Add(pamCall);
		}
		public PamCall this[int index]
		{
			get
			{
				return (PamCall)List[index];
			}
		}
	}
}
