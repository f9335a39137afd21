using Microsoft.ContentManagement.Publishing;
using System;
using System.Collections;
using System.Web;
using System.Xml;

namespace VelleDor.Utils
{
	/// <summary>
	/// form and channel helpers
	/// </summary>
	internal class FormUtil
	{
		public FormUtil()
		{
		}

		/// <summary>
		/// get form variables for current request
		/// </summary>
		/// <param name="httpRequest"></param>
		/// <param name="xmlForm"></param>
		public static void GetFormValues(HttpRequest httpRequest, XmlTextWriter xmlForm)
		{
			try
			{
				// open tag
				xmlForm.WriteStartElement("formdata");

				// build the dom
				foreach ( string fvName in httpRequest.Form.AllKeys  ) 
				{
					// Empty fields are left out, so the XSLT sees a missing element rather than an
					// empty one. A field name that is no XML name is written encoded.
					if (httpRequest.Form[fvName] != "")
						xmlForm.WriteElementString(XmlConvert.EncodeLocalName(fvName), httpRequest.Form[fvName]);
				}
                
				// close tag
				xmlForm.WriteEndElement();
			}
			catch (Exception e ) 
			{
				ExceptionUtil.LogException(e); 
			}
        
		}
        
		/// <summary>
		/// check all required fields are complete
		/// </summary>
		/// <param name="colCompulsory"></param>
		/// <param name="httpRequest"></param>
		/// <param name="xmlMsg"></param>
		/// <returns></returns>
		public static bool ValidateForm(Hashtable colCompulsory, HttpRequest httpRequest,  XmlTextWriter xmlMsg)
		{
			try
			{
				bool valid = true;
				string val;
				// formdata and message_list are written even when every field is filled. A missing
				// postName, for example, adds <postName>Please enter a name for the
				// post</postName>.
				GetFormValues(httpRequest, xmlMsg);
				xmlMsg.WriteStartElement("message_list");
                
				foreach (string compulsory in colCompulsory.Keys)
				{
					val = httpRequest.Form[compulsory];
					// Whitespace-only values count as filled.
					if (val == string.Empty || val == null)
					{
						string error = (string) colCompulsory[compulsory];
						xmlMsg.WriteElementString(compulsory, error);
						valid = false;
					}
				}
				xmlMsg.WriteEndElement();
				return valid;
			}
			catch (Exception e)
			{
				ExceptionUtil.LogException(e); 
				return false;
			}
		}

		/// <summary>
		/// get channels list
		/// </summary>
		/// <param name="startChannel"></param>
		/// <param name="xmlMsg"></param>
		/// <param name="cmsContext"></param>
		public static void GetChannelList(string startChannel, XmlTextWriter xmlMsg, CmsApplicationContext cmsContext)
		{
			Searches cmsSearches = cmsContext.Searches;
			// startChannel must resolve to a channel. Only its direct children are listed, not
			// deeper levels.
			Channel chnlLimit = (Channel) cmsSearches.GetByPath(startChannel);
			
			// open tag for channel list
			xmlMsg.WriteStartElement("channel_list");
			foreach (Channel curChannel in chnlLimit.Channels)
			{
				xmlMsg.WriteStartElement("channel");
				xmlMsg.WriteAttributeString("name", curChannel.Name);
				xmlMsg.WriteAttributeString("guid", curChannel.Guid);
				xmlMsg.WriteEndElement();
			}

			// close tag for channel list
			xmlMsg.WriteEndElement();
		}

		/// <summary>
		/// get the channel tree below a channel
		/// </summary>
		/// <param name="parentChannel"></param>
		/// <param name="xmlMsg"></param>
		/// <param name="cmsContext"></param>
		public static void GetChannels(string parentChannel, XmlTextWriter xmlMsg, CmsHttpContext cmsContext)
		{
			// Any error is logged and passed on, so no partly written channel_list is used.
			try
			{
				Channel currentChannel = (Channel) cmsContext.Searches.GetByPath(parentChannel);
				xmlMsg.WriteStartElement("channel_list");
				m_iLevel = 0;
				RecurseChannels(xmlMsg, currentChannel);
				xmlMsg.WriteEndElement();
			}
			catch (Exception e)
			{
				ExceptionUtil.LogException(e);
				throw;
			}
		}

	
		private static void RecurseChannels(XmlTextWriter xmlMsg, Channel curChannel) 
		{
			xmlMsg.WriteStartElement("channel");
			xmlMsg.WriteAttributeString("name", curChannel.Name);
			xmlMsg.WriteAttributeString("displayname", curChannel.DisplayName);
			xmlMsg.WriteAttributeString("guid", curChannel.Guid);
			// The root channel has no parent, so parentGuid is omitted for it.
			if (curChannel.Parent != null)
				xmlMsg.WriteAttributeString("parentGuid", (curChannel.Parent).Guid);
			// Depth below the starting channel: the start is 0, its children 1, and their children
			// 2.
			xmlMsg.WriteAttributeString("level",System.Convert.ToString(m_iLevel));
			xmlMsg.WriteAttributeString("path",curChannel.Path);
			
			foreach (Channel childChannel in curChannel.Channels) 
			{
				// The counter is raised before and lowered after each child, so it returns to its
				// starting value once that subtree is written.
				m_iLevel = m_iLevel + 1;
				RecurseChannels(xmlMsg, childChannel);
				m_iLevel = m_iLevel - 1;
			}
			xmlMsg.WriteEndElement();

		}

		/// <summary>
		/// Puts a file written in full in the place of another: moved there when there is none
		/// yet, else the other is replaced whole, so a reader never sees a partial file.
		/// </summary>
		public static void PutInPlace(string strTemp, string strFile)
		{
			try
			{
				System.IO.File.Move(strTemp, strFile);
			}
			catch (System.IO.IOException)
			{
				// the file is there already, perhaps only just
				System.IO.File.Replace(strTemp, strFile, null);
			}
		}

		// One counter for each thread, set to 0 at the start of each tree.
		[ThreadStatic]
		private static int m_iLevel = 0;
	}
}
