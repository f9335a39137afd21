// Stand-in for Microsoft Content Management Server 2002: the repository's items, each a view
// of one element of the repository file (see Repository.cs).
using System;
using System.Collections;
using System.Xml;

namespace Microsoft.ContentManagement.Publishing
{
	public enum PublishingMode
	{
		Published,
		Unpublished,
		Update
	}

	public enum PostingState
	{
		New,
		Saved,
		WaitingForEditorApproval,
		WaitingForModeratorApproval,
		Approved,
		Published,
		Expired
	}

	public class CmsAccessDeniedException : Exception
	{
		public CmsAccessDeniedException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public abstract class HierarchyItem
	{
		internal readonly XmlElement Element;

		internal HierarchyItem(XmlElement element)
		{
			Element = element;
		}

		public string Guid
		{
			get { return Repository.FormatGuid(Element.GetAttribute("guid")); }
		}

		public string Name
		{
			get { return Element.GetAttribute("name"); }
			set { Element.SetAttribute("name", value); }
		}

		public string DisplayName
		{
			get { return Element.HasAttribute("displayName") ? Element.GetAttribute("displayName") : Name; }
			set { Element.SetAttribute("displayName", value); }
		}

		public string Description
		{
			get { return Element.GetAttribute("description"); }
			set { Element.SetAttribute("description", value); }
		}

		public string Path
		{
			get
			{
				HierarchyItem parent = Parent;
				return (parent == null ? "" : parent.Path) + "/" + Name;
			}
		}

		public HierarchyItem Parent
		{
			get { return Repository.Wrap(ParentElement); }
		}

		internal virtual XmlElement ParentElement
		{
			get { return Element.ParentNode as XmlElement; }
		}

		internal ArrayList Children(string kind)
		{
			ArrayList list = new ArrayList();
			foreach (XmlNode child in Element.ChildNodes)
			{
				if (child.LocalName == kind)
				{
					list.Add(Repository.Wrap((XmlElement)child));
				}
			}
			return list;
		}
	}

	public abstract class ChannelItem : HierarchyItem
	{
		internal ChannelItem(XmlElement element) : base(element)
		{
		}

		public new Channel Parent
		{
			get { return base.Parent as Channel; }
		}

		public CustomPropertyCollection CustomProperties
		{
			get { return new CustomPropertyCollection(Element); }
		}

		public abstract string Url
		{
			get;
		}

		public string UrlModePublished
		{
			get { return Url; }
		}

		public string UrlModeUnpublished
		{
			get { return Url + "&NRMODE=Unpublished&WBCMODE=PresentationUnpublished"; }
		}

		public DateTime StartDate
		{
			get { return Date("startDate", DateTime.MinValue); }
		}

		internal DateTime Date(string name, DateTime missing)
		{
			string date = Element.GetAttribute(name);
			return date.Length == 0 ? missing : XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.Local);
		}
	}

	public class Channel : ChannelItem
	{
		internal Channel(XmlElement element) : base(element)
		{
		}

		public ChannelCollection Channels
		{
			get { return new ChannelCollection(Children("channel")); }
		}

		public PostingCollection Postings
		{
			// Every posting element is returned whatever the context's Mode, the posting's State
			// or its ExpiryDate. In Published mode, MCMS leaves out postings that are not
			// published or have expired.
			get { return new PostingCollection(Children("posting")); }
		}

		public bool IsHiddenModePublished
		{
			get { return Element.GetAttribute("hidden") == "true"; }
			set { Element.SetAttribute("hidden", value ? "true" : "false"); }
		}

		/// <summary>Whether the current user may create postings here.</summary>
		public bool CanCreatePostings
		{
			// Only the user's repository-wide author right is checked, not rights on this channel.
			// MCMS grants authoring per channel through rights groups.
			get { return User.Current != null && User.Current.CanAuthor; }
		}

		/// <summary>The channel's default posting's URL, else its path as a folder.</summary>
		public override string Url
		{
			get
			{
				PostingCollection postings = Postings;
				// The first posting in document order stands for the default posting. MCMS instead
				// chooses the posting named by the channel's DefaultPostingName.
				if (postings.Count > 0)
				{
					return postings[0].Url;
				}
				string path = Path;
				int second = path.IndexOf('/', 1);
				return (second < 0 ? "" : path.Substring(second)) + "/";
			}
		}

