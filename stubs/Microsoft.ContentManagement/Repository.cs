// Stand-in for Microsoft Content Management Server 2002: the content repository is one XML
// file, named by appSettings "CmsRepository" (relative to the application's base directory),
// loaded once per process, loaded again when another process has written it, and written back by
// CommitAll. Not a re-creation of MCMS.
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Microsoft.ContentManagement.Publishing
{
	internal sealed class Repository
	{
		private static XmlDocument document;
		private static string fileName;
		private static DateTime written;
		private static readonly Hashtable items = new Hashtable();
		internal static readonly object Lock = new object();

		internal static XmlDocument Document
		{
			get
			{
				lock (Lock)
				{
					if (document == null)
					{
						string setting = ConfigurationManager.AppSettings["CmsRepository"];
						if (setting == null || setting.Length == 0)
						{
							throw new ConfigurationErrorsException("appSettings CmsRepository names no repository file");
						}
						fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting);
					}
					if (document == null || File.GetLastWriteTimeUtc(fileName) != written)
					{
						XmlDocument loaded = new XmlDocument();
						loaded.Load(fileName);
						written = File.GetLastWriteTimeUtc(fileName);
						items.Clear();
						document = loaded;
					}
					return document;
				}
			}
		}

		internal static void Save()
		{
			lock (Lock)
			{
				if (document != null)
				{
					document.Save(fileName);
					written = File.GetLastWriteTimeUtc(fileName);
				}
			}
		}

		/// <summary>The one wrapper of a repository element, or null.</summary>
		internal static HierarchyItem Wrap(XmlElement element)
		{
			if (element == null)
			{
				return null;
			}
			lock (Lock)
			{
				HierarchyItem item = (HierarchyItem)items[element];
				if (item == null)
				{
					switch (element.LocalName)
					{
						case "channel": item = new Channel(element); break;
						case "posting": item = new Posting(element); break;
						case "template": item = new Template(element); break;
						case "templateGallery": item = new TemplateGallery(element); break;
						case "resource": item = new Resource(element); break;
						case "resourceGallery": item = new ResourceGallery(element); break;
						default: return null;
					}
					items[element] = item;
				}
				return item;
			}
		}

		internal static string FormatGuid(string guid)
		{
			return "{" + new Guid(guid).ToString().ToUpper() + "}";
		}

		internal static XmlElement FindByGuid(string guid)
		{
			Guid wanted;
			try
			{
				wanted = new Guid(guid.Trim());
			}
			catch (FormatException)
			{
				return null;
			}
			foreach (XmlElement element in Document.SelectNodes("//*[@guid]"))
			{
				if (new Guid(element.GetAttribute("guid")) == wanted)
				{
					return element;
				}
			}
			return null;
		}

		internal static XmlElement FindByPath(string path)
		{
			XmlElement current = Document.DocumentElement;
			foreach (string name in path.Split('/'))
			{
				if (name.Length == 0)
				{
					continue;
				}
				XmlElement next = FindChild(current, name);
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current == Document.DocumentElement ? null : current;
		}

		/// <summary>The item of that name (any case) directly under parent, or null.</summary>
		internal static XmlElement FindChild(XmlElement parent, string name)
		{
			foreach (XmlNode child in parent.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element != null && element.HasAttribute("guid") && string.Compare(element.GetAttribute("name"), name, true) == 0)
				{
					return element;
				}
			}
			return null;
		}

		internal static XmlElement CreateItem(XmlElement parent, string kind, string name)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(kind);
			element.SetAttribute("guid", Guid.NewGuid().ToString().ToUpper());
			element.SetAttribute("name", name);
			parent.AppendChild(element);
			return element;
		}

		internal static XmlElement FindUser(string logon)
		{
			foreach (XmlElement user in Document.SelectNodes("/repository/users/user"))
			{
				if (string.Compare(user.GetAttribute("logon"), logon, true) == 0)
				{
					return user;
				}
			}
			return null;
		}
	}
}
