/*
 * Reads PublishingTask elements from a configuration section into a table of named tasks. Each
 * task pairs a channel reference with a template reference, and either may be a GUID or a path.
 * The section handler builds the PublishingTask objects once from the XML. Their Channel and
 * Template properties resolve the stored strings against the current CMS context on every read,
 * trying a GUID lookup first and then a path lookup.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Xml;

using Microsoft.ContentManagement.Publishing;

using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	internal class PublishingTasksConfigurationHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		public object Create(object parent, object configContext, XmlNode section)
		{
			Hashtable retList = new Hashtable(3);
			// The // prefix selects PublishingTask elements anywhere in the section's document,
			// and each one needs name, channel and template attributes.
			foreach (XmlNode pubTask in section.SelectNodes("//PublishingTask"))
			{
				// The key is the name attribute node itself, not its text, so PublishingTaskAction
				// finds tasks by iterating the values and comparing Name.
				retList.Add(pubTask.Attributes.GetNamedItem("name"), new PublishingTask(
					pubTask.Attributes.GetNamedItem("name").InnerText,
					pubTask.Attributes.GetNamedItem("channel").InnerText,
					pubTask.Attributes.GetNamedItem("template").InnerText));
			}
			return retList;
		}

		#endregion
	}

	public class PublishingTask
	{
		private string _channelGuidOrPath;
		private string _templateGuidOrPath;
		private string _name;

		public PublishingTask(string name, string channel, string template)
		{
			this._channelGuidOrPath = channel;
			this._templateGuidOrPath = template;
			this._name = name;
		}

		public string Name
		{
			get
			{
				return this._name;
			}
		}

		public Channel Channel
		{
			get
			{								
				Channel c = null;
				try
				{					
					// A failed GUID lookup is swallowed so the path lookup below still runs, and
					// an item of another type becomes null through the as cast.
					c = CmsHttpContext.Current.Searches.GetByGuid(this._channelGuidOrPath) as Channel;
				}
				catch (Exception)
				{
				}
				if (c == null)
				{
					try
					{
						c = CmsHttpContext.Current.Searches.GetByPath(this._channelGuidOrPath) as Channel; 
					}
					catch (Exception)
					{
					}
				}
				// This is null when neither lookup finds a channel, and callers check for that
				// before using it.
				return c;
				
			}
		}

		public Template Template
		{
			get
			{
				Template t = null;
				try
				{
					t = CmsHttpContext.Current.Searches.GetByGuid(this._templateGuidOrPath) as Template;
				}
				catch (Exception)
				{
				}
				if (t == null)
				{
					try
					{
						t = CmsHttpContext.Current.Searches.GetByPath(this._templateGuidOrPath) as Template;
					}
					catch (Exception)
					{
					}
				}
				return t;
			}
		}
	}
}
