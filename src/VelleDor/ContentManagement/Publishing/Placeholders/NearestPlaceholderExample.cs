/*
 * A CMS placeholder control with two modes. While a posting is authored, it offers a dropdown of
 * map entity types and saves the choice. When the posting is viewed, it shows a postcode and range
 * search with a results table and a map that can be panned and zoomed. All shared state lives in
 * the inherited MapPointProvider: authoring reads and writes EntityTypeValue, and the search
 * handler sets Keywords and Range before calling FindNearest. The display then follows
 * SearchActive, MapRendered and NearestResults. The Create...ChildControls overrides rebuild the
 * child controls on each request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.WebControls;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// The CMS placeholder control which provides nearest distance calculation for authors/subscribers
	/// </summary>
	public class NearestPlaceholderExample : NearestPlaceholder
	{
		#region Authoring environment controls

		/// <summary>
		/// Created only in authoring mode and null otherwise, which is why saving checks it for
		/// null before reading SelectedValue.
		/// </summary>
		protected DropDownList ddlEntityType;

		#endregion

		/// <summary>
		/// Read once, when the map image is created in CreatePresentationChildControls, so a new
		/// value must be set before that runs to take effect.
		/// </summary>
		private string _MapImageUrl ="/VelleDor/Map.aspx";
		public string MapImageUrl
		{
			get{ return _MapImageUrl;}set{_MapImageUrl = value;}
		}

		#region Authoring environment behavior

		/// <summary>
		/// Builds the authoring form: one dropdown item per MapEntityTypes entry (text Name, value
		/// Value), wrapped in literal HTML, followed by the provider's version text.
		/// </summary>
		protected override void CreateAuthoringChildControls(
			BaseModeContainer authoringContainer) 
		{
			// Call base class method first
			base.CreateAuthoringChildControls(authoringContainer);
			// Create authoring child controls
			this.ddlEntityType = new DropDownList();
			// A fixed ID lets the posted selection be matched to this dropdown when it is rebuilt
			// on postback.
			this.ddlEntityType.ID = "ddlEntityType";
			foreach(NearestMapEntityType entityType in MapPointProvider.MapEntityTypes)
				this.ddlEntityType.Items.Add(new ListItem(entityType.Name,entityType.Value));

			authoringContainer.Controls.Add(
				new LiteralControl("<b>Nearest MapPoint Search</b>\n" +
				"<p>Please specify the required MapPoint Entity Type that site Subscribers will search for in " + 
				"conjunction with this Posting:</p>\n" +
				"<table><tr><td>Entity Type:</td><td>"));
			authoringContainer.Controls.Add(this.ddlEntityType);
			// Each newline in Version closes the current small italic paragraph and opens another,
			// e.g. "A\nB" renders as two paragraphs, "A" and "B".
			authoringContainer.Controls.Add(new LiteralControl(
				string.Format("</td></tr></table>\n<p style='font-size:75%'><i>{0}</i></p>\n",
					MapPointProvider.Version.Replace("\n","</i></p><p style='font-size:75%'><i>")))); 
		}

		// Initialize control in authoring mode
		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			// Call base class method first
			base.LoadPlaceholderContentForAuthoring(e);
			// Update Entity Type dropdown for current value
			if(MapPointProvider.EntityTypeValue != null)
				this.ddlEntityType.SelectedValue = MapPointProvider.EntityTypeValue;
		}

		// Update placeholder control values from authored values
		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			// Update placeholder values from authoring controls
			if(this.ddlEntityType != null)
				MapPointProvider.EntityTypeValue = this.ddlEntityType.SelectedValue;
			// Call base class to save placeholder values from control values
			base.SavePlaceholderContent(e);
		}

		#endregion

		#region Presentation environment controls

		/// <summary>
		/// These fields stay null in authoring mode and when the base presentation setup throws,
		/// since they are only assigned after that call succeeds.
		/// </summary>
		protected TextBox		tbKeywords;
		protected DropDownList	ddlRange;
		protected Button		btnSearch;
		/// <summary>
		/// Holds both the map panel and the results table, so hiding it hides the map even when
		/// MapRendered is true.
		/// </summary>
		protected Panel			pnlResults;
		protected Panel			pnlResultsMap;
		/// <summary>
		/// Starts hidden on every request; only btnSearch_Click shows it, when FindNearest leaves
		/// SearchActive false.
		/// </summary>
		protected Panel			pnlResultsLocationError;
		protected Button		btnMoveIn;
		protected Button		btnMoveOut;
		protected Button		btnMoveWest;
		protected Button		btnMoveEast;
		protected Button		btnMoveNorth;
		protected Button		btnMoveSouth;
		protected Table			tblSearchResults;

		#endregion

		#region Subscriber environment behavior

		/// <summary>
		/// Rebuilds the subscriber search form, map and results on each request; in ASP.NET,
		/// dynamically added controls must be recreated with the same IDs for their posted values
		/// and Click events to reach the handlers below.
		/// </summary>
		protected override void CreatePresentationChildControls(
			BaseModeContainer presentationContainer)
		{
			// Call base class method first
			try
			{
				base.CreatePresentationChildControls(presentationContainer);
			}
			catch
			{
				// If base setup fails, no presentation controls are added and the placeholder
				// shows only what the base class produced.
				return;
			}

			// Create presentation child controls
			this.tbKeywords = new TextBox();
			this.tbKeywords.ID = "tbKeywords";
			this.tbKeywords.Width = 128;
			this.tbKeywords.MaxLength = 50;
			this.tbKeywords.ToolTip="Please enter your Postcode here";
			this.ddlRange = new DropDownList();
			this.ddlRange.ID = "ddlRange";
			this.ddlRange.Width = 128;
			// Each value is a whole number of miles, because btnSearch_Click passes it to
			// int.Parse; choosing "25 miles" sets Range to 25.
			this.ddlRange.Items.Add(new ListItem("2 miles","2"));
			this.ddlRange.Items.Add(new ListItem("5 miles","5"));
			this.ddlRange.Items.Add(new ListItem("10 miles","10"));
			this.ddlRange.Items.Add(new ListItem("25 miles","25"));
			this.ddlRange.Items.Add(new ListItem("80 miles","80"));
			// Ten miles is preselected on first display; on postback the posted selection replaces
			// it.
			this.ddlRange.SelectedValue = "10";
			this.btnSearch = new Button();
			this.btnSearch.ID = "btnSearch";
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
			this.btnSearch.ToolTip="Click to perform search";

			Image imageMap = new Image();
			// The map is drawn by a separate page at this URL; this control only embeds it at a
			// fixed 500 by 500 pixels.
			imageMap.ImageUrl = this._MapImageUrl;
			imageMap.ID = "imageMap";
			imageMap.Width = 500;
			imageMap.Height = 500;
			imageMap.BorderWidth = 1;
			imageMap.AlternateText = "Map";

			// The six pan and zoom buttons each call one MapPointProvider method and change
			// nothing else on the page.
			this.btnMoveIn = new Button();
			this.btnMoveIn.ID = "btnMoveIn";
			this.btnMoveIn.Text = "+";
			this.btnMoveIn.Width = this.btnMoveIn.Height = 24;
			this.btnMoveIn.Click += new EventHandler(this.btnMoveIn_Click);
			this.btnMoveIn.ToolTip="Zoom in on map";
			this.btnMoveOut = new Button();
			this.btnMoveOut.ID = "btnMoveOut";
			this.btnMoveOut.Text = "-";
			this.btnMoveOut.Width = this.btnMoveOut.Height = 24;
			this.btnMoveOut.Click += new EventHandler(this.btnMoveOut_Click);
			this.btnMoveOut.ToolTip="Zoom out on map";
			this.btnMoveWest = new Button();
			this.btnMoveWest.ID = "btnMoveWest";
			this.btnMoveWest.Text = "W";
			this.btnMoveWest.Width = this.btnMoveWest.Height = 24;
			this.btnMoveWest.Click += new EventHandler(this.btnMoveWest_Click);
			this.btnMoveWest.ToolTip="Move map view westwards";
			this.btnMoveEast = new Button();
			this.btnMoveEast.ID = "btnMoveEast";
			this.btnMoveEast.Text = "E";
			this.btnMoveEast.Width = this.btnMoveEast.Height = 24;
			this.btnMoveEast.Click += new EventHandler(this.btnMoveEast_Click);
			this.btnMoveEast.ToolTip="Move map view eastwards";
			this.btnMoveNorth = new Button();
			this.btnMoveNorth.ID = "btnMoveNorth";
			this.btnMoveNorth.Text = "N";
			this.btnMoveNorth.Width = this.btnMoveNorth.Height = 24;
			this.btnMoveNorth.Click += new EventHandler(this.btnMoveNorth_Click);
			this.btnMoveNorth.ToolTip="Move map view northwards";
			this.btnMoveSouth = new Button();
			this.btnMoveSouth.ID = "btnMoveSouth";
			this.btnMoveSouth.Text = "S";
			this.btnMoveSouth.Width = this.btnMoveSouth.Height = 24;
			this.btnMoveSouth.Click += new EventHandler(this.btnMoveSouth_Click);
			this.btnMoveSouth.ToolTip="Move map view southwards";

			this.tblSearchResults = new Table();
			this.tblSearchResults.ID = "tblSearchResults";
			this.tblSearchResults.GridLines = GridLines.Both;
			this.tblSearchResults.BorderWidth = 2;
			this.tblSearchResults.CellPadding = 4;
			this.tblSearchResults.CellSpacing = 0;

			pnlResultsMap = new Panel();
			pnlResultsMap.ID = "pnlResultsMap";
			// Set from the provider's state at creation; btnSearch_Click sets it again after a new
			// search.
			pnlResultsMap.Visible = MapPointProvider.MapRendered;
			// Lays the map image out on the left, with the buttons in a three-column grid on the
			// right: N at the top middle, W and E on the next row, S below, a blank row, then -
			// and +.
			pnlResultsMap.Controls.Add(
				new LiteralControl("<table cellpadding='5' cellspacing='5'><tr><td rowpsan='5' align='right'>"));
			pnlResultsMap.Controls.Add(imageMap);
			pnlResultsMap.Controls.Add(new LiteralControl("</td><td>"));
			pnlResultsMap.Controls.Add(new LiteralControl("<table cellpadding='0' cellspacing='0'><tr><td>&nbsp;</td><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveNorth);
			pnlResultsMap.Controls.Add(new LiteralControl("</td><td>&nbsp;</td></tr><tr><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveWest);
			pnlResultsMap.Controls.Add(new LiteralControl("</td><td>&nbsp;</td><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveEast);
			pnlResultsMap.Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveSouth);
			pnlResultsMap.Controls.Add(new LiteralControl("</td><td>&nbsp;</td></tr><tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>"+
				"<tr><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveOut);
			pnlResultsMap.Controls.Add(new LiteralControl("</td><td>&nbsp;</td><td>"));
			pnlResultsMap.Controls.Add(this.btnMoveIn);
			pnlResultsMap.Controls.Add(new LiteralControl("</td></tr></table>"));
			pnlResultsMap.Controls.Add(new LiteralControl("</td></tr></td></tr></table>"));
			// pnlResults groups the map and the results table so one Visible flag shows or hides
			// both.
			this.pnlResults = new Panel();
			this.pnlResults.ID = "pnlResults";
			this.pnlResults.Visible = MapPointProvider.SearchActive;
			this.pnlResults.Controls.Add(this.pnlResultsMap);
			this.pnlResults.Controls.Add(this.tblSearchResults);

			this.pnlResultsLocationError = new Panel();
			this.pnlResultsLocationError.ID = "pnlResultsLocationError";
			this.pnlResultsLocationError.Visible = false;
			this.pnlResultsLocationError.Controls.Add(new LiteralControl(
				"<b>The specified search location could not be found, please provide an alternate postcode or keyword.</b>"));

			// Create wrapping controls
			presentationContainer.Controls.Add(
				new LiteralControl("<b>Nearest MapPoint Search</b>"));
			presentationContainer.Controls.Add(new LiteralControl(
				"<table><tr><td>Postcode:</td><td>"));
			presentationContainer.Controls.Add(this.tbKeywords);
			presentationContainer.Controls.Add(
				new LiteralControl("</tr><tr><td>Range:</td><td>"));
			presentationContainer.Controls.Add(this.ddlRange);
			presentationContainer.Controls.Add(new LiteralControl(
				"</td></tr><tr><td colspan='2' align='right'>"));
			presentationContainer.Controls.Add(this.btnSearch);
			presentationContainer.Controls.Add(
				new LiteralControl("</td></tr></table>"));
			presentationContainer.Controls.Add(this.pnlResults);
			presentationContainer.Controls.Add(this.pnlResultsLocationError);

			// Table rows added in code are not kept across postbacks, so the results are rebuilt
			// here on every request while a search is active.
			if(MapPointProvider.SearchActive)
				PopulateNearestResults();
		}

		/// <summary>
		/// Keywords and Range must be set before FindNearest. Afterwards exactly one of the results
		/// panel and the error panel is shown, depending on SearchActive.
		/// </summary>
		public void btnSearch_Click(object sender, System.EventArgs e)
		{
			// Perform map search
			MapPointProvider.Keywords = this.tbKeywords.Text;
			MapPointProvider.Range = int.Parse(this.ddlRange.SelectedValue);
			MapPointProvider.FindNearest();
			this.pnlResults.Visible = MapPointProvider.SearchActive;
			this.pnlResultsLocationError.Visible = !MapPointProvider.SearchActive;
			this.pnlResultsMap.Visible = MapPointProvider.MapRendered;
			// Populate results and map
			if(MapPointProvider.SearchActive)
				PopulateNearestResults();
		}

		/// <summary>
		/// Zoom and pan only update the provider; the results table and panels are left as built
		/// for this request.
		/// </summary>
		public void btnMoveIn_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveIn(); }
		public void btnMoveOut_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveOut();	}
		public void btnMoveWest_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveWest(); }	
		public void btnMoveEast_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveEast();	}	
		public void btnMoveNorth_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveNorth(); }
		public void btnMoveSouth_Click(object sender, System.EventArgs e) 
		{	MapPointProvider.MoveSouth();	}	

		// Load placeholder content for presentation
		// This is the method to use to load placeholder values from local store in your business object
		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			// Call base to initialise MapPointProvider.Keywords
			base.LoadPlaceholderContentForPresentation(e);
		}

		/// <summary>
		/// Refills the results table from NearestResults: a header row, then either one message row
		/// or one row per result.
		/// </summary>
		private void PopulateNearestResults()
		{
			// Clearing first matters because this can run twice in one postback (during control
			// creation and again after a search click), which would otherwise duplicate rows.
			tblSearchResults.Rows.Clear();
			// Build up header row
			TableRow tr = new TableRow();
			TableHeaderCell tc = new TableHeaderCell();
			tc.Text = "No.";
			tr.Cells.Add(tc);
			tc = new TableHeaderCell();
			tc.Text = "Name";
			tr.Cells.Add(tc);
			tc = new TableHeaderCell();
			tc.Text = "Address";
			tr.Cells.Add(tc);
			tc = new TableHeaderCell();
			tc.Text = "Score";
			tr.Cells.Add(tc);
			tblSearchResults.Rows.Add(tr);
			// Add results
			if(MapPointProvider.NearestResults.Length == 0)
			{
				tr = new TableRow();
				TableCell td = new TableCell();
				// The message cell spans all four header columns, so the empty-result row lines up
				// with the header.
				td.ColumnSpan = 4;
				td.Text = "No items were found near the specified location.";
				tr.Cells.Add(td);
				tblSearchResults.Rows.Add(tr);
			}
			else
			{
				foreach(NearestResult result in MapPointProvider.NearestResults)
				{
					tr = new TableRow();
					TableCell td = new TableCell();
					// The No. column shows each result's own ResultCount, not the loop position.
					td.Text = result.ResultCount.ToString();
					tr.Cells.Add(td);
					td = new TableCell();
					td.Text = result.Name;
					tr.Cells.Add(td);
					td = new TableCell();
					// Each non-null address part is followed by ", " and the postcode is appended
					// last. For example, AddressLine "A", PrimaryCity "B", SecondaryCity null and
					// PostalCode "P" give "A, B, P". An empty but non-null part still adds a
					// separator, giving "A, , P".
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					if(result.AddressLine != null)
						sb.AppendFormat("{0}, ",result.AddressLine);
					if(result.PrimaryCity != null)
						sb.AppendFormat("{0}, ",result.PrimaryCity);
					if(result.SecondaryCity != null)
						sb.AppendFormat("{0}, ",result.SecondaryCity);
					sb.Append(result.PostalCode);
					td.Text = string.Format("{0}", sb.ToString());
					tr.Cells.Add(td);
					td = new TableCell();
					// Scores are shown with two decimals, e.g. 3.14159 becomes "3.14".
					td.Text = result.Score.ToString("0.00");
					tr.Cells.Add(td);
					tblSearchResults.Rows.Add(tr);
				}
			}
		}
		#endregion
	}
}
