using System;
using System.Collections;
using System.Xml;
using VelleDor.Utils;
using Microsoft.ContentManagement.Publishing;

namespace VelleDor.Utilities
{
	/// <summary>
	/// Implements utilities to retrieve AZ services data from DB
	/// </summary>
	public class BeltaLin
	{

		/// <summary>
		/// Insert a service area into the database.
		/// </summary>
		/// <param name="serviceName"></param>
		/// <param name="displayName"></param>
		/// <param name="rootUrl"></param>
		public int InsertServiceArea(
			string serviceName, 
			string displayName, 
			string rootUrl)
		{
			// Returns the value from the InsertServiceArea call, or -1 when any step throws; the
			// exception is logged, not rethrown.
			int result;
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "InsertServiceArea";
				Hashtable parms = new Hashtable();
				parms["@serviceName"] = serviceName;
				parms["@displayName"] = displayName;
				// A null or empty root URL is stored as the all-zero GUID string so the parameter
				// is always set; UpdateServiceArea applies the same substitution.
				if (rootUrl == null || rootUrl == "")
				{
					rootUrl = "00000000-0000-0000-0000-000000000000";
				}
				parms["@rootUrl"] = rootUrl;
				result = data.ExecuteFunction(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Update a service area in the database
		/// </summary>
		public void UpdateServiceArea(
			int areaId,
			string serviceName, 
			string displayName, 
			string rootUrl)
		{
			// Failures are logged and passed on to the caller.
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "UpdateServiceArea";
				Hashtable parms = new Hashtable();
				parms["@areaId"] = areaId;
				parms["@serviceName"] = serviceName;
				parms["@displayName"] = displayName;
				if (rootUrl == null || rootUrl == "")
				{
					rootUrl = "00000000-0000-0000-0000-000000000000";
				}
				parms["@rootUrl"] = rootUrl;
				data.ExecuteFunction(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				throw;
			}
		}

		/// <summary>
		/// Delete a service area
		/// </summary>
		/// <param name="areaId"></param>
		public void DeleteServiceArea(int areaId)
		{
			// Failures are logged and passed on to the caller.
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "DeleteServiceArea";
				Hashtable parms = new Hashtable();
				parms["@areaId"] = areaId;
				data.ExecuteFunction(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				throw;
			}
		}

		/// <summary>
		/// Get all serviceareas from database
		/// </summary>
		public string GetServiceAreas()
		{
			// Unlike the other readers here, a failure is rethrown rather than logged, so callers
			// must handle the exception.
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "GetServiceAreas";
				string xmlresult = data.SelectData(data.ConnectionString, getDataSql, null);
				return xmlresult;
			}
			catch(Exception e) 
			{
				// Rethrowing with throw(e) resets the stack trace to this method.
				throw(e);
			}
		}

		/// <summary>
		/// Get a service item from the database
		/// </summary>
		/// <param name="areaId"></param>
		public void GetServiceItem(int areaId, ref string guidChannel, XmlTextWriter xmlMsg, bool bForm)
		{
			// The XML is written raw to xmlMsg before guidChannel is read, so a later failure
			// still leaves the XML in the writer and guidChannel unchanged.
			try
			{
				DataUtil data = new DataUtil();
				const string GetDataSql = "GetServiceItem";
				Hashtable parms = new Hashtable();
				parms["@areaId"] = areaId;
				string xmlresult = "";
				if (bForm)
				{
					xmlresult = data.SelectasForm(data.ConnectionString, GetDataSql, parms);
				}
				else
				{
					xmlresult = data.SelectData(data.ConnectionString, GetDataSql, parms);
				}
				xmlMsg.WriteRaw(xmlresult);
				// The rootUrl lookup uses the formdata path, which matches SelectasForm output; in
				// the non-form case this path may find nothing.
				guidChannel = XmlUtil.FindElement(xmlresult, "formdata/rootUrl");
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}

		/// <summary>
		/// Insert a new post
		/// </summary>
		public void InsertPost(
			int areaId,
			string postName,
			string postGuid,
			string displayName,
			string altText)
		{
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "InsertPost";
				Hashtable parms = new Hashtable();
				parms["@areaId"] = areaId;
				parms["@postName"] = postName;
				parms["@postGuid"] = postGuid;
				parms["@displayName"] = displayName;
				parms["@altText"] = altText;
				data.ExecuteFunction(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				throw;
			}
		}

		/// <summary>
		/// Update a post
		/// </summary>
		public void UpdatePost(int postId, int areaId, string postName, string postGuid, string displayName, string altName)
		{
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "UpdatePost";
				Hashtable parms = new Hashtable();
				parms["@postId"] = postId;
				parms["@areaId"] = areaId;
				parms["@postName"] = postName;
				parms["@postGuid"] = postGuid;
				parms["@displayName"] = displayName;
				parms["@altText"] = altName;
				// Update goes through UpdateData, whereas the area methods use ExecuteFunction;
				// altName is sent as @altText.
				data.UpdateData(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				throw;
			}
		}

		/// <summary>
		/// DeletePost
		/// </summary>
		public void DeletePost(int postId)
		{
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "DeletePost";
				Hashtable parms = new Hashtable();
				parms["@postId"] = postId;
				data.UpdateData(data.ConnectionString, getDataSql, parms);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				throw;
			}
		}

		/// <summary>
		/// Get all posts stored in DB
		/// </summary>
		public string GetPosts()
		{
			// Returns an empty string on failure, so callers cannot tell an error from no posts.
			try
			{
				DataUtil data = new DataUtil();
				const string getDataSql = "GetPosts";
				string xmlresult = data.SelectData(data.ConnectionString, getDataSql, null);
				return xmlresult;
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
				return string.Empty;
			}
		}

		/// <summary>
		/// Get a post item from the database
		/// </summary>
		public void GetPostItem(int postId, XmlTextWriter xmlMsg, bool bForm)
		{
			// Writes the post XML, then its service area XML, then the CMS posting XML into one
			// writer, in that order.
			try
			{
				string xmlresult = "";
				string sAreaId = "";
				string postGuid = "";
				DataUtil data = new DataUtil();
				const string GetDataSql = "GetPostItem";
				Hashtable parms = new Hashtable();
				parms["@postId"] = postId;
				// The form and plain result shapes differ, so areaId and postGuid are read with
				// element paths for the form and attribute paths otherwise.
				if (bForm)
				{
					xmlresult = data.SelectasForm(data.ConnectionString, GetDataSql, parms);
					sAreaId = XmlUtil.FindElement(xmlresult, "formdata/areaId");
					postGuid = XmlUtil.FindElement(xmlresult, "formdata/postGuid");
				}
				else
				{
					xmlresult = data.SelectData(data.ConnectionString, GetDataSql, parms);
					sAreaId = XmlUtil.FindElement(xmlresult, "data/Post/@areaId");
					postGuid = XmlUtil.FindElement(xmlresult, "data/Post/@postGuid");
				}
				xmlMsg.WriteRaw(xmlresult);
				// Convert.ToInt32 throws for an empty area id, which ends the method before
				// anything after the post XML is written.
				int iareaId = Convert.ToInt32(sAreaId);
				string tmp = "";
				// get servicearea
				GetServiceItem(iareaId, ref tmp, xmlMsg, false);
				// get post info
				CmsUtil.GetPostingItem(postGuid, xmlMsg);
			}
			catch(Exception e) 
			{
				ExceptionUtil.LogException(e);	
			}
		}
	}
}
