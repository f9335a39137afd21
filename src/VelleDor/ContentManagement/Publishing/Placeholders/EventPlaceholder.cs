/*
 * Provides a CMS placeholder control that lets authors enter one event (title, start and end date
 * and time, location, category and description) and shows it on published pages, storing it as XML
 * in the bound XmlPlaceholder. In authoring mode it builds a table of text boxes and hour and
 * minute lists and fills them from the public event fields. On save it first validates the posted
 * values in OnSavingContent, then copies them back into the fields and writes them out as XML
 * elements, splitting each date into day, month, year, hour, minute and second. In presentation
 * mode it builds a table of literals and fills them from the same fields, HTML-encoding the text
 * values. The public fields are the state shared by the create, load and save steps, and each
 * sealed override calls a protected virtual hook so a subclass can add its own controls, loading,
 * saving and validation. OnInit checks a license held in static fields, refreshed once per day,
 * before anything else runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{ 
	/// <summary>
	/// An EventPlaceHolder control is a <a href="http://msdn.microsoft.com/library/en-us/cmsprogguide/html/cmgrfPlaceholderControlsOverview.asp">placeholder control</a> that can store content specified as XML ([<i>XmlPlaceholderDefinition</i>]) in a CMS web author project. The E PlaceHolder inherits the <a href="http://msdn.microsoft.com/library/en-us/cmsprogguide/html/cmgrfUsingBasePlaceholderControl.asp">BasePlaceholderControl</a> class (see the Developer guide for licensing implications of the <i>BasePlaceholderControl</i> class).
	/// 
	/// <br><br>The following figure shows the core design elements of the EventPlaceHolder control.<br>
	/// <img src="article/event/EventPlaceholder_diagram.gif"/>
	/// <br><br>
	/// 
	/// The EventPlaceHolder control model is defined by Microsoft.ContentManagement.Extensions.Placeholders.XmlPlaceholderDefinition. This controls connects to placeholders specific to MSIB environments i.e. of type <i>Microsoft.ContentManagement.Extensions.Placeholders.XmlPlaceholder</i> (see the Developer guide for licensing implications of the <i>XmlPlaceholder</i> class).
	/// 
	/// <br><br>The default controls provided meets most authoring requirements, but it is possible to augment with new authoring interface, if at a later date the site provider 
	/// wishes to provide a more customised site.
	/// 
	/// <br><br>The Event PlaceHolder consists of the following controls (in both authoring and presentation mode):<br>
	/// 
	/// &nbsp;&nbsp;- Event Title
	/// &nbsp;&nbsp;- Event Start Date and Time
	/// &nbsp;&nbsp;- Event End Date and Time
	/// &nbsp;&nbsp;- Event Location
    /// &nbsp;&nbsp;- Event Category
	/// &nbsp;&nbsp;- Event Description
	
	/// <br><br>
	/// 
	/// A developer can easily retrieve the values for the document by just accessing properties within the EventPlaceHolder control on a Placeholder. This saves writing 
	/// complex code to access the XmlPlaceholder.  Here are a few examples of accessing the Event during Presentation mode:<br>
	/// 
	/// <code>
	/// &nbsp;Label1.Text = EventHolder.EventTitle;<br>
	/// &nbsp;Label2.Text = EventHolder.StartDate; <br>
	/// &nbsp;Label3.Text = EventHolder.EndDate;<br>
	/// &nbsp;Label4.Text = EventHolder.Location;<br>
	/// &nbsp;Label4.Text = EventHolder.Category;<br>
	/// &nbsp;Label5.Text = EventHolder.Description;<br> 
	/// </code>
	
	
	/// <br></br> <br>The table below describes the main properties of the EventPlaceHolder:</br> <table cellpadding="2" cellspacing="0" border="0"> <br>
	/// <ul>
	/// <tr> 
    ///     <th valign="top" bgcolor="#8080FF"> 
    ///       <div class="normal"> 
    ///         <b><font color="#FFFFFF">Property 
    ///         Name</font></b></div> 
    ///     </TH>
    ///     <th valign="top" bgcolor="#8080FF"> 
    ///       <div class="normal"> 
    ///         <b><font color="#FFFFFF">Datatype</font></b></div> 
    ///     </th> 
    ///     <th valign="top" bgcolor="#8080FF"> 
    ///       <div class="normal"> 
    ///         <b><font color="#FFFFFF">Read/Write</font></b></div> 
    ///     </th> 
    ///     <th valign="top" bgcolor="#8080FF"> 
    ///       <div class="normal"> 
    ///         <b><font color="#FFFFFF">Description</font></b></div> 
    ///     </th> 
    ///   </tr> 
    ///   <tr> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div class="normal">EventTitle, StartDate, EndDate, Location, Category, Description</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">Properties</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">Read-only</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div class="normal">The data of the event within them placeholder control</div> 
    ///     </td> 
    ///   </tr> 
	
	/// <tr valign="top" bgcolor="#CCCCFF"> 
    ///     <td> 
    ///       <div class="normal">CalendarPopUp</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">string</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">Read/Write</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div class="normal">The location on the server of the pop up window to select a date from.</div> 
    ///     </td> 
    ///   </tr> 
    ///   <tr valign="top" bgcolor="#CCCCFF"> 
    ///     <td> 
    ///       <div class="normal">DefaultControls</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">bool</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">Read/Write</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div class="normal">Defines whether the Event Placeholder provides default 
    ///         child controls or not.</div> 
    ///     </td> 
    ///   </tr> 
    ///   <tr valign="top" bgcolor="#CCCCFF"> 
    ///     <td> 
    ///       <div class="normal">Debug</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">bool</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div align="center">Read/Write</div> 
    ///     </td> 
    ///     <td valign="top" bgcolor="#CCCCFF"> 
    ///       <div class="normal">Defines whether the Event PlaceHolder will write any compile warnings/error messages to the Intialisation section of the placeholder on the editing channel.</div> 
    ///     </td> </tr> 
    ///   </table> 
    ///   
    /// </ul>
    
	/// </div> 
	/// </body> 
	/// </html> 
	/// </p>
	/// </summary>
	/// <example>
	/// 
	/// Using the EventPlaceHolder control with a NaturalHtmlPlaceholder control to produce a simple itinerary:<br><br>
	/// <code>
	/// &nbsp;Intro:<br>
	/// &lt;cms:<b>EventPlaceHolder</b> DefaultControls="false" ID="EventTime" EnableViewState="False" runat="server"<br>
	/// &nbsp;&nbsp;CalendarPopUp="/WoodgroveNet/Calendar.aspx"&gt;<br>
	/// &lt;/cms:EventPlaceHolder&gt;<br><br>
	/// &lt;cms:<b>NaturalHtmlPlaceholder</b> id="HtmlPlaceholderEdit" runat="server"&gt;<br>
	/// &lt;/cms:NaturalHtmlPlaceholder&gt;<br><br><br>
	/// 
	/// Presentation.aspx.cs<br><br>
	/// EventHolder.EventTitle = "Meeting to discuss strategies";<br>
	/// EventHolder.StartDate = DateTime.Now;<br>
	/// EventHolder.EndDate = DateTime.Now.AddDays(1);<br><br>
	/// 
	/// Table itinerary = new Table();<br>
	/// TableRow Row = new TableRow();<br>
	/// TableCell Cell1 = new TableCell();<br><br>
	/// 
	/// Literal lt1 = new Literal ();<br>
	/// lt1.Text = EventHolder.EventTitle;<br>
	/// Cell1.Controls.Add(lt1);<br>
	/// Row.Cells.Add(Cell1);<br><br>
	/// 
	/// TableCell Cell2 = new TableCell();<br>
	/// Literal lt2 = new Literal ();<br>
	/// lt2.Text = EventHolder.StartDate.ToLongDateString() + " - " + EventHolder.EndDate.ToLongDateString();<br>
	/// Cell2.Controls.Add(lt2);<br>
	/// Row.Cells.Add(Cell2);<br>
    
    /// TableCell Cell3 = new TableCell();<br>
	/// Literal lt3 = new Literal ();<br>
	/// lt3.Text = EventHolder.Location;<br>
	/// Cell3.Controls.Add(lt3);<br>
	/// Row.Cells.Add(Cell3);<br><br>
    
    /// TableCell Cell4 = new TableCell();<br>
	/// Literal lt4 = new Literal ();<br>
	/// lt3.Text = EventHolder.Category;<br>
	/// Cell4.Controls.Add(lt4);<br>
	/// Row.Cells.Add(Cell4);<br><br>
	/// 
	/// itinerary.Rows.Add(Row);<br>
	/// HtmlPlaceholderEdit.Controls.Add(itinerary);<br>
	/// 
	/// HtmlPlaceholderEdit.EnableOuterNaturalHtmlTags = false;<br>
	/// 
	/// </code>
	/// </example>
    [ToolboxData("<{0}:EventPlaceHolder runat=server></{0}:EventPlaceHolder>"),
    ToolboxBitmap(typeof(EventPlaceHolder),"Events.BMP"),
    SupportedPlaceholderDefinitionType(typeof (XmlPlaceholderDefinition)),
    ParseChildren(true),
    LicenseProvider(typeof(PlusPackLicenseProvider))]
    public partial class EventPlaceHolder :BasePlaceholderControl
	{
#region Variables

        /// <summary>
        /// Name of the single root element that CreatePHDataXmlDocument wraps around all event
        /// values. Changing it changes the stored format, so XML already saved under the old name
        /// would no longer match it.
        /// </summary>
        private const string xmlRootNode = "VelleDorEventPlaceHolderData";   // Placeholder XML OUTER ROOT ELEMENT NAME		

		/// <summary>
		/// Static, so it is shared by every instance in the application. ValidateLicense compares
		/// it with DateTime.Today and asks LicenseManager again only when the day has changed.
		/// </summary>
		private static DateTime lastDate;      // Used to indicate the last date that the license was validated.
		
		/// <summary>
		/// Static cache of the last license returned by LicenseManager.Validate, shared across
		/// instances. A null value makes ValidateLicense validate on the next OnInit.
		/// </summary>
		private static PlusPackLicense license = null; /* Used to record whether a valid license exists. */

		/// <summary>
		/// Collects error text from every stage. The private helpers assign a new message and so
		/// drop any earlier text, while the overrides append theirs. It is shown only through the
		/// debug literals and the ErrorMessage property.
		/// </summary>
		private string sErrorMessage;   // String which stores all error info relative to this control

		// CONTROLS

        private Literal ltErrorAuth;
        /// <summary>
        /// Both debug literals, ltErrorAuth and this one, are created only when Debug is true. The
        /// load methods write to them only under the same condition, so they are never touched
        /// while they are null.
        /// </summary>
        private Literal ltErrorPres;
        
        /// <summary>
        /// These public fields carry the event between the create, load and save steps. Both create
        /// overrides reset them to fixed defaults ("Title", now, now plus one day, and so on), so a
        /// value a page assigns before child controls are created is overwritten.
        /// </summary>
        public string EventTitle;
        /// <summary>
        /// After a save through the default controls, both dates hold the parsed day plus whole
        /// hours and a multiple of 15 minutes, so their seconds are 0.
        /// </summary>
        public DateTime StartDate;
        public DateTime EndDate;
        public string Category;
        public string Location;
        public string Description;
                
		// AUTHORING MODE CONTROLS - Appears when the user selects edit on a page
        private TextBox tbAuthEventTitleText;
        /// <summary>
        /// Date-only text box. Its posted text is parsed on save and in validation, and the time of
        /// day comes from the two lists that follow.
        /// </summary>
        private TextBox tbAuthEventStartText;
        /// <summary>
        /// List position equals the hour: items "00" to "23" sit at indexes 0 to 23, and the save
        /// step adds SelectedIndex as hours.
        /// </summary>
        private ListBox lbAuthEventStartTextHour;
        /// <summary>
        /// Four items, so the save step turns the selected index into minutes by multiplying by 15
        /// (index 3 gives 45 minutes). The item values are never read.
        /// </summary>
        private ListBox lbAuthEventStartTextMinute;
        private TextBox tbAuthEventEndText;
        private ListBox lbAuthEventEndTextHour;
        private ListBox lbAuthEventEndTextMinute;
        private TextBox tbAuthEventLocationText;
        private TextBox tbAuthEventCategoryText;
        private TextBox tbAuthEventDescriptionText;
        /// <summary>
        /// Authoring-side target of DisplayUserError. OnSavingContent also reads its text back as
        /// the message of the error event it raises.
        /// </summary>
        private Literal ltAuthEventErrorControl;
 
        
		// PRESENATION MODE CONTROLS - Appears when the user publishes a page/approves a page/uses pages       
        private Literal ltPresEventTitleText;
        /// <summary>
        /// Presentation literals, created only when DefaultControls is true.
        /// LoadPlaceholderDefaultContentForPresentation replaces their marker text with the event
        /// values.
        /// </summary>
        private Literal ltPresEventStartDateText;
        private Literal ltPresEventStartTimeText;
        private Literal ltPresEventEndDateText;
        private Literal ltPresEventEndTimeText;
        private Literal ltPresEventLocationText;
        private Literal ltPresEventCategoryText;
        private Literal ltPresEventDescriptionText;
        /// <summary>
        /// Used instead of the authoring error literal when the save is only a temporary save for
        /// preview.
        /// </summary>
        private Literal ltPresEventErrorControl;