		/// <summary>The item at a path relative to this channel ("..", ".", names), or null.</summary>
		public ChannelItem GetByRelativePath(string path)
		{
			HierarchyItem item = this;
			foreach (string name in path.Split('/'))
			{
				if (item == null || name.Length == 0 || name == ".")
				{
					continue;
				}
				if (name == "..")
				{
					item = item.Parent;
					continue;
				}
				item = Repository.Wrap(Repository.FindChild(item.Element, name));
			}
			return item as ChannelItem;
		}

		public Channel CreateChannel()
		{
			return (Channel)Repository.Wrap(Repository.CreateItem(Element, "channel", "New Channel"));
		}
	}

	public class Posting : ChannelItem
	{
		/// <summary>The channel of a new posting that is not saved yet.</summary>
		internal Channel NewIn;

		internal Posting(XmlElement element) : base(element)
		{
		}

		/// <summary>A new, unsaved posting of the template in the channel.</summary>
		internal static Posting CreateNew(Channel channel, Template template)
		{
			XmlElement element = channel.Element.OwnerDocument.CreateElement("posting");
			element.SetAttribute("guid", System.Guid.NewGuid().ToString().ToUpper());
			element.SetAttribute("name", "New Posting");
			element.SetAttribute("template", template.Guid);
			element.SetAttribute("state", PostingState.New.ToString());
			Posting posting = new Posting(element);
			posting.NewIn = channel;
			return posting;
		}

		internal override XmlElement ParentElement
		{
			get { return NewIn != null ? NewIn.Element : base.ParentElement; }
		}

		/// <summary>The placeholders the template defines, with this posting's content.</summary>
		public PlaceholderCollection Placeholders
		{
			get
			{
				ArrayList list = new ArrayList();
				Template template = Template;
				XmlNodeList definitions = template == null ? Element.SelectNodes("placeholder") : template.Element.SelectNodes("placeholderDefinition");
				foreach (XmlElement definition in definitions)
				{
					string name = definition.GetAttribute("name");
					XmlElement content = (XmlElement)Element.SelectSingleNode("placeholder[@name='" + name + "']");
					if (content == null)
					{
						content = Element.OwnerDocument.CreateElement("placeholder");
						content.SetAttribute("name", name);
						Element.AppendChild(content);
					}
					list.Add(Placeholder.Wrap(content, definition.GetAttribute("type"), this));
				}
				return new PlaceholderCollection(list);
			}
		}

		/// <summary>Writes the posting into the repository file, a new one into its channel.</summary>
		internal void Save()
		{
			lock (Repository.Lock)
			{
				if (NewIn != null)
				{
					Element.SetAttribute("state", PostingState.Saved.ToString());
					NewIn.Element.AppendChild(Element);
					NewIn = null;
				}
			}
			Repository.Save();
		}

		internal void Approve()
		{
			// Approval moves the posting straight to Published whatever its State or StartDate,
			// without the WaitingForModeratorApproval or Approved steps of the MCMS workflow.
			Element.SetAttribute("state", PostingState.Published.ToString());
			Repository.Save();
		}

		public Template Template
		{
			get { return (Template)Repository.Wrap(Repository.FindByGuid(Element.GetAttribute("template"))); }
		}

		public DateTime ExpiryDate
		{
			get { return Date("expiryDate", DateTime.MaxValue); }
		}

		public DateTime RevisionDate
		{
			get { return Date("revisionDate", StartDate); }
		}

		public PostingState State
		{
			get
			{
				string state = Element.GetAttribute("state");
				return state.Length == 0 ? PostingState.Published : (PostingState)Enum.Parse(typeof(PostingState), state);
			}
		}

		public int SortOrdinal
		{
			get
			{
				string ordinal = Element.GetAttribute("sortOrdinal");
				return ordinal.Length == 0 ? 0 : int.Parse(ordinal);
			}
		}

