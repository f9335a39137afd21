// Stand-in for Microsoft Content Management Server 2002: a posting's placeholders, each a
// <placeholder name="..." type="..."> element of the posting in the repository file.
using System.Xml;

namespace Microsoft.ContentManagement.Publishing
{
	public abstract class Placeholder
	{
		internal readonly XmlElement Element;

		internal Placeholder(XmlElement element)
		{
			Element = element;
		}

		public string Name
		{
			get { return Element.GetAttribute("name"); }
		}
	}
}

namespace Microsoft.ContentManagement.Publishing.Extensions.Placeholders
{
	public class XmlPlaceholder : Placeholder
	{
		internal XmlPlaceholder(XmlElement element) : base(element)
		{
		}

		public string XmlAsString
		{
			get { return Element.InnerText; }
			set { Element.InnerText = value; }
		}
	}
}