#endregion

	
#region Properties

		
		/// <summary>
		/// Sets or gets whether this placeholder control <b>instance</b> will create default child controls or not.<br><br>
		/// If set to false the authoring mode appearance of the event placeholder control is as follows:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/NoDefaultAuthoringUI.gif"/><br><br>
		/// 
		/// whereas if set to true (the default value) the authoring mode appearance will be as follows:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/DefaultAuthoringUI.gif"/>
		/// 
		/// Likewise, if set to false the presentation mode appearance of the event placeholder control is as follows:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/NoDefaultPresentationUI.gif"/><br><br>     
		/// 
		/// whereas if set to true (the default value) the presentation mode appearance will be as follows:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/DefaultPresentationUI.gif"/>
		/// 
		/// <br/><br/>
		/// 
		/// Again, if set to false the event placeholder control is rendered in presentation mode as just an empty placeholder:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/PresentationModeDefaultUIFalse.gif"/>
		/// 
		/// whereas if set to true (the default value) the appearance will be as follows:<br>
		/// <img src="Samples/Html/EventPlaceHolderControl/PresentationModeDefaultUITrue.gif"/>
		/// </summary>
		[Category("MSIB Plus Pack - Event placeholder Settings"),
        Description("This property allows to select the default presentation controls when this Event placeholder control is used."),
        DefaultValue("false")]
		public bool DefaultControls
		{
			// Read in the presentation create and load overrides only. The authoring table is
			// built whatever this is set to.
			get { return bDefaultControls; }
			set { bDefaultControls = value; }
		}
		/// <summary>
		/// The field starts as true, so default controls are built unless the page sets the
		/// property to false.
		/// </summary>
		private bool bDefaultControls = true;

		/// <summary>
		/// If set to true any compile warnings that would not otherwise be displayed will be displayed in the initialisation area on the editing channel.
		/// </summary>
		[DefaultValue("false"),
        Category("MSIB Plus Pack - Event placeholder Settings"),
        Description("This property allows to display some error messages otherwise hidden during normal execution. "
            + "This property should only be set to true during implementation time.")]
		public bool Debug
		{
			get { return bDebug; }
			set { bDebug = value; }
		}
		/// <summary>
		/// When true, the create overrides add an extra literal, and failures caught in the
		/// overrides are written into it.
		/// </summary>
		private bool bDebug = false;
        
        /// <summary>
        /// Location on the server of pop-up window from which to select a date from
        /// </summary>
        [Category("MSIB Plus Pack - Event placeholder Settings"),
        DefaultValue("/Woodgrovenet/Cms/WebAuthor/Dialogs/CalendarPopUp/Calendar.aspx"),
        Description("This property sets where the calendar pop up window is located on the server.")]
        public string CalendarPopUp
        {
            // The value is copied into the button's onclick script while the authoring controls
            // are being built, so it must be set before child controls are created (as a markup
            // attribute is) to take effect.
            get { return this.sCalendarPopUp; }
            set { this.sCalendarPopUp = value; }
        }

		/// <summary>
		/// Initial pop-up path used when the page sets no CalendarPopUp value.
		/// </summary>
		private string sCalendarPopUp = "/Woodgrovenet/Calendar.aspx";

		/// <summary>
		/// Read-only access to the accumulated error text, for subclasses and for pages that hold
		/// this control.
		/// </summary>
		protected string ErrorMessage
		{
			get	{ return this.sErrorMessage; }
		}
			
		#endregion

		
