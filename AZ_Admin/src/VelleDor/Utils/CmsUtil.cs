namespace VelleDor.Utils
{
	using System;
	using System.Management;
	using System.Configuration.Install;
	using System.Data;
	using System.Xml;
	using System.Xml.Xsl;
	using System.IO;
	using System.Collections;
	using System.Text;
	using System.Xml.XPath;
	using System.Data.SqlClient;
	using Microsoft.ContentManagement.Publishing;
	using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
	using Microsoft.ContentManagement.WebControls;
	using PlaceHolders = Microsoft.ContentManagement.Publishing.Extensions.Placeholders;

	/// <summary>
	/// Static helpers for CMS lookups. Most of them log the exception and return an empty string,
	/// -1, 0 or null instead of throwing, so callers must check for those values.
	/// </summary>
	internal class CmsUtil
	{
		public CmsUtil()
		{
		}

		/// <summary>
		/// True only while a posting is being created or re-edited; both presentation modes return
		/// false.
		/// </summary>
		public static bool IsInAuth()
		{
			WebAuthorContext wac = WebAuthorContext.Current;
			return (
				wac.Mode == WebAuthorContextMode.AuthoringNew ||
				wac.Mode == WebAuthorContextMode.AuthoringReedit
				);
		}


		/// <summary>
		/// Scans linearly and returns the first posting whose SortOrdinal matches, or null if none
		/// does. Setting the index to Count ends the loop early.
		/// </summary>
		public static Posting getByOrdinal(Channel cmsChannel, Int32 iOrdinal)
		{
			Posting oPosting = null;

			for (int posting=0; posting < cmsChannel.Postings.Count; posting++)
			{
				int thisOrdinal = cmsChannel.Postings[posting].SortOrdinal;
				if (thisOrdinal == iOrdinal)
				{
					oPosting = cmsChannel.Postings[posting];
					posting = cmsChannel.Postings.Count;
				}
			}
			return oPosting;
		}

		/// <summary>
		/// Defaults to ordinal 0 in the current request's channel, which throws if there is no CMS
		/// context.
		/// </summary>
		public static Posting getByOrdinal()
		{
			return getByOrdinal(CmsHttpContext.Current.Channel, 0);
		}
		public static Posting getByOrdinal(Channel cmsChannel)
		{
			return getByOrdinal(cmsChannel, 0);
		}
		public static Posting getByOrdinal(Int32 iOrdinal)
		{
			return getByOrdinal(CmsHttpContext.Current.Channel, iOrdinal);
		}


		/***********************************************************************
		 * CheckSearchDB
		 * 
		 **********************************************************************/
		public static bool CheckSearchDB()
		{
			bool blnSuccess = true;
			Searches cms = CmsHttpContext.Current.Searches;
			
			//******************************************************
			// Get all the Posting GUIDs from the SearchDB tables
			//******************************************************
			string strSQL = "SELECT spstID, spstGUID FROM tspstPost WHERE xxxxActive=1";
			
			DataUtil du = new DataUtil();

			System.Data.SqlClient.SqlConnection cn = new SqlConnection(du.ConnectionString);
			System.Data.SqlClient.SqlCommand cm = new SqlCommand();
			cm.Connection = cn;
			cm.CommandText = strSQL;
			cm.CommandType = System.Data.CommandType.Text;
			cn.Open();
			System.Data.SqlClient.SqlDataReader dr = cm.ExecuteReader();
			StringBuilder delSQL = new StringBuilder();
			// Each row whose posting is gone adds " OR spstID=<id>". Ids 5 and 9 give "WHERE
			// spstID=0 OR spstID=5 OR spstID=9".
			string	delType = " OR spstID=*I* ";
			
			try
			{
			while(dr.Read())
			{
				string strGUID = dr.GetString( dr.GetOrdinal("spstGUID") );
				int iID = dr.GetInt32( dr.GetOrdinal("spstID") );
				// check access to Posting here
				try
				{
					Posting delPosting = (Posting)cms.GetByGuid(strGUID);
					
					// A null result or a failed cast lands in the catch below, so deleted or
					// inaccessible postings count as stale as well.
					if (delPosting.State != PostingState.Published)
						delSQL.Append( delType.Replace("*I*", iID.ToString()) );
				}
				catch 
				{
					delSQL.Append( delType.Replace("*I*", iID.ToString()) );
				}
			}
			}
			finally
			{
			// The reader and connection are closed on every path, also when reading throws.
			dr.Close();
			dr = null;
			cn.Close();
			}
			
			
			//******************************************************
			// Go through the Search Database and check if the 
			// posting still exists in CMS.
			//******************************************************
			//Delete every entry that is no longer being used.
			if (delSQL.Length > 0)
			{
				//Initiate Deletion of redundant Posting entries in Search DB
				strSQL = "UPDATE tspstPost SET xxxxActive=0 WHERE spstID=0 ";
				strSQL += delSQL.ToString();
				
				cm.CommandText = strSQL;
				try
				{
					du.UpdateData(du.ConnectionString, strSQL, null);
				}
				catch
				{
					blnSuccess = false;
				}
			}
			
			return blnSuccess;
		}

		/// <summary>
		/// In presentation modes this returns "&lt;!--" or "--&gt;", so a caller can wrap a region
		/// in an HTML comment. In authoring modes it returns an empty string and the region shows.
		/// </summary>
		public static string checkSpot(bool vblnStart)
		{
			WebAuthorContext wac = WebAuthorContext.Current;
			string strSpan = "";
			if (wac.Mode == WebAuthorContextMode.PresentationPublished ||
				wac.Mode == WebAuthorContextMode.PresentationUnpublished)
			{
				strSpan = (vblnStart)?"<!--":"-->";
			}
			return strSpan;
		}

		
		public static void ChannelInfo(string guidChannel, XmlTextWriter xmlChannel)
		{
			try
			{
				// Wraps a bare GUID in braces before the lookup. An empty string throws on
				// Substring, and that exception is only logged.
				if (guidChannel.Substring(0, 1) != "{") {guidChannel = "{" + guidChannel + "}";}
				CmsHttpContext cms = CmsHttpContext.Current;
				Searches cmsSearch = cms.Searches;
				Microsoft.ContentManagement.Publishing.Channel channel = (Microsoft.ContentManagement.Publishing.Channel) cmsSearch.GetByGuid(guidChannel);
				// Writes nothing if the lookup fails. If it fails after the start element, the
				// element is left open in the caller's writer.
				xmlChannel.WriteStartElement("channel_info");
					xmlChannel.WriteElementString("guid", channel.Guid);
					xmlChannel.WriteElementString("name", channel.Name);
					xmlChannel.WriteElementString("path", channel.Path);
					xmlChannel.WriteElementString("url", channel.Url);
					xmlChannel.WriteElementString("displayname", channel.DisplayName);
				xmlChannel.WriteEndElement();
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
			}
		}


		public static string GetChannelParent(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@guidChannel"] = guidChannel;
				string strFunction="RetrieveChannelParent";
				string strXML = objData.SelectData(CmsConnectionString, strFunction, colParams);
				
				// Returns the parentguid attribute from the first data row of the stored procedure
				// result.
				string parentGuid = XmlUtil.FindElement(strXML, "/data/row/@parentguid");
				
				return parentGuid;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}


		/// <summary>
		/// Unlike GetPostingItem, this does not add braces, so the caller must pass the GUID in the
		/// form GetByGuid accepts.
		/// </summary>
		public static void GetPostingList(string guidChannel, XmlTextWriter xmlMsg)
		{
			try
			{
				Searches cmsSearch = CmsHttpContext.Current.Searches;
				Microsoft.ContentManagement.Publishing.Channel channel = (Microsoft.ContentManagement.Publishing.Channel) cmsSearch.GetByGuid(guidChannel);
				
				xmlMsg.WriteStartElement("posting_list");
				foreach(Posting post in channel.Postings)
				{
					// The element here is "displayName", while GetPostingItem writes
					// "displayname"; XML names are case-sensitive.
					xmlMsg.WriteStartElement("posting");
						xmlMsg.WriteElementString("name", post.Name);
						xmlMsg.WriteElementString("guid", post.Guid);
						xmlMsg.WriteElementString("displayName", post.DisplayName);
						xmlMsg.WriteElementString("path", post.Path);
						xmlMsg.WriteElementString("url", post.Url);
					xmlMsg.WriteEndElement();
				}
				xmlMsg.WriteEndElement();
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
			}
		}


		public static void GetPostingItem(string guidPosting, XmlTextWriter xmlMsg)
		{
			try
			{
				if (guidPosting.Substring(0, 1) != "{") {guidPosting = "{" + guidPosting + "}";}
				CmsHttpContext cms = CmsHttpContext.Current;
				Searches cmsSearch = cms.Searches;
				Posting post = (Posting) cmsSearch.GetByGuid(guidPosting);
				xmlMsg.WriteStartElement("posting");
				 xmlMsg.WriteElementString("name", post.Name);
				 xmlMsg.WriteElementString("guid", post.Guid);
				 xmlMsg.WriteElementString("displayname", post.DisplayName);
				 xmlMsg.WriteElementString("path", post.Path);
				 xmlMsg.WriteElementString("url", post.Url);
				xmlMsg.WriteEndElement();
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
			}
		}


		//===============================================================
		// general cms data retrieving functions
		//===============================================================
		public static string CmsConnectionString
		{
			get
			{
				try
				{
					string strConnection = ConfigurationUtil.GetConfiguration("cmsLogon");
					return strConnection;
				}
				catch (Exception err)
				{
					ExceptionUtil.LogException(err);
					return string.Empty;
				}
			}
		}

		public static int RetrieveUserId(string username)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@username"] = username;
				string strFunction="RetrieveUserId";
				int userId = objData.ExecuteFunction(CmsConnectionString, strFunction, colParams);
				
				return userId;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				// -1 signals a lookup failure; whatever ExecuteFunction returns for a user that is
				// not found passes through unchanged.
				return -1;
			}
		}

		public static string GetAllGroups()
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				
				string strFunction="RetrieveAllGroups";
				string strXML = objData.SelectData(CmsConnectionString, strFunction, colParams);
				
				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetAllUsers()
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				
				string strFunction="RetrieveAllUsers";
				string strXML = objData.SelectData(CmsConnectionString, strFunction, colParams);
				
				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetAllPostings()
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				
				string strFunction="RetrieveAllPostings";
				string strXML = objData.SelectData(CmsConnectionString, strFunction, colParams);
				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		//members are member of the group
		public static string GetMembers(string guidGroup)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@guidGroup"] = guidGroup;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveUserList", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		//members are member of the group
		public static int GetMembers(string guidGroup, Hashtable colMembers)
		{
			try
			{
				int rcc = 0;
				string strXML = GetMembers(guidGroup);
				
				//Find all users
				XmlNodeList colList = XmlUtil.GetList(strXML, "data/aeuser");
				rcc = colList.Count;
				foreach(XmlNode node in colList)
				{
					string userUpper = XmlUtil.FindElement(node.OuterXml, "aeuser/@usernameupper");
					colMembers[userUpper] = node.OuterXml;
				}
		
				return rcc;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return 0;
			}
		}

		public static string GetSubscribers(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveSubscribers", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetAuthors(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveAuthors", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetEditors(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveEditors", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetModerators(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveModerators", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetResourceManagers(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveResourceManagers", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetTemplateDesigners(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveTemplateDesigners", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetChannelManagers(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveChannelManagers", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetAdministrators(string guidChannel)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@channelguid"] = guidChannel;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveAdministrators", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetUser(int userid)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@userid"] = userid;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveUser", colParams);

				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetUserRole(int userid)
		{
			//Create a data layer object to call the database
			try
			{
				// Joins the role names with ", ". With no rows, Substring(0, -2) throws, so the
				// result is an empty string.
				string strRoles = "";
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@userid"] = userid;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveUserRole", colParams);
				
				XmlNodeList colUserRole = XmlUtil.GetList(strXML, "/data/row");

				foreach(XmlNode role in colUserRole)
				{
					strRoles += XmlUtil.FindElement(role.OuterXml, "row/@name") + ", ";
				}
				strRoles = strRoles.Substring(0, strRoles.Length-2);
				return strRoles;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static string GetGroupRole(string guid)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@guid"] = guid;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveGroupRole", colParams);
				
				return strXML;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return string.Empty;
			}
		}

		public static void GroupInfo(string guid, XmlTextWriter xmlGroup)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@nodeguid"] = guid;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveGroupInfo", colParams);
				// The stored procedure's XML is written unescaped into the caller's document, so
				// it must be well-formed.
				xmlGroup.WriteRaw(strXML);
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
			}
		}
		
		/// <summary>
		/// Keys are role GUIDs; a later row with the same roleguid overwrites the earlier one.
		/// </summary>
		public static void RetrieveGroupsByType(string guidChannel, string guidType, Hashtable colGroups)
		{
			//Create a data layer object to call the database
			try
			{
				DataUtil objData = new DataUtil();
				//collection to set parameters
				Hashtable colParams = new Hashtable();
				colParams.Clear();
				colParams["@guidChannel"] = guidChannel;
				colParams["@guidType"] = guidType;
				
				string strXML = objData.SelectData(CmsConnectionString, "RetrieveGroupsByType", colParams);

				XmlNodeList colList = XmlUtil.GetList(strXML, "data/row");
				
				foreach(XmlNode node in colList)
				{
					string roleGuid = XmlUtil.FindElement(node.OuterXml, "row/@roleguid");
					colGroups[roleGuid] = node.OuterXml;
				}
				
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
			}
		}
		//==============================================================
		
		
		//=============================================
		//code to retrieve all Sub channels under current
		//=============================================
		public static Hashtable GetSubChannels(string guidChannel)
		{
			Hashtable colChannels = new Hashtable();
			CmsHttpContext context = CmsHttpContext.Current;
			Microsoft.ContentManagement.Publishing.Channel currChannel = (Microsoft.ContentManagement.Publishing.Channel)context.Searches.GetByGuid(guidChannel);
			
			RecurseSubChannels(currChannel, ref colChannels);
			
			return colChannels;
		}
		
		/// <summary>
		/// Post-order traversal: children are added before their parent. Add throws on a duplicate
		/// GUID, and the result includes the starting channel itself.
		/// </summary>
		private static void RecurseSubChannels(Microsoft.ContentManagement.Publishing.Channel parentChannel, ref Hashtable colChannels)
		{
			if (parentChannel.Channels.Count > 0)
			{
				foreach(Microsoft.ContentManagement.Publishing.Channel childChannel in parentChannel.Channels)
				{
					RecurseSubChannels(childChannel, ref colChannels);
				}
			}
			colChannels.Add(parentChannel.Guid, parentChannel);
		}
		//=======================================================================
		
		
		


		//-------------------------------------------------------------------
		//retrieve news postings in the specified news control and channel
		//-------------------------------------------------------------------
		private static string GetRootChannel()
		{
			string configChannel = ConfigurationUtil.GetConfiguration("homeChannel");
			return configChannel;
		}

		private static string GetNewsControlName()
		{
			string controlName = ConfigurationUtil.GetConfiguration("newsControlName");
			return controlName;
		}

		/// <summary>
		/// Recursively go through the child channels and return all the postings
		/// </summary>
		/// <param name="channel" type="Microsoft.ContentManagement.Publishing.Channel">
		/// The channel object currently retrieved
		/// </param>
		/// <param name="postList" type="Microsoft.ContentManagement.Publishing.ChannelItemCollection">
		/// The postListing resulting from above
		/// </param>
		private static void RecurseChannel(Microsoft.ContentManagement.Publishing.Channel channel, ref ChannelItemCollection postList)
		{
			// An error goes on to the caller, which logs it and returns null.
			foreach(Microsoft.ContentManagement.Publishing.Channel child in channel.Channels)
			{
				RecurseChannel(child, ref postList);
			}
			
			//if the current channel has any postings, then put them into the postingList
			if (channel.Postings.Count > 0 )
				postList = postList.Union(channel.Postings);
		}
		
		/// <summary>
		/// Get all the news postings in the specified channel name.
		/// If ChannelName is blank, assume the channel as the 
		/// virual root channel
		/// </summary>
		/// <param name="channelName" type="string">
		/// Name of the channel to look for postings in
		/// </param>
		public static ChannelItemCollection GetNewsPostings(string channelName, int noDaysValid)
		{
			CmsHttpContext cms = CmsHttpContext.Current;
			
			try
			{			
				if (channelName == string.Empty)
				{
					channelName = GetRootChannel();
				}
			
				
				Microsoft.ContentManagement.Publishing.Channel channel = (Microsoft.ContentManagement.Publishing.Channel) cms.Searches.GetByPath(channelName);
				
				//recurse the subchannels to find the postings
				ChannelItemCollection postList = channel.Postings;
				RecurseChannel(channel, ref postList);
				
				postList.SortByStartDate();
				
				return postList;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				return null;
			}
		}
	}
}
