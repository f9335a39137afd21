/*
 * Static helpers for a content management site, used inside a CMS web request because they read
 * the request's CmsHttpContext or WebAuthorContext. Some find channels and postings through the
 * context's searches, then return them or write their fields into an XmlTextWriter the caller
 * supplies. Others call named stored procedures through DataUtil, passing a Hashtable of
 * parameters and the connection string from CmsConnectionString. Those return the raw result text
 * or fill a Hashtable the caller passes in. Most of them catch any exception, log it through
 * ExceptionUtil and return an empty string, -1, 0 or null. CheckSearchDB marks a table's rows
 * inactive when their posting is no longer published.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Text;

using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;

using dalbeDor.Generic.Utils;
using dalbeDor.Generic.CmsUtils;

namespace dalbeDor.Generic.CmsUtils
{
	internal class CmsUtil
	{
		internal CmsUtil()
		{
		}

		#region Generic CMS
		/// <summary>
		/// True only in the two authoring modes, new and re-edit; every presentation mode or other
		/// mode gives false.
		/// </summary>
		internal static bool IsInAuth()
		{
			var authMode = WebAuthorContext.Current.Mode;
			return (authMode == WebAuthorContextMode.AuthoringNew || 
				authMode == WebAuthorContextMode.AuthoringReedit);
		}

		/// <summary>
		/// Scans the postings in order for one whose SortOrdinal equals iOrdinal; it returns null
		/// when the channel has no postings or none matches.
		/// </summary>
		internal static Posting getByOrdinal(Channel cmsChannel, int iOrdinal)
		{
			Posting cmsPosting = null;

			for(int i=0; i < cmsChannel.Postings.Count; i++)
			{
				var sortOrdinalNumber = cmsChannel.Postings[i].SortOrdinal; 	
				if(sortOrdinalNumber == iOrdinal)
				{
					cmsPosting = cmsChannel.Postings[i];
					// Setting i to Count ends the loop at the first match, so a later posting with
					// the same ordinal is never returned.
					i = cmsChannel.Postings.Count;
				}
			}
			return cmsPosting;
		}

		/// <summary>
		/// The overloads without a channel use the current request's channel, and those without an
		/// ordinal look for ordinal 0.
		/// </summary>
		internal static Posting getByOrdinal()
		{
			// get the current context of CMS
			CmsHttpContext cmsContext = (CmsHttpContext) CmsHttpContext.Current;
			return getByOrdinal(cmsContext.Channel, 0);
		}

		internal static Posting getByOrdinal(Channel cmsChannel)
		{
			return getByOrdinal(cmsChannel, 0);
		}

		internal static Posting getByOrdinal(int iOrdinal)
		{
			// get the current context of CMS
			CmsHttpContext cmsContext = (CmsHttpContext) CmsHttpContext.Current;
			return getByOrdinal(cmsContext.Channel, iOrdinal);
		}
		#endregion

		/// <summary>
		/// Looks up the posting for each row marked active by its stored GUID. It collects the IDs
		/// of rows whose posting is not Published, or whose lookup throws, then deactivates them
		/// all with one update. It returns false only when that update throws; errors while opening
		/// or reading the table are not caught here and reach the caller.
		/// </summary>
		internal static bool CheckSearchDB()
		{
			bool blnEnd = true;
			CmsHttpContext cmsContext = (CmsHttpContext) CmsHttpContext.Current;
			Searches cmsSearches = cmsContext.Searches;

			string sSQL = "SELECT spstID, spstGUID FROM tspstPost WHERE xxxxActive=1";
			DataUtil objDU = new DataUtil();
			SqlConnection conn  = new SqlConnection (objDU.ConnectionString);
			SqlCommand scmd = new SqlCommand();
			scmd.Connection = conn;
			scmd.CommandText = sSQL;
			scmd.CommandType = System.Data.CommandType.Text;
			conn.Open();
			SqlDataReader sdrd = scmd.ExecuteReader(System.Data.CommandBehavior.Default);

			StringBuilder sbIDClause= new StringBuilder();
			// *I* is replaced by each row's numeric ID, so every row to deactivate adds one OR
			// term.
			string sWhereClause = " OR spstID=*I* ";

			try
			{
			while(sdrd.Read())
			{
				string sGUID = sdrd.GetString(sdrd.GetOrdinal("spstGUID"));
				int iID = sdrd.GetInt32(sdrd.GetOrdinal("spstID"));
				
				try
				{
					// The cast and the State read sit inside the inner try, so a failure for one
					// row goes to the catch below and the loop moves on to the next row.
					Posting objPost = (Posting) cmsSearches.GetByGuid(sGUID);
					if ( objPost.State != PostingState.Published )
					{
						sbIDClause.Append(sWhereClause.Replace("*I*",iID.ToString()));
					}
				}
				catch
				{
					// A failed lookup is handled like an unpublished posting, so that row is
					// deactivated too.
					sbIDClause.Append(sWhereClause.Replace("*I*",iID.ToString()));
				}
			}
			}
			finally
			{
			// The reader and connection are closed here because the update below opens its own
			// connection through the data helper, and also when reading throws.
			sdrd.Close();
			sdrd = null;
			conn.Close();
			}

			// No update runs when every active row maps to a published posting.
			if ( sbIDClause.Length > 0 )
			{
				// spstID=0 gives the OR chain a leading term: for IDs 5 and 9 the text becomes
				// "... WHERE spstID=0  OR spstID=5  OR spstID=9 ".
				sSQL = "UPDATE tspstPost SET xxxxActive=0 WHERE spstID=0 ";			
				sSQL += sbIDClause.ToString();
				scmd.CommandText = sSQL;
				try
				{
					objDU.UpdateData(objDU.ConnectionString, sSQL, null);
				}
				catch(Exception)
				{
					blnEnd = false;
				}
			}

			return blnEnd;
		}

		/// <summary>
		/// Returns "&lt;!--" for a start call and "--&gt;" for an end call, but only in the
		/// published and unpublished presentation modes; in any other mode it returns an empty
		/// string. Markup placed between a start and an end call is therefore wrapped in an HTML
		/// comment when presented, and shown as it is while authoring.
		/// </summary>
		internal static string checkSpot(bool vblnStart)
		{
			WebAuthorContext cmsContext = WebAuthorContext.Current;
			string strNewComment = "";

			if ( cmsContext.Mode == WebAuthorContextMode.PresentationPublished ||
				cmsContext.Mode == WebAuthorContextMode.PresentationUnpublished )
			{
				strNewComment = vblnStart ? "<!--" : "-->";
			}
			return strNewComment;
		}

		/// <summary>
		/// Writes one channel_info element with the channel's guid, name, path, url and display
		/// name. On any error it logs and writes nothing more, so a failure after the start tag
		/// leaves that element open in the writer.
		/// </summary>
		internal static void ChannelInfo(string guidChannel, XmlTextWriter xmlChannel)
		{
			try 
			{
				// A GUID without a leading brace is wrapped, so "abc" becomes "{abc}"; an empty
				// string makes Substring throw, and the catch logs it.
				if (guidChannel.Substring(0,1) != "{")
				{
					guidChannel = "{" + guidChannel + "}";
				}

				// Get the current CMS object.
				CmsHttpContext cmsContext = (CmsHttpContext) CmsHttpContext.Current;
				Searches cmsSearches = cmsContext.Searches;

				// Get the current channel
				Channel cmsChannel = (Channel) cmsSearches.GetByGuid(guidChannel);

				// Load Data in XML
				xmlChannel.WriteStartElement("channel_info");
				xmlChannel.WriteElementString("guid",cmsChannel.Guid);
				xmlChannel.WriteElementString("name",cmsChannel.Name);
				xmlChannel.WriteElementString("path",cmsChannel.Path);
				xmlChannel.WriteElementString("url",cmsChannel.Url);
				xmlChannel.WriteElementString("displayname",cmsChannel.DisplayName);
				xmlChannel.WriteEndElement();
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
			}
		}

		/// <summary>
		/// Runs RetrieveChannelParent with the channel GUID and returns what XmlUtil.FindElement
		/// reads from the parentguid attribute of data/row. It returns an empty string if anything
		/// throws.
		/// </summary>
		internal static string GetChannelParent(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@guidChannel"] = guidChannel;

				string strSQL = "RetrieveChannelParent";
				string strResults = objDU.SelectData(CmsConnectionString, strSQL, colArgs);
				string strReturn = XmlUtil.FindElement(strResults, "/data/row/@parentguid");
				return strReturn;
			}
			catch(Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// Writes a posting_list element with one posting child for each posting held directly by
		/// the channel; sub channels are not visited. The GUID goes to the search as given, without
		/// the brace wrapping done in ChannelInfo and GetPostingItem.
		/// </summary>
		internal static void GetPostingList(string guidChannel, XmlTextWriter xmlMsg)
		{
			try 
			{
				CmsContext cmsContext = (CmsContext)CmsHttpContext.Current;      
				Searches cmsSearches = (Searches)cmsContext.Searches;

				Channel cmsChannel = (Channel)cmsSearches.GetByGuid(guidChannel);

				xmlMsg.WriteStartElement("posting_list");
				foreach (Posting cmsPosting in cmsChannel.Postings) 
				{
					xmlMsg.WriteStartElement("posting");
					
					//All the properties the posting may have
					xmlMsg.WriteElementString("name",cmsPosting.Name);
					xmlMsg.WriteElementString("guid",cmsPosting.Guid);
					// This element is named displayName, but GetPostingItem and ChannelInfo write
					// displayname, so readers of each output must match its own spelling.
					xmlMsg.WriteElementString("displayName",cmsPosting.DisplayName);
					xmlMsg.WriteElementString("path",cmsPosting.Path);
					xmlMsg.WriteElementString("url",cmsPosting.Url);                    

					xmlMsg.WriteEndElement();
				}
				xmlMsg.WriteEndElement();
			} 
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
			}
		}
		/// <summary>
		/// Writes the same posting fields for a single posting, after wrapping a bare GUID in
		/// braces.
		/// </summary>
		internal static void GetPostingItem(string guidPosting, XmlTextWriter xmlMsg)
		{
			try 
			{
				if (guidPosting.Substring(0,1) != "{")
				{
					guidPosting = "{" + guidPosting + "}";
				}

				CmsContext cmsContext = (CmsContext)CmsHttpContext.Current;      
				Searches cmsSearches = (Searches)cmsContext.Searches;

				Posting cmsPosting = (Posting)cmsSearches.GetByGuid(guidPosting);	
				// Load Data in XML
				xmlMsg.WriteStartElement("posting");

				//All the properties the posting may have
				xmlMsg.WriteElementString("name",cmsPosting.Name);
				xmlMsg.WriteElementString("guid",cmsPosting.Guid);
				xmlMsg.WriteElementString("displayname",cmsPosting.DisplayName);
				xmlMsg.WriteElementString("path",cmsPosting.Path);
				xmlMsg.WriteElementString("url",cmsPosting.Url);                    

				xmlMsg.WriteEndElement();
			} 
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
			}                       
		}

		#region USER AND GROUP MANAGEMENT FUNCTIONS
		/// <summary>
		/// Read again on every access from the cmsLogon setting. GetConfiguration already returns
		/// null for a missing key other than NewsDb, so this catch only covers other failures.
		/// </summary>
		internal static string CmsConnectionString
		{
			get
			{
				try 
				{
					string strConns = ConfigurationUtil.GetConfiguration("cmsLogon");
					return strConns;
				}
				catch (Exception ex) 
				{
					ExceptionUtil.LogException(ex);
					return string.Empty;
				}
			}
		}

		#region Info
		internal static int RetrieveUserId(string username)
		{
			try
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@username"] = username;

				string strSQL = "RetrieveUserId";
				int intResults = objDU.ExecuteFunction(CmsConnectionString, strSQL, colArgs);

				return intResults;
			}
			catch(Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return -1;
			}
		}

		/// <summary>
		/// The methods below that return a string follow the same pattern. Each makes a new
		/// DataUtil, puts named parameters in a Hashtable and names one stored procedure. It
		/// returns the text from SelectData unchanged, or logs any exception and returns an empty
		/// string.
		/// </summary>
		internal static string GetAllGroups()
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();

				string strSQL = "RetrieveAllGroups";
				string strResults = objDU.SelectData(CmsConnectionString, strSQL, colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetAllUsers()
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();

				string strSQL = "RetrieveAllUsers";
				string strResults = objDU.SelectData(CmsConnectionString, strSQL, colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetAllPostings()
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();

				string strSQL = "RetrieveAllPostings";
				string strResults = objDU.SelectData(CmsConnectionString, strSQL, colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetMembers(string guidGroup)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@guidGroup"] = guidGroup;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveUserList", colArgs); 

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}
		/// <summary>
		/// Fills colMembers with the outer XML of each aeuser node, keyed by its usernameupper
		/// attribute. A repeated name overwrites the earlier entry, so the returned node count can
		/// exceed the number of keys added. On error it returns 0, and entries added before the
		/// failure stay in the table.
		/// </summary>
		internal static int GetMembers(string guidGroup, Hashtable colMembers)
		{

			try 
			{
				int intCount = 0;
				string strResults = GetMembers(guidGroup);

				XmlNodeList list = XmlUtil.GetList(strResults, "data/aeuser");
				intCount = list.Count;

				foreach (XmlNode objNode in list)
				{
					string strUserName = XmlUtil.FindElement(objNode.OuterXml, "aeuser/@usernameupper");
					colMembers[strUserName] = objNode.OuterXml;
				}

				return intCount;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return 0;
			}
		}

		internal static string GetSubscribers(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveSubscribers", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetAuthors(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveAuthors", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetEditors(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveEditors", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetModerators(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveModerators", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetResourceManagers(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveResourceManagers", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetTemplateDesigners(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveTemplateDesigners", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetChannelManagers(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveChannelManagers", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetAdministrators(string guidChannel)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@channelguid"] = guidChannel;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveAdministrators", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetUser(int userid)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@userid"] = userid;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveUser", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// Joins the name attribute of every data/row: rows named "Editor" and "Author" give
		/// "Editor, Author" once the trailing ", " is cut off.
		/// </summary>
		internal static string GetUserRole(int userid)
		{
			try 
			{
				string strReturn = "";

				// Raw SQL Connection
				DataUtil objDU = new DataUtil();
				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@userid"] = userid;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveUserRole", colArgs);

				XmlNodeList list = XmlUtil.GetList(strResults, "/data/row");
				foreach (XmlNode objNode in list)
				{
					strReturn = strReturn + XmlUtil.FindElement(objNode.OuterXml, "row/@name") + ", ";
				}

				// With no rows the string is empty, so Substring gets a length of -2 and throws;
				// the catch then logs it and returns an empty string.
				strReturn = strReturn.Substring(0,strReturn.Length - 2);

				return strReturn;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		internal static string GetGroupRole(string guid)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@guid"] = guid;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveGroupRole", colArgs);

				return strResults;
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// The result of RetrieveGroupInfo goes into the writer through WriteRaw, so it is inserted
		/// as markup without escaping; on error nothing is written.
		/// </summary>
		internal static void GroupInfo(string guid, XmlTextWriter xmlGroup)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@nodeguid"] = guid;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveGroupInfo", colArgs);
				xmlGroup.WriteRaw(strResults);
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
			}
		}

		/// <summary>
		/// Adds the outer XML of each row to colGroups, keyed by its roleguid attribute and
		/// overwriting any entry with the same key. If processing fails, rows already added stay
		/// and the rest are skipped.
		/// </summary>
		internal static void RetrieveGroupsByType(string guidChannel, string guidType, Hashtable colGroups)
		{
			try 
			{
				// Raw SQL Connection
				DataUtil objDU = new DataUtil();

				// Query
				Hashtable colArgs = new Hashtable();
				colArgs.Clear();
				colArgs["@guidChannel"] = guidChannel;
				colArgs["@guidType"] = guidType;

				string strResults = objDU.SelectData(CmsConnectionString, "RetrieveGroupsByType", colArgs);

				XmlNodeList list = XmlUtil.GetList(strResults, "data/row");
				foreach (XmlNode objNode in list)
				{
					// get Define Term Names
					string strGuid = XmlUtil.FindElement(objNode.OuterXml, "row/@roleguid");
					colGroups[strGuid] = objNode.OuterXml;
				}
			}
			catch (Exception ex) 
			{
				ExceptionUtil.LogException(ex);
			}
		}
		#endregion

		/// <summary>
		/// Returns the channel with this GUID and every channel below it, keyed by GUID. There is
		/// no try here, so lookup failures reach the caller.
		/// </summary>
		internal static Hashtable GetSubChannels(string guidChannel)
		{
			Hashtable colSubChannels = new Hashtable();
			// Get the current CMS object.

			Channel deflChannel= (Channel)CmsHttpContext.Current.Searches.GetByGuid(guidChannel);
			RecurseSubChannels(deflChannel,ref colSubChannels);
			return colSubChannels;
		}

		/// <summary>
		/// Recursion is depth-first and adds children before their parent, so the starting channel
		/// is added last. Hashtable.Add throws if a GUID is already present.
		/// </summary>
		private static void RecurseSubChannels(Channel parentChannel, ref Hashtable colChannels)
		{
			if (parentChannel.Channels.Count > 0)
			{
				foreach (Channel ch in parentChannel.Channels)
				{
					RecurseSubChannels(ch, ref colChannels);
				}
			}
			colChannels.Add(parentChannel.Guid,parentChannel);
		}

		/// <summary>
		/// Path of the channel that GetNewsPostings uses when it gets an empty channel name.
		/// </summary>
		private static string GetRootChannel()
		{
			string rootChannel = ConfigurationUtil.GetConfiguration("homeChannel");
			return rootChannel;
		}

		private static string GetNewsControlName()
		{
			string newsControlName = ConfigurationUtil.GetConfiguration("newsControlName");
			return newsControlName;
		}

		/// <summary>
		/// This function collects all the news postings using recursion.
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="postList"></param>
		private static void RecurseChannel(Channel channel,ref ChannelItemCollection postList )
		{
			// An error goes on to the caller, which logs it and returns null.
			foreach (Channel tmpchannel in channel.Channels)	
				RecurseChannel(tmpchannel, ref postList);

			// Union gives a new collection, which is assigned back through the ref parameter so
			// the caller's variable sees the postings of deeper channels; channels without
			// postings are skipped.
			if (channel.Postings.Count > 0)			
				postList = postList.Union(channel.Postings);
		}

		/// <summary>
		/// This function retrieves all the news postings in a sorted collection
		/// </summary>
		/// <returns>
		/// ChannelItemCollection
		/// </returns>
		internal static ChannelItemCollection GetNewsPostings(string channelName, int noDaysValid)
		{           

			// get the current CMS context
			CmsHttpContext cmsContext=CmsHttpContext.Current;
			try
			{
				// Only string.Empty falls back to the homeChannel setting; a null name goes on to
				// GetByPath as it is.
				if (channelName == string.Empty)
					channelName = GetRootChannel();

				ChannelItemCollection ChannelItemCollection; 
				// If this lookup yields null, reading Postings throws and the catch returns null.
				Channel channel = (Channel)cmsContext.Searches.GetByPath(channelName);
				string newsControlName= GetNewsControlName();
				// The collection starts with the channel's own postings, so only postings are
				// returned and sorted together; noDaysValid and the news control name are not used.
				ChannelItemCollection = channel.Postings;
				// collect the postings of all sub channels
				RecurseChannel(channel, ref ChannelItemCollection);
				// The sort works on the collection itself, since its result is not assigned.
				ChannelItemCollection.SortByStartDate();

				return ChannelItemCollection;
			}
			catch (Exception ex)
			{
				ExceptionUtil.LogException(ex);
				return null;
			}
		} 

		#endregion
	}
}