#region CreateControls
		
		/// <summary>
		/// Builds the authoring table one row per field, each with a caption cell and an input
		/// cell, plus a final error row spanning both columns. It stores the input controls in
		/// fields so that the load, save and validation methods can reach them later. The whole
		/// table is attached to the container only at the end, so a failure part-way leaves nothing
		/// in the container.
		/// </summary>
		private void CreateAuthoringEventDefaultChildControls(BaseModeContainer authoringContainer)
		{
			try
			{
                // Border 1 and padding 4 give the authoring form a visible grid, unlike the
                // borderless presentation table.
                Table oTbAuthEventControl = new Table();
                oTbAuthEventControl.ID = "tbAuthEventControl";
                oTbAuthEventControl.BorderWidth = 1;
                oTbAuthEventControl.CellPadding = 4;

                #region Title						
                TableRow oTrAuthEventTitle = new TableRow();
                oTrAuthEventTitle.ID = "trAuthEventTitle";
                oTbAuthEventControl.Controls.Add(oTrAuthEventTitle);

                TableCell oTcAuthEventTitleName = new TableCell();
                oTcAuthEventTitleName.ID = "tcAuthEventTitleName";
                oTcAuthEventTitleName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventTitle.Controls.Add(oTcAuthEventTitleName);

                Literal oLtAuthEventTitleName = new Literal();
                oLtAuthEventTitleName.ID = "ltAuthEventTitleName";
                oLtAuthEventTitleName.Text = "Event Title:";
                oTcAuthEventTitleName.Controls.Add(oLtAuthEventTitleName);

                TableCell oTcAuthEventTitleText = new TableCell();
                oTcAuthEventTitleText.ID = "tcAuthEventTitleText";
                oTcAuthEventTitleText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventTitle.Controls.Add(oTcAuthEventTitleText);

                this.tbAuthEventTitleText = new TextBox();
                this.tbAuthEventTitleText.ID = "tbAuthEventTitleText";
                // This limit is enforced in the browser only. ValidateDefaultControl checks the
                // same 100-character limit on the server after trimming.
                this.tbAuthEventTitleText.MaxLength = 100;
                this.tbAuthEventTitleText.Width = 250;
                oTcAuthEventTitleText.Controls.Add(tbAuthEventTitleText);

                #endregion

                #region Date

                TableRow oTrAuthEventStartDate = new TableRow();
                oTrAuthEventStartDate.ID = "trAuthEventStartDate";
                oTbAuthEventControl.Controls.Add(oTrAuthEventStartDate);

                TableCell oTcAuthEventStartDateName = new TableCell();
                oTcAuthEventStartDateName.ID = "tcAuthEventStartDateName";
                oTcAuthEventStartDateName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventStartDate.Controls.Add(oTcAuthEventStartDateName);

                Literal oLtAuthEventStartDateName = new Literal();
                oLtAuthEventStartDateName.ID = "ltAuthEventStartDateName";
                oLtAuthEventStartDateName.Text = "Start Date:";
                oTcAuthEventStartDateName.Controls.Add(oLtAuthEventStartDateName);

                TableCell oTcAuthEventStartDateText = new TableCell();
                oTcAuthEventStartDateText.ID = "tcAuthEventStartDateText";
                oTcAuthEventStartDateText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventStartDate.Controls.Add(oTcAuthEventStartDateText);


                this.tbAuthEventStartText = new TextBox();
                this.tbAuthEventStartText.ID = "tbAuthEventStartText";
                this.tbAuthEventStartText.Width = 100;
                // Starting text before any stored content is loaded.
                // LoadPlaceholderDefaultContentForAuthoring overwrites it with StartDate.
                this.tbAuthEventStartText.Text = DateTime.Now.ToShortDateString();
                // The date box is read-only in the browser, so it changes only through the calendar
                // pop-up. That keeps the text in the short date format that the save step parses.
                // The attribute, not ReadOnly, so that the posted date still reaches the save.
                this.tbAuthEventStartText.Attributes["readonly"] = "readonly";
                oTcAuthEventStartDateText.Controls.Add(tbAuthEventStartText);


                // Non-breaking space that keeps the date box and the calendar button apart.
                oTcAuthEventStartDateText.Controls.Add(new LiteralControl("&nbsp;"));

                // The src value sent to the pop-up is assembled by hand from this control's
                // ClientID, a fixed container name and the box's ClientID, joined with
                // underscores. Renaming the box, the container or this control changes the value
                // the pop-up receives.
                string sDateWithId = this.ClientID + "_" + "AuthoringModeControlsContainer" + "_" + tbAuthEventStartText.ClientID;
                // The button is raw HTML, not a server control, so clicking it causes no postback.
                // It only opens the calendar page in a new 250 by 240 window, with the src value
                // in its query string.
                oTcAuthEventStartDateText.Controls.Add(new LiteralControl("<input type='button' value='Set start date' onclick=\"window.open('"
                                                    + this.sCalendarPopUp + "?src=" + sDateWithId + "', " 
                                                    + "'_blank', 'height=240, width=250, left=100, top=100, location=no, menubar=no, resizable=no, " 
                                                    + " scrollbars=no, titlebar=no, toolbar=no', true);\">"));

                #endregion
                #region Time

                TableRow oTrAuthEventStartTime = new TableRow();
                oTrAuthEventStartTime.ID = "trAuthEventStartTime";
                oTbAuthEventControl.Controls.Add(oTrAuthEventStartTime);

                TableCell oTcAuthEventStartTimeName = new TableCell();
                oTcAuthEventStartTimeName.ID = "tcAuthEventStartTimeName";
                oTcAuthEventStartTimeName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventStartTime.Controls.Add(oTcAuthEventStartTimeName);

                Literal oLtAuthEventStartTimeName = new Literal();
                oLtAuthEventStartTimeName.ID = "ltAuthEventStartTimeName";
                oLtAuthEventStartTimeName.Text = "Start Time:";
                oTcAuthEventStartTimeName.Controls.Add(oLtAuthEventStartTimeName);



                TableCell oTcAuthEventStartTimeText = new TableCell();
                oTcAuthEventStartTimeText.ID = "tcAuthEventStartTimeText";
                oTcAuthEventStartTimeText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventStartTime.Controls.Add(oTcAuthEventStartTimeText);

                // hour
                this.lbAuthEventStartTextHour = new ListBox();
                this.lbAuthEventStartTextHour.ID = "lbAuthEventStartTextHour";
                // A single visible row makes the list render as a one-line select box, that is, a
                // drop-down.
                this.lbAuthEventStartTextHour.Rows = 1;

                // Order matters here: the load step selects an item by index = StartDate.Hour and
                // the save step adds the index as hours, so inserting or reordering items would
                // shift every stored time.
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("00", "00"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("01", "01"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("02", "02"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("03", "03"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("04", "04"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("05", "05"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("06", "06"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("07", "07"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("08", "08"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("09", "09"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("10", "10"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("11", "11"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("12", "12"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("13", "13"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("14", "14"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("15", "15"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("16", "16"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("17", "17"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("18", "18"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("19", "19"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("20", "20"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("21", "21"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("22", "22"));
                this.lbAuthEventStartTextHour.Items.Add(new ListItem("23", "23"));

                oTcAuthEventStartTimeText.Controls.Add(lbAuthEventStartTextHour);

                oTcAuthEventStartTimeText.Controls.Add(new LiteralControl(":"));


                // minute
                this.lbAuthEventStartTextMinute = new ListBox();
                this.lbAuthEventStartTextMinute.ID = "lbAuthEventStartTextMinute";
                this.lbAuthEventStartTextMinute.Rows = 1;

                // Only quarter hours can be entered. For example, a stored minute of 40 is shown
                // as index 40 / 15 = 2, which is "30", and saving that form unchanged stores 30
                // minutes.
                this.lbAuthEventStartTextMinute.Items.Add(new ListItem("00", "00"));
                this.lbAuthEventStartTextMinute.Items.Add(new ListItem("15", "1"));
                this.lbAuthEventStartTextMinute.Items.Add(new ListItem("30", "2"));
                this.lbAuthEventStartTextMinute.Items.Add(new ListItem("45", "3"));

                oTcAuthEventStartTimeText.Controls.Add(lbAuthEventStartTextMinute);
                
                #endregion


                #region End Date

                TableRow oTrAuthEventEndDate = new TableRow();
                oTrAuthEventEndDate.ID = "trAuthEventEndDate";
                oTbAuthEventControl.Controls.Add(oTrAuthEventEndDate);

                TableCell oTcAuthEventEndDateName = new TableCell();
                oTcAuthEventEndDateName.ID = "tcAuthEventEndDateName";
                oTcAuthEventEndDateName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventEndDate.Controls.Add(oTcAuthEventEndDateName);


                Literal oLtAuthEventEndDateName = new Literal();
                oLtAuthEventEndDateName.ID = "ltAuthEventEndDateName";
                oLtAuthEventEndDateName.Text = "End Date:";
                oTcAuthEventEndDateName.Controls.Add(oLtAuthEventEndDateName);

                TableCell oTcAuthEventEndDateText = new TableCell();
                oTcAuthEventEndDateText.ID = "tcAuthEventEndDateText";
                oTcAuthEventEndDateText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventEndDate.Controls.Add(oTcAuthEventEndDateText);

                this.tbAuthEventEndText = new TextBox();
                // The ID differs from the field name. The field is used throughout the class,
                // while this ID ends up in tbAuthEventEndText.ClientID and so in the end-date
                // pop-up's src value.
                this.tbAuthEventEndText.ID = "tbAuthEventEndTextDay";
                this.tbAuthEventEndText.Width = 100;
                this.tbAuthEventEndText.Attributes["readonly"] = "readonly";
                // Defaults to tomorrow so that an untouched form passes the start-before-end
                // check.
                this.tbAuthEventEndText.Text = DateTime.Now.AddDays(1).ToShortDateString();
                oTcAuthEventEndDateText.Controls.Add(tbAuthEventEndText);

                oTcAuthEventEndDateText.Controls.Add(new LiteralControl("&nbsp;"));

                // Built the same way as sDateWithId, but pointing the pop-up at the end date box.
                string sDateWithIdEnd = this.ClientID + "_" + "AuthoringModeControlsContainer" + "_" + tbAuthEventEndText.ClientID;
                oTcAuthEventEndDateText.Controls.Add(new LiteralControl("<input type='button' value='Set end date' onclick=\"window.open('"
                                                    + this.sCalendarPopUp + "?src=" + sDateWithIdEnd + "', " 
                                                    + "'_blank', 'height=240, width=250, left=100, top=100, location=no, menubar=no, resizable=no, " 
                                                    + " scrollbars=no, titlebar=no, toolbar=no', true);\">"));

                #endregion

                #region End Time

                TableRow oTrAuthEventEndTime = new TableRow();
                oTrAuthEventEndTime.ID = "trAuthEventEndTime";
                oTbAuthEventControl.Controls.Add(oTrAuthEventEndTime);

                TableCell oTcAuthEventEndTimeName = new TableCell();
                oTcAuthEventEndTimeName.ID = "tcAuthEventEndTimeName";
                oTcAuthEventEndTimeName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventEndTime.Controls.Add(oTcAuthEventEndTimeName);

                Literal oLtAuthEventEndTimeName = new Literal();
                oLtAuthEventEndTimeName.ID = "ltAuthEventEndTimeName";
                oLtAuthEventEndTimeName.Text = "End Time:";
                oTcAuthEventEndTimeName.Controls.Add(oLtAuthEventEndTimeName);

                TableCell oTcAuthEventEndTimeText = new TableCell();
                oTcAuthEventEndTimeText.ID = "tcAuthEventEndTimeText";
                oTcAuthEventEndTimeText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventEndTime.Controls.Add(oTcAuthEventEndTimeText);

                // hour
                this.lbAuthEventEndTextHour = new ListBox();
                this.lbAuthEventEndTextHour.ID = "lbAuthEventEndTextHour";
                this.lbAuthEventEndTextHour.Rows = 1;

                this.lbAuthEventEndTextHour.Items.Add(new ListItem("00", "00"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("01", "01"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("02", "02"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("03", "03"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("04", "04"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("05", "05"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("06", "06"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("07", "07"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("08", "08"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("09", "09"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("10", "10"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("11", "11"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("12", "12"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("13", "13"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("14", "14"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("15", "15"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("16", "16"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("17", "17"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("18", "18"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("19", "19"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("20", "20"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("21", "21"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("22", "22"));
                this.lbAuthEventEndTextHour.Items.Add(new ListItem("23", "23"));

                oTcAuthEventEndTimeText.Controls.Add(lbAuthEventEndTextHour);

                oTcAuthEventEndTimeText.Controls.Add(new LiteralControl(":"));


                // minute
                this.lbAuthEventEndTextMinute = new ListBox();
                this.lbAuthEventEndTextMinute.ID = "lbAuthEventEndTextMinute";
                this.lbAuthEventEndTextMinute.Rows = 1;

                // The values here differ from the start list, but only SelectedIndex is read, so
                // both lists behave the same.
                this.lbAuthEventEndTextMinute.Items.Add(new ListItem("00", "0"));
                this.lbAuthEventEndTextMinute.Items.Add(new ListItem("15", "1"));
                this.lbAuthEventEndTextMinute.Items.Add(new ListItem("30", "2"));
                this.lbAuthEventEndTextMinute.Items.Add(new ListItem("45", "3"));

                oTcAuthEventEndTimeText.Controls.Add(lbAuthEventEndTextMinute);
                #endregion


                #region  Location


                TableRow oTrAuthEventLocation = new TableRow();
                oTrAuthEventLocation.ID = "trAuthEventLocation";
                oTbAuthEventControl.Controls.Add(oTrAuthEventLocation);




                TableCell oTcAuthEventLocationName = new TableCell();
                oTcAuthEventLocationName.ID = "tcAuthEventLocationName";
                oTcAuthEventLocationName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventLocation.Controls.Add(oTcAuthEventLocationName);

                Literal oLtAuthEventLocationName = new Literal();
                oLtAuthEventLocationName.ID = "ltAuthEventLocationName";
                oLtAuthEventLocationName.Text = "Location:";
                oTcAuthEventLocationName.Controls.Add(oLtAuthEventLocationName);

                TableCell oTcAuthEventLocationText = new TableCell();
                oTcAuthEventLocationText.ID = "tcAuthEventLocationText";
                oTcAuthEventLocationText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventLocation.Controls.Add(oTcAuthEventLocationText);

                this.tbAuthEventLocationText = new TextBox();
                this.tbAuthEventLocationText.ID = "tbAuthEventLocationText";
                // As with the title, the 100-character limit is checked again on the server after
                // trimming.
                this.tbAuthEventLocationText.MaxLength = 100;
                this.tbAuthEventLocationText.Width = 250;
                oTcAuthEventLocationText.Controls.Add(tbAuthEventLocationText);

                #endregion

                #region  Category

                TableRow oTrAuthEventCategory = new TableRow();
                oTrAuthEventCategory.ID = "trAuthEventCategory";
                oTbAuthEventControl.Controls.Add(oTrAuthEventCategory);




                TableCell oTcAuthEventCategoryName = new TableCell();
                oTcAuthEventCategoryName.ID = "tcAuthEventCategoryName";
                oTcAuthEventCategoryName.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventCategory.Controls.Add(oTcAuthEventCategoryName);

                Literal oLtAuthEventCategoryName = new Literal();
                oLtAuthEventCategoryName.ID = "ltAuthEventCategoryName";
                oLtAuthEventCategoryName.Text = "Category:";
                oTcAuthEventCategoryName.Controls.Add(oLtAuthEventCategoryName);

                TableCell oTcAuthEventCategoryText = new TableCell();
                oTcAuthEventCategoryText.ID = "tcAuthEventCategoryText";
                oTcAuthEventCategoryText.HorizontalAlign = HorizontalAlign.Left;
                oTrAuthEventCategory.Controls.Add(oTcAuthEventCategoryText);

                this.tbAuthEventCategoryText = new TextBox();
                this.tbAuthEventCategoryText.ID = "tbAuthEventCategoryText";
                this.tbAuthEventCategoryText.MaxLength = 100;
                this.tbAuthEventCategoryText.Width = 250;
                oTcAuthEventCategoryText.Controls.Add(tbAuthEventCategoryText);

                #endregion

                #region Descp

                TableRow oTrAuthEventDescription = new TableRow();
                oTrAuthEventDescription.ID = "trAuthEventDescription";
                oTbAuthEventControl.Controls.Add(oTrAuthEventDescription);

                TableCell oTcAuthEventDescriptionName = new TableCell();
                oTcAuthEventDescriptionName.ID = "tcAuthEventDescriptionName";
                oTcAuthEventDescriptionName.HorizontalAlign = HorizontalAlign.Left;
                oTcAuthEventDescriptionName.VerticalAlign = VerticalAlign.Top;
                oTrAuthEventDescription.Controls.Add(oTcAuthEventDescriptionName);

                Literal oLtAuthEventDescriptionName = new Literal();
                oLtAuthEventDescriptionName.ID = "ltAuthEventDescriptionName";
                oLtAuthEventDescriptionName.Text = "Description:";
                oTcAuthEventDescriptionName.Controls.Add(oLtAuthEventDescriptionName);

                TableCell oTcAuthEventDescriptionText = new TableCell();
                oTcAuthEventDescriptionText.ID = "tcAuthEventDescriptionText";
                oTcAuthEventDescriptionText.HorizontalAlign = HorizontalAlign.Left;
                oTcAuthEventDescriptionText.VerticalAlign = VerticalAlign.Top;
                oTrAuthEventDescription.Controls.Add(oTcAuthEventDescriptionText);

                this.tbAuthEventDescriptionText = new TextBox();
                this.tbAuthEventDescriptionText.ID = "tbAuthEventDescriptionText";
                // The box is multi-line, so this limit is set on a textarea. The 3200-character
                // rule is also checked in ValidateDefaultControl after trimming.
                this.tbAuthEventDescriptionText.MaxLength = 3200;
                this.tbAuthEventDescriptionText.Width = 250;
                this.tbAuthEventDescriptionText.TextMode = TextBoxMode.MultiLine;
                this.tbAuthEventDescriptionText.Rows = 5;
                oTcAuthEventDescriptionText.Controls.Add(tbAuthEventDescriptionText);

                #endregion

                #region Placeholder Error Control



                // create an error control



                TableRow oTrAuthEventErrorControl = new TableRow();
                oTrAuthEventErrorControl.ID = "trAuthEventErrorControl";
                oTbAuthEventControl.Controls.Add(oTrAuthEventErrorControl);

                TableCell oTcAuthEventErrorControl = new TableCell();
                oTcAuthEventErrorControl.ID = "tcAuthEventErrorControl";
                oTcAuthEventErrorControl.HorizontalAlign = HorizontalAlign.Left;
                oTcAuthEventErrorControl.ColumnSpan = 2;
                oTrAuthEventErrorControl.Controls.Add(oTcAuthEventErrorControl);


                // Starts empty and visible. ValidateDefaultControl clears it before each
                // validation and DisplayUserError fills it with the message.
                this.ltAuthEventErrorControl = new Literal();
                this.ltAuthEventErrorControl.ID = "ltAuthEventErrorControl";
                this.ltAuthEventErrorControl.Visible = true;
                this.ltAuthEventErrorControl.Text = "";
                oTcAuthEventErrorControl.Controls.Add(ltAuthEventErrorControl);



                #endregion

				// Adding the finished table last means the container either gets the whole form
				// or, if anything above threw, nothing at all.
				authoringContainer.Controls.Add(oTbAuthEventControl);
			} 
			catch (Exception e)
			{
				// Assigns rather than appends, so any earlier error text is replaced. The
				// exception is absorbed here, so CreateAuthoringChildControls sees no failure and
				// the fields not yet created stay null.
				sErrorMessage = string.Format("\n\nAn error occured when creating the default controls in authoring mode in the private method 'CreateAuthoringEventDefaultChildControls'.\n"
					+ "The error message is: '{0}'.", e.Message); 
			}
		}
		
		/// <summary>
		/// Resets the event fields to defaults, builds the authoring form and, in debug mode, adds
		/// a literal for error text. The form is built whether or not DefaultControls is set, and
		/// the load and save methods dereference its controls without checks.
		/// </summary>
		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
            
			// string.Format with no arguments just returns the text, so these are the literal
			// defaults shown until stored content replaces them.
			this.EventTitle = string.Format("Title");
			this.StartDate = DateTime.Now;
            this.EndDate = DateTime.Now.AddDays(1);
            this.Location = string.Format("Location");
            this.Category = string.Format("Category");
            this.Description = string.Format("Description");
			
			try 
			{		
				// Errors inside this helper are caught and recorded there, so only failures
				// outside it reach the catch below.
				this.CreateAuthoringEventDefaultChildControls(authoringContainer);

				// In the normal path the debug literal starts empty.
				// LoadPlaceholderContentForAuthoring later puts any error text into it.
				if (bDebug)
				{
					ltErrorAuth = new Literal();
					ltErrorAuth.ID = "ltErrorAuth";
					ltErrorAuth.Text = "";
					ltErrorAuth.Visible = bDebug;
					authoringContainer.Controls.Add(ltErrorAuth);
				}
			}
			catch(Exception e)
			{
				// Appends to whatever the helper has already recorded, so both messages are kept.
				sErrorMessage = sErrorMessage + string.Format("\n\nAn error occurred in the overloaded method 'CreateAuthoringChildControls'.\n"
					+ "The error message is: '{0}'.", e.Message);

				if (this.bDebug)
				{
					ltErrorAuth = new Literal();
					ltErrorAuth.ID = "ltErrorAuth";
					ltErrorAuth.Text = this.sErrorMessage;
					ltErrorAuth.Visible = bDebug;
					authoringContainer.Controls.Add(ltErrorAuth);
				}
			}
		}


		
		/// <summary>
		/// Builds the read-only presentation table with the same row layout as the authoring form,
		/// but with literals instead of inputs. It stores each value literal in a field for
		/// LoadPlaceholderDefaultContentForPresentation. As in authoring, the table is added to the
		/// container only after every row has been built.
		/// </summary>
		private void CreatePresentationEventDefaultChildControls(BaseModeContainer presentationContainer)
		{
            try
            {
                Table oTbPresEventControl = new Table();
                oTbPresEventControl.ID = "tbPresEventControl";
                oTbPresEventControl.BorderWidth = 0;
                oTbPresEventControl.CellPadding = 4;


                #region Title		
                TableRow oTrPresEventTitle = new TableRow();
                oTrPresEventTitle.ID = "trPresEventTitle";
                oTbPresEventControl.Controls.Add(oTrPresEventTitle);

                TableCell oTcPresEventTitleName = new TableCell();
                oTcPresEventTitleName.ID = "tcPresEventTitleName";
                oTcPresEventTitleName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventTitle.Controls.Add(oTcPresEventTitleName);

                Literal oLtPresEventTitleName = new Literal();
                oLtPresEventTitleName.ID = "ltPresEventTitleName";
                oLtPresEventTitleName.Text = "Title:";
                oTcPresEventTitleName.Controls.Add(oLtPresEventTitleName);

                TableCell oTcPresEventTitleText = new TableCell();
                oTcPresEventTitleText.ID = "tcPresEventTitleText";
                oTcPresEventTitleText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventTitle.Controls.Add(oTcPresEventTitleText);

                this.ltPresEventTitleText = new Literal();
                this.ltPresEventTitleText.ID = "ltPresEventTitleText";
                // The bold marker text stays on the page if the load step does not replace it, for
                // example when loading throws before reaching this field.
                this.ltPresEventTitleText.Text = "<b>TITLE</b>";
                oTcPresEventTitleText.Controls.Add(ltPresEventTitleText);
                #endregion

                #region Date
                TableRow oTrPresEventStartDate = new TableRow();
                oTrPresEventStartDate.ID = "trPresEventStartDate";
                oTbPresEventControl.Controls.Add(oTrPresEventStartDate);

                TableCell oTcPresEventStartDateName = new TableCell();
                oTcPresEventStartDateName.ID = "tcPresEventStartDateName";
                oTcPresEventStartDateName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventStartDate.Controls.Add(oTcPresEventStartDateName);

                Literal oLtPresEventStartDateName = new Literal();
                oLtPresEventStartDateName.ID = "ltPresEventStartDateName";
                oLtPresEventStartDateName.Text = "Start Date:";
                oTcPresEventStartDateName.Controls.Add(oLtPresEventStartDateName);

				

                TableCell oTcPresEventStartDateText = new TableCell();
                oTcPresEventStartDateText.ID = "tcPresEventStartDateText";
                oTcPresEventStartDateText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventStartDate.Controls.Add(oTcPresEventStartDateText);

                this.ltPresEventStartDateText = new Literal();
				this.ltPresEventStartDateText.ID = "ltPresEventStartDateText";
                this.ltPresEventStartDateText.Text = "<b>STARTDATE</b>";
                oTcPresEventStartDateText.Controls.Add(ltPresEventStartDateText);
				#endregion

                #region Time
                TableRow oTrPresEventStartTime = new TableRow();
                oTrPresEventStartTime.ID = "trPresEventStartTime";
                oTbPresEventControl.Controls.Add(oTrPresEventStartTime);

                TableCell oTcPresEventStartTimeName = new TableCell();
                oTcPresEventStartTimeName.ID = "tcPresEventStartTimeName";
                oTcPresEventStartTimeName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventStartTime.Controls.Add(oTcPresEventStartTimeName);

                Literal oLtPresEventStartTimeName = new Literal();
                oLtPresEventStartTimeName.ID = "ltPresEventStartTimeName";
                oLtPresEventStartTimeName.Text = "Start Time:";
                oTcPresEventStartTimeName.Controls.Add(oLtPresEventStartTimeName);

                TableCell oTcPresEventStartTimeText = new TableCell();
                oTcPresEventStartTimeText.ID = "tcPresEventStartTimeText";
                oTcPresEventStartTimeText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventStartTime.Controls.Add(oTcPresEventStartTimeText);

				this.ltPresEventStartTimeText = new Literal();
				this.ltPresEventStartTimeText.ID = "ltPresEventStartTimeText";
				this.ltPresEventStartTimeText.Text = "<b>STARTTIME</b>";
				oTcPresEventStartTimeText.Controls.Add(ltPresEventStartTimeText);
				#endregion

                #region End Date
                TableRow oTrPresEventEndDate = new TableRow();
                oTrPresEventEndDate.ID = "trPresEventEndDate";
                oTbPresEventControl.Controls.Add(oTrPresEventEndDate);

                TableCell oTcPresEventEndDateName = new TableCell();
                oTcPresEventEndDateName.ID = "tcPresEventEndDateName";
                oTcPresEventEndDateName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventEndDate.Controls.Add(oTcPresEventEndDateName);

                Literal oLtPresEventEndDateName = new Literal();
                oLtPresEventEndDateName.ID = "ltPresEventEndDateName";
                oLtPresEventEndDateName.Text = "End Date:";
                oTcPresEventEndDateName.Controls.Add(oLtPresEventEndDateName);


                TableCell oTcPresEventEndDateText = new TableCell();
                oTcPresEventEndDateText.ID = "tcPresEventEndDateText";
                oTcPresEventEndDateText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventEndDate.Controls.Add(oTcPresEventEndDateText);

                this.ltPresEventEndDateText = new Literal();
                this.ltPresEventEndDateText.ID = "ltPresEventEndDateText";
                this.ltPresEventEndDateText.Text = "<b>ENDDATE</b>";
                oTcPresEventEndDateText.Controls.Add(ltPresEventEndDateText);
				#endregion

                #region End Time
                TableRow oTrPresEventEndTime = new TableRow();
                oTrPresEventEndTime.ID = "trPresEventEndTime";
                oTbPresEventControl.Controls.Add(oTrPresEventEndTime);

                TableCell oTcPresEventEndTimeName = new TableCell();
                oTcPresEventEndTimeName.ID = "tcPresEventEndTimeName";
                oTcPresEventEndTimeName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventEndTime.Controls.Add(oTcPresEventEndTimeName);

                Literal oLtPresEventEndTimeName = new Literal();
                oLtPresEventEndTimeName.ID = "ltPresEventEndTimeName";
                oLtPresEventEndTimeName.Text = "End Time:";
                oTcPresEventEndTimeName.Controls.Add(oLtPresEventEndTimeName);


                TableCell oTcPresEventEndTimeText = new TableCell();
                oTcPresEventEndTimeText.ID = "tcPresEventEndTimeText";
                oTcPresEventEndTimeText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventEndTime.Controls.Add(oTcPresEventEndTimeText);

                this.ltPresEventEndTimeText = new Literal();
                this.ltPresEventEndTimeText.ID = "ltPresEventEndTextHour";
                this.ltPresEventEndTimeText.Text = "<b>ENDTIME</b>";
                oTcPresEventEndTimeText.Controls.Add(ltPresEventEndTimeText);
				#endregion

                #region Location
                TableRow oTrPresEventLocation = new TableRow();
                oTrPresEventLocation.ID = "trPresEventLocation";
                oTbPresEventControl.Controls.Add(oTrPresEventLocation);

                TableCell oTcPresEventLocationName = new TableCell();
                oTcPresEventLocationName.ID = "tcPresEventLocationName";
                oTcPresEventLocationName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventLocation.Controls.Add(oTcPresEventLocationName);

                Literal oLtPresEventLocationName = new Literal();
                oLtPresEventLocationName.ID = "ltPresEventLocationName";
                oLtPresEventLocationName.Text = "Location:";
                oTcPresEventLocationName.Controls.Add(oLtPresEventLocationName);

                TableCell oTcPresEventLocationText = new TableCell();
                oTcPresEventLocationText.ID = "tcPresEventLocationText";
                oTcPresEventLocationText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventLocation.Controls.Add(oTcPresEventLocationText);

                this.ltPresEventLocationText = new Literal();
                this.ltPresEventLocationText.ID = "ltPresEventLocationText";
                this.ltPresEventLocationText.Text = "<b>LOCATION</b>";
                oTcPresEventLocationText.Controls.Add(ltPresEventLocationText);
				#endregion

                #region Category
                TableRow oTrPresEventCategory = new TableRow();
                oTrPresEventCategory.ID = "trPresEventCategory";
                oTbPresEventControl.Controls.Add(oTrPresEventCategory);

                TableCell oTcPresEventCategoryName = new TableCell();
                oTcPresEventCategoryName.ID = "tcPresEventCategoryName";
                oTcPresEventCategoryName.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventCategory.Controls.Add(oTcPresEventCategoryName);

                Literal oLtPresEventCategoryName = new Literal();
                oLtPresEventCategoryName.ID = "ltPresEventCategoryName";
                oLtPresEventCategoryName.Text = "Category:";
                oTcPresEventCategoryName.Controls.Add(oLtPresEventCategoryName);

                TableCell oTcPresEventCategoryText = new TableCell();
                oTcPresEventCategoryText.ID = "tcPresEventCategoryText";
                oTcPresEventCategoryText.HorizontalAlign = HorizontalAlign.Left;
                oTrPresEventCategory.Controls.Add(oTcPresEventCategoryText);

                this.ltPresEventCategoryText = new Literal();
                this.ltPresEventCategoryText.ID = "ltPresEventCategoryText";
                this.ltPresEventCategoryText.Text = "<b>CATEGORY</b>";
                oTcPresEventCategoryText.Controls.Add(ltPresEventCategoryText);
				#endregion
                #region Descp
                TableRow oTrPresEventDescription = new TableRow();
                oTrPresEventDescription.ID = "trPresEventDescription";
                oTbPresEventControl.Controls.Add(oTrPresEventDescription);

                TableCell oTcPresEventDescriptionName = new TableCell();
                oTcPresEventDescriptionName.ID = "tcPresEventDescriptionName";
                oTcPresEventDescriptionName.HorizontalAlign = HorizontalAlign.Left;
                oTcPresEventDescriptionName.VerticalAlign = VerticalAlign.Top;
                oTrPresEventDescription.Controls.Add(oTcPresEventDescriptionName);

                Literal oLtPresEventDescriptionName = new Literal();
                oLtPresEventDescriptionName.ID = "ltPresEventDescriptionName";
                oLtPresEventDescriptionName.Text = "Description:";
                oTcPresEventDescriptionName.Controls.Add(oLtPresEventDescriptionName);

                TableCell oTcPresEventDescriptionText = new TableCell();
                oTcPresEventDescriptionText.ID = "tcPresEventDescriptionText";
                oTcPresEventDescriptionText.HorizontalAlign = HorizontalAlign.Left;
                oTcPresEventDescriptionText.VerticalAlign = VerticalAlign.Top;
                oTcPresEventDescriptionText.Width = 400;
                oTrPresEventDescription.Controls.Add(oTcPresEventDescriptionText);

                this.ltPresEventDescriptionText = new Literal();
                this.ltPresEventDescriptionText.ID = "ltPresEventDescriptionText";
                // Marker text only. The real description is HTML-encoded on load, so line breaks
                // an author typed are not turned into <br> tags.
                this.ltPresEventDescriptionText.Text = "<b>DESCRIPTION<br>DESCRIPTION</b>";
                oTcPresEventDescriptionText.Controls.Add(ltPresEventDescriptionText);
                #endregion

                #region Error
                TableRow oTrPresEventErrorControl = new TableRow();
                oTrPresEventErrorControl.ID = "trPresEventErrorControl";
                oTbPresEventControl.Controls.Add(oTrPresEventErrorControl);

                TableCell oTcPresEventErrorControl = new TableCell();
                oTcPresEventErrorControl.ID = "tcPresEventErrorControl";
                oTcPresEventErrorControl.HorizontalAlign = HorizontalAlign.Left;
                oTcPresEventErrorControl.ColumnSpan = 2;
                oTrPresEventErrorControl.Controls.Add(oTcPresEventErrorControl);


                // Receives the validation message instead of the authoring literal when the save
                // is a temporary save for preview.
                this.ltPresEventErrorControl = new Literal();
                this.ltPresEventErrorControl.ID = "ltPresEventErrorControl";
                this.ltPresEventErrorControl.Visible = true;
                this.ltPresEventErrorControl.Text = "";
                oTcPresEventErrorControl.Controls.Add(ltPresEventErrorControl);
                #endregion

                presentationContainer.Controls.Add(oTbPresEventControl);


            }
            catch (Exception e)
            {
                // Assigns rather than appends, so earlier error text is replaced by this message.
                sErrorMessage = string.Format("\n\nAn error occured when creating the default controls in presentation mode in the private method 'CreatePresentationEventDefaultChildControls'.\n"
                    + "The error message is: '{0}'.", e.Message);
            }


		}
		/// <summary>
		/// Empty hook for subclasses. CreatePresentationChildControls calls it last, outside its
		/// try block, so it runs even after a failure, and any exception it throws is not caught by
		/// this class.
		/// </summary>
		protected virtual void CreatePresentationEventChildControls(BaseModeContainer presentationContainer)
		{
		}

		/// <summary>
		/// Sealed so that subclasses extend presentation through
		/// CreatePresentationEventChildControls rather than replace it. It resets the event fields,
		/// builds the default table only when DefaultControls is true, adds the debug literal, and
		/// then hands over to the hook.
		/// </summary>
		protected sealed override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{	
			try 
			{	
                // Set default values of the event data
                this.EventTitle = string.Format("Title");
                // Defaults matching the authoring override. The load step then runs
                // LoadPHDataXmlDocument on the stored XML before the values are displayed.
                this.StartDate = DateTime.Now;
                this.EndDate = DateTime.Now.AddDays(1);
                this.Location = string.Format("Location");
                this.Category = string.Format("Category");
                this.Description = string.Format("Description");

                // When this is false, no presentation literals exist and the load override skips
                // the step that would write to them.
                if (bDefaultControls)
					this.CreatePresentationEventDefaultChildControls(presentationContainer);

				// This literal gets no text here. LoadPlaceholderContentForPresentation fills it
				// only if loading fails.
				if (this.bDebug)
				{
					ltErrorPres = new Literal();
					ltErrorPres.ID = "ltErrorPres";
					ltErrorPres.Visible = bDebug;
					presentationContainer.Controls.Add(ltErrorPres);
				}
			}
			catch(Exception e)
			{
				// Appends, so a message recorded earlier in this request is kept in front of this
				// one.
				this.sErrorMessage = sErrorMessage + string.Format("\n\nAn error occurred in the overloaded method 'CreatePresentationChildControls'.\n"
					+ "The error message is: '{0}'.", e.Message);

				if (this.bDebug)
				{
					ltErrorPres = new Literal();
					ltErrorPres.ID = "ltErrorPres";
					ltErrorPres.Text = this.sErrorMessage;
					ltErrorPres.Visible = bDebug;
					presentationContainer.Controls.Add(ltErrorPres);
				}
			}
			
			// pass control to the user created method at the end of this method.
			CreatePresentationEventChildControls(presentationContainer);
		}

#endregion

		
#region LoadPlaceholderContentFor[Mode]

		/// <summary>
		/// Copies the event fields into the authoring inputs: text fields directly, dates as short
		/// date strings, and times as list indexes. It must run after
		/// CreateAuthoringEventDefaultChildControls has created the inputs, or the first assignment
		/// throws and is recorded below.
		/// </summary>
		private void LoadPlaceholderDefaultContentForAuthoring(PlaceholderControlEventArgs e)
		{
			try
			{
				this.tbAuthEventTitleText.Text = EventTitle;
                this.tbAuthEventStartText.Text = StartDate.ToShortDateString();
                // The index equals the hour because the hour list holds "00" to "23" in order, so
                // 14 selects "14".
                this.lbAuthEventStartTextHour.SelectedIndex = StartDate.Hour;
                // Integer division rounds down to a quarter hour: 59 / 15 = 3 selects "45", and 14
                // / 15 = 0 selects "00".
                this.lbAuthEventStartTextMinute.SelectedIndex = StartDate.Minute / 15;
                this.tbAuthEventEndText.Text = EndDate.ToShortDateString();
                this.lbAuthEventEndTextHour.SelectedIndex = EndDate.Hour;
                this.lbAuthEventEndTextMinute.SelectedIndex = EndDate.Minute / 15;
                this.tbAuthEventLocationText.Text = Location;
                this.tbAuthEventCategoryText.Text = Category;
                this.tbAuthEventDescriptionText.Text = Description;
			}
			catch(Exception error)
			{
				sErrorMessage = string.Format("\n\nAn error occured when loading the values in the default controls in authoring mode in the private method "
					+ "'LoadPlaceholderDefaultContentForAuthoring'.\n" + "The error message is: '{0}'.", error.Message);
			}
		}
		
		/// <summary>
		/// Sealed so that authoring load always passes the stored XML through LoadPHDataXmlDocument
		/// before filling the inputs from the event fields.
		/// </summary>
		protected sealed override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			try
			{
				// The bound placeholder is cast to XmlPlaceholder, which matches the
				// SupportedPlaceholderDefinitionType attribute on the class. Its XmlAsString is
				// what SavePlaceholderContent writes.
				LoadPHDataXmlDocument(((XmlPlaceholder) this.BoundPlaceholder).XmlAsString);
				// Runs after the XML step, so the inputs show whatever the event fields hold once
				// that step returns, or the defaults set during creation.
				LoadPlaceholderDefaultContentForAuthoring(e);
			}
			catch(Exception error)
			{
				sErrorMessage = sErrorMessage + string.Format("\n\nAn error has occured in the overloaded function 'LoadPlaceholderContentForAuthoring'.\n"
					+ "The error message is: '{0}'.", error.Message);

				// ltErrorAuth exists only when Debug was true at creation, which this same check
				// guards.
				if (bDebug)
					ltErrorAuth.Text = sErrorMessage;
			}
		}
		

		/// <summary>
		/// Writes the event fields into the presentation literals. Title, location, category and
		/// description are HTML-encoded, so markup typed by an author is shown as text. Dates and
		/// times use the short formats of the current thread's culture.
		/// </summary>
		private void LoadPlaceholderDefaultContentForPresentation(PlaceholderControlEventArgs e)
		{
			try
			{
				// Encoding matters because a Literal outputs its Text unchanged.
				this.ltPresEventTitleText.Text = System.Web.HttpUtility.HtmlEncode(EventTitle);

				// Date and time come from one DateTime and go into separate literals, for example
				// a stored 14:45 start shows its date in one row and the time in the next.
				this.ltPresEventStartDateText.Text = StartDate.ToShortDateString();
				this.ltPresEventStartTimeText.Text = StartDate.ToShortTimeString();

                this.ltPresEventEndDateText.Text = EndDate.ToShortDateString();
                this.ltPresEventEndTimeText.Text = EndDate.ToShortTimeString();

                this.ltPresEventLocationText.Text = System.Web.HttpUtility.HtmlEncode(Location);

                this.ltPresEventCategoryText.Text = System.Web.HttpUtility.HtmlEncode(Category);

                this.ltPresEventDescriptionText.Text = System.Web.HttpUtility.HtmlEncode(Description);
			}
			catch(Exception error)
			{
				sErrorMessage = string.Format("\n\nAn error occured when loading the values in the default controls in presentation mode in the private method "
					+ "'LoadPlaceholderDefaultContentForPresentation'.\n" + "The error message is: '{0}'.", error.Message);
			}

		}
		
		/// <summary>
		/// Empty hook for subclasses. It is called after the default loading, outside the try
		/// block, so it runs even when loading failed.
		/// </summary>
		protected virtual void LoadEventPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
		}

		/// <summary>
		/// Sealed so that presentation load always reads the stored XML first. The default literals
		/// are filled only when DefaultControls is true, then the subclass hook runs.
		/// </summary>
		protected sealed override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			try
			{
				// The same read of the stored XML as in authoring mode, so both modes work from
				// the same event field values.
				LoadPHDataXmlDocument(((XmlPlaceholder) this.BoundPlaceholder).XmlAsString);
				
				// Skipping this when DefaultControls is false matters, because the literals it
				// writes to were never created.
				if (bDefaultControls)
					LoadPlaceholderDefaultContentForPresentation(e);
			}
			catch(Exception error)
			{
				sErrorMessage = sErrorMessage + string.Format("\n\nAn error has occured in the overloaded function 'LoadPlaceholderContentForPresentation'.\n" 
					+ "The error message is: '{0}'.", error.Message);
				
				// ltErrorPres was created only if Debug was true during creation, and this check
				// guards the same condition.
				if (bDebug)
					this.ltErrorPres.Text = sErrorMessage;
			}

			// pass control to the user created method at the end of this method.
			LoadEventPlaceholderContentForPresentation(e);
		}
#endregion
		
		
#region SaveEventPlaceholderContent
		/// <summary>
		/// Reads the posted authoring inputs back into the event fields. Each date is the parsed
		/// day from its text box, plus the hour list index as hours, plus the minute list index
		/// times 15 minutes. For example, hour index 14 and minute index 3 give 14:45 on the parsed
		/// day.
		/// </summary>
		private void SaveEventPlaceholderDefaultContent(PlaceholderControlSaveEventArgs e)
		{
			try
			{
                // The culture comes from the browser's first listed language, the same rule
                // ValidateDefaultControl uses, so the text that passed validation is read here the
                // same way. A missing list or an unknown culture name throws and ends this method
                // in the catch.
                System.Globalization.CultureInfo oCinfo = new System.Globalization.CultureInfo(this.Context.Request.UserLanguages[0]);

                this.EventTitle = tbAuthEventTitleText.Text;
                // The text holds only a date, so parsing gives midnight of that day, and the next
                // two lines add the time. The same text can mean different days under different
                // cultures, so the box text and this culture have to agree.
                this.StartDate = DateTime.Parse(tbAuthEventStartText.Text, oCinfo);
                // Adding SelectedIndex works as the hour only because item n of the list is hour
                // n.
                this.StartDate = this.StartDate.AddHours(Convert.ToDouble(this.lbAuthEventStartTextHour.SelectedIndex));
                // Index 2 gives 2 * 15 = 30 minutes. The minute item values are never used.
                this.StartDate = this.StartDate.AddMinutes(Convert.ToDouble(this.lbAuthEventStartTextMinute.SelectedIndex) * 15);

                // The end date is built the same way as the start date, from its own box and
                // lists.
                this.EndDate = DateTime.Parse(tbAuthEventEndText.Text, oCinfo);
                this.EndDate = this.EndDate.AddHours(Convert.ToDouble(this.lbAuthEventEndTextHour.SelectedIndex));
                this.EndDate = this.EndDate.AddMinutes(Convert.ToDouble(this.lbAuthEventEndTextMinute.SelectedIndex) * 15);

                this.Location = tbAuthEventLocationText.Text;
                this.Category = tbAuthEventCategoryText.Text;
                this.Description = tbAuthEventDescriptionText.Text;

			}
			catch (Exception error)
			{
				// Assigns, replacing earlier text. Fields not yet reassigned when the error
				// happened keep their previous values, and SavePlaceholderContent still goes on to
				// write the XML.
				sErrorMessage = string.Format("\n\nAn error occured when setting the properties' value in the private method 'SaveEventPlaceholderDefaultContent'.\n"
					+ "The error message is: '{0}'.", error.Message);
			}

		}
		
		/// <summary>
		/// Empty hook for subclasses. It runs after the default fields are read from the form and
		/// before the XML is built, so changes it makes to the event fields are what gets stored.
		/// </summary>
		protected virtual void SaveEventPlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
		}
		
		/// <summary>
		/// Sealed so the order is fixed: read the form into the fields, let the subclass adjust
		/// them, then serialise the fields and assign the result to the bound XmlPlaceholder.
		/// Errors from the XML step are recorded, not thrown.
		/// </summary>
		protected sealed override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{			
			// save what is default
			SaveEventPlaceholderDefaultContent(e);
			
			// pass control to the user created method in the middle of the method.
			SaveEventPlaceholderContent(e);
			
			// write this placeholder control's management data
			try
			{
				// Whatever document comes back is stored, including a partly built one if
				// CreatePHDataXmlDocument caught an error part-way.
				XmlDocument oPlaceholderXmlDocument = CreatePHDataXmlDocument();

				((XmlPlaceholder) this.BoundPlaceholder).XmlAsString = oPlaceholderXmlDocument.InnerXml;
			}
			catch (Exception error)
			{
				// Appends this message to any text recorded earlier in the save.
				sErrorMessage = sErrorMessage + string.Format("\n\nAn error has occured in the overloaded function 'SavePlaceholderContent'.\nThe error message is: '{0}'", error.Message);
			}
		}
#endregion
		
		
#region CreatePHDataXmlDocument
		/// <summary>
		/// Builds the stored XML: a root element named by xmlRootNode with one child per value, in
		/// a fixed order. Each date is split into six numeric elements instead of one formatted
		/// string. These element names are the stored format of the placeholder.
		/// </summary>
		private XmlDocument CreatePHDataXmlDocument()
		{
			XmlDocument oPhDataDoc = new XmlDocument();
			
			try
			{
				// Starting from an empty root element gives the document its DocumentElement,
				// which every later element is appended to.
				oPhDataDoc.LoadXml("<" + xmlRootNode + "></" + xmlRootNode + ">");
				XmlNode placeHolderXmlNode = oPhDataDoc.DocumentElement;


                XmlElement xmlEventTitle = oPhDataDoc.CreateElement("Title");
                // InnerText escapes XML special characters, so a title containing < or & is stored
                // as text, not markup.
                xmlEventTitle.InnerText = EventTitle;
                placeHolderXmlNode.AppendChild(xmlEventTitle);

                XmlElement xmlStartDay = oPhDataDoc.CreateElement("StartDay");
                // Plain integers without padding: a start of 14:45 on the 5th gives StartDay "5",
                // StartHour "14", StartMinute "45".
                xmlStartDay.InnerText = StartDate.Day.ToString();
                placeHolderXmlNode.AppendChild(xmlStartDay);

                XmlElement xmlStartMonth = oPhDataDoc.CreateElement("StartMonth");
                xmlStartMonth.InnerText = StartDate.Month.ToString();
                placeHolderXmlNode.AppendChild(xmlStartMonth);

                XmlElement xmlStartYear = oPhDataDoc.CreateElement("StartYear");
                xmlStartYear.InnerText = StartDate.Year.ToString();
                placeHolderXmlNode.AppendChild(xmlStartYear);

                XmlElement xmlStartHour = oPhDataDoc.CreateElement("StartHour");
                xmlStartHour.InnerText = StartDate.Hour.ToString();
                placeHolderXmlNode.AppendChild(xmlStartHour);

                XmlElement xmlStartMinute = oPhDataDoc.CreateElement("StartMinute");
                // After a save through the default controls this is always 0, 15, 30 or 45.
                xmlStartMinute.InnerText = StartDate.Minute.ToString();
                placeHolderXmlNode.AppendChild(xmlStartMinute);

                XmlElement xmlStartSecond = oPhDataDoc.CreateElement("StartSecond");
                // After a save through the default controls this is 0, because the parsed date
                // starts at midnight and only hours and minutes are added to it.
                xmlStartSecond.InnerText = StartDate.Second.ToString();
                placeHolderXmlNode.AppendChild(xmlStartSecond);

                XmlElement xmlEndDay = oPhDataDoc.CreateElement("EndDay");
                xmlEndDay.InnerText = EndDate.Day.ToString();
                placeHolderXmlNode.AppendChild(xmlEndDay);

                XmlElement xmlEndMonth = oPhDataDoc.CreateElement("EndMonth");
                xmlEndMonth.InnerText = EndDate.Month.ToString();
                placeHolderXmlNode.AppendChild(xmlEndMonth);

                XmlElement xmlEndYear = oPhDataDoc.CreateElement("EndYear");
                xmlEndYear.InnerText = EndDate.Year.ToString();
                placeHolderXmlNode.AppendChild(xmlEndYear);

                XmlElement xmlEndHour = oPhDataDoc.CreateElement("EndHour");
                xmlEndHour.InnerText = EndDate.Hour.ToString();
                placeHolderXmlNode.AppendChild(xmlEndHour);

                XmlElement xmlEndMinute = oPhDataDoc.CreateElement("EndMinute");
                xmlEndMinute.InnerText = EndDate.Minute.ToString();
                placeHolderXmlNode.AppendChild(xmlEndMinute);

                XmlElement xmlEndSecond = oPhDataDoc.CreateElement("EndSecond");
                xmlEndSecond.InnerText = EndDate.Second.ToString();
                placeHolderXmlNode.AppendChild(xmlEndSecond);

                XmlElement xmlLocation = oPhDataDoc.CreateElement("Location");
                xmlLocation.InnerText = Location;
                placeHolderXmlNode.AppendChild(xmlLocation);

                XmlElement xmlCategory = oPhDataDoc.CreateElement("Category");
                xmlCategory.InnerText = Category;
                placeHolderXmlNode.AppendChild(xmlCategory);

                XmlElement xmlDescription = oPhDataDoc.CreateElement("Description");
                xmlDescription.InnerText = Description;
                placeHolderXmlNode.AppendChild(xmlDescription);
			}
			catch (Exception e)
			{
				// Appends the error and falls through to return the document as built so far,
				// which may lack the later elements.
				sErrorMessage = sErrorMessage + string.Format("\n\nAn error has occured in the private function 'CreatePHDataXmlDocument'.\nThe error message is: '{0}'.", e.Message);
			}
			
			// Never null: at worst this is the empty document created at the top, if even LoadXml
			// failed.
			return oPhDataDoc;
		}
#endregion
		
		
#region Validation
		
		
		
		// Validates the user's input to ensure the control is valid - this is obviously down to the template developer
		// However, default validation will occur:
		// start date before end date
		// title no more than 100 characters
		// description no more than 3200 characters
		
		// user created validation
		protected virtual bool ValidateCustomControls()
		{
			// Default custom validation accepts everything. A subclass overrides it to add rules,
			// and it runs only when the default checks have passed.
			return true;
		}
		
		// private method to validate the user's input
		private void ValidateControl(PlaceholderControlSavingEventArgs oEvent)
		{
			// The initial true is replaced at once by the result of the default checks.
			bool bValid = true;
			
			// Makes sure the authoring inputs exist before they are read. The validation reads
			// their Text and dereferences them without null checks.
			this.EnsureChildControls();
			
			// validate default controls
			bValid = this.ValidateDefaultControl(oEvent);
			
			// pass control to the user created validation				
			bValid = (bValid && this.ValidateCustomControls());
			
			// Setting Cancel from the combined result means a failing custom check also cancels
			// the save, even though only the default checks call DisplayUserError.
			oEvent.Cancel = !bValid; 
		}
		
		/// <summary>
		/// Shows a message in red in the error literal that fits the kind of save. It cancels the
		/// save itself only for a real save, not a preview save, but ValidateControl sets Cancel
		/// from the result in both cases.
		/// </summary>
		private void DisplayUserError(string sError, PlaceholderControlSavingEventArgs oEvent)
		{
			// A preview save writes into the presentation error literal, which exists only if the
			// presentation default controls were created.
			if (oEvent.IsTemporarySaveForPreview)
				ltPresEventErrorControl.Text = string.Format("<span><font size=1 color='red'><b>{0}</b></font></span>", sError);
			else
			{
				// The text written here is what OnSavingContent later reads back as the error
				// message.
				ltAuthEventErrorControl.Text = string.Format("<span><font size=1 color='red'><b>{0}</b></font></span>", sError);
				// Cancelling here as well means a real save is cancelled at the point the error is
				// shown, before ValidateControl's own assignment.
				oEvent.Cancel = true;
			}
		}

		// validate the default controls
		private bool ValidateDefaultControl(PlaceholderControlSavingEventArgs oEvent)
		{
			// This stays false only if clearing the error literal throws. Otherwise it is set to
			// true just below, inside the try block, and back to false by a caught error.
			bool bValid = false;

			// clear error return
			if (oEvent.IsTemporarySaveForPreview)
				ltPresEventErrorControl.Text = "";
			else
				ltAuthEventErrorControl.Text = "";
			
			// Everything that can throw, from building the culture to parsing the dates, is inside
			// this block, so any failure becomes a validation error rather than an exception
			// leaving the save.
			try
			{			
				bValid = true;
				// This uses the same culture rule as saving, the browser's first listed language.
				// If the request sends no language, the indexing throws, the general catch below
				// reports a validation error, and bValid is set to false, so the save is cancelled.
				System.Globalization.CultureInfo oCinfo = new System.Globalization.CultureInfo(this.Context.Request.UserLanguages[0]);

                // Always true at this point. It keeps the date check in the same guarded form as
                // the checks after it.
                if (bValid)
                {
                    // Only the date text boxes are compared, not the hour and minute lists, so
                    // start and end on the same day pass whatever times are selected.
                    DateTime dStartDate = DateTime.Parse(this.tbAuthEventStartText.Text, oCinfo);
                    DateTime dEndDate = DateTime.Parse(this.tbAuthEventEndText.Text, oCinfo);
                    // A start later than the end fails. Equal dates pass.
                    if (dStartDate > dEndDate)
                    {
                        bValid = false;
                        this.DisplayUserError("Please specify a start date before the end date.", oEvent);
                    }
                }

                 // check event title is given
                if ((bValid) && (this.tbAuthEventTitleText.Text.Trim().Length == 0))
                {
                    // Every check is guarded by bValid, so only the first failing rule is shown,
                    // in this order: dates, title empty, title length, location empty, location
                    // length, category empty, category length, description length. Lengths are
                    // measured after Trim, so leading and trailing spaces do not count.
                    bValid = false;
                    this.DisplayUserError("Please specify an event title.", oEvent);
                }

                // check event title length
                if ((bValid) && (this.tbAuthEventTitleText.Text.Trim().Length > 100))
                {
                    bValid = false;
                    this.DisplayUserError("The event title cannot be more than 100 characters.", oEvent);
                }

                // check event location is given
                if ((bValid) && (this.tbAuthEventLocationText.Text.Trim().Length == 0))
                {
                    bValid = false;
                    this.DisplayUserError("Please specify an event location.", oEvent);
                }

                // check event location length
                if ((bValid) && (this.tbAuthEventLocationText.Text.Trim().Length > 100))
                {
                    bValid = false;
                    this.DisplayUserError("The event location cannot be more than 100 characters.", oEvent);
                }

                // check event category is given
                if ((bValid) && (this.tbAuthEventCategoryText.Text.Trim().Length == 0))
                {
                    bValid = false;
                    this.DisplayUserError("Please specify an event category.", oEvent);
                }

                // check event category length
                if ((bValid) && (this.tbAuthEventCategoryText.Text.Trim().Length > 100))
                {
                    bValid = false;
                    this.DisplayUserError("The event category cannot be more than 100 characters.", oEvent);
                }

                // check event description length
                if ((bValid) && (this.tbAuthEventDescriptionText.Text.Trim().Length > 3200))
                {
                    // The description may be empty. Only its trimmed length is limited, to 3200
                    // characters.
                    bValid = false;
                    this.DisplayUserError("The event description cannot be more than 3200 characters.", oEvent);
                }
            }
			catch 
			{
				// Any exception, such as unparsable date text or a missing browser language, ends
				// in this one generic message.
				bValid = false;
				DisplayUserError("An error occured whilst validating the Event data.", oEvent);
			}
			
					
			// The same value decides, through ValidateControl, whether custom validation runs and
			// whether the save is cancelled.
			return bValid;
		}


#endregion

		
#region CLASS OVERRIDES
		// The control is short lived.
		// Because the whole of the placeholder is recreated, retrieved and rendered each time, and all control's are created explicitly on each request,
		// then view state is not required for this control
		protected sealed override void OnInit(EventArgs e)
		{
			// check license - throws exception
			ValidateLicense();

			// View state is switched off only when a new page is being authored. In every other
			// mode the control keeps the base setting.
			if (WebAuthorContextMode.AuthoringNew == WebAuthorContext.Current.Mode)
				this.EnableViewState = false;

			// The license check above runs before the base initialisation, so an exception from it
			// stops OnInit before the base class initialises.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Runs the base handling first, then this control's validation. A cancelled save is also
		/// reported to the web author context as a failed placeholder save.
		/// </summary>
		protected override void OnSavingContent(PlaceholderControlSavingEventArgs e)
		{
			// Called before validation, so the event arguments are passed to ValidateControl after
			// the base class has handled them.
			base.OnSavingContent (e);

			// ensures the content entered by the user is valid
			ValidateControl (e);

			// Cancel here can come from the base call, from DisplayUserError or from
			// ValidateControl.
			if (e.Cancel)
        	{
		        	string sErrorMsg;

			// Reads back the literal that DisplayUserError wrote for this kind of save, so the
			// raised error carries the same text the author sees.
			if (e.IsTemporarySaveForPreview)
				sErrorMsg = ltPresEventErrorControl.Text;
			else
				sErrorMsg = ltAuthEventErrorControl.Text;

		        	// The message is wrapped in a FormatException and reported as a failed
		        	// placeholder save.
		        	WebAuthorContext.Current.RaiseErrorEvent(new WebAuthorErrorEventArgs(ErrorModeContainer.FailedSavePlaceholder, 
								new FormatException(sErrorMsg)));
			}
		}
		#endregion
        
        #region ValidateLicense

		// Throws exception if there is any problem with license details
		private void ValidateLicense()
		{
			try
			{
				// Revalidation happens only when no license is cached or the cached check was made
				// on an earlier day. So LicenseManager is asked at most once a day across all
				// instances, unless the cache is empty.
				bool bRevalidate = false;
        		
				// A null cache means no earlier validation has succeeded in this application, so
				// the first OnInit always revalidates.
				if (license == null)
					bRevalidate = true;
				else if (lastDate != DateTime.Today)
					bRevalidate = true;

				// LicenseManager.Validate throws a LicenseException when no valid license can be
				// granted. That exception is caught below and replaced by the final generic one.
				if (bRevalidate)
				{
					// Validate license
					license =  (PlusPackLicense) LicenseManager.Validate(typeof(EventPlaceHolder), this);
					// Recorded only after a successful Validate call, so a failing call leaves the
					// date unchanged and the next OnInit tries again.
					lastDate = DateTime.Today;
				}

				// Only Valid, and Trial without the warning, reach a return. The Debug, Missing
				// and Expired states, and any exception raised in this block, end at the throw
				// after the catch.
				switch(license.Validity)
				{
					// A full license returns at once, with no further checks on any day.
					case MSIBLicenseValidator.LicenseState.Valid:
        				return;
            
					case MSIBLicenseValidator.LicenseState.Trial:
						// The remaining days are computed only on the first check of each day.
						// Later calls that day skip straight to the return.
						if (bRevalidate)
						{
							// lastDate was just set to today, so this is the span from today to
							// the expiry day, with both dates at midnight.
							TimeSpan daysRemaining = license.ExpiryDate.Date.Subtract(lastDate);

							// Counts today as one of the remaining days: an expiry 6 days from now
							// gives 1 + 6 = 7, and an expiry today gives 1.
							int iDays = 1 + daysRemaining.Days;
            				
							// From 7 remaining days down, this exception is raised inside the try
							// and caught below, so the call ends with the final exception instead
							// of returning.
							if (iDays <= 7)
								throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", iDays));
						}
        					return;

					// Both states leave the switch through break and fall through to the final
					// throw.
					case MSIBLicenseValidator.LicenseState.Debug:
					case MSIBLicenseValidator.LicenseState.Missing:
						break;

					// The message thrown here is caught and discarded by the empty catch below,
					// like every other exception in this block.
					case MSIBLicenseValidator.LicenseState.Expired:
						throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
				}
			}
			catch
			{}
			
			// Every path that does not return above ends here, and the exception propagates out of
			// OnInit.
			throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
		}
		#endregion
	}
}
