/*
 * Builds a CMS placeholder control that either lets authors choose which news postings are
 * approved, or shows the approved postings to readers; the news can instead come from an RSS feed.
 * In authoring mode, GetAuthoringHtml asks NewsData for a posting list and TransformAuthoringMode
 * turns it into a table of checkboxes, which it keeps in m_chkPostings. On save,
 * SavePlaceholderValues clears the stored selection and then re-selects each ticked checkbox. In
 * presentation mode, TransformPresentation gathers posting details into XML, can write an RSS file
 * through BuildRSSFile, and renders the XML with an XSLT stylesheet. Helpers report failures by
 * setting m_error, which the rendering methods display, and OnInit checks the license before
 * anything else runs.
 */
using System; 
using System.Web; 
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using dalbeDor.Generic.CmsUtils;
using dalbeDor.Generic.Utils;
using dalbeDor.CmsNews.NewsData;
using braveno.ComponentModel.LicenseProvider;
using System.ComponentModel;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    /// <summary>
    /// Summary description for News selector.
    /// </summary>
    [System.ComponentModel.DefaultProperty("NewsSource")]
		[ToolboxData("<{0}:NewsApprover runat=server></{0}:NewsApprover>")]
    [LicenseProvider(typeof(PlusPackLicenseProvider))]
    public class NewsApprover : BasePlaceholderControl
	{
        //Default values
        private const string c_headingClass = "news_control_title_class";
        private const string c_headingTitle = "News Approver";
        private const string c_bodyClass = "news_control_background_class";
        private const string c_sectionClass = "news_control_text_class";
        private const EnmNewsSource c_newsSource = EnmNewsSource.CmsSite;
        private const string c_authoringModeRSSLabelText = "News Source:-<br/><br/>";
        private const bool c_generateRSSFile = false;
        private const int c_ProxyPortNumber = 8080;
        private const string c_TransformToRSSXmlStylePath = "RSSGeneration.xsl";
        private const string c_RemoveText = "Remove from list";
        /// <summary>
        /// Default for NewsTypes, the configuration XML holding navTypeList/navType elements whose
        /// id and name attributes are read by TransformAuthoringMode and AddXslUrl.
        /// </summary>
        private const string mcstrNEWS_TYPES_PATH = @"c:\NewsTypes.xml";
        private const string mcstrTITLE_PH_NAME = "news_title";
        private const string mcstrSUMMARY_PH_NAME = "news_summary";
        private const string mcstrIMAGE_PH_NAME = "news_image";
        private const string mcstrNEWS_XML_PH_NAME = "news_xml";
        /// <summary>
        /// Defaults are absolute paths, so with an empty RssOutputFolder the path is used as it
        /// stands.
        /// </summary>
        private const string mcstrRSS_OUTPUT_FILENAME = @"c:\RssOutput.xml";
        private const string mcstrRSS_CACHED_INPUT_FILENAME = @"c:\CachedRssInput.xml";
        /// <summary>
        /// Cache periods are in minutes: IsCachedRssFileValid builds TimeSpan(0, period, 0) from
        /// them, so 60 means one hour.
        /// </summary>
        private const int mcintRSS_OUTPUT_CACHE_PERIOD = 60;
        private const int mcintRSS_INPUT_CACHE_PERIOD = 60;

        //member variables
        static private PlusPackLicense license = null;
        /// <summary>
        /// Day on which the license was last validated; ValidateLicense compares it with
        /// DateTime.Today.
        /// </summary>
        static private DateTime lastDate;
        
        //Property set defaults
        private int m_proxyPortNum = c_ProxyPortNumber;
        private EnmNewsSource m_newsSource = c_newsSource;
        private string m_newsSourceLocation = null;
        private string m_authoringModeRSSText = c_authoringModeRSSLabelText;
        private string m_newsTypes = mcstrNEWS_TYPES_PATH;
        private bool m_GenerateRSSFile = c_generateRSSFile;
        /// <summary>
        /// An empty folder adds no prefix: BuildRSSFile and GetRSSXmlDoc then use the file names
        /// exactly as given.
        /// </summary>
        private string m_RssFolderPath = "";
        private string m_RssOutputFileName = mcstrRSS_OUTPUT_FILENAME;
        private string m_RssCachedInputFileName = mcstrRSS_CACHED_INPUT_FILENAME;
        private int m_RssOutputCachePeriod = mcintRSS_OUTPUT_CACHE_PERIOD;
        private int m_RssInputCachePeriod = mcintRSS_INPUT_CACHE_PERIOD;
        private string m_TransformToRSSXmlStylePath = c_TransformToRSSXmlStylePath;
        /// <summary>
        /// Names of the placeholders read from each news posting, for the heading, image and
        /// summary; m_heading also supplies the checkbox text in authoring mode.
        /// </summary>
        private string m_heading = mcstrTITLE_PH_NAME;
        private string m_image = mcstrIMAGE_PH_NAME;
        private string m_body = mcstrSUMMARY_PH_NAME;
        private string m_newsControlPH = mcstrNEWS_XML_PH_NAME;
        private string m_headingClass = c_headingClass;
        private string m_headingTitle = c_headingTitle;
        private string m_bodyClass = c_bodyClass;
        private string m_sectionClass = c_sectionClass; 
        private string m_removeText = c_RemoveText;
        private string m_removeClass = "news_control_remove_class";
        

        /// <summary>
        /// Left uninitialised, so it starts as Debug, the first enum member; in Debug mode, errors
        /// are shown on the page rather than logged.
        /// </summary>
        private EnmMode m_devMode;
        /// <summary>
        /// Starts as ChannelHomePage, the first enum member, which selects the section-posting path
        /// rather than the front-page path.
        /// </summary>
        private EnmNavigationType m_navType;
        private string m_proxyName;
        private string m_styleAuthor;
        /// <summary>
        /// Error text that a helper leaves for its caller; callers show it when a helper returns
        /// null or produces nothing. Outside Debug mode, most helpers set it to empty.
        /// </summary>
        private string m_error;
        /// <summary>
        /// Maps the posting key "{guid}" to the CheckBox built for it; TransformAuthoringMode fills
        /// it and SavePlaceholderValues reads it.
        /// </summary>
        private System.Collections.Hashtable m_chkPostings;
        /// <summary>
        /// Age limit in days for postings listed in authoring mode; zero or less turns the check
        /// off in CheckDate.
        /// </summary>
        private int m_noDaysValid;

        private string m_currNavType = "";
        private string m_currPostGuid = "";

        /// <summary>
        /// Runs from OnInit; it throws to stop the control unless a license is valid, and it
        /// contacts LicenseManager at most once a day per process.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                bool blnValidateLicense = false;
              
                // No license yet, or the cached one was last checked on another day: either case
                // forces a fresh validation below.
                if (license == null)
                {
                    //License not currently set
                    blnValidateLicense = true;
                }
                else if (lastDate != DateTime.Today)
                {
                    //Last check was done on another day, so run it again
                    blnValidateLicense = true;
                }

                if (blnValidateLicense)
                {
                    //Revalidate the license today
                    license = (PlusPackLicense)LicenseManager.Validate(typeof(NewsApprover), this);
                    // Records today's date so later requests on the same day reuse the static
                    // license without validating again.
                    lastDate = DateTime.Today;
                }

                // Any state not matched below falls out of the switch to the generic exception at
                // the end of the method.
                switch (license.Validity)
                {
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.ValidProduction:
                        //License valid and should run normally
                        return;

                    // For an evaluation license, the days-remaining check runs only on the request
                    // that revalidated, so at most once per day per process.
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.ValidEvaluation:                        
                        if (blnValidateLicense)
                        {
                            //License is valid but will expire in 
                            int intDaysRemaining = license.ExpiryDate.Date.Subtract(lastDate).Days + 1;
                            if (intDaysRemaining <= 7)
                            {
                                //Throw exception only once when evaluation license period will soon end
                                throw new Exception(String.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.",intDaysRemaining));
                            }
                        }
                        return;

                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.ValidEvaluationExpired:
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
                }

            }
            catch
            {
               
            }

            //Default to throwing an exception if anything goes wrong
            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");

        }

        public NewsApprover()
        {
            // Each instance gets its own table, so checkboxes from one control never mix with
            // those of another.
            m_chkPostings = new System.Collections.Hashtable();

        }

        #region CMS placeholder control methods
        /// <summary>
        /// Builds the authoring view: a checkbox approval table for CMS-site news, or a plain text
        /// line naming the feed for RSS news.
        /// </summary>
        protected override void CreateAuthoringChildControls (BaseModeContainer authoringContainer)
        {
            try
            {
                Table tbl = null;
                if (this.NewsSource == EnmNewsSource.CmsSite)
                {
                    tbl = GetAuthoringHtml();
                }
                else
                {
                    tbl = GetRSSAuthoringHtml();
                }
                authoringContainer.Controls.Add (tbl);
            }
            catch (Exception ex)
            {
                // In Debug mode the error appears inside the placeholder. Otherwise it is only
                // logged, and the container is left without content.
                if(m_devMode == EnmMode.Debug)
                {
                    Label lbl = new Label();
                    lbl.Text= "CreateAuthoringChildControls: " + ex.Message;
                    authoringContainer.Controls.Add (lbl);
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Builds the reader view. A null table means the helper failed and left its message in
        /// m_error, which is then shown in a label; outside Debug mode that label is usually empty.
        /// </summary>
        protected override void CreatePresentationChildControls (BaseModeContainer presentationContainer)
        {
            try
            {
                Table tbl = null;
                if (this.NewsSource == EnmNewsSource.CmsSite)
                {
                    tbl = GetPresentationHtml();
                }
                else
                {
                    tbl = GetRSSPresentationHtml();
                }
                // GetPresentationHtml and GetRSSPresentationHtml both return null only from their
                // failure paths.
                if (tbl != null)
                {
                    presentationContainer.Controls.Add(tbl);
                }
                else
                {
                    Label lbl = new Label();
                    lbl.Text= m_error;
                    presentationContainer.Controls.Add (lbl);
                }
            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    Label lbl = new Label();
                    lbl.Text= "CreatePresentationChildControls: " + ex.Message;
                    presentationContainer.Controls.Add (lbl);
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }
            }
        }

        protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
        {
            // Forces CreateChildControls, so the authoring table and the m_chkPostings entries
            // exist before the page goes on.
            EnsureChildControls();
        }

        protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
        {
            EnsureChildControls();
        }

        protected override void SavePlaceholderContent (PlaceholderControlSaveEventArgs e)
        {
            try
            {
                // The checkbox table has to exist before saving, because SavePlaceholderValues
                // works only from the checkboxes held in m_chkPostings.
                EnsureChildControls();
                SavePlaceholderValues();
            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    Label lbl = new Label();
                    lbl.Text= "SavePlaceholderContent: " + ex.Message;
                    // Save runs outside either mode container, so the debug label is added
                    // straight to the control.
                    this.Controls.Add (lbl);
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }
            }
        }       
        #endregion
		
		#region public Properties

        [
        Browsable(true),
        Category("News Navigator"),
        Description("News source")
        ]
        public EnmNewsSource NewsSource
		{
			// CmsSite takes postings from the CMS through NewsData; RssFeed reads
			// NewsSourceLocation instead.
			get{ return m_newsSource; }
			set{ m_newsSource = value; }
		}

		[
		DefaultValue(EnmMode.Debug), 
		Category("News Navigator"),
		Browsable(true), 
		Description("Development mode") 
		]
		public EnmMode Mode
		{
			get{ return m_devMode; }
			set{ m_devMode = value; }
		}

        [
        Browsable(true), Category("News Navigator"),
        Description("Navigation page type"),
        DefaultValue(EnmNavigationType.ChannelHomePage)
        ]
        public EnmNavigationType NavigationType
		{
			get{ return m_navType; }
			set{ m_navType = value; }
		}

        [
        Editor(typeof(System.Windows.Forms.Design.FileNameEditor), 
                typeof(System.Drawing.Design.UITypeEditor))]
        [
        Browsable(true), 
        Category("News Selector"),
        DefaultValue(@"C:\NewsTypes.xml"), 
        Description("Location of XML configuration file with different navigation styles")
        ]
        public string NewsTypes
		{
			get{ return m_newsTypes; }
			set{ m_newsTypes = value; }
		}

        [
        Editor(typeof(System.Web.UI.Design.XslUrlEditor), 
                typeof(System.Drawing.Design.UITypeEditor))]
        [
        Category("News Selector"),
        Browsable(true),
        Description("Location of presentation xslt stylesheet")
        ]
        public string StyleSheet
		{
			// Virtual path to the XSLT stylesheet. TransformPresentation maps it with
			// Request.MapPath, while GetRSSPresentationHtml passes it to XmlUtil.transformXML
			// unchanged.
			get{ return m_styleAuthor; }
			set{ m_styleAuthor = value; }
		}
        
        [
        Category("News Selector"),
        Browsable(true),
        Description("Name of placeholder containing the heading")
        ]
        public string TitlePlaceholderName
		{
			get{ return m_heading; }
			set{ m_heading = value; }
		}


        [
        Category("RSS"),
        Browsable(true),
        Description("Name or IP address of proxy server (if used) - may be required for consumption of remote RSS feed")
        ]
        public string ProxyName
		{
			get{ return m_proxyName; }
			set{ m_proxyName = value; }
		}

        [
        Category("RSS"),
        Browsable(true),
        Description("Port number used by proxy server (if used) - may be required for consumption of remote RSS feed")
        ]
        public int ProxyPortNumber
        {
            get { return m_proxyPortNum; }
            set { m_proxyPortNum = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Should an RSS-formatted XML file be generated to expose your news to other websites")
        ]
        public bool GenerateRSSFile
        {
            get { return m_GenerateRSSFile; }
            set { m_GenerateRSSFile = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Absolute path to folder where RSS news feed files should be saved to when when accepting/generating RSS feeds")
        ]
        public string RssOutputFolder
        {
            get { return m_RssFolderPath; }
            set { m_RssFolderPath = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Filename for the generated RSS news feed file when GenerateRSSFile is true. The file will be given a .xml extension")]
        public string RssOutputFileName
        {
            get { return m_RssOutputFileName; }
            // BuildRSSFile appends ".xml" to this property itself whenever ".xml" appears nowhere
            // in the value, so the change persists for the rest of the control's life.
            set { m_RssOutputFileName = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Filename for the cached RSS news feed file when the control accepts a news feed from an external source. The file will be given a .xml extension.")]
        public string RssCachedInputFilename
        {
            // GetRSSXmlDoc joins this to RssOutputFolder exactly as given, with no separator or
            // extension added.
            get { return m_RssCachedInputFileName; }
            set { m_RssCachedInputFileName = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Cache period for RSS news feed, used when control accepts a news feed from an external source.")]
        public int RssSourceFileCachePeriod
        {
            get { return m_RssInputCachePeriod; }
            set { m_RssInputCachePeriod = value; }
        }

        [
        Browsable(true), 
        Category("RSS"),
        Description("Cache period for RSS news feed, used when control generates a news feed from CMS site content.")]
        public int RssOutputFileCachePeriod
        {
            get { return m_RssOutputCachePeriod; }
            set { m_RssOutputCachePeriod = value; }
        }

        [
        Editor(typeof(System.Web.UI.Design.XslUrlEditor), 
                typeof(System.Drawing.Design.UITypeEditor))]
        [
        Browsable(true), 
        Category("RSS"),
        Description("Filename for the generated RSS news feed file when File is true")]
        public string RSSTransformXslPath
        {
            get { return m_TransformToRSSXmlStylePath; }
            set { m_TransformToRSSXmlStylePath = value; }
        }
        
        [
        Category("News Selector"),
        Browsable(true),
        Description("Name of placeholder containing the image")
        ]
        public string ImagePlaceholderName
		{
			get{ return m_image; }
			set{ m_image = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("Name of placeholder containing the text")
        ]
        public string SummaryPlaceholderName
		{
			get{ return m_body; }
			set{ m_body = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("Name of XML placeholder containing the news control in content template")
        ]
        public string NewsPlaceholder
        {
            get { return m_newsControlPH; }
            set { m_newsControlPH = value; }
        }

        [
        Category("News Selector"),
        Browsable(true),
        Description("Heading css class")
        ]
        public string ControlTitleClass
		{
			get{ return m_headingClass; }
			set{ m_headingClass = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("Heading title")
        ]
        public string ControlTitle
		{
			get{ return m_headingTitle; }
			set{ m_headingTitle = value; }
		}
		
        [
        Category("News Selector"),
        Browsable(true),
        Description("Body css class")
        ]
        public string BackgroundClass
		{
			get{ return m_bodyClass; }
			set{ m_bodyClass = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("Section css class")
        ]
        public string SectionClass
		{
			get{ return m_sectionClass; }
			set{ m_sectionClass = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("The date is measured from the start date of the Posting. When the number of days expires, the news item disappears off the list of news items in authoring mode. Set the value to 0 to disable checking.")
        ]
        public int NumberDaysValid
		{
			// Compared with each posting's StartDate by CheckDate; for example, 7 keeps postings
			// that started on or after midnight seven days ago.
			get{ return m_noDaysValid; }
			set{ m_noDaysValid = value; }
		}

        [
        Category("News Selector"),
        Browsable(true),
        Description("Text for the remove url"),
        DefaultValue("Remove from list")
        ]
        public string RemoveText
        {
            get { return m_removeText; }
            set { m_removeText = value; }
        }

        [
        Category("RSS"),
        Browsable(true),
        Description("Location of RSS news feed (absolute path or 'http://' prefixed URL.")]
        public string NewsSourceLocation
        {
            get { return m_newsSourceLocation; }
            set { m_newsSourceLocation = value; }
        }

        [
        Category("RSS"),
        Browsable(true),
        Description("Text displayed when in Authoring Mode and using RSS news source")]
        public string AuthoringModeRSSText
        {
            get { return m_authoringModeRSSText; }
            set { m_authoringModeRSSText = value; }
        }

        [
        Category("News Selector"),
        Browsable(true),
        Description("Class for the remove link"),
        DefaultValue("remove_button")
        ]
        public string RemoveClass
        {
            get { return m_removeClass; }
            set { m_removeClass = value; }
        }

		#endregion

        #region private member functions
        /// <summary>
        /// The result is GetSectionPostings' XML: one data root holding the presentation postings
        /// of every subchannel of the current channel.
        /// </summary>
        private string FindHighlightedItems()
        {
            string guidSubchannel = ((CmsAspContext)CmsHttpContext.Current).Channel.Guid;
            dalbeDor.CmsNews.NewsData.NewsData news = new NewsData();

            string strPostings = GetSectionPostings();
            return strPostings;

        }
         
        private string FindFrontPageItems()
        {
            //Get the list of postings
            dalbeDor.CmsNews.NewsData.NewsData objNews = new NewsData();
            // Front-page presentation postings as an XML string; GetPresentationHtml compares it
            // with "<data />" to detect an empty list.
            string strHttp = objNews.FindPresentationHomePostings();
            return strHttp;
        }

        /// <summary>
        /// Turns a data/NewsPosting list into a PostingList document of full posting details. In
        /// OutputXml mode it returns that XML escaped for display; otherwise it can write the RSS
        /// file and then returns the XSLT-rendered HTML.
        /// </summary>
        private string TransformPresentation(string postingList)
        {
            System.Xml.XmlDocument xmlPostingList = new XmlDocument();
            xmlPostingList.LoadXml(postingList);

            System.Xml.XmlDocument xmlConfig = new XmlDocument();
            string sFile = m_newsTypes;
            
            // A missing configuration file leaves xmlConfig empty. AddXslUrl then finds no navType
            // match and writes no xslName.
            if (File.Exists(sFile))
            {
                xmlConfig.Load(sFile);
            }

            // The XML is built in memory, because it is read twice below: once as a string and
            // once through an XmlTextReader.
            MemoryStream memBuffer = new MemoryStream();
            XmlTextWriter xmlWriter = new XmlTextWriter(memBuffer, System.Text.Encoding.UTF8);

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("PostingList");
                                    
            XmlNodeList nodeList = xmlPostingList.SelectNodes("data/NewsPosting");
            foreach (XmlNode node in nodeList) 
            {
                XmlNode xmlStyleGuid = node.Attributes.GetNamedItem("guidPosting");
                // Posting keys are stored without braces, while the CMS lookup takes the braced
                // form; for example, "abc" becomes "{abc}".
                string strPostingGuid = "{" + xmlStyleGuid.InnerText + "}";
                HierarchyItem curPosting = null;
            
                try
                {
                    curPosting = CmsHttpContext.Current.Searches.GetByGuid(strPostingGuid);
                }
                catch (Exception)
                {
                    //Most likely, the guid no longer exists...
                }

                // Skips entries whose lookup failed (null) or whose GUID now belongs to something
                // other than a posting.
                if (curPosting is Posting)
                {
                    Posting posting = (Posting) curPosting;
                    AddPosting(posting, xmlWriter, xmlConfig);
                }
                

            }//end for each

            xmlWriter.WriteEndElement();  //ends PostingList
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            // Rewinds the buffer after writing, so the string read starts at the document
            // declaration.
            memBuffer.Position = 0;
            StreamReader reader = new StreamReader(memBuffer);
            string xmlPostings = reader.ReadToEnd();

            if(m_devMode == EnmMode.OutputXml)
            {
                return displayAsHTML(xmlPostings);
            }
            else
            {

            string strNewMarkup = "";

            //Write the xml to the reader
			memBuffer.Position = 0;
            System.Xml.XmlTextReader readerXml = new XmlTextReader(memBuffer);


            // Runs before the stylesheet checks, so the RSS file can be refreshed even when page
            // rendering later fails.
            if (GenerateRSSFile == true)
                BuildRSSFile(readerXml); 


            // The ApplicationException goes up to GetPresentationHtml, whose catch turns it into
            // m_error and a null table.
            if (m_styleAuthor == String.Empty || m_styleAuthor == null)
            {
                throw new ApplicationException("Stylesheet property must be specified");
            }
            
            // Maps the virtual StyleSheet path to a physical file, so the existence check and the
            // reader use a disk path.
            string strXslFilename = this.Context.Request.MapPath(m_styleAuthor);
            if(File.Exists(strXslFilename))
            {
                XmlTextReader readerStyle = new XmlTextReader(strXslFilename);
                System.Collections.Hashtable xsltArgs = new System.Collections.Hashtable();
				try
                {
					
                    // Transforms the in-memory string, not readerXml, which BuildRSSFile may
                    // already have consumed.
                    strNewMarkup = dalbeDor.Generic.Utils.XmlUtil.transformXML(xmlPostings, readerStyle);

                }
                catch(Exception ex)
                {
                    if(m_devMode == EnmMode.Debug)
                    {
                        this.m_error = "XSLT Transform failed on stylesheet: " + m_styleAuthor;
                    }
                    else
                    {
                        ExceptionUtil.LogException(ex);
                    }
                    // Returns the error text as the markup. Outside Debug mode, this is whatever
                    // m_error held before.
                    return m_error;
                }
                finally
                {
                    // The stylesheet file is released on every request.
                    readerStyle.Close();
                }
            }
            else if(m_devMode == EnmMode.Debug)
            {
                this.m_error = "XSLT stylesheet not found at : " + m_styleAuthor;
                return this.m_error;
            }
            

            readerXml.Close();
			return strNewMarkup;

            }
        }

        /// <summary>
        /// Writes the RSS file from the PostingList XML through RSSTransformXslPath. It does
        /// nothing when that stylesheet is missing, or while the existing file is still inside
        /// RssOutputFileCachePeriod.
        /// </summary>
        public virtual void BuildRSSFile(XmlTextReader readerXml)
        {
            //Get RSS XML Transform
            string strXslFilename = this.Context.Request.MapPath(this.RSSTransformXslPath);
            if (File.Exists(strXslFilename))
            {
                try
                {

                    //Determine RSS folder path
                    string rssFolderPath = this.m_RssFolderPath;
                    string rssFile = string.Empty;
                    // A trailing backslash is ensured so the file name is appended as a child of
                    // the folder; an empty folder leaves the file name as it is.
                    if (rssFolderPath.Length > 0 && ! rssFolderPath.EndsWith(@"\"))
                    {
                        rssFolderPath += @"\";
                    }
                    
                    //Add xml extension
                    if (this.RssOutputFileName.IndexOf(".xml") == -1)
                    {
                        this.RssOutputFileName += ".xml";
                    }
                    // For example, folder "d:\feeds" and name "news" give "d:\feeds\news.xml";
                    // with an empty folder the default name "c:\RssOutput.xml" is used unchanged.
                    rssFile = rssFolderPath + this.RssOutputFileName;

                    //Write the file if cache has expired
                    if (! IsCachedRssFileValid(rssFile, this.RssOutputFileCachePeriod))
                    {
                        XmlTextReader readerStyle = new XmlTextReader(strXslFilename);
                        System.Collections.Hashtable xsltArgs = new System.Collections.Hashtable();

                        string strNewMarkup = "";
                        try
                        {

                            // Reads the PostingList XML from readerXml, which the caller rewound
                            // to the start; xsltArgs is passed empty.
                            strNewMarkup = dalbeDor.Generic.Utils.XmlUtil.transformXML(readerXml, xsltArgs, readerStyle);
                            readerStyle.Close();

                        }
                        catch (Exception ex)
                        {
                            if (this.Mode == EnmMode.Debug)
                            {
                                this.m_error = "Unable to generate RSS output file. XSLT Transform failed on stylesheet: " + strXslFilename;
                                dalbeDor.Generic.Utils.ExceptionUtil.LogException(ex);
                            }
                            // The RSS file already published is kept.
                            readerStyle.Close();
                            // Returns before any file is opened, so a failed transform leaves the
                            // earlier RSS file in place.
                            return;
                        }

                        //Now save to file
                        XmlTextWriter writer = new XmlTextWriter(rssFile,System.Text.Encoding.UTF8);
                        writer.WriteRaw(strNewMarkup);
                        writer.Flush();
                        writer.Close();
                    }
                    
                }
                catch (Exception ex)
                {
                    if (this.Mode == EnmMode.Debug)
                    {
                        this.m_error = "Generation of RSS XML file failed at location " + this.m_RssFolderPath + this.RssOutputFileName + ".xml";
                        dalbeDor.Generic.Utils.ExceptionUtil.LogException(ex);
                    }

                } //end try
             
            }//end if xslt file exists
            
        }

        /// <summary>
        /// Writes one Posting element with a fixed child order: guid, the title, image and summary
        /// placeholders, name, path, URL and start date, then the navigation style fields. Errors
        /// are recorded, not thrown, so one bad posting does not stop the list.
        /// </summary>
        private void AddPosting(Posting posting, XmlTextWriter xmlWriter, XmlDocument xmlConfig)
        {
            try
            {
                xmlWriter.WriteStartElement("Posting");
                xmlWriter.WriteElementString("guidPosting",posting.Guid);
                AddPlaceholder(posting, xmlWriter, this.TitlePlaceholderName);
                AddPlaceholder(posting, xmlWriter, this.ImagePlaceholderName);
                AddPlaceholder(posting, xmlWriter, this.SummaryPlaceholderName);
                xmlWriter.WriteElementString("postingName",posting.Name);
                xmlWriter.WriteElementString("postingPath",posting.Path);                
                xmlWriter.WriteElementString("postingUrl",posting.Url);
                // Short date in the server's current culture, so the text format can change from
                // one machine setting to another.
                xmlWriter.WriteElementString("postingDate",posting.StartDate.ToShortDateString());    //hack

                // TransformPresentation always passes a document, possibly an empty one, so
                // AddXslUrl runs for every posting it adds.
                if (xmlConfig != null)
                {
                    AddXslUrl(posting, xmlWriter, xmlConfig);
                }
                xmlWriter.WriteEndElement();   //ends Posting
            }
            catch (Exception ex)
            {
                 //Posting doesn't exist
                if(m_devMode == EnmMode.Debug)
                {
                    this.m_error = "AddPosting: " + ex.Message;
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Writes a named placeholder's content when its type is HTML, image or XML. It compares
        /// exact types with GetType(), so any other placeholder type, or a missing placeholder,
        /// writes nothing.
        /// </summary>
        private void AddPlaceholder(Posting posting, XmlTextWriter xmlWriter, string placeholderName)
        {
            // Records how far the method got (1 = found, 2 = past the HTML check, 3 = past the
            // image check), so the debug message shows where it failed.
            int i=0;
            try
            {
            	Placeholder curPH = posting.Placeholders[placeholderName];
                if (curPH != null)
                {
                    i=1;
                    if (curPH.GetType() == typeof(Microsoft.ContentManagement.Publishing.Extensions.Placeholders.HtmlPlaceholder))
                    {
                        HtmlPlaceholder htmlPH = (HtmlPlaceholder)curPH;
                        if (htmlPH !=null)
                            xmlWriter.WriteElementString(placeholderName,htmlPH.Text); 
                        else
                            xmlWriter.WriteElementString(placeholderName, String.Empty);
                    }

                    i=2;
                    if (curPH.GetType() == typeof(Microsoft.ContentManagement.Publishing.Extensions.Placeholders.ImagePlaceholder))
                    {
                        ImagePlaceholder imageField = (ImagePlaceholder)curPH;
                        if (imageField !=null)
                        {
                            // An image produces two elements: the name holds the source and name +
                            // "_alt" holds the alt text; for example, news_image and
                            // news_image_alt.
                            xmlWriter.WriteElementString(placeholderName,imageField.Src); 
                            xmlWriter.WriteElementString(placeholderName+"_alt",imageField.Alt); 
                        }
                        else
                        {
                            xmlWriter.WriteElementString(placeholderName, String.Empty);
                            xmlWriter.WriteElementString(placeholderName+"_alt", String.Empty);
                        }
                    }

                    i=3;
                    if (curPH.GetType() == typeof(Microsoft.ContentManagement.Publishing.Extensions.Placeholders.XmlPlaceholder))
                    {
                        XmlPlaceholder xmlPH = (XmlPlaceholder)curPH;
                        if (xmlPH !=null)
                        {
                            // XML placeholder content is written as an escaped string, not as
                            // child nodes, so a stylesheet sees it as text.
                            xmlWriter.WriteElementString(placeholderName,xmlPH.XmlAsString); 
                        }
                        else
                        {
                            xmlWriter.WriteElementString(placeholderName, String.Empty);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    this.m_error = "AddPlaceholder: " + ex.Message + " " + i;
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }

            }
        }

        /// <summary>
        /// Adds navigation style information to a posting: its navtype id from the stored news
        /// details, and the matching navType name from the NewsTypes configuration.
        /// </summary>
        private void AddXslUrl(Posting posting, XmlTextWriter xmlWriter, XmlDocument xmlConfig)
        {
            try
            {
                XmlDocument xmlPH = new XmlDocument();
                string strPH = GetNewsPlaceholder(posting);
                // An empty details string writes no style elements at all, so the Posting has
                // neither xslId nor xslName.
                if (strPH != String.Empty)
                {
                    string strNavType = dalbeDor.Generic.Utils.XmlUtil.FindElement(strPH,"data/NewsPosting/@navtype");
                    if (strNavType != null)
                    {
                        xmlWriter.WriteElementString("xslId",strNavType);
                        
                        // Finds the configuration entry whose id attribute equals the posting's
                        // navtype; with no match, only xslId is written.
                        XmlNode xmlResult = xmlConfig.SelectSingleNode(@"navTypeList/navType[@id='" + strNavType + @"']");
                        if (xmlResult != null)
                        {
                            // A navType without a name attribute throws here, and the catch below
                            // handles it; the element then has xslId but no xslName.
                            string stylePath = xmlResult.Attributes["name"].InnerText;
                            if (stylePath != null)
                            {
                                xmlWriter.WriteElementString("xslName",stylePath);
                            }
                        }
                    }
                    else
                    {
                        xmlWriter.WriteElementString("xslId",String.Empty);
                        xmlWriter.WriteElementString("xslPath",String.Empty);
                    }
                }

            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    this.m_error = "AddXslUrl: " + ex.Message;
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Renders an RSS news source for readers. It returns null when the feed could not be
        /// loaded, leaving GetRSSXmlDoc's message in m_error for the caller.
        /// </summary>
        private Table GetRSSPresentationHtml()
        {
            System.Xml.XmlDocument xmlNews = this.GetRSSXmlDoc(this.NewsSourceLocation);
            if (xmlNews == null)
            {
                return null;
            }

            Table tbl = new Table();
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            LiteralControl literal = new LiteralControl();
            cell.Controls.Add(literal);

            if (Mode == EnmMode.OutputXml)
            {
                // OutputXml mode shows the raw feed XML escaped, instead of transforming it.
                literal.Text = displayAsHTML(xmlNews.InnerXml);
            }
            else
            {
                if (m_styleAuthor == null || m_styleAuthor == String.Empty)
                {
                    // Not caught here; the exception reaches CreatePresentationChildControls.
                    throw new ApplicationException("Stylesheet property must be specified.");
                }


                string strNewMarkup = String.Empty;
                try
                {

                    strNewMarkup = dalbeDor.Generic.Utils.XmlUtil.transformXML(xmlNews.InnerXml, m_styleAuthor);
                }
                catch (Exception ex)
                {
                    literal.Text = "GetRSSPresentationHtml: The XSLT transformation has returned an exception with the message " + ex.Message;
                }

                // An empty result is reported as a diagnostic only in Debug mode.
                if (strNewMarkup == String.Empty && Mode == EnmMode.Debug)
                {
                    literal.Text = "GetRSSPresentationHtml: The XSLT transformation has not returned a HTML string. Please check the XML output of the control by switching to XmlOutput mode, and check the XSLT stylesheet " + this.StyleSheet;
                }
                else
                {
                    literal.Text = strNewMarkup;
                }

            }

            
            cell.Controls.Add(literal);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);
            return tbl;

        }

		/// <summary>
		/// Builds the reader table as a single cell holding the transformed HTML. The posting list
		/// comes from the current channel's subchannels or from the front page, depending on
		/// NavigationType.
		/// </summary>
		private Table GetPresentationHtml()
		{

            try
            {
				Table tbl = new Table();
				tbl.CellSpacing=0;
				tbl.CellPadding = 0;
				tbl.BorderWidth = 0;
				tbl.Rows.Add(new TableRow());
				tbl.Rows[0].Cells.Add(new TableCell());


                string strNewsItems;
                if (this.m_navType == EnmNavigationType.ChannelHomePage)
                {
                    strNewsItems = FindHighlightedItems();
                }
                else
                {
                    strNewsItems = FindFrontPageItems();
                }

                string strResult;
                // When no subchannel adds postings, the XmlTextWriter closes the empty root as
                // exactly "<data />". That case shows m_error instead of running the transform.
                if (strNewsItems != "<data />")
                {
                    strResult = TransformPresentation(strNewsItems);
                }
                else
                {
                    strResult = this.m_error;
                }
                
				// Assigning Text puts the markup into the cell as HTML, without encoding.
				tbl.Rows[0].Cells[0].Text = strResult;
                
				return tbl;

            }
            catch (VelleDor.Web.UI.NewsConfigException ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    if (ex.Message != "")
                    {
                        this.m_error = "GetPresentationHtml: " + ex.Message;
                    }
                    else
                    {
                        this.m_error = "GetPresentationHtml: " + ex.InnerException; 
                    }    
                }
                else
                {
                    ExceptionUtil.LogException(ex);                
                    // Outside Debug mode the message is cleared after logging, so the caller's
                    // label renders empty.
                    this.m_error = "";
                }
                return null;
            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    if (ex.Message != "")
                    {
                        this.m_error = "GetPresentationHtml: " + ex.Message;
                    }
                    else
                    {
                        this.m_error = "GetPresentationHtml: " + ex.InnerException; 
                    }    
                }
                else
                {
                    ExceptionUtil.LogException(ex);                
                    this.m_error = "";
                }
				return null;
            }
		}

        /// <summary>
        /// True only when the file exists and was last written within the past intCachePeriod
        /// minutes. For example, with 60, a file written 61 minutes ago is stale and one written 59
        /// minutes ago is reused; with 0, any earlier write counts as stale.
        /// </summary>
        private bool IsCachedRssFileValid(string strFilePath, int intCachePeriod)
        {
            string fileName = strFilePath;
            
            //Check if saved/cached file exists
            if (File.Exists(fileName))
            {
                //Check last modified date
                TimeSpan ts = new TimeSpan(0, intCachePeriod, 0);
                if (File.GetLastWriteTime(fileName) < DateTime.Now - ts)
                {
                    //File has expired
                    return false;
                }
                else
                {
                    //File is okay still...
                    return true;
                }
            } 
            else
            {
                //File does not exist
                return false;
            }
        }

        private System.Xml.XmlDocument GetRSSXmlDoc(string strNewsLocation)
        {
            System.Xml.XmlDocument xmlNewsOutput = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the document
            // loads.
            xmlNewsOutput.XmlResolver = null;

          
            try
            {
                if (strNewsLocation.StartsWith(@"http://"))
                {
                    //Save/cache file to account location if it exists, to save time
                    string saveFile = this.m_RssFolderPath + this.RssCachedInputFilename;
                    if (IsCachedRssFileValid(saveFile, this.RssSourceFileCachePeriod))                    
                    {
                       //Cached file to load
                        xmlNewsOutput.Load(saveFile);
                    }
                    else
                    {
                        //Load remote file
                        System.Net.HttpWebRequest objRequest = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(strNewsLocation);
               
                        // The proxy is used only when ProxyName is set; local addresses bypass it,
                        // and the process's default credentials are sent to it.
                        if ((ProxyName != null) && (ProxyName != String.Empty))
                        {
                            System.Net.WebProxy objProxy = new System.Net.WebProxy(ProxyName, ProxyPortNumber);
                            objProxy.BypassProxyOnLocal = true;
                            System.Net.ICredentials objCredentials = System.Net.CredentialCache.DefaultCredentials;
                            objProxy.Credentials = objCredentials;
                            objRequest.Proxy = objProxy;
                        }

                        objRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)";
                
                        System.Net.WebResponse objResponse = objRequest.GetResponse();
                        System.IO.Stream objStream = objResponse.GetResponseStream();
                        System.Xml.XmlTextReader objXmlReader = new System.Xml.XmlTextReader(objStream);  
                        objXmlReader.XmlResolver = null;
                
                        xmlNewsOutput.Load(objXmlReader);  
                        // Saving after a successful download refreshes the file's write time,
                        // which restarts the cache period checked above.
                        xmlNewsOutput.Save(saveFile);                      
                    }           

                }    
                else
                {
                    //file is local
                    xmlNewsOutput.Load(strNewsLocation);
                }

                return xmlNewsOutput;
            }
            catch (System.ArgumentException ex)
            {
                // Load raises ArgumentException for a location it cannot treat as a path or URI,
                // so that case gets a hint about the expected format.
                if(m_devMode == EnmMode.Debug)
                {
                    this.m_error = "GetRSSXmlDoc: Unless NewsSourceLocation is a URL prefixed with 'http://', an absolute path should be specified." + 
                        "<br/><br/>" + ex.Message;
                }
                else
                {
                    ExceptionUtil.LogException(ex);                
                    this.m_error = "";
                }

                return null;
            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    if (ex.Message != "")
                    {
                        this.m_error = "GetRSSXmlDoc: " + ex.Message;
                    }
                    else
                    {
                        this.m_error = "GetRSSXmlDoc: " + ex.InnerException; 
                    }    
                }
                else
                {
                    ExceptionUtil.LogException(ex);                
                    this.m_error = "";
                }

                return null;
            }
        }

        /// <summary>
        /// Combines presentation postings from every channel returned by CmsUtil.GetSubChannels for
        /// the current channel into one data root. Hashtable enumeration order is undefined, so the
        /// order of channel groups is not fixed.
        /// </summary>
        private string GetSectionPostings()
        {
            string guidSubchannel = ((CmsAspContext)CmsHttpContext.Current).Channel.Guid;
            System.Collections.Hashtable subChannelList = CmsUtil.GetSubChannels(guidSubchannel);

            //Setup the xml outputWriter
            dalbeDor.CmsNews.NewsData.NewsData news = new NewsData();
            MemoryStream memBuffer = new MemoryStream();
            XmlTextWriter xmlWriter = new XmlTextWriter(memBuffer, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartElement("data");

            foreach (Channel channel in subChannelList.Values)
            {
                string xmlPostings = news.FindPresentationSectionPostings(channel.Guid);
                // The part that FindElement returns for the channel's data root is written raw,
                // without escaping. Empty results are skipped, so a channel with no postings adds
                // nothing.
                string strPostings = dalbeDor.Generic.Utils.XmlUtil.FindElement(xmlPostings,"data");

                if (strPostings != "")
                {
                    xmlWriter.WriteRaw(strPostings);    
                }
            }

            xmlWriter.WriteEndElement();  //ends data

            // No end-document call is made, so the output has no XML declaration and an empty list
            // reads back as "<data />".
            xmlWriter.Flush();
            memBuffer.Position = 0;
            StreamReader reader = new StreamReader(memBuffer);
            string output = reader.ReadToEnd();
            
            return output;            
        }

        private string GetFrontpagePostings()
        {
            //List the postings on the frontpage
            dalbeDor.CmsNews.NewsData.NewsData objNews = new NewsData();
            // Author-side front-page list; the bSelected flags that TransformAuthoringMode reads
            // come with it.
            string strPostings = objNews.FindAuthorHomePostings();
            return strPostings;
        }

        /// <summary>
        /// Same assembly as GetSectionPostings, but it uses the author-side list for each
        /// subchannel, so the entries carry the bSelected flags used in authoring mode.
        /// </summary>
        private string GetChannelpagePostings()
        {
            string guidSubchannel = ((CmsAspContext)CmsHttpContext.Current).Channel.Guid;
            System.Collections.Hashtable subChannelList = CmsUtil.GetSubChannels(guidSubchannel);

            //Setup the xml outputWriter
            dalbeDor.CmsNews.NewsData.NewsData news = new NewsData();
            MemoryStream memBuffer = new MemoryStream();
            XmlTextWriter xmlWriter = new XmlTextWriter(memBuffer, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartElement("data");

            foreach (Channel channel in subChannelList.Values)
            {
                string xmlPostings = news.FindAuthorSectionPostings(channel.Guid);
                string strPostings = dalbeDor.Generic.Utils.XmlUtil.FindElement(xmlPostings,"data");

                if (strPostings != "")
                {
                    xmlWriter.WriteRaw(strPostings);    
                }
            }

            xmlWriter.WriteEndElement();  //ends data

            xmlWriter.Flush();
            memBuffer.Position = 0;
            StreamReader reader = new StreamReader(memBuffer);
            string output = reader.ReadToEnd();
            
            return output;            
        }

        /// <summary>
        /// Builds the authoring table: a heading, then a section row for each configured navigation
        /// type that has a current posting, with one row per posting holding a checkbox, an edit
        /// link and a remove link. Every checkbox is also stored in m_chkPostings for saving.
        /// </summary>
        private Table TransformAuthoringMode(string postingList)
        {
            // Counts navigation types that produced a section. Zero means no posting passed the
            // date check, and a single explanatory row is added instead.
            int intFound = 0;
            // Stage marker written into the logged message outside Debug mode, to show which step
            // failed.
            int intPlace = 0;
            
            try
            {
                HttpResponse response = this.Context.Response;
                HttpServerUtility server = this.Context.Server;
                Searches searches = CmsHttpContext.Current.Searches;

                intPlace = 1;
                XmlDocument xmlPostingList = new XmlDocument();
                xmlPostingList.LoadXml(postingList);
				
                //Set up the delcaration of the authoring header of the control
				intPlace = 2;
                Table tbl = new Table();
                tbl.CellSpacing=0;
                tbl.CellPadding=3;
                tbl.CssClass=m_bodyClass;
                AddCell(m_headingTitle,m_headingTitle,m_headingClass, tbl);
                AddCell("Select the news stories to be approved", "", m_bodyClass, tbl);
                Literal literal = new Literal();
                literal.Text = "Select the news stories which should appear by ticking the checkbox.";

                System.Xml.XmlDocument xmlConfig = new XmlDocument();
                string sFile = m_newsTypes;
            
                // Unlike presentation mode, authoring requires the configuration file, because the
                // posting groups come from its navType list.
                if (File.Exists(sFile))
                {
                    xmlConfig.Load(sFile);
                }
                else
                {
                    string strNewsTypesPath = (m_newsTypes == null || m_newsTypes == String.Empty ? "<none specified>" : m_newsTypes);
                    throw new System.IO.FileNotFoundException("NewsTypes XML file not found at location: " + strNewsTypesPath + ". Use the NewsTypes property to specify the path to this file.", "NewsTypes.xml");
                }
                

                //Itierate through the styles
				intPlace = 3;
                XmlNodeList styleList = xmlConfig.SelectNodes("navTypeList/navType");
				
                foreach (XmlNode style in styleList) 
                {
					XmlNode xmlCurStyle = style.Attributes["id"];
					// The id is put into the XPath without quotes. A numeric id such as 2 is
					// compared as a number, so navtype="2" matches.
					XmlNodeList postingStyle = xmlPostingList.SelectNodes("data/NewsPosting[@navtype=" + xmlCurStyle.InnerText + "]");
                    
					// CheckHeading prevents an empty section heading when every posting in the
					// group is older than NumberDaysValid.
					if (postingStyle.Count > 0 && CheckHeading(postingStyle))
                    {
                        intFound++;
                        AddCell(style.InnerText,style.InnerText,m_sectionClass,tbl);
                        foreach (XmlNode node in postingStyle) 
                        {
							intPlace = 4;
                            XmlNode xmlStyleGuid = node.Attributes.GetNamedItem("guidPosting");
                            string strthispostingGuid;
                            if (xmlStyleGuid != null)
                            {
                               strthispostingGuid = xmlStyleGuid.InnerText;
                                strthispostingGuid = "{" + strthispostingGuid + "}";
                            }
                            else
                            {
                                strthispostingGuid = "";
                            }
                            
							intPlace = 5;
                            XmlNode xmlSelected = node.Attributes.GetNamedItem("bSelected");
                            string bSelected;

							// A missing bSelected attribute counts as not approved, so the
							// checkbox starts unticked.
							if (xmlSelected != null)
                            {
                                bSelected = xmlSelected.InnerText;

                            }
                            else
                            {
                                bSelected = "0";
                            }

                            HierarchyItem curPosting = null;
                            try
                            {
                                curPosting = searches.GetByGuid(strthispostingGuid);
                            }
                            catch (Exception ex)
                            {
                                //Handle if the guid no longer exists
                                dalbeDor.Generic.Utils.ExceptionUtil.LogException(ex);
                            }
                        
                            Posting posting = null;
                            if (curPosting is Posting)
                            {
                                posting = (Posting)curPosting;
                            }

                            if (posting != null)
                            {
                                if (CheckDate(posting) == true)
                                {
                                    intPlace = 6;
                                    CheckBox chkPost = new CheckBox();
                                    string headingContent = "";

                                    // The heading placeholder is cast to HtmlPlaceholder. Any
                                    // other placeholder type throws InvalidCastException into the
                                    // outer catch, and a missing placeholder leaves the checkbox
                                    // text empty.
                                    if (posting.Placeholders[m_heading] != null)
                                    {
                                        Microsoft.ContentManagement.Publishing.Extensions.Placeholders.HtmlPlaceholder htmlHeading =  (HtmlPlaceholder)posting.Placeholders[m_heading];
                                        if (htmlHeading != null)
                                        {
                                            headingContent = htmlHeading.Text;
                                        }
                                        else
                                        {
                                            headingContent = posting.DisplayName;
                                        }
                                    }
                                
                                    chkPost.Text = headingContent;
                                    chkPost.ToolTip = "channel: " + posting.Parent.DisplayName;
                                    // The ID is the braced GUID, which SavePlaceholderValues
                                    // passes unchanged to SelectHomePage or SelectSectionPage.
                                    chkPost.ID = strthispostingGuid;

                                    if (bSelected== "1")
                                    {
                                        chkPost.Checked = true;
                                    }
                                    else
                                    {
                                        chkPost.Checked = false;
                                    }
                                                                
                                    m_chkPostings[strthispostingGuid] = chkPost;
                                
									intPlace = 7;
                                    HyperLink linkHeader = new HyperLink();
                                    linkHeader.Text = "(edit)";
                                    linkHeader.NavigateUrl = posting.Url;

									intPlace = 8;
                                    LinkButton linkRemove = new LinkButton();
                                    if (m_removeText != null)
                                    {
                                        linkRemove.Text = @"(" + m_removeText + ")";
                                    }
                                    if (m_removeClass != null)
                                    {
                                        linkRemove.CssClass = m_removeClass;
                                    }

                                    string navType = "";
                                    if (this.NavigationType == EnmNavigationType.FrontPage)
                                    {
                                        navType = "FrontPage";
                                    }
                                    else
                                    {
                                        navType = "SECTION_PAGE";
                                    }

                                    m_currPostGuid = strthispostingGuid;
                                    m_currNavType = navType;
                                    
                                    // Encodes the posting and list type in the control ID, for
                                    // linkRemove_Click to split apart; for example,
                                    // "{abc}FrontPage" or "{abc}SECTION_PAGE".
                                    linkRemove.ID = strthispostingGuid + navType;
                                    // The handler runs on postback only if this table, with the
                                    // same IDs, is rebuilt on that request.
                                    linkRemove.Click += new System.EventHandler(linkRemove_Click);

                                    AddCheckBox(chkPost, linkHeader,linkRemove, tbl);
                                }
                            }//end if
						
						}//end foreachNode

                    }//end if

                }//end foreach

                if (intFound==0)
                {
                    string strNoCurrPostings = "No current postings.";
                    if (this.NumberDaysValid > 0)
                    {
                       strNoCurrPostings = strNoCurrPostings + " All the postings are more than " + this.NumberDaysValid + " days old.";
                    }
                    AddCell(strNoCurrPostings,"",m_sectionClass,tbl);
                }
                return tbl;

            }
            catch(Exception ex)
            {
                Table tbl = new Table();
                if(m_devMode == EnmMode.Debug)
                {
                    AddCell("TransformAuthoringMode: " + ex.Message, "", m_sectionClass, tbl);
                    return tbl;
                }
                else
                {
                    // The new exception keeps only the message and appends the stage, for example
                    // "… . Place:4", so the log shows which step failed.
                    Exception ex2 = new Exception(ex.Message + ". Place:" + intPlace.ToString());
                    ExceptionUtil.LogException(ex2);
                    return tbl;
                }
            }
        }

        /// <summary>
        /// Returns true when the age check is off (NumberDaysValid is zero or less), or when the
        /// posting's StartDate is on or after midnight today minus NumberDaysValid days. For
        /// example, with 3, postings starting at or after midnight three days back pass.
        /// </summary>
        private bool CheckDate(Posting curPosting)
        {
            if (this.NumberDaysValid > 0)
            {
                DateTime curTime = DateTime.Today;
                TimeSpan delta = new TimeSpan(this.NumberDaysValid,0,0,0,0);
                DateTime minTime = curTime.Subtract(delta);
                if (curPosting.StartDate >= minTime)
                    return true;
                else
                    return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when at least one posting in the group resolves to a posting that passes
        /// CheckDate. When NumberDaysValid is 0 it returns true without any lookups.
        /// </summary>
        private bool CheckHeading(XmlNodeList listPosting)
        {
            if (this.NumberDaysValid == 0)
            {
                return true;
            }
            else
            {
                Searches searches = CmsHttpContext.Current.Searches;
                int noPosting = 0;
            
                foreach (XmlNode node in listPosting) 
                {
                    XmlNode xmlStyleGuid = node.Attributes.GetNamedItem("guidPosting");
                    string strthispostingGuid;
                    if (xmlStyleGuid != null)
                    {   
                        strthispostingGuid = xmlStyleGuid.InnerText;
                            strthispostingGuid = "{" + strthispostingGuid + "}";
                    }
                    else
                    {
                        // A node without a GUID gets an empty key; the lookup then fails or
                        // returns nothing, and the node is not counted.
                        strthispostingGuid = "";
                    }

                    HierarchyItem curPosting = null;
                    try
                    {
                        curPosting = searches.GetByGuid(strthispostingGuid);
                    }
                    catch (Exception ex)
                    {
                        //Handle if Guid no longer exists
                        dalbeDor.Generic.Utils.ExceptionUtil.LogException(ex);
                    }
                    

                    Posting posting = null;
                    if (curPosting is Posting)
                    {
                        posting = (Posting)curPosting;
                    }

                    if (posting != null)
                    {
                        if (CheckDate(posting) == true)
                        {
                            noPosting++;
                        }
                    }
                }

                return (noPosting > 0);
            }
        }

        /// <summary>
        /// Adds a full-width row; the column span of 3 covers the checkbox, edit and remove columns
        /// of the posting rows.
        /// </summary>
        private void AddCell(string cellValue, string cellTooltip, string cellClass, Table tbl)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            cell.ColumnSpan=3;
            // Text is rendered as HTML, so callers pass markup-free strings or intended HTML.
            cell.Text = cellValue;
            cell.ToolTip = cellTooltip;
            cell.CssClass = cellClass;
            row.Cells.Add(cell);
            tbl.Rows.Add(row);

        }

        /// <summary>
        /// Same three-column layout as the LinkButton overload below, but with a hyperlink in the
        /// remove column.
        /// </summary>
        private void AddCheckBox(CheckBox chkBox, HyperLink editLink, HyperLink removeLink, Table tbl)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(chkBox);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Controls.Add(editLink);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Controls.Add(removeLink);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);
        }

        /// <summary>
        /// Used by TransformAuthoringMode; the LinkButton posts back so that linkRemove_Click can
        /// run.
        /// </summary>
        private void AddCheckBox(CheckBox chkBox, HyperLink editLink, LinkButton removeLink, Table tbl)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(chkBox);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Controls.Add(editLink);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Controls.Add(removeLink);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);
        }

        private System.Web.UI.WebControls.Table GetRSSAuthoringHtml()
        {
            Table tbl = new Table();
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            Literal literal = new Literal();

            // Label text and feed location are joined with no encoding; the default label ends
            // with HTML line breaks.
            literal.Text = this.AuthoringModeRSSText + this.NewsSourceLocation;

            cell.Controls.Add(literal);
            row.Cells.Add(cell);
            tbl.Rows.Add(row);
            return tbl;
        }

        /// <summary>
        /// Chooses the front-page or channel-page posting list and turns it into the authoring
        /// table. An empty list gives a one-cell message table, and an exception gives an empty
        /// table after logging.
        /// </summary>
        private Table GetAuthoringHtml()
        {
            Table tblReturn = null;

            try
            {
            //Get the list of postings
            string xmlPostings;
            
            
            if (this.NavigationType == EnmNavigationType.FrontPage)
            {
                xmlPostings = GetFrontpagePostings();
            }
            else
            {
                xmlPostings = GetChannelpagePostings();
            }
            
            //Locate navigation to channel style from current posting
            if (xmlPostings != "<data />")
            {
                tblReturn = TransformAuthoringMode(xmlPostings);
                if (tblReturn == null)
                {
                    //Create output from error
                    tblReturn = new System.Web.UI.WebControls.Table();
                    tblReturn.Rows.Add(new TableRow());
                    tblReturn.Rows[0].Cells.Add(new TableCell());
                    tblReturn.Rows[0].Cells[0].Text = m_error;
                }

            }
            else
            {
                //Create output from error
                tblReturn = new System.Web.UI.WebControls.Table();
                tblReturn.Rows.Add(new TableRow());
                tblReturn.Rows[0].Cells.Add(new TableCell());
                string strNoNewsPost = "No news postings have been selected." ;
                // The age limit is named in the message only when the age check is on.
                if (this.NumberDaysValid > 0)
                {
                    strNoNewsPost = strNoNewsPost + " They are all more than " + this.NumberDaysValid + " days old.";

                }
                tblReturn.Rows[0].Cells[0].Text = strNoNewsPost;
           
            }
            return tblReturn;
            }
            catch (Exception ex)
            {
                dalbeDor.Generic.Utils.ExceptionUtil.LogException(ex);
                return new Table();
            }
        }

        /// <summary>
        /// Looks up the stored news details XML for a posting in either the home list or the
        /// section list, chosen by NavigationType; AddXslUrl reads the navtype attribute from it.
        /// </summary>
        private string GetNewsPlaceholder(Posting curPosting)
        {
            string strPlaceholderContent;
            NewsData news = new NewsData();
            if (this.NavigationType == EnmNavigationType.FrontPage)
            {
                strPlaceholderContent = news.FindHomeDetails(curPosting.Guid);
            }
            else
            {
                strPlaceholderContent = news.FindSectionDetails(curPosting.Guid);
            }
            return strPlaceholderContent;
        }

        /// <summary>
        /// Stores the approval choices. First every selection in scope is cleared (the home list,
        /// or each subchannel of the current channel); then each ticked checkbox is selected again
        /// by its braced GUID. Without the clearing step, unticked postings would stay selected.
        /// </summary>
        private void SavePlaceholderValues()
        {
            try
            {
                NewsData news = new NewsData();
                if (this.NavigationType == EnmNavigationType.FrontPage)
                {
                    news.UnselectHomePages();
                }

                // Checked on its own, not as an else, though the two enum values make the two
                // branches exclusive.
                if(this.NavigationType == EnmNavigationType.ChannelHomePage)
                {
                    UnselectedSectionPages(((CmsAspContext)CmsHttpContext.Current).Channel.Guid);
                }

                System.Collections.IDictionaryEnumerator postings = this.m_chkPostings.GetEnumerator(); 
		
                while (postings.MoveNext())
                {
                    System.Web.UI.WebControls.CheckBox chkPost = (System.Web.UI.WebControls.CheckBox) postings.Value;
                    string sGuid = chkPost.ID;

                    if (chkPost.Checked)
                    {
                        if (this.NavigationType == EnmNavigationType.FrontPage)
                        {
                            news.SelectHomePage(sGuid);
                        }
                        else
                        {
                            news.SelectSectionPage(sGuid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if(m_devMode == EnmMode.Debug)
                {
                    this.m_error = "SavePlaceholderValues: " + ex.Message;
                    // The exception is rethrown in both modes; SavePlaceholderContent catches it.
                    throw ex;
                }
                else
                {
                    ExceptionUtil.LogException(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Clears section selections channel by channel, over the same subchannel set that
        /// GetChannelpagePostings lists.
        /// </summary>
        private void UnselectedSectionPages(string guidChannel)
        {
            NewsData news = new NewsData();
            //Get list of subchannels
            System.Collections.Hashtable subchannelList = CmsUtil.GetSubChannels(guidChannel);		
            foreach (Channel curChannel in subchannelList.Values)
            {
                news.UnselectSectionPages(curChannel.Guid);
            }
        }
		#endregion

        #region Overridden Methods
        protected sealed override void OnInit(EventArgs e)
        {
            // Validation runs before base initialisation, so an invalid license stops the control
            // before any content is built.
            ValidateLicense();
            base.OnInit(e);
        }
        #endregion
        
        #region Event Handlers
		/// <summary>
		/// Handles a remove link. It splits the button ID at the closing brace into the GUID and
		/// the list type, deletes the entry, and redirects to the same URL so the list is rebuilt
		/// without it.
		/// </summary>
		private void linkRemove_Click(System.Object sender, System.EventArgs e)
		{
            LinkButton linkBut = (LinkButton)sender;
            string strUrl = linkBut.ID;
            int intPlace = strUrl.IndexOf(@"}");
            // For example, "{abc}FrontPage" has its brace at index 4, giving GUID "abc" (no
            // braces) and type "FrontPage".
            string strGuid = strUrl.Substring(1,intPlace-1);
            string strType = strUrl.Substring(intPlace+1);

            //Delete the specified posting from the list
            dalbeDor.CmsNews.NewsData.NewsData news = new NewsData();

            // Any type other than "FrontPage", such as "SECTION_PAGE", takes the section delete
            // path.
            if (strType == "FrontPage")
            {
                news.DeleteHomePosting(strGuid);
                // Keeps the current query string, so the redirect returns to the same page, mode
                // included.
                string qString1 = this.Context.Request.Path + "?" + this.Context.Request.QueryString.ToString();
                this.Context.Response.Redirect(qString1);
                return;
            }
            else
            {
                news.DeleteSectionPosting(strGuid);
                string qString1 = this.Context.Request.Path + "?" + this.Context.Request.QueryString.ToString();
                this.Context.Response.Redirect(qString1);
            }

		}
        #endregion
        #region Private Helpers
        /// <summary>
        /// Escapes an XML string so the browser shows it as text, with each tag in bold on its own
        /// line; used in OutputXml mode.
        /// </summary>
        private string displayAsHTML(string strDisplay)
        {
            string strTranslate = strDisplay;
            // The order of these replacements matters. Placeholder markers are inserted first, and
            // real tags are only substituted after every "<" and ">" has been escaped, so the
            // added <b> and <br> survive. For example, "<a><b/>" becomes
            // "<b>&lt;a&gt;</b><br><b>&lt;b/&gt;</b>".
            strTranslate = strTranslate.Replace("><", "&gt;*BE**BR**B*&lt;");
            strTranslate = strTranslate.Replace("<", "*B*&lt;");
            strTranslate = strTranslate.Replace(">", "&gt;*BE*");
            strTranslate = strTranslate.Replace("*BR*", "<br>");
            strTranslate = strTranslate.Replace("*BE*", "</b>");
            strTranslate = strTranslate.Replace("*B*", "<b>");
            return strTranslate;
        }
        #endregion

        /// <summary>
        /// Releases the shared license and clears the static field, so the next use validates
        /// again.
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
        /// <summary>
        /// Reads an XML file from a path into a new document; load errors are passed to the caller.
        /// </summary>
        private XmlDocument GetXmlData(string path)
        {


            XmlDocument xmlResourceLinks = new XmlDocument();
            XmlTextReader objXmlReader = new XmlTextReader(path);
            try
            {
                xmlResourceLinks.Load(objXmlReader);
                objXmlReader.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return xmlResourceLinks;


        }

        /// <summary>
        /// Writes the document's InnerXml to the path, replacing any existing file, since append is
        /// false.
        /// </summary>
        private void SaveUpdatedXml(XmlDocument data, string path)
        {

            try
            {
                StreamWriter sw = new StreamWriter (path, false);
                sw.Write (data.InnerXml);
                sw.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #region nestedTypes
        /// <summary>
        /// Debug shows error text on the page; OutputXml shows the escaped XML in place of the
        /// transformed HTML; other modes log errors.
        /// </summary>
        public enum EnmMode
        {
            Debug,
            OutputXml,
            Production
        }

        /// <summary>
        /// Selects between the current channel's subchannel section lists and the site front-page
        /// list.
        /// </summary>
        public enum EnmNavigationType
        {
            ChannelHomePage,
            FrontPage
        }

        /// <summary>
        /// Chooses whether news comes from CMS postings or from the feed at NewsSourceLocation.
        /// </summary>
        public enum EnmNewsSource
        {
            CmsSite,
            RssFeed
        }

        #endregion
    }
}
