/*
 * Lets an author mark a CMS posting as news for its section page, the home page or both, and pick
 * a news type for each from an XML list. In authoring mode, CreateAuthoringChildControls builds a
 * checkbox and drop-down pair for each target from the navType nodes of the NewsTypes file, plus
 * HTML and image placeholders for the article title, summary and image.
 * LoadPlaceholderContentForAuthoring then restores the checkboxes and selections from the stored
 * news records, and SavePlaceholderContent writes or deletes those records through NewsData; what
 * is stored and restored is the drop-down's selected index, not the item value. OnInit first
 * checks a license held in a static field shared by all instances, revalidated when it is missing
 * or on a new day. Errors are shown in a label in Debug mode and logged in Production mode.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Windows.Forms.Design;
using System.Drawing.Design;

using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;

using braveno.ComponentModel.LicenseProvider;
using VelleDor;
using VelleDor.Web.UI;
using dalbeDor.CmsNews;
using dalbeDor.CmsNews.NewsData;
using dalbeDor.Generic.Utils;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// Web control that creates authoring and presentation controls for a news promoter
	/// </summary>
	[ToolboxData("<{0}:NewsPromoter runat=\"server\"></{0}:NewsPromoter>")]
    [SupportedPlaceholderDefinitionTypeAttribute(typeof(XmlPlaceholderDefinition))]
    [LicenseProviderAttribute(typeof(braveno.ComponentModel.LicenseProvider.PlusPackLicenseProvider))]
    public class NewsPromoter : BasePlaceholderControl
	{
        /// <summary>
        /// Shared by every instance in the process: ValidateLicense fills it and Dispose clears it,
        /// so the next OnInit validates again.
        /// </summary>
        private static PlusPackLicense license = null;
        /// <summary>
        /// Day on which the cached license was last validated; it is compared with DateTime.Today
        /// so that validation repeats at most once per calendar day while a license is cached.
        /// </summary>
        private static DateTime lastDate;

        #region Privates
        /// <summary>
        /// Default sizes, names and texts; each is copied into an instance field below, which the
        /// matching property can override per control.
        /// </summary>
        private const int mcintTITLE_PH_WIDTH               = 400;
        private const int mcintTITLE_PH_HEIGHT              = 50;
        private const int mcintSUMMARY_PH_WIDTH             = 400;
        private const int mcintSUMMARY_PH_HEIGHT            = 150;
        private const string mcstrBACKGROUND_CLASS          = "news_control_background_class";
        private const string mcstrTEXT_CLASS                = "news_control_text_class";
        private const string mcstrTITLE_CLASS               = "news_control_title_class";
        private const string mcstrCONTROL_TITLE             = "News Promoter";
        /// <summary>
        /// Default location of the news types XML file, read each time the authoring controls are
        /// built.
        /// </summary>
        private const string mcstrNEWS_TYPES_PATH           = "C:\\NewsTypes.xml";
        private const string mcstrTITLE_PH_NAME             = "news_title";
        private const string mcstrSUMMARY_PH_NAME           = "news_summary";
        private const string mcstrIMAGE_PH_NAME             = "news_image";
        private const string mcstrCHANNEL_TEXT              = "Include on section page";
        private const string mcstrHOMEPAGE_TEXT             = "Include on home page";
        
        /// <summary>
        /// Authoring-mode controls, created in CreateAuthoringChildControls and read back by the
        /// load and save methods, which call EnsureChildControls first so that these exist.
        /// </summary>
        private Table m_table                               = null;
		private CheckBox m_channelCheckBox                  = null;
        private DropDownList m_channelList                  = null;
		private CheckBox m_frontpageCheckBox                = null;
		private DropDownList m_frontpageList                = null;
        /// <summary>
        /// Created only in Debug mode, by the authoring build or its error handlers, so the load
        /// and save handlers use it only in their Debug branches.
        /// </summary>
        private Label m_errorLabel                          = null;
        /// <summary>
        /// Selects error reporting: Debug writes messages into m_errorLabel, and Production passes
        /// exceptions to ExceptionUtil.LogException.
        /// </summary>
        private EnmMode m_devMode                           = EnmMode.Debug;

        private string m_backgroundClass                    = mcstrBACKGROUND_CLASS;
        private string m_textClass                          = mcstrTEXT_CLASS;
        private string m_channelText                        = mcstrCHANNEL_TEXT;
        private string m_frontpageText                      = mcstrHOMEPAGE_TEXT;
        private string m_newsTypes                          = mcstrNEWS_TYPES_PATH;
        private string m_newsTitle                          = mcstrCONTROL_TITLE;
        private string m_titleClass                         = mcstrTITLE_CLASS;

        private string m_titlePhName                        = mcstrTITLE_PH_NAME;
        private string m_summaryPhName                      = mcstrSUMMARY_PH_NAME;
        private string m_imagePhName                        = mcstrIMAGE_PH_NAME;
        private int m_titlePhWidth                          = mcintTITLE_PH_WIDTH;
        private int m_titlePhHeight                         = mcintTITLE_PH_HEIGHT;
        private int m_summaryPhWidth                        = mcintSUMMARY_PH_WIDTH;
        private int m_summaryPhHeight                       = mcintSUMMARY_PH_HEIGHT;
        #endregion

        #region Controls
            /// <summary>
            /// Recreated on each build in either mode; each one binds to the placeholder definition
            /// named by the matching name field.
            /// </summary>
            protected HtmlPlaceholderControl newsTitlePH;
            protected HtmlPlaceholderControl newsSummaryPH;
            protected SingleImagePlaceholderControl newsImagePH;
        #endregion

        #region Constructors
            /// <summary>
		    /// Constructor
		    /// </summary>
		    public NewsPromoter()
		    {
			
		    }

        /// <summary>
        /// The license is checked before base initialisation runs.
        /// </summary>
        protected sealed override void OnInit(EventArgs e)
        {
            ValidateLicense();
            base.OnInit(e);
        }

        /// <summary>
        /// Function to check the validity of the license
        /// </summary>
        private void ValidateLicense()
        {
            // Every exception thrown in this block is caught by the empty catch at its end,
            // including the trial warning, the expiry and missing-license messages and any failure
            // from LicenseManager.Validate, so OnInit then goes on to base.OnInit.
            try
            {
                // first assume no validation needed
                bool boolRevalidate = false;

                // if there is no license...
                if (license == null)
                {   // ... then obviously we need some validation
                    // There is no cached license yet, or Dispose has cleared it.
                    boolRevalidate = true;
                }
                else
                {
                    // get today's date...
                    if (lastDate != DateTime.Today)
                    {
                        // A cached license is revalidated on the first call of each new day.
                        boolRevalidate = true;
                    }
                }

                if (boolRevalidate)
                {
                    // LicenseManager uses the provider named in the class's LicenseProvider
                    // attribute; the result is cast to the pack license type and cached for all
                    // instances.
                    license = (PlusPackLicense)LicenseManager.Validate(typeof(NewsPromoter), this);
                    lastDate = DateTime.Today;
                }

                // The validity of the cached license is checked on every call, even when no
                // revalidation happened.
                switch (license.Validity)
                {
                    case MSIBLicenseValidator.LicenseState.Valid:
                        break; // Fully licenced - nothing to do here

                    case MSIBLicenseValidator.LicenseState.Trial:
                        // The expiry warning is raised only on the call that revalidated, so at
                        // most once per day while the license stays cached.
                        if (boolRevalidate)
                        {
                            // trial license - warn user if expiring soon...
                            DateTime dtExpire = license.ExpiryDate.Date;
                            TimeSpan ts = dtExpire.Subtract(lastDate);
                            // Today counts as a day left: an expiry six days after today gives
                            // ts.Days of 6 and intDaysLeft of 7, which triggers the warning, and
                            // an expiry of today gives 1.
                            int intDaysLeft = ts.Days + 1;
                            if (intDaysLeft <= 7)
                            {
                                throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", intDaysLeft));
                            }
                        }
                        break;

                    // An expired trial, and any state other than Valid or Trial, ends in an
                    // exception that the catch below absorbs.
                    case MSIBLicenseValidator.LicenseState.TrialExpired:
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");

                    default:
                        {
                            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
                        }
                }
            }
            catch
            {

            }
        }
        #endregion
        #region Enums
            /// <summary>
            /// Chooses how errors are reported; see m_devMode.
            /// </summary>
            public enum EnmMode
            {
                Debug       = 0,
                Production  = 1
            }
        #endregion

        #region Properties
            #region News Promoter
                /// <summary>
                /// Caption of the section-page checkbox in authoring mode.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("The text that appears above the channel drop down box")]
                public string ChannelHighlightText
                {
                    get { return m_channelText; }
                    set { m_channelText = value; }
                }

                /// <summary>
                /// Caption of the home-page checkbox in authoring mode.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("The text that appears above the front page drop down box")]
                public string FrontPageHighlightText
                {
                    get { return m_frontpageText; }
                    set { m_frontpageText = value; }
                }

                /// <summary>
                /// Debug shows error text inside the control; Production logs it instead.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [DefaultValue(EnmMode.Debug)]
                [Description("Development mode")]
                public EnmMode Mode
                {
                    get { return m_devMode; }
                    set { m_devMode = value; }
                }

                /// <summary>
                /// Path passed to File.Exists and XmlDocument.Load; the file needs
                /// navTypeList/navType elements, each with a name attribute.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Location of the XML file containing the different news types")]
                [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
                public string NewsTypes
                {
                    get { return m_newsTypes; }
                    set { m_newsTypes = value; }
                }

                /// <summary>
                /// This name and the next two are bound through PlaceholderToBind in both authoring
                /// and presentation modes.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Name of placeholder definition which stores news article title")]
                public string TitlePlaceholderName
                {
                    get { return m_titlePhName; }
                    set { m_titlePhName = value; }
                }

                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Name of placeholder definition which stores news article image")]
                public string ImagePlaceholderName
                {
                    get { return m_imagePhName; }
                    set { m_imagePhName = value; }
                }

                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Name of placeholder definition which stores news article summary")]
                public string SummaryPlaceholderName
                {
                    get { return m_summaryPhName; }
                    set { m_summaryPhName = value; }
                }

                /// <summary>
                /// Contains the 'title' CSS class
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Title of the control")]
                public string ControlTitleClass
                {
                    get { return m_titleClass; }
                    set { m_titleClass = value; }
                }

                /// <summary>
                /// Text of the first row of the content table in both modes, styled with
                /// ControlTitleClass.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Title of the control")]
                public string ControlTitle
                {
                    get { return m_newsTitle; }
                    set { m_newsTitle = value; }
                }

                /// <summary>
                /// Contains the CSS class for the text
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Text CSS class")]
                public string TextClass
                {
                    // Applied to both checkboxes and to the caption rows of the content table.
                    get { return m_textClass; }
                    set { m_textClass = value; }
                }

                /// <summary>
                /// Applied to the outer settings table in authoring mode and to the content table
                /// in both modes.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Background CSS class")]
                public string BackgroundClass
                {
                    get { return m_backgroundClass; }
                    set { m_backgroundClass = value; }
                }

                /// <summary>
                /// The summary and title sizes are copied into EditControlWidth and
                /// EditControlHeight of the matching HTML placeholders in both modes.
                /// </summary>
                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Summary placeholder width")]
                public int SummaryPlaceholderWidth
                {
                    get
                    { return m_summaryPhWidth; }
                    set
                    { m_summaryPhWidth = value; }
                }

                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Summary placeholder height")]
                public int SummaryPlaceholderHeight
                {
                    get
                    { return m_summaryPhHeight; }
                    set
                    { m_summaryPhHeight = value; }
                }

                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Title placeholder width")]
                public int TitlePlaceholderWidth
                {
                    get
                    { return m_titlePhWidth; }
                    set
                    { m_titlePhWidth = value; }
                }

                [Category(mcstrCONTROL_TITLE)]
                [Browsable(true)]
                [Description("Title placeholder height")]
                public int TitlePlaceholderHeight
                {
                    get
                    { return m_titlePhHeight; }
                    set
                    { m_titlePhHeight = value; }
                }
            #endregion
        #endregion

        #region Public methods (mostly overrides)

            /// <summary>
            /// Create the child controls on the requested container (authoring mode)
            /// </summary>
            /// <param name="authoringContainer"></param>
            protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
            {
                // tblTitle is added to the container only as the last step, so a failure anywhere
                // above leaves the authoring view without it.
                try
                {
                    // Parent Table
                    m_table = new Table();
                    // m_table holds the section and home-page settings; it ends up in the second
                    // cell of the image row of tblTitle, not directly in the container.
                    m_table.GridLines = GridLines.Both;
                    m_table.BorderWidth = Unit.Pixel(0);
                
                    if (m_backgroundClass != null)
                    { m_table.CssClass = m_backgroundClass; }

                #region Top Section

                    // Add Navigation title
                    Literal mTitle = new Literal();
                    mTitle.Text = "Section Page News";

                    TableRow tr = new TableRow();
                    TableCell tc = new TableCell();
                    tc.Controls.Add(mTitle);
                    tc.CssClass = "news_ph_title";
                    tr.Cells.Add(tc);
                    m_table.Rows.Add(tr);

				    // The checkboxes and lists are created only when null, so a repeated build on
				    // the same instance reuses them.
				    if (m_channelCheckBox == null)	
                    { m_channelCheckBox = new CheckBox(); }
				
				    if (m_textClass != null)
				    { m_channelCheckBox.CssClass = m_textClass; };

				    m_channelCheckBox.ID   = "channelCheckbox";
				    m_channelCheckBox.Text = m_channelText;

				    tr = new TableRow();
				    tc = new TableCell();				
				    tc.Controls.Add(m_channelCheckBox);				
				    tr.Cells.Add(tc);				
				    m_table.Rows.Add(tr);

                    // Add a dropdown box to add channel news to list of news types
				    if (m_channelList == null)
				    { m_channelList = new DropDownList(); }

                    XmlDocument xdMenu = new XmlDocument();

                    // A missing file raises NewsConfigException. A file that exists but has no
                    // navType nodes does not; it leaves each list with only the blank item, which
                    // the load and save methods then reject.
                    if (System.IO.File.Exists( m_newsTypes ))
                    {
                        xdMenu.Load(m_newsTypes);
                    }
                    else
                    {
                        // Raise Error
                        throw new NewsConfigException("CreateAuthoringChildControls","Unable to access NewsTypes XML file specified as " + m_newsTypes +
                            ", or there are no news types specified in the file.");
                    }
                    
                    // Matches navType children of any navTypeList element, in document order; that
                    // order fixes each type's index in both lists.
                    XmlNodeList xnl = xdMenu.SelectNodes("//navTypeList/navType");

                    // Channel Menu
                    m_channelList.Items.Add(new ListItem("","-1"));

                    foreach (XmlNode xn in xnl)
                    {
                        // A navType without a name attribute makes Attributes["name"] null, and
                        // reading Value then throws; the general handler below reports that.
                        m_channelList.Items.Add(new ListItem(xn.InnerText, xn.Attributes["name"].Value));
                    }

                    tr = new TableRow();
                    tc = new TableCell();				
                    tc.Controls.Add(m_channelList);				
                    tr.Cells.Add(tc);				
                    m_table.Rows.Add(tr);

                #endregion

                #region Homepage

                    // Add Navigation title
                    Literal mTitle1 = new Literal();
                    mTitle1.Text = "Home Page News";

                    tr = new TableRow();
                    tc = new TableCell();
                    tc.Controls.Add(mTitle1);
                    tc.CssClass = "news_ph_title";
                    tr.Cells.Add(tc);
                    m_table.Rows.Add(tr);

				    if (m_frontpageCheckBox == null)
				    { m_frontpageCheckBox = new CheckBox(); }

				    if (m_textClass != null)
				    { m_frontpageCheckBox.CssClass = m_textClass; }

				    m_frontpageCheckBox.ID   = "frontpageCheckbox";
				    m_frontpageCheckBox.Text = m_frontpageText;

				    tr = new TableRow();
				    tc = new TableCell();
				    tc.Controls.Add(m_frontpageCheckBox);
				    tr.Cells.Add(tc);
				    m_table.Rows.Add(tr);

				    if (m_frontpageList == null)
				    { m_frontpageList = new DropDownList(); }
				
				    // Filled from the same node list as the channel list, so both lists hold the
				    // same entries at the same indexes.
				    m_frontpageList.Items.Add(new ListItem("","-1"));

				    // Front Page Menu
				    foreach (XmlNode xn in xnl)
				    {
					    m_frontpageList.Items.Add(new ListItem(xn.InnerText,xn.Attributes["name"].Value));
				    }

				    tr = new TableRow();
				    tc = new TableCell();
				    tc.Controls.Add(m_frontpageList);
				    tr.Cells.Add(tc);
				    m_table.Rows.Add(tr);
                #endregion

                    // The error label is placed in the settings table only in Debug mode.
                    if (m_devMode == EnmMode.Debug)
                    {
                        m_errorLabel      = new Label();
                        m_errorLabel.Text = String.Empty; 

                        tr = new TableRow();
                        tc = new TableCell();
                        tc.Controls.Add(m_errorLabel);
                        tr.Cells.Add(tc);
                        m_table.Rows.Add(tr);
                    }

                    // Create table for Title area 
                    Table tblTitle = new Table();
                    tblTitle.GridLines = GridLines.Both;
                    tblTitle.BorderWidth = Unit.Pixel(0);	
                    tblTitle.CssClass = m_backgroundClass;
                
                    // Control Title
                    Literal lTitle_01 = new Literal();
                    lTitle_01.Text = m_newsTitle;
                    // AddRow spans two columns, so caption and placeholder rows line up with the
                    // two-cell image row added below.
                    this.AddRow(lTitle_01, m_titleClass, tblTitle);

                    // News Section Title
                    Literal lTitle_02 = new Literal();
                    lTitle_02.Text = "News Title";
                    this.AddRow(lTitle_02, m_textClass, tblTitle);

                    // News Title
                    newsTitlePH = new HtmlPlaceholderControl();
                    newsTitlePH.PlaceholderToBind   = m_titlePhName;
                    newsTitlePH.EditControlHeight   = m_titlePhHeight;
                    newsTitlePH.EditControlWidth    = m_titlePhWidth;
                    // Title and summary go through AddPlaceholder here but through AddRow in
                    // presentation; both give the same single-cell row spanning two columns.
                    AddPlaceholder(newsTitlePH, null, tblTitle);

                    // News Section Title
                    Literal lTitle_03 = new Literal();
                    lTitle_03.Text = "News Summary";
                    this.AddRow(lTitle_03, m_textClass, tblTitle);

                    // News Summary
                    newsSummaryPH = new HtmlPlaceholderControl();
                    newsSummaryPH.PlaceholderToBind = m_summaryPhName;
                    newsSummaryPH.EditControlWidth  = m_summaryPhWidth;
                    newsSummaryPH.EditControlHeight = m_summaryPhHeight;
                    AddPlaceholder(newsSummaryPH, null,tblTitle);

                    // News Image
                    newsImagePH = new SingleImagePlaceholderControl();
                    newsImagePH.PlaceholderToBind = m_imagePhName;
                    // Puts the image placeholder in the left cell and the whole settings table in
                    // the right cell of one row.
                    this.AddTwoCells(newsImagePH,m_table,tblTitle);

                    // Add Content Table to control
                    authoringContainer.Controls.Add(tblTitle);	
                }
                catch (NewsConfigException exc)
                {
                    // Debug mode shows the message; if the error came before the label was
                    // created, a new label is added straight to the container.
                    if (m_devMode == EnmMode.Debug)
                    {
                        if (m_errorLabel == null)
                        {
                            m_errorLabel = new Label();
                            authoringContainer.Controls.Add(m_errorLabel);
                        }

                        m_errorLabel.Text = "News Promoter<br><br>CreateAuthoringChildControls:" + exc.Message;
                    }
                    else
                    {
                        // In Production the authoring view shows no message, and the exception is
                        // only logged.
                        ExceptionUtil.LogException(exc);
                    }
                }
                catch (Exception exc)
                {
                    // Handled the same way as the configuration error above, with a different
                    // message prefix.
                    if (m_devMode == EnmMode.Debug)
                    {
                        if (m_errorLabel == null)
                        {
                            m_errorLabel = new Label();
                            authoringContainer.Controls.Add(m_errorLabel);
                        }

                        m_errorLabel.Text = "CreateAuthoringChildControls:" + exc.Message + ".";
                    }
                    else
                    {
                        ExceptionUtil.LogException(exc);
                    }
                }
		    }

		    /// <summary>
		    /// Create the child controls on the requested container (presentation mode)
		    /// </summary>
		    /// <param name="presentationContainer"></param>
		    protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		    {
			    // Nothing is rendered when the site is viewed in Published mode; in other modes a
			    // table lays out the title, summary and image placeholders.
			    if (CmsHttpContext.Current.Mode != PublishingMode.Published)
                {
                    // Unlike authoring mode, there are no checkboxes or lists here, and the image
                    // gets its own caption and row.
                    Table tblContent = new Table();
				    tblContent.CssClass = m_backgroundClass;
				    TableRow tr  = new TableRow();
                    TableCell tc = new TableCell();

                    // Control Title
                    Literal lTitle_01 = new Literal();
                    lTitle_01.Text = m_newsTitle;
                    this.AddRow(lTitle_01,m_titleClass,tblContent);

                    // News Section Title
                    Literal lTitle_02 = new Literal();
                    lTitle_02.Text = "News Title";
                    this.AddRow(lTitle_02,m_textClass,tblContent);

                    // News Title
                    newsTitlePH = new HtmlPlaceholderControl();
                    newsTitlePH.PlaceholderToBind   = m_titlePhName;
                    newsTitlePH.EditControlHeight   = m_titlePhHeight;
                    newsTitlePH.EditControlWidth    = m_titlePhWidth;
                    this.AddRow(newsTitlePH, null, tblContent);

                    // News Section Title
                    Literal lTitle_03 = new Literal();
                    lTitle_03.Text = "News Summary";
                    this.AddRow(lTitle_03,m_textClass,tblContent);

                    // News Summary
                    newsSummaryPH = new HtmlPlaceholderControl();
                    newsSummaryPH.PlaceholderToBind = m_summaryPhName;
                    newsSummaryPH.EditControlWidth  = m_summaryPhWidth;
                    newsSummaryPH.EditControlHeight   = m_summaryPhHeight;
                    this.AddRow(newsSummaryPH,null,tblContent);

                    // News Section Title
                    Literal lTitle_04 = new Literal();
                    lTitle_04.Text = "News Image";
                    this.AddRow(lTitle_04,m_textClass,tblContent);

                    // News Image
                    newsImagePH = new SingleImagePlaceholderControl();
                    newsImagePH.PlaceholderToBind = m_imagePhName;
                    this.AddRow(newsImagePH,null,tblContent);

                    // Add Content Table to control
                    presentationContainer.Controls.Add(tblContent);
                }
		    }

            /// <summary>
        /// Function to load the content for the current channel item and populate
        /// the user control
        /// </summary>
        /// <param name="e"></param>
        protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
        {
            // Ensures the authoring controls exist before their state is set from stored data.
            this.EnsureChildControls();
            try
            {
                // A new NewsData instance per call reads the home-page and section-page news
                // records.
                dalbeDor.CmsNews.NewsData.NewsData ndStored = new NewsData();
                string strContentGuid;
                // The current posting's GUID keys both the home-page and the section-page record.
                strContentGuid = ((HierarchyItem)CmsHttpContext.Current.Posting).Guid; 
                string strXml = ndStored.FindHomeDetails(strContentGuid);
                string strNavGuid;

                // The exact string <data /> means no record was found; any other result is a
                // record, and its navtype attribute holds the list index saved earlier.
                if (strXml != "<data />")
                {
                    strNavGuid = XmlUtil.FindElement(strXml,"data/NewsPosting/@navtype");
                    m_frontpageCheckBox.Checked = true;

                    // Set the frontpage dropdown to the right value
                    if (m_frontpageList.Items.Count <2)
                    {
                        // Fewer than two items means only the blank entry exists, so no news types
                        // were loaded.
                        throw new NewsConfigException("LoadPlaceholderContentForAuthoring","Unable to access NewsTypes XML file specified as " + m_newsTypes +
                            ", or there are no news types specified in the file.");
                    }

                    // The saved index is restored directly; if the types file has since lost
                    // entries, an index past the end makes SelectedIndex throw, and the general
                    // handler reports that.
                    m_frontpageList.SelectedIndex = Convert.ToInt32 (strNavGuid);
                }
            
                // Find section news, etc
                strXml = ndStored.FindSectionDetails (strContentGuid);

                if (strXml != "<data />")
                {
                    // The same restore for the section-page record, using the channel checkbox and
                    // list.
                    strNavGuid = XmlUtil.FindElement(strXml,"data/NewsPosting/@navtype");
                    m_channelCheckBox.Checked   = true;

                    // Set the section dropdown to the right value
                    m_channelList.SelectedIndex = Convert.ToInt32(strNavGuid);
                }
            }
            catch (NewsConfigException exc)
            {
                // In Production, configuration errors here are logged, not shown.
                if (m_devMode == EnmMode.Debug)
                {
                    // m_errorLabel exists only in Debug mode, and only this branch writes to it.
                    m_errorLabel.Text = "LoadPlaceholderContentForAuthoring: " + exc.Message;
                }
                else
                {
                    ExceptionUtil.LogException(exc);
                }
            }
            
            catch (Exception exc)
            {
                // Same Debug and Production split as the configuration handler above.
                if (m_devMode == EnmMode.Debug)
                {
                    m_errorLabel.Text = "LoadPlaceholderContentForAuthoring: " + exc.Message;
                }
                else
                {
                    ExceptionUtil.LogException(exc);
                }
            }
	    }

	    /// <summary>
	    /// Presentation mode restores no news settings; only the placeholder controls built for it
	    /// show content.
	    /// </summary>
	    protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
	    {

	    }

        /// <summary>
        /// Function to save user control data to content item
        /// </summary>
        /// <param name="e"></param>
        protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
        {
            // Makes sure the lists and checkboxes exist, so that their posted state can be read.
            this.EnsureChildControls();
            try
            {
                // Without the news types the lists offer no choice, so nothing stored is changed.
                if (m_frontpageList == null || m_frontpageList.Items.Count < 2)
                {
                    // Only the front-page list is counted, because the channel list is filled from
                    // the same nodes and so holds the same number of items.
                    throw new NewsConfigException("SavePlaceholderContent","Unable to access NewsTypes XML file specified as " + m_newsTypes +
                        ", or there are no news types specified in the file.");
                }
                dalbeDor.CmsNews.NewsData.NewsData ndStored = new NewsData();
                string strPageGuid;                             
                string strParentGuid;                               
                string strNavGuid;                                  
                string strPublishingDate;
                int intNavUid;

                // Need to establish page guids, parent guids, etc
                strPageGuid     = ((HierarchyItem)e.Posting).Guid;
                // The parent channel's GUID is stored only with the section record.
                strParentGuid   = ((HierarchyItem)((ChannelItem)e.Posting).Parent).Guid;
                // The posting's start date is written as a two-digit day, abbreviated month name
                // and four-digit year, using the current culture.
                strPublishingDate = ((ChannelItem)e.Posting).StartDate.ToString("dd MMM yyyy");
                
                // The stored nav id is the selected index, not the item value: picking the second
                // news type stores 2, and leaving the blank entry selected stores 0.
                strNavGuid  = m_frontpageList.SelectedIndex.ToString();
                intNavUid   = Convert.ToInt32(strNavGuid); 

                // Check to see if this was the kind of news item to be added to the main front page of the website - 
                // and save/delete as appropriate
                if (m_frontpageCheckBox.Checked)
                { ndStored.SetHomePosting(strPageGuid, intNavUid, null, null, strPublishingDate); }
                else	                                
                { ndStored.DeleteHomePosting(strPageGuid); }


                // do the same for the news category section on the front page
                strNavGuid  = m_channelList.SelectedIndex.ToString();
                intNavUid   = Convert.ToInt32(strNavGuid); 
                
                // A checked box stores or updates the record, and an unchecked box deletes any
                // record for this page, so each save makes the stored state follow both
                // checkboxes.
                if (m_channelCheckBox.Checked)
                { ndStored.SetSectionPosting(strPageGuid, strParentGuid, intNavUid, null,null,strPublishingDate); }
                else
                { ndStored.DeleteSectionPosting(strPageGuid); }
            }
            catch (Exception exc)
            {
                // A single handler for all exceptions, so the NewsConfigException from the guard
                // above lands here too.
                if (m_devMode == EnmMode.Debug)
                {
                    m_errorLabel.Text = "SavePlaceholderContent: " + exc.Message;
                }
                else
                {
                    ExceptionUtil.LogException(exc);
                }
            }
        }
        #endregion

        #region Private Methods
            /// <summary>
            /// Adds one control in a cell spanning both columns of a new row; a null css leaves the
            /// cell unstyled.
            /// </summary>
            private void AddRow(Control cnt, string css, Table tblContent)
            {
                TableRow trNew  = new TableRow();
                TableCell tdNew = new TableCell();
                tdNew.Controls.Add(cnt);
                tdNew.ColumnSpan = 2;

                if (css != null)
                {
                    tdNew.CssClass = css;
                }

                trNew.Cells.Add(tdNew);

                tblContent.Rows.Add(trNew);
            }

            /// <summary>
            /// Same layout as AddRow, typed for HTML placeholders.
            /// </summary>
            private void AddPlaceholder(HtmlPlaceholderControl ph, string css, Table tblContent)
            {
                TableRow trNew  = new TableRow();
                TableCell tdNew = new TableCell();
                tdNew.Controls.Add(ph);
                tdNew.ColumnSpan = 2;

                if (css != null)
                {
                    tdNew.CssClass = css;
                }

                trNew.Cells.Add(tdNew);
                tblContent.Rows.Add(trNew);
            }

            /// <summary>
            /// One row with two unstyled single-column cells, cnt1 on the left and cnt2 on the
            /// right.
            /// </summary>
            private void AddTwoCells(Control cnt1, Control cnt2,Table tblContent)
            {
                TableRow trNew  = new TableRow();
                TableCell tdNew = new TableCell();
                tdNew.Controls.Add(cnt1);
                trNew.Cells.Add(tdNew);

                tdNew = new TableCell();
                tdNew.Controls.Add(cnt2);
                trNew.Cells.Add(tdNew);

                tblContent.Rows.Add(trNew);
            }
        #endregion

        /// <summary>
        /// Clears the shared license for every instance, so the next OnInit of any instance
        /// validates again.
        /// </summary>
        public override void Dispose() 
        {
            if (license != null)
            {
                license.Dispose();
                license = null;
            }
            base.Dispose();
        }
	}
}
