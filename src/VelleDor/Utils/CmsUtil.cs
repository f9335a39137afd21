using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;
using VelleDor.Utils;

namespace VelleDor.Utils
{
	/// <summary>
	/// Utility methods for working with the CMS.
	/// </summary>
	internal class CmsUtil
	{
		public CmsUtil()
		{
		}

		/*********************************
		 * Methods for CmsConnectionUtil
		 *********************************/
		public static bool IsInAuth()
		{
			// Get the current WebAuthorContext 
			WebAuthorContextMode mode = WebAuthorContext.Current.Mode;

			// Check Authoring Mode
			if (mode == WebAuthorContextMode.AuthoringNew || mode == WebAuthorContextMode.AuthoringReedit)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the posting based on the ordinal position of the posting within the channel.
		/// </summary>
		/// <param name="cmsChannel">channel to search in</param>
		/// <param name="iOrdinal">posting-ordinal</param>
		/// <returns>A posting, if the posting could not be found, the return value will be 'null'</returns>
		public static Posting getByOrdinal(Channel cmsChannel, int iOrdinal)
		{
			Posting cmsReturn = null;

			for(int i = 0; i < cmsChannel.Postings.Count; i++)
			{	
				int OP = cmsChannel.Postings[i].SortOrdinal;
				if(OP == iOrdinal)
				{
					cmsReturn = cmsChannel.Postings[i];
					// Setting the index to Count ends the loop after the first match.
					i = cmsChannel.Postings.Count;
				}
			}
			return cmsReturn;
		}
	
		/// <summary>
		/// Gets the first posting of the current channel.
		/// </summary>
		/// <returns>A posting, if the posting could not be found, the return value will be 'null'</returns>
		public static Posting getByOrdinal()
		{
			return getByOrdinal(CmsHttpContext.Current.Channel, 0);
		}

		/// <summary>
		/// Gets the posting based on the ordinal position of the posting within the channel.
		/// </summary>
		/// <param name="cmsChannel">channel to search in</param>
		/// <returns>A posting, if the posting could not be found, the return value will be 'null'</returns>
		public static Posting getByOrdinal(Channel cmsChannel)
		{
			return getByOrdinal(cmsChannel, 0);
		}

		/// <summary>
		/// Gets the posting based on the ordinal position of the posting within the channel.
		/// </summary>
		/// <param name="iOrdinal">posting-ordinal</param>
		/// <returns>A posting, if the posting could not be found, the return value will be 'null'</returns>
		public static Posting getByOrdinal(int iOrdinal)
		{
			return getByOrdinal(CmsHttpContext.Current.Channel, iOrdinal);
		}
	
		/// <summary>
		/// Marks active post records inactive when their CMS posting is missing or not published.
		/// Returns false only if that update fails; errors from the read phase are thrown to the
		/// caller.
		/// </summary>
		public static bool CheckSearchDB()
		{
			bool bFlag = true;
			Searches cmsSearch = CmsHttpContext.Current.Searches;
	
			// select all active posts
			string strSql = "SELECT spstID, spstGUID FROM tspstPost WHERE xxxxActive=1";
			DataUtil data = new DataUtil();
			SqlConnection myConnection = new SqlConnection(data.ConnectionString);
			SqlCommand myCommand = new SqlCommand();

			myCommand.Connection = myConnection;
			myCommand.CommandText = strSql;
			myCommand.CommandType = CommandType.Text;

			myConnection.Open();
			SqlDataReader myReader = myCommand.ExecuteReader();
			StringBuilder strBuilder = new StringBuilder();
			// Each stale record adds one OR clause; the *I* marker is replaced by the record's
			// integer id.
			string strNodeSql = " OR spstID=*I* ";

			try
			{
			while(myReader.Read())
			{
				string strGuid = myReader.GetString(myReader.GetOrdinal("spstGUID"));
				int iguid = myReader.GetInt32(myReader.GetOrdinal("spstID"));
				try
				{
					// A GUID that is not found, or is not a Posting, throws and is treated the
					// same as an unpublished posting.
					Posting cmsPosting = (Posting)cmsSearch.GetByGuid(strGuid);
					if(cmsPosting.State != PostingState.Published)
					{
						// posting is not published, add to update list
						strBuilder.Append(strNodeSql.Replace("*I*", iguid.ToString()));
					}
				}
				catch
				{
					// posting could not be found in CMS, add to update list
					strBuilder.Append(strNodeSql.Replace("*I*", iguid.ToString()));
				}
			}
			}
			finally
			{
			// The reader and connection must be closed before the update runs, which opens its own
			// connection through DataUtil, and also when reading throws.
			myReader.Close();
			myReader = null;
			myConnection.Close();
			}

			if(strBuilder.Length > 0)
			{
				// records are no longer live in the CMS, update table
				strSql = "UPDATE tspstPost SET xxxxActive=0 WHERE spstID=0 ";
				strSql += strBuilder.ToString(); // add updates

				// Only the UpdateData call below executes this SQL; myCommand is not run again.
				myCommand.CommandText = strSql; 
				try
				{	
					data.UpdateData(data.ConnectionString, strSql, null); // update..
				}
				catch(Exception)
				{
					// The error message is not logged here; only the false return reports the
					// failure.
					bFlag = false;
				}
			}
			return bFlag;
		}

		/// <summary>
		/// Returns an HTML comment opener (vblnStart true) or closer in published and unpublished
		/// presentation modes, and an empty string in every other mode.
		/// </summary>
		public static string checkSpot(bool vblnStart)
		{
			// Get the current WebAuthorContext 
			WebAuthorContext authorContext = WebAuthorContext.Current;
			string sSpot = "";
			if(authorContext.Mode == WebAuthorContextMode.PresentationPublished || authorContext.Mode == WebAuthorContextMode.PresentationUnpublished)
			{
				sSpot = vblnStart ? "<!--" : "-->";
			}
			return sSpot;
		}

		/// <summary>
		/// Get the information pertaining to a channel and send back in an XML document.
		/// </summary>
		/// <param name="guidChannel"></param>
		/// <param name="xmlChannel"></param>
		public static void ChannelInfo(string guidChannel, XmlTextWriter xmlChannel)
		{
			try
			{
				// add '{}' to the guid if required
				if (guidChannel.Substring(0, 1) != "{")
				{
					guidChannel = "{" + guidChannel + "}";
				}
				CmsHttpContext cmsHttpContext = CmsHttpContext.Current;
				Searches searches = cmsHttpContext.Searches;
				// A GUID that does not resolve gives null, and the NullReferenceException that
				// follows is logged. The opening channel_info element may already be written at
				// that point.
				Channel channel = (Channel)searches.GetByGuid(guidChannel);
				// send channel info back in xml
				xmlChannel.WriteStartElement("channel_info");
				xmlChannel.WriteElementString("guid", channel.Guid);
				xmlChannel.WriteElementString("name", channel.Name);
				xmlChannel.WriteElementString("path", channel.Path);
				xmlChannel.WriteElementString("url", channel.Url);
				xmlChannel.WriteElementString("displayname", channel.DisplayName);
				xmlChannel.WriteEndElement();
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}

		/// <summary>
		/// Get the parent channel of a given channel guid.
		/// </summary>
		/// <param name="guidChannel"></param>
		/// <returns></returns>
		public static string GetChannelParent(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@guidChannel"] = guidChannel;
				string GetDataSql = "RetrieveChannelParent";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				// Returns an empty string when the query fails or finds no row.
				string parentguid = XmlUtil.FindElement(xmlresult, "/data/row/@parentguid");	
				return parentguid;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get the postings explicitly belonging to a given channel.
		/// </summary>
		/// <param name="guidChannel"></param>
		/// <param name="xmlMsg"></param>
		public static void GetPostingList(string guidChannel, XmlTextWriter xmlMsg)
		{
			try
			{
				CmsContext cmsContext = CmsHttpContext.Current;
				Searches cmsSearches = cmsContext.Searches; 
				// Unlike ChannelInfo and GetPostingItem, this GUID is not wrapped in braces, so
				// the caller must pass it in the form Searches expects.
				Channel channel = (Channel)cmsSearches.GetByGuid(guidChannel);
				xmlMsg.WriteStartElement("posting_list");
				foreach(Posting posting in channel.Postings)
				{
					xmlMsg.WriteStartElement("posting");
					xmlMsg.WriteElementString("name", posting.Name);
					xmlMsg.WriteElementString("guid", posting.Guid);
					xmlMsg.WriteElementString("displayName", posting.DisplayName);
					xmlMsg.WriteElementString("path", posting.Path);
					xmlMsg.WriteElementString("url", posting.Url);
					xmlMsg.WriteEndElement();
				}
				xmlMsg.WriteEndElement();
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}

		/// <summary>
		/// Get posting item.
		/// </summary>
		/// <param name="guidPosting"></param>
		/// <param name="xmlMsg"></param>
		public static void GetPostingItem(string guidPosting, XmlTextWriter xmlMsg)
		{
			try
			{
				// add '{}' to the guid if required
				if (guidPosting.Substring(0, 1) != "{")
				{
					guidPosting = "{" + guidPosting + "}";
				}
				CmsContext cmsContext = CmsHttpContext.Current;
				Searches cmsSearches = cmsContext.Searches;
				Posting posting = (Posting)cmsSearches.GetByGuid(guidPosting);
				xmlMsg.WriteStartElement("posting");
				xmlMsg.WriteElementString("name", posting.Name);
				xmlMsg.WriteElementString("guid", posting.Guid);
				xmlMsg.WriteElementString("displayname", posting.DisplayName);
				xmlMsg.WriteElementString("path", posting.Path);
				xmlMsg.WriteElementString("url", posting.Url);
				xmlMsg.WriteEndElement();
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}
	
		/// <summary>
		/// Gets the connectionstring to the CMS database
		/// </summary>
		public static string CmsConnectionString
		{
			get
			{
				try
				{
					string connectionString = 
						ConfigurationUtil.GetConfiguration("cmsLogon");
					return connectionString;
				}
				catch(Exception ex)
				{
					ExceptionUtil.LogException(ex);	
					return string.Empty;
				}
			}
		}

		// CMS Channel RBAC methods...

		/// <summary>
		/// Retrieve a user's id based on user's name.
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public static int RetrieveUserId(string username)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@username"] = username;
				string GetDataSql = "RetrieveUserId";
				int xmlresult = data.ExecuteFunction(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				// -1 signals failure here; a value the RetrieveUserId procedure itself returns is
				// passed through unchanged.
				return -1;
			}
		}

		/// <summary>
		/// Get all CMS groups.
		/// </summary>
		/// <returns></returns>
		public static string GetAllGroups()
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				string GetDataSql = "RetrieveAllGroups";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get all CMS users.
		/// </summary>
		/// <returns></returns>
		public static string GetAllUsers()
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				string GetDataSql = "RetrieveAllUsers";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get all CMS postings.
		/// </summary>
		/// <returns></returns>
		public static string GetAllPostings()
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				string GetDataSql = "RetrieveAllPostings";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Retrieve the members of a group based on guid.
		/// </summary>
		/// <param name="guidGroup"></param>
		/// <returns></returns>
		public static string GetMembers(
			string guidGroup)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@guidGroup"] = guidGroup;
				string xmlresult = data.SelectData(
					CmsConnectionString,
					"RetrieveUserList", parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get all members for a group.
		/// </summary>
		/// <param name="guidGroup"></param>
		/// <returns></returns>
		public static int GetMembers(
			string guidGroup,
			Hashtable colMembers)
		{
			// Fills colMembers keyed by the upper-cased username, and returns the node count.
			// Duplicate keys overwrite earlier entries, so the count can exceed the number of
			// entries added.
			try
			{
				int count = 0;
				string xmlresult = GetMembers(guidGroup);	
				XmlNodeList nodeList = XmlUtil.GetList(xmlresult, "data/aeuser");
				count = nodeList.Count;
				foreach(XmlNode node in nodeList)
				{
					string key = XmlUtil.FindElement(node.OuterXml, "aeuser/@usernameupper");
					colMembers[key] = node.OuterXml;
				}
				return count;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return 0;
			}
		}

		/// <summary>
		/// Get subscribers for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetSubscribers(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveSubscribers";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get authors for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetAuthors(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveAuthors";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get editors for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetEditors(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveEditors";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get moderators for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetModerators(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveModerators";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get resource managers for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetResourceManagers(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveResourceManagers";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get template designers for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetTemplateDesigners(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveTemplateDesigners";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get channel managers for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetChannelManagers(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveChannelManagers";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get administrators for a channel.
		/// </summary>
		/// <returns></returns>
		public static string GetAdministrators(string guidChannel)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@channelguid"] = guidChannel;
				string GetDataSql = "RetrieveAdministrators";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get a user.
		/// </summary>
		/// <returns></returns>
		public static string GetUser(int userid)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@userid"] = userid;
				string GetDataSql = "RetrieveUser";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Get a user's roles as a comma-seperate list.
		/// </summary>
		/// <param name="userid"></param>
		/// <returns></returns>
		public static string GetUserRole(int userid)
		{
			try
			{
				string list = "";
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@userid"] = userid;
				string GetDataSql = "RetrieveUserRole";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				XmlNodeList nodeList = XmlUtil.GetList(xmlresult, "/data/row");
				foreach(XmlNode node in nodeList)
				{
					// Each role name is followed by ", "; the trailing pair is cut below. For
					// roles A and B this gives "A, B", and no roles give "".
					list = list + XmlUtil.FindElement(node.OuterXml, "row/@name") + ", ";
				}
				if (list.Length >= 2)
				{
					list = list.Substring(0, list.Length - 2);
				}
				return list;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get the role designated for a group on a guid.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public static string GetGroupRole(
			string guid)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@guid"] = guid;
				string GetDataSql = "RetrieveGroupRole";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get all group information on a GUID.
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="xmlGroup"></param>
		public static void GroupInfo(
			string guid,
			XmlTextWriter xmlGroup)
		{
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@nodeguid"] = guid;
				string GetDataSql = "RetrieveGroupInfo";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				xmlGroup.WriteRaw(xmlresult);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}

		/// <summary>
		/// Get group guids by role type.
		/// E.g.
		/// 4312b316-ae13-44ef-8d50-01395a001120  Administrators
		/// 3acc23cf-e4d7-4bbf-a158-e06f9852f763  Authors
		/// c0aaab05-652f-4468-916a-26d3ba6f62fb  Channel Managers
		/// c7d4f894-6b60-44f2-9e57-d244efc4fa23  Editors
		/// 0f6d52fd-63ef-43c9-a092-e2398a970ab4  Employees 
		/// b1a37985-ef29-481f-9a55-af42734b7f69  Moderators
		/// 13a2fe04-feb9-476b-be8c-19c803a36302  Reader
		/// e8da8bd5-5630-40e0-980e-8432a4e1fd1a  Resource Manager
		/// 7a1fa43b-df63-4417-8196-14fc877f367e  Subscriber
		/// b28ace92-2bb6-44b7-94d7-e0ce21cbc8e3  Template Designer
		/// </summary>
		/// <param name="guidChannel"></param>
		/// <param name="guidType"></param>
		/// <param name="colGroups"></param>
		public static void RetrieveGroupsByType(
			string guidChannel,
			string guidType,
			Hashtable colGroups)
		{
			// Adds one entry per row keyed by roleguid into the caller's table, overwriting any
			// earlier entry with the same key. Results merge with whatever the table already
			// holds.
			try
			{
				DataUtil data = new DataUtil();
				Hashtable parms = new Hashtable();
				parms.Clear();
				parms["@guidChannel"] = guidChannel;
				parms["@guidType"] = guidType;
				string GetDataSql = "RetrieveGroupsByType";
				string xmlresult = data.SelectData(
					CmsConnectionString,
					GetDataSql, 
					parms);	
				XmlNodeList nodeList = XmlUtil.GetList(xmlresult, "data/row");
				foreach(XmlNode node in nodeList)
				{
					string key = XmlUtil.FindElement(node.OuterXml, "row/@roleguid");
					colGroups[key] = node.OuterXml;
				}
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}

		/// <summary>
		/// Get subchannels of a channel.
		/// </summary>
		/// <param name="guidChannel"></param>
		/// <returns></returns>
		public static Hashtable GetSubChannels(string guidChannel)
		{
			Hashtable channels = new Hashtable();
			CmsContext cmsContext = CmsHttpContext.Current;
			Searches cmsSearches = cmsContext.Searches; 
			// Braces are not added here; a GUID that does not resolve makes the recursion throw,
			// and that exception is not caught.
			Channel channel = (Channel)cmsSearches.GetByGuid(guidChannel);
			RecurseSubChannels(channel, ref channels);
			return channels;
		}

		
		/// <summary>
		/// Recurse sub-channels by calling RecurseSubChannels individually with the subchannel as the parameter
		/// channel.
		/// </summary>
		/// <param name="parentChannel"></param>
		/// <param name="colChannels"></param>
		private static void RecurseSubChannels(Channel parentChannel, ref Hashtable colChannels)
		{
			// Children are visited before their parent is added, so the table holds the whole
			// subtree including the start channel. Hashtable.Add throws if a GUID appears twice.
			if (parentChannel.Channels.Count > 0)
			{
				foreach (Channel channel in parentChannel.Channels)
				{
					RecurseSubChannels(channel, ref colChannels);
				}
			}
			colChannels.Add(
				parentChannel.Guid,
				parentChannel);
		}

		/*********************************
		 * News postings extractor
		 *********************************/
		
		/// <summary>
		/// Get the root channel for news items from configuration file
		/// </summary>
		/// <returns></returns>
		private static string GetRootChannel()
		{
			return ConfigurationUtil.GetConfiguration("homeChannel");
		}

		/// <summary>
		/// Get the name of the News Control from configuration file
		/// </summary>
		/// <returns></returns>
		private static string GetNewsControlName()
		{
			return ConfigurationUtil.GetConfiguration("newsControlName");
		}

		/// <summary>
		/// Recursive method visiting channels to pickup news list
		/// </summary>
		private static void RecurseChannel(
			Channel channel,
			ref ChannelItemCollection postList)
		{
			// An error goes on to the caller, which logs it and returns null.
			foreach(Channel cmsChannel in channel.Channels)
			{
				RecurseChannel(cmsChannel, ref postList);
			}
			if (channel.Postings.Count > 0)
			{		
				// Union returns a new collection, which is why postList is passed by ref and
				// reassigned.
				postList = postList.Union(channel.Postings);
			}
		}

		/// <summary>
		/// Pickup all news postings in a channel recursively
		/// </summary>
		/// <param name="channelName">Path to the root node in the site that contains the news items</param>
		/// <param name="noDaysValid">Number of days to include in the gathering process</param>
		/// <returns></returns>
		public static ChannelItemCollection GetNewsPostings(string channelName, int noDaysValid)
		{
			CmsHttpContext context = CmsHttpContext.Current;
			try
			{
				// Only an empty string falls back to the homeChannel setting; a null channelName
				// is passed straight to GetByPath.
				if(channelName == string.Empty)
				{
					channelName = GetRootChannel();
				}
				Channel channel = (Channel)context.Searches.GetByPath(channelName);
				// The result is discarded, so the newsControlName setting does not affect the
				// output.
				GetNewsControlName();
				// Seeding with the root's postings means the result holds postings only, with the
				// postings from every level added in once.
				ChannelItemCollection postCol = channel.Postings;
				RecurseChannel(channel, ref postCol);
				postCol.SortByStartDate();
				return postCol;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				// Returns null on any failure, including a path that does not resolve to a
				// channel.
				return null;
			}
		}
	}
}
