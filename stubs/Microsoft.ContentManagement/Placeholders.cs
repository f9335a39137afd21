// Stand-in for Microsoft Content Management Server 2002: a posting's placeholders, each a
// <placeholder name="..."> element of the posting in the repository file, typed by the
// template's <placeholderDefinition name="..." type="Xml|Html|Image|Attachment">.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;

namespace Microsoft.ContentManagement.Publishing
{
	public abstract class Placeholder
	{
		internal readonly XmlElement Element;
		private readonly Posting posting;

		internal Placeholder(XmlElement element, Posting posting)
		{
			Element = element;
			this.posting = posting;
		}

		internal static Placeholder Wrap(XmlElement element, string type, Posting posting)
		{
			switch (type)
			{
				case "Html": return new HtmlPlaceholder(element, posting);
				case "Image": return new ImagePlaceholder(element, posting);
				case "Attachment": return new AttachmentPlaceholder(element, posting);
				default: return new XmlPlaceholder(element, posting);
			}
		}

		public string Name
		{
			get { return Element.GetAttribute("name"); }
		}

		public Posting Posting
		{
			get { return posting; }
		}

		public PlaceholderDatasource Datasource
		{
			get { return new PlaceholderDatasource(this); }
		}

		/// <summary>The stored content as text.</summary>
		internal virtual string RawContent
		{
			get { return Element.InnerText; }
		}
	}

	public class PlaceholderDatasource
	{
		private readonly Placeholder placeholder;

		internal PlaceholderDatasource(Placeholder placeholder)
		{
			this.placeholder = placeholder;
		}

		public string RawContent
		{
			get { return placeholder.RawContent; }
		}
	}

	public class PlaceholderCollection : IEnumerable
	{
		private readonly ArrayList list;

		internal PlaceholderCollection(ArrayList list)
		{
			this.list = list;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Placeholder this[int index]
		{
			get { return (Placeholder)list[index]; }
		}

		/// <summary>The placeholder of that name, or null.</summary>
		public Placeholder this[string name]
		{
			get
			{
				foreach (Placeholder placeholder in list)
				{
					if (string.Compare(placeholder.Name, name, true) == 0)
					{
						return placeholder;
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
}

namespace Microsoft.ContentManagement.Publishing.Extensions.Placeholders
{
	public class XmlPlaceholder : Placeholder
	{
		internal XmlPlaceholder(XmlElement element, Posting posting) : base(element, posting)
		{
		}

		public string XmlAsString
		{
			get { return Element.InnerText; }
			set { Element.InnerText = value; }
		}
	}

	public class HtmlPlaceholder : Placeholder
	{
		internal HtmlPlaceholder(XmlElement element, Posting posting) : base(element, posting)
		{
		}

		public string Html
		{
			get { return Element.InnerText; }
			set { Element.InnerText = value; }
		}

		/// <summary>The HTML without its tags.</summary>
		public string Text
		{
			get { return Regex.Replace(Html, "<[^>]*>", ""); }
		}
	}

	public class ImagePlaceholder : Placeholder
	{
		internal ImagePlaceholder(XmlElement element, Posting posting) : base(element, posting)
		{
		}

		public string Src
		{
			get { return Element.GetAttribute("src"); }
			set { Element.SetAttribute("src", value); }
		}

		public string Alt
		{
			get { return Element.GetAttribute("alt"); }
			set { Element.SetAttribute("alt", value); }
		}

		internal override string RawContent
		{
			get { return Src; }
		}
	}

	public class AttachmentPlaceholder : Placeholder
	{
		internal AttachmentPlaceholder(XmlElement element, Posting posting) : base(element, posting)
		{
		}

		public string Url
		{
			get { return Element.GetAttribute("url"); }
			set { Element.SetAttribute("url", value); }
		}

		internal override string RawContent
		{
			get { return Url; }
		}
	}

	/// <summary>Names the Xml placeholder definitions a control binds to.</summary>
	public class XmlPlaceholderDefinition
	{
	}
}
