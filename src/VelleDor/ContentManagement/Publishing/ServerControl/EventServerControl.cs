/*
 * Renders a table of events stored in a SQL Server database, combined with details of the matching
 * content postings, after first checking a product license. OnInit validates the license and
 * caches the result in static fields, so it is revalidated at most once per calendar day per
 * application domain. When DefaultControls is true, CreateChildControls builds the table. It sets
 * the public filter fields to a window from now to one month ahead, calls GetEventList to run the
 * stored procedure and resolve each event's posting, and adds one row per event. Render writes
 * only the child controls, so no outer tag is emitted.
 */
namespace VelleDor.ContentManagement.Publishing.ServerControl
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data;
	using System.Data.SqlClient;
	using System.Configuration;
	using Microsoft.ContentManagement.Publishing;
	using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
	using braveno.ComponentModel.LicenseProvider;
	using VelleDor.ContentManagement.Publishing;
	
	//--------------------------------------------------------------------------
	/// <summary>
	/// A server control that extends the functionality of a EventPlaceholderControl placeholder by enhancing how events
	/// are stored and displayed.
	/// This control should usually be placed on a Channel Rendering file (ascx) to populate a list of events.
	/// </summary>               
	//--------------------------------------------------------------------------
	[
		DefaultProperty("Text"),
		LicenseProvider(typeof(braveno.ComponentModel.LicenseProvider.PlusPackLicenseProvider)),
		ToolboxData("<{0}:EventServerControl runat=server></{0}:EventServerControl>")
	]
	public class EventServerControl : System.Web.UI.WebControls.WebControl
	{
		#region private variables
		/// <summary>
		/// Shared by every instance in the application domain; null until the first validation, and
		/// replaced afterwards only when lastDate shows a new day.
		/// </summary>
		private static PlusPackLicense license = null;
		private string text = "MSIB Event List Server Control";
		/// <summary>
		/// Read by CreateChildControls; when false no child controls are built and the control
		/// renders nothing.
		/// </summary>
		private bool bDefaultControls = true;
		#endregion

		#region public variables
		/// <summary>
		/// Filter criteria read by GetEventList; a null string or a default-constructed DateTime
		/// means the matching stored procedure parameter is not sent. CreateDefaultControls
		/// overwrites all five before its query.
		/// </summary>
		public String m_EventTitle = null;
		public DateTime m_EventStartDate = new DateTime();
		public DateTime m_EventEndDate = new DateTime();
		public String m_EventLocation = null;
		public String m_EventCategory = null;
		#endregion

		#region general public properties ------------------------------------------------------

		[Category("Appearance"),
		DefaultValue("MSIB Event List Server Control")]
		public string Text
		{
			get
			{
				return text;
			}

			set
			{
				text = value;
			}
		}

		[Category("MSIB Plus Pack - Events"),
		Description("This property allows to select the default controls when this Event server control is implemented."),
		DefaultValue("true")]
		public bool DefaultControls
		{
			get
			{
				return bDefaultControls;
			}

			set
			{
				bDefaultControls = value;
			}
		}
		#endregion
		#region private variables
		/// <summary>
		/// Day of the last LicenseManager.Validate call, compared with DateTime.Today to force one
		/// revalidation per day; shared across instances like license.
		/// </summary>
		private static DateTime lastDate;
		#endregion

		
		#region license validation stuff
		/// <summary>
		/// The license is checked before base initialization, so an exception from ValidateLicense
		/// stops the control from initializing; sealed so derived controls cannot override this
		/// step.
		/// </summary>
		protected sealed override void OnInit(EventArgs e)
		{
			ValidateLicense();
			base.OnInit (e);
		}
		//-------------------------------------------------------------------------------------------
        private void ValidateLicense()
        {
            try
            {
				// True on the first call in the application domain or the first call of a new day;
				// it also limits the trial warning to the call that revalidated.
				bool bRevalidate=false;
					
				if (license == null)
					bRevalidate = true;
				
				else if (lastDate != DateTime.Today)
					bRevalidate = true;
						
				if (bRevalidate)
				{
					// LicenseManager.Validate asks the provider named in the class attribute for a
					// license and throws LicenseException when none is granted; the cast expects
					// that provider's license type.
					license =
						(PlusPackLicense)LicenseManager.Validate(typeof(EventServerControl),this);
					lastDate = DateTime.Today;
				}

                switch (license.Validity)
                {
					// A full license ends the check here, before the throw at the end of the
					// method.
					case MSIBLicenseValidator.LicenseState.Full:
						return;

					case MSIBLicenseValidator.LicenseState.Trial:
						if (bRevalidate)
						{
							// Days left count today as well, e.g. an expiry date six days after
							// today gives a span of 6 days and nDaysRemaining of 7, which is
							// inside the warning range.
							TimeSpan ts = license.ExpiryDate.Date.Subtract(lastDate);
							int nDaysRemaining = ts.Days+1;
							if (nDaysRemaining <= 7)
								throw new Exception(
									String.Format("Warning: Your trial license of MSIB Plus Pack " +
												"will run out in {0} days. This component will function " +
												"normally for the remainder of today."
												, nDaysRemaining));
						}

						return;

					case MSIBLicenseValidator.LicenseState.Suite:
					case MSIBLicenseValidator.LicenseState.Product:
						//Do nothing
						break;

					case MSIBLicenseValidator.LicenseState.TrialExpired:
						throw new Exception(
							"Your trial MSIB Plus Pack trial license has expired. To continue using this " +
							"component please purchase the relevant license(s)."
							);
                }
            }
            catch
            {
				//do nothing
            }
            throw new Exception(
					"You need a valid MSIB Plus Pack license. Please purchase the relevant license(s)."
					);
        }
		//-------------------------------------------------------------------------------------------
		#endregion
	
		#region Designer stuff - don't delete!
		//-------------------------------------------------------------------------------------------

		//-------  Returns a DataSet conatining a list of all valid Event postings
		public DataSet GetEventList()
		{
			String connectionString = ConfigurationSettings.AppSettings["msibEventDB"];
			DataSet ds = new DataSet();
			// Column order matters: CreateDefaultControls reads rows by ItemArray position, so
			// Title is 0, StartDateTime 1, EndDateTime 2, Category 3, Location 4, Description 5,
			// PostingID 6 and CMS_URL 7.
			DataTable dTable = ds.Tables.Add("Events");
			DataColumn dColTitle = dTable.Columns.Add("Title",System.Type.GetType("System.String"));
			DataColumn dColStartDateTime = dTable.Columns.Add("StartDateTime",System.Type.GetType("System.DateTime"));
			DataColumn dColEndDateTime = dTable.Columns.Add("EndDateTime",System.Type.GetType("System.DateTime"));
			DataColumn dColCategory = dTable.Columns.Add("Category",System.Type.GetType("System.String"));
			DataColumn dColLocation = dTable.Columns.Add("Location",System.Type.GetType("System.String"));
			DataColumn dColDescription = dTable.Columns.Add("Description",System.Type.GetType("System.String"));
			DataColumn dColPostingID = dTable.Columns.Add("PostingID",System.Type.GetType("System.String"));
			DataColumn dColCMSURL = dTable.Columns.Add("CMS_URL",System.Type.GetType("System.String"));
			DataColumn dColCMSPageName = dTable.Columns.Add("CMS_PageName",System.Type.GetType("System.String"));
			DataColumn dColCMSPageDisplayName = dTable.Columns.Add("CMS_PageDisplayName",System.Type.GetType("System.String"));
			DataColumn dColCMSStartDate = dTable.Columns.Add("CMS_StartDate",System.Type.GetType("System.DateTime"));
			DataColumn dColCMSExpiryDate = dTable.Columns.Add("CMS_ExpiryDate",System.Type.GetType("System.DateTime"));
			DataColumn dColCMSRevisionDate = dTable.Columns.Add("CMS_RevisionDate",System.Type.GetType("System.DateTime"));
			
			// Created outside the try so the finally block can close it whether the query succeeds
			// or fails.
			SqlConnection dbConnection = new SqlConnection();
			dbConnection.ConnectionString = connectionString;
			try
			{
				SqlCommand dbCommand = new SqlCommand();
				dbCommand.CommandText = "sp_ListEvents";
				dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
				dbCommand.Connection = dbConnection;

				//Setup parameters
				if (m_EventTitle != null)
				{
					// Each filter becomes a parameter only when set, so the stored procedure
					// receives just the criteria supplied; string filters are sent as
					// NVarChar(100).
					SqlParameter sqlEventTitle = new SqlParameter("@EventTitle",System.Data.SqlDbType.NVarChar,100);
					sqlEventTitle.Value = m_EventTitle;
					dbCommand.Parameters.Add(sqlEventTitle);
				}

				// A new DateTime equals DateTime.MinValue, which serves as the no-filter marker
				// for both dates.
				DateTime nullDate = new DateTime();
				if (m_EventStartDate != nullDate)
				{
					SqlParameter sqlEventStartDate = new SqlParameter("@StartDT",System.Data.SqlDbType.DateTime);
					sqlEventStartDate.Value = m_EventStartDate;
					dbCommand.Parameters.Add(sqlEventStartDate);
				}

				if (m_EventEndDate != nullDate)
				{
					SqlParameter sqlEventEndDate = new SqlParameter("@EndDT",System.Data.SqlDbType.DateTime);
					sqlEventEndDate.Value = m_EventEndDate;
					dbCommand.Parameters.Add(sqlEventEndDate);
				}

				if (m_EventLocation != null)
				{
					SqlParameter sqlEventLocation = new SqlParameter("@Location",System.Data.SqlDbType.NVarChar,100);
					sqlEventLocation.Value = m_EventLocation;
					dbCommand.Parameters.Add(sqlEventLocation);
				}

				if (m_EventCategory != null)
				{
					SqlParameter sqlEventCategory = new SqlParameter("@Category",System.Data.SqlDbType.NVarChar,100);
					sqlEventCategory.Value = m_EventCategory;
					dbCommand.Parameters.Add(sqlEventCategory);
				}

				//Open Database connection and get DataReader for all valid event records
				dbConnection.Open();
				SqlDataReader dbReader = dbCommand.ExecuteReader();
				while (dbReader.Read())
				{
					DataRow drEvent = dTable.NewRow();
					// The reader is read by position, so the stored procedure must return title,
					// start, end, location, category, description and posting ID in that order;
					// the typed getters throw on a NULL or a differently typed column.
					drEvent["Title"] = dbReader.GetString(0);
					drEvent["StartDateTime"] = dbReader.GetDateTime(1);
					drEvent["EndDateTime"] = dbReader.GetDateTime(2);
					drEvent["Location"] = dbReader.GetString(3);
					drEvent["Category"] = dbReader.GetString(4);
					drEvent["Description"] = dbReader.GetString(5);
					String posting_id = dbReader.GetString(6);
					drEvent["PostingID"] = posting_id;

					// The posting ID string is looked up as a GUID through the current CMS
					// context, so this method needs a CMS request context to run.
					HierarchyItem hItem = CmsHttpContext.Current.Searches.GetByGuid(posting_id);
					// If the ID does not resolve to a Posting, the CMS_ columns stay DBNull and
					// the row is still added.
					if (hItem is Posting)
					{
						Posting cPosting = (Posting)hItem;
						drEvent["CMS_URL"] = cPosting.Url;
						drEvent["CMS_PageName"] = cPosting.Name;
						drEvent["CMS_PageDisplayName"] = cPosting.DisplayName;
						drEvent["CMS_StartDate"] = cPosting.StartDate;
						drEvent["CMS_ExpiryDate"] = cPosting.ExpiryDate;
						drEvent["CMS_RevisionDate"] = cPosting.RevisionDate;
					}
					dTable.Rows.Add(drEvent);
				}
			}
			catch (Exception exp)
			{
				// The original exception is kept as the inner exception, and its message is
				// repeated in the new one.
				String strError = String.Format(
					"\n\nAn error has occured getting the list of valid Event postings." +
					"\nThe error message is: '{0}'."
					, exp.Message);
				throw new ApplicationException(strError, exp);
			}
			finally
			{
				// Runs after both success and the rethrow above, so the connection is closed in
				// either case.
				dbConnection.Close();
			}

			// The DataSet is returned with its schema; a failure is passed on to the caller instead.
			return ds;
		}
		//-------------------------------------------------------------------------------------------
		private void CreateDefaultControls()
		{
			try
			{
				Table tbEvents = new Table();
				tbEvents.ID = "tbEvents";
				tbEvents.CellPadding = 4;
				tbEvents.CellSpacing = 0;
				tbEvents.Width = 500;
				
				TableRow trTitle = new TableRow();
				trTitle.ID = "trTitle";
				TableCell tcTitle = new TableCell();
				tcTitle.ID = "tcTitle";
				tcTitle.ColumnSpan = 4;
				tcTitle.HorizontalAlign = HorizontalAlign.Center;
				Literal ltTitle = new Literal();
				ltTitle.ID = "ltTitle";
				// The caption shows today and the date one month later, matching the range set on
				// the filter fields below.
				ltTitle.Text = String.Format("List of Events from {0} to {1}"
					,DateTime.Now.ToShortDateString()
					,DateTime.Now.AddMonths(1).ToShortDateString());
				tcTitle.Controls.Add(ltTitle);
				trTitle.Controls.Add(tcTitle);
				tbEvents.Controls.Add(trTitle);

				// Header cells are in the same order as the data cells added for each event:
				// Title, Start, End, Location, Category.
				TableRow trHeader = new TableRow();
				trHeader.ID = "trHeader";
				TableCell tcEventTitle = new TableCell();
				tcEventTitle.ID = "tbEventTitle";
				Literal ltEventTitle = new Literal();
				ltEventTitle.ID = "ltEventTitle";
				ltEventTitle.Text = "<b>Title</b>";
				tcEventTitle.Controls.Add(ltEventTitle);
				trHeader.Controls.Add(tcEventTitle);
				TableCell tcStart = new TableCell();
				tcStart.ID = "tbStart";
				Literal ltStart = new Literal();
				ltStart.ID = "ltStart";
				ltStart.Text = "<b>Start</b>";
				tcStart.Controls.Add(ltStart);
				trHeader.Controls.Add(tcStart);
				TableCell tcEnd = new TableCell();
				tcEnd.ID = "tbEnd";
				Literal ltEnd = new Literal();
				ltEnd.ID = "ltEnd";
				ltEnd.Text = "<b>End</b>";
				tcEnd.Controls.Add(ltEnd);
				trHeader.Controls.Add(tcEnd);
				TableCell tcLocation = new TableCell();
				tcLocation.ID = "tbLocation";
				Literal ltLocation = new Literal();
				ltLocation.ID = "ltLocation";
				ltLocation.Text = "<b>Location</b>";
				tcLocation.Controls.Add(ltLocation);
				trHeader.Controls.Add(tcLocation);
				TableCell tcCategory = new TableCell();
				tcCategory.ID = "tbCategory";
				Literal ltCategory = new Literal();
				ltCategory.ID = "ltCategory";
				ltCategory.Text = "<b>Category</b>";
				tcCategory.Controls.Add(ltCategory);
				trHeader.Controls.Add(tcCategory);
				tbEvents.Controls.Add(trHeader);

				//Get Event Postings and add rows to the table
				m_EventTitle = null;
				// Any filter values set by the caller are replaced here, so the default table
				// always lists events from the current time to one month ahead, with no title,
				// location or category filter.
				m_EventStartDate = DateTime.Now;
				m_EventEndDate = DateTime.Now.AddMonths(1);
				m_EventLocation = null;
				m_EventCategory = null;
				DataSet dsEvents = GetEventList();
				DataTable dtEvents = dsEvents.Tables["Events"];

				//Add rows for each event
				foreach (DataRow drEvent in dtEvents.Rows)
				{
					// Whatever their variable names suggest, the five cells hold, in order, the
					// linked title, start date, end date, location and category.
					TableRow trEvent = new TableRow();
					TableCell tcName = new TableCell();
					TableCell tcContactEmail = new TableCell();
					TableCell tcToken = new TableCell();
					TableCell tcIssueDate = new TableCell();
					TableCell tcExpiryDate = new TableCell();
					// The link uses CMS_URL, which is DBNull, and so empty, when the posting did
					// not resolve. The title and URL are HTML-encoded because they come from the
					// database and the content server.
					tcName.Controls.Add(new LiteralControl(String.Format(@"<a href=""{0}"">{1}</a>",
						HttpUtility.HtmlAttributeEncode(Convert.ToString(drEvent.ItemArray[7])),
						HttpUtility.HtmlEncode((String)drEvent.ItemArray[0]))));
					// Dates are shown with ToShortDateString, so the time of day is dropped and
					// the format follows the current culture.
					tcContactEmail.Controls.Add(new LiteralControl(String.Format(@"{0}",
						((DateTime)drEvent.ItemArray[1]).ToShortDateString())));
					tcToken.Controls.Add(new LiteralControl(String.Format(@"{0}",
						((DateTime)drEvent.ItemArray[2]).ToShortDateString())));
					// ItemArray[4] is Location and ItemArray[3] is Category, which puts each under
					// its own header.
					tcIssueDate.Controls.Add(new LiteralControl(String.Format(@"{0}",
						HttpUtility.HtmlEncode((String)drEvent.ItemArray[4]))));
					tcExpiryDate.Controls.Add(new LiteralControl(String.Format(@"{0}",
						HttpUtility.HtmlEncode((String)drEvent.ItemArray[3]))));
					
					trEvent.Controls.Add(tcName);
					trEvent.Controls.Add(tcContactEmail);
					trEvent.Controls.Add(tcToken);
					trEvent.Controls.Add(tcIssueDate);
					trEvent.Controls.Add(tcExpiryDate);
					tbEvents.Controls.Add(trEvent);
				}
				// The table is added only after all rows are built; any failure skips this step
				// and is rethrown below.
				Controls.Add(tbEvents);
			}
			catch (Exception exError)
			{
				// Any failure here, including an ApplicationException from GetEventList, is
				// wrapped again, so that message ends up nested inside this one.
				String sDebugString = String.Format(
					"\n\nAn error has occured in the private function 'CreateDefaultControls'. The error message is: '{0}'."
					,exError.Message);
				throw new ApplicationException(sDebugString, exError);
			}
		}
		//-------------------------------------------------------------------------------------------
		#endregion

		#region Override Default Events
		//-------------------------------------------------------------------------------------------

		//-------  All controls to be rendered to the server control should be created and added to the Controls collection in a CreateChildControls override
		protected override void CreateChildControls()
		{
			//If DefaultControls = true Create the default set of controls that make up this type of data
			if (bDefaultControls) CreateDefaultControls();
			// Runs after the default controls, if any, have been added to Controls.
			base.CreateChildControls();
		}
		//-------------------------------------------------------------------------------------------

		//-------  Render the default server control content
		protected override void Render(HtmlTextWriter output)
		{
			//Render child controls (i.e. TextBox and other controls)
			RenderChildren(output);
		}
		//-------------------------------------------------------------------------------------------
		#endregion
	}
}