		/// <summary>The template's page with the posting's GUID.</summary>
		public override string Url
		{
			get
			{
				Template template = Template;
				return (template == null ? "/" : template.SourceFile) + "?NRNODEGUID=" + System.Web.HttpUtility.UrlEncode(Guid);
			}
		}
	}

	public class TemplateGallery : HierarchyItem
	{
		internal TemplateGallery(XmlElement element) : base(element)
		{
		}

		public new TemplateGallery Parent
		{
			get { return base.Parent as TemplateGallery; }
		}

		public bool IsRoot
		{
			get { return Parent == null; }
		}

		public TemplateGalleryCollection TemplateGalleries
		{
			get { return new TemplateGalleryCollection(Children("templateGallery")); }
		}
	}

	public class TemplateGalleryCollection : ChannelItemCollection
	{
		internal TemplateGalleryCollection(ArrayList list) : base(list)
		{
		}
	}

	public class Template : HierarchyItem
	{
		internal Template(XmlElement element) : base(element)
		{
		}

		public new TemplateGallery Parent
		{
			get { return base.Parent as TemplateGallery; }
		}

		public string SourceFile
		{
			get { return Element.GetAttribute("sourceFile"); }
		}
	}

	public class ResourceGallery : HierarchyItem
	{
		internal ResourceGallery(XmlElement element) : base(element)
		{
		}

		public ResourceCollection Resources
		{
			get { return new ResourceCollection(Children("resource")); }
		}
	}

	public class ResourceCollection : IEnumerable
	{
		private readonly ArrayList list;

		internal ResourceCollection(ArrayList list)
		{
			this.list = list;
		}

		/// <summary>The resource of that name, or null.</summary>
		public Resource this[string name]
		{
			get
			{
				foreach (Resource resource in list)
				{
					if (string.Compare(resource.Name, name, true) == 0)
					{
						return resource;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class Resource : HierarchyItem
	{
		internal Resource(XmlElement element) : base(element)
		{
		}

		public string Url
		{
			get { return Element.GetAttribute("url"); }
		}
	}

	public class CustomProperty
	{
		private readonly XmlElement element;

		internal CustomProperty(XmlElement element)
		{
			this.element = element;
		}

		public string Name
		{
			get { return element.GetAttribute("name"); }
		}

		public string Value
		{
			get { return element.GetAttribute("value"); }
			set { element.SetAttribute("value", value); }
		}
	}

	public class CustomPropertyCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();

		internal CustomPropertyCollection(XmlElement owner)
		{
			foreach (XmlNode child in owner.ChildNodes)
			{
				if (child.LocalName == "customProperty")
				{
					list.Add(new CustomProperty((XmlElement)child));
				}
			}
		}

		/// <summary>The property of that name, or null.</summary>
		public CustomProperty this[string name]
		{
			get
			{
				foreach (CustomProperty property in list)
				{
					if (property.Name == name)
					{
						return property;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class ChannelItemCollection : IEnumerable
	{
		internal readonly ArrayList List;

		internal ChannelItemCollection(ArrayList list)
		{
			List = list;
		}

		public int Count
		{
			get { return List.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}

		/// <summary>A new collection with the items of both, each once.</summary>
		public ChannelItemCollection Union(ChannelItemCollection other)
		{
			ArrayList union = new ArrayList(List);
			foreach (object item in other.List)
			{
				if (!union.Contains(item))
				{
					union.Add(item);
				}
			}
			return new ChannelItemCollection(union);
		}

		public void SortByStartDate()
		{
			List.Sort(new StartDateComparer());
		}

		private class StartDateComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((ChannelItem)x).StartDate.CompareTo(((ChannelItem)y).StartDate);
			}
		}
	}

	public class ChannelCollection : ChannelItemCollection
	{
		internal ChannelCollection(ArrayList list) : base(list)
		{
		}

		public Channel this[int index]
		{
			get { return (Channel)List[index]; }
		}
	}

	public class PostingCollection : ChannelItemCollection
	{
		internal PostingCollection(ArrayList list) : base(list)
		{
		}

		public Posting this[int index]
		{
			get { return (Posting)List[index]; }
		}
	}
}
