/*
 * Maps each news posting operation onto one stored procedure of the same name, run through a new
 * DataUtil whose default command type is stored procedure. Set, Delete, Select and Unselect
 * methods hand a Hashtable of named parameters to UpdateData, which rethrows any failure to the
 * caller. Find methods call SelectData and return its XML text under a data root element. No state
 * is kept between calls, and each call reads the NewsDb connection setting through DbConnection.
 */
using System.Collections;
using dalbeDor.Generic.Utils;

namespace dalbeDor.CmsNews.NewsData
{
	/// <summary>
	/// Stores and retrieves promoted news postings through stored procedures
	/// </summary>
	internal class NewsData
	{
		internal NewsData()
		{
		}
		#region Properties
		/// <summary>
		/// Connection string of the news database from the configuration file
		/// </summary>
		private string DbConnection
		{
			get
			{
				// Looked up on every access rather than held in a field, so each data call reads
				// the setting again.
				return ConfigurationUtil.GetConfiguration("NewsDb");
			}
		}
		#endregion
		#region Methods
		#region Internal
		/// <summary>
		/// Dates travel as strings and UpdateData converts every value with ToString, so navtype 3
		/// is sent as "3"; a null date or GUID is sent as DBNull.
		/// </summary>
		internal void SetHomePosting(string guidPosting, int navtype, string dtStart, string dtEnd, string dtCreated)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			// Keys keep the @ prefix because DataUtil uses each key unchanged as the SqlParameter
			// name; the Hashtable's order does not matter since stored procedure parameters bind
			// by name.
			colParams["@guidPosting"]	= guidPosting;
			colParams["@navtype"]		= navtype;
			colParams["@dtStart"]		= dtStart;
			colParams["@dtEnd"]			= dtEnd;
			colParams["@dtCreated"]		= dtCreated;
			// Errors are logged by UpdateData and rethrown to the caller.
			objData.UpdateData(DbConnection, "SetHomePosting", colParams);
		}
		internal void SetSectionPosting(string guidPosting, string guidChannel, int navtype, string dtStart, string dtEnd, string dtCreated)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"]	= guidPosting;
			colParams["@guidChannel"]	= guidChannel;
			colParams["@navtype"]		= navtype;
			colParams["@dtStart"]		= dtStart;
			colParams["@dtEnd"]			= dtEnd;
			colParams["@dtCreated"]		= dtCreated;
			objData.UpdateData(DbConnection, "SetSectionPosting", colParams);
		}
		internal void DeleteHomePosting(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			objData.UpdateData(DbConnection, "DeleteHomePosting", colParams);
		}
		internal void DeleteSectionPosting(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			objData.UpdateData(DbConnection, "DeleteSectionPosting", colParams);
		}
		/// <summary>
		/// An empty parameter table runs the procedure with no arguments; a bad connection setting
		/// gives a NewsConfigException, and any other failure is passed on.
		/// </summary>
		internal string FindPresentationHomePostings()
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			// The string holds the procedure's XML result inside a single data element added by
			// SelectData.
			string strXml = objData.SelectData(DbConnection, "FindPresentationHomePostings", colParams);
			return strXml;
		}
		internal string FindPresentationSectionPostings(string guidChannel)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidChannel"] = guidChannel;
			string strXml = objData.SelectData(DbConnection, "FindPresentationSectionPostings", colParams);
			return strXml;
		}
		internal string FindAuthorHomePostings()
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			string strXml = objData.SelectData(DbConnection, "FindAuthorHomePostings", colParams);
			return strXml;
		}
		internal string FindAuthorSectionPostings(string guidChannel)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidChannel"] = guidChannel;
			string strXml = objData.SelectData(DbConnection, "FindAuthorSectionPostings", colParams);
			return strXml;
		}
		internal string FindHomeDetails(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			string strXml = objData.SelectData(DbConnection, "FindHomeDetails", colParams);
			return strXml;
		}
		internal string FindSectionDetails(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			string strXml = objData.SelectData(DbConnection, "FindSectionDetails", colParams);
			return strXml;
		}
		/// <summary>
		/// Runs through UpdateData, so any database error is rethrown to the caller.
		/// </summary>
		internal void SelectHomePage(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			objData.UpdateData(DbConnection, "SelectHomePage", colParams);
		}
		internal void SelectSectionPage(string guidPosting)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidPosting"] = guidPosting;
			objData.UpdateData(DbConnection, "SelectSectionPage", colParams);
		}
		/// <summary>
		/// Sends no parameters; the empty Hashtable gives the procedure an empty parameter list.
		/// </summary>
		internal void UnselectHomePages()
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			objData.UpdateData(DbConnection, "UnselectHomePages", colParams);
		}
		internal void UnselectSectionPages(string guidChannel)
		{
			DataUtil objData = new DataUtil();
			Hashtable colParams = new Hashtable();
			colParams["@guidChannel"] = guidChannel;
			objData.UpdateData(DbConnection, "UnselectSectionPages", colParams);
		}
		#endregion
		#endregion
	}
}
