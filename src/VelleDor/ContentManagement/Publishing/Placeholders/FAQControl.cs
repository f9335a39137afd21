/*
 * Stores a set of list settings as XML in a bound CMS XML placeholder and hands them to a postList
 * instance for presentation. In authoring mode it builds a table with an input for each setting
 * that authors may edit, fills the inputs from the stored XML, and on save reads them back and
 * writes a fresh <settings> document into the placeholder. In presentation mode it reloads the
 * same settings, copies them onto a new postList, and then either adds that lister to the page or,
 * outside Production mode, shows the lister's generated XML as escaped text. Each setting has a
 * companion flag that decides whether authors may edit it and whether the stored value overrides
 * the value set on the control. A license check runs in OnInit before anything else, using a
 * cached license shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Xsl;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Design;
using VelleDor.Utilities;
using Microsoft.ContentManagement.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using braveno.ComponentModel.LicenseProvider;


namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// LicenseManager.Validate in ValidateLicense consults the LicenseProvider attribute on this
	/// type to find its provider.
	/// </summary>
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:FaqControl runat=server></{0}:FaqControl>"),
		Designer(typeof(FaqDesigner)),
		LicenseProvider(typeof(PlusPackLicenseProvider))
	]
	public class FaqControl : BasePlaceholderControl
	{
        /// <summary>
        /// Static, so one cached license serves every FaqControl in the application domain;
        /// ValidateLicense fills it and Dispose clears it.
        /// </summary>
        private static PlusPackLicense license = null;

		/// <summary>
		/// Used only as the designer default for XmlRootNodeName; the _RootNodeName field is
		/// initialised to the same text separately.
		/// </summary>
		const string	m_cstrROOT_NODE = "root";

		#region consts
		// XML Constants
		private const string	mcstrXML_ROOT					= "settings";
		/// <summary>
		/// Together these define the stored format: a &lt;settings&gt; root holding one &lt;setting
		/// name="..."&gt; element per value, with the value as the element's inner text.
		/// </summary>
		private const string	mcstrXML_TAG					= "setting";
		private const string	mcstrXML_ATTRIBUTE_NAME			= "name";
		private const string	mcstrXML_XPATH					= "settings/setting[@name=\"*N*\"]";

		// XML Node name Constants
		private const string	mcstrXML_NODE_SEARCH_CHANNELS		= "search_channels";
		/// <summary>
		/// Each name here is written by saveToXML and read by LoadFromXML, so renaming one makes
		/// already stored placeholder content fall back to that setting's default.
		/// </summary>
		private const string	mcstrXML_NODE_SEARCH_PLACEHOLDERS	= "search_placeholders";
		private const string	mcstrXML_NODE_XSLT_STYLESHEET		= "xslt_stylesheet";
		private const string	mcstrXML_NODE_TEMPLATENAME			= "templatename";
		private const string	mcstrXML_NODE_ROOTNODENAME			= "rootnodename";		
		private const string	mcstrXML_NODE_MAXRETURN			= "maxreturn";
		private const string	mcstrXML_NODE_MAXPERCHANNEL		= "maxperchannel";
		private const string	mcstrXML_NODE_ENABLELISTER		= "active";

		// CMS Form ID's
		private const string	mcstrID_SEARCH_CHANNELS			= "txtsearch_channels";
		private const string	mcstrID_SEARCH_PLACEHOLDERS		= "txtsearch_placeholders";
		private const string	mcstrID_XSLT_STYLESHEET			= "txtxslt_stylesheet";
		private const string	mcstrID_TEMPLATENAME			= "txttemplatename";
		private const string	mcstrID_ROOTNODENAME			= "txtrootnodename";
		private const string	mcstrID_MAXRETURN				= "txtmaxreturn";
		private const string	mcstrID_MAXPERCHANNEL			= "chkmaxperchannel";
		private const string	mcstrID_ENABLELISTER			= "chkEnable";


		// Control label strings
		private const string	mcstrLABEL_SEARCH_CHANNELS		= "Use Channels";
		private const string	mcstrLABEL_SEARCH_PLACEHOLDERS	= "Retrieve Placeholders";
		private const string	mcstrLABEL_XSLT_STYLESHEET		= "XSL Stylesheet path";
		private const string	mcstrLABEL_TEMPLATENAME		= "Use templates";
		private const string	mcstrLABEL_ROOTNODENAME		= "Root node";
		private const string	mcstrLABEL_MAXRETURN			= "Max return";
		private const string	mcstrLABEL_MAXPERCHANNEL		= "Per channel";
		private const string	mcstrLABEL_ENABLELISTER			= "Visible";

		// Control Help Text
		private const string	mcstrCONTROL_DISPLAY_NAME		= "FAQ Control";
		private const string	mcstrHELP_TEXT					= "Select options to filter and change presentation of returned FAQ links.";

		// Control default property values
		private const bool		mblnDISPLAY_HELP				= true;
		
		#endregion consts


		#region event declarations
		#region Event declarations
		/// <summary>
		/// Raised through OnReprocessReady, which is attached to the lister's reprocessReady event
		/// only if this event already has a subscriber when presentation child controls are
		/// created.
		/// </summary>
		internal event EventHandler ReprocessReady;
        /// <summary>
        /// Forwards with this control as sender and a new empty EventArgs, so handlers never see
        /// the lister or its original arguments.
        /// </summary>
        internal void OnReprocessReady(object sender, EventArgs e)
        {
            if (ReprocessReady != null)
            {
                ReprocessReady(this, new EventArgs());
            }
        }
        /// <summary>
        /// Like ReprocessReady, this is wired to the lister only when a handler is already attached
        /// at the time CreatePresentationChildControls runs; handlers added later are never called.
        /// </summary>
        public event EventHandler PreTransform;
        /// <summary>
        /// Before forwarding, fills _xmlOutput from the lister once, so handlers can read the
        /// generated XML through XmlOuput.
        /// </summary>
        protected void preTransform(object sender, EventArgs e)
        {
            if (PreTransform != null)
            {
                // A null or empty cache means getXML has not been called yet; a cached value is
                // reused, including one captured by the non-production branch of
                // CreatePresentationChildControls.
                if (_xmlOutput == null || _xmlOutput == "")
                {
                XmlDocument xmlOutput = phLister.getXML();
                _xmlOutput = xmlOutput.InnerXml;
                }
                PreTransform(this, new EventArgs());
            }
        }
        #endregion Event declarations	
		#endregion event declarations
		
		#region private declarations
		// CMS Form objects	
		private System.Web.UI.WebControls.TextBox	txtsearch_channels;
		private System.Web.UI.WebControls.TextBox	txtsearch_placeholders;
		private System.Web.UI.WebControls.TextBox	txtxslt_stylesheet;
		private System.Web.UI.WebControls.TextBox	txttemplatename;
		private System.Web.UI.WebControls.TextBox	txtrootnodename;	
		private System.Web.UI.WebControls.TextBox	txtmaxreturn;
		private System.Web.UI.WebControls.CheckBox	chkmaxperchannel;
		private System.Web.UI.WebControls.CheckBox	chkEnableLister;

		/// <summary>
		/// Created anew in each presentation pass and left null in authoring mode or when Visible
		/// is false, which is why XslArguments and reprocessResult check it first.
		/// </summary>
		private postList	phLister;

		#endregion private declarations
		
		#region property declarations

		#region mode
		private const EnmMode mDEFAULT_MODE = EnmMode.Production;
		private EnmMode _Mode = EnmMode.Production;

		/// <summary>
		/// Any value other than Production makes presentation show the lister's XML as escaped text
		/// instead of adding the lister itself.
		/// </summary>
		[
		Description("The presentation mode of the control."),
		Category("Custom"),
		Browsable(true),
		DefaultValue(mDEFAULT_MODE)
		]
		public EnmMode Mode
		{
			get
			{
				return _Mode;
			}
			set
			{
				_Mode = value;
			}
		}

		#endregion mode

		#region XmlOutput
		/// <summary>
		/// Read-only; returns null until _xmlOutput is filled by preTransform or by the
		/// non-production branch, so in Production mode with no PreTransform handler it stays null.
		/// </summary>
		[
		Description("Enables the XML generated by the control to be retrieved programatically"),
		Category("Custom"),
		Browsable(false),
		DefaultValue("")
		]
		public string XmlOuput
		{
			get
			{
				return _xmlOutput;
			}
		}
		#endregion XmlOutput

		#region Control Display

		#region DisplayHelp
		
		private bool _Display_Help = true;

		[
		Description("If True, the help text <div> for the control will be displayed"),
		Category("Custom"),
		Browsable(true),
		DefaultValue(mblnDISPLAY_HELP)
		]
		public bool DisplayHelp
		{
			get
			{
				return _Display_Help;
			}
			set
			{
				_Display_Help = value;
			}
		}

		#endregion DisplayHelp

		#region ControlHelpText

		private string _Control_Help_Text = "Select options to filter and change presentation of returned FAQ links.";

		
		[
		Description("Text displayed in a <div> tag adjacent to the control in presentation mode"),
		Category("Custom"),
		Browsable(true),
		DefaultValue(mcstrHELP_TEXT)
		]
		public string ControlHelpText
		{
			get
			{
				return _Control_Help_Text;
			}
			set
			{
				_Control_Help_Text = value;
			}
		}

		#endregion ControlHelpText

		#region ControlHelpCss
		private string _Control_CSS_Help = "";

		[
		Description("The CSS class of the control help text when viewed in CMS edit mode."),
		Category("CSS"),
		Browsable(true),
		DefaultValue("")
		]
		public string ControlHelpCss
		{
			get
			{
				return _Control_CSS_Help;
			}
			set
			{
				_Control_CSS_Help = value;
			}
		}
		#endregion ControlHelpCss

		#region ControlTitleCss
		private string _Control_CSS_title = "";

		[
		Description("The CSS class of the control title text when viewed in CMS edit mode."),
		Category("CSS"),
		Browsable(true),
		DefaultValue("")
		]
		public string ControlTitleCss
		{
			get
			{
				return _Control_CSS_title;
			}
			set
			{
				_Control_CSS_title = value;
			}
		}

		#endregion ControlTitleCss
		#region ControlBackgroundCss
		private string _Control_CSS_Panel = "";

		[
		Description("The CSS class of the HTML table built by the control when viewed in CMS edit mode."),
		Category("CSS"),
		Browsable(true),
		DefaultValue("")
		]
		public string ControlBackgroundCss
		{
			get
			{
				return _Control_CSS_Panel;
			}
			set
			{
				_Control_CSS_Panel = value;
			}
		}
		#endregion ControlBackgroundCss
		#region ControlTitle
		private string _Control_Display_Name = "FAQ Control";

		[
		Description("The title of the control when viewed in CMS edit mode"),
		Category("Custom"), 
		Browsable(true),
		DefaultValue(mcstrCONTROL_DISPLAY_NAME)		
		]
		public string ControlTitle
		{
			get
			{
				return	_Control_Display_Name;
			}
			set
			{
				_Control_Display_Name = value;
			}
		}
		#endregion ControlTitle
		#endregion Control Display

		#region WBC-Changeable Control Properties
		#region active
		/// <summary>
		/// Each editable setting pairs a value field with an _enable_ flag. The flag governs three
		/// things together: whether buildInterface adds an input for it, whether
		/// loadDataToInterface and getFromInterface touch that input, and whether LoadFromXML lets
		/// the stored value replace the one set on the control.
		/// </summary>
		private bool	_active = true;
		/// <summary>
		/// When false, authors cannot change visibility, and the value set on the control is kept
		/// regardless of what is stored.
		/// </summary>
		private bool	_enable_active = true;

		/// <summary>
		/// Hides the inherited Visible member behind its own field; CreatePresentationChildControls
		/// checks this property, so false means no lister is created at all.
		/// </summary>
		[
		Description("If true, the control output is displayed in presentation mode."),
		Category("Custom"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool Visible
		{
			get
			{
				return	_active;
			}
			set
			{
				_active = value;
			}
		}

		[
		Description("If True, the Visible property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool VisibilitySetInWBC
		{
			get
			{
				return	_enable_active;
			}
			set
			{
				_enable_active = value;
			}
		}

		#endregion active
		#region search_Channels

		/// <summary>
		/// Passed unchanged to the lister as search_Channels; this control does not split or check
		/// the comma list itself.
		/// </summary>
		private string	_search_Channels = "";
		private bool	_enable_search_Channels = true;

		[
		Description("A comma-separated list of channel paths that are to be searched. If no value is specified, the current channel will be used."),
		Category("Custom"),
		Browsable(true),
		DefaultValue("")
		]
		public string ChannelFilter
		{
			get
			{
				return	_search_Channels;
			}
			set
			{
				_search_Channels = value;
			}
		}

		[
		Description("If True, the ChannelFilter property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool ChannelFilterInWBC
		{
			get
			{
				return	_enable_search_Channels;
			}
			set
			{
				_enable_search_Channels = value;
			}
		}

		#endregion search_Channels
		#region search_Placeholders

		private string	_search_Placeholders = "";
		private bool	_enable_search_Placeholders = true;

		[
		Description("A comma delimted list of placeholders to search, if left blank all placeholders will be left blank"),
		Category("Custom"),
		Browsable(true),
		DefaultValue("")
		]
		public string PlaceholderFilter
		{
			get
			{
				return	_search_Placeholders;
			}
			set
			{
				_search_Placeholders = value;
			}
		}

		[
		Description("If True, the PlaceholderFilter property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool PlaceholderFilterInWBC
		{
			get
			{
				return	_enable_search_Placeholders;
			}
			set
			{
				_enable_search_Placeholders = value;
			}
		}

		#endregion search_Placeholders
		#region XSLT_Stylesheet

		/// <summary>
		/// Copied to the lister's XSLT_Stylesheet as text; the path is not checked here.
		/// </summary>
		private string	_XSLT_Stylesheet = "";
		private bool	_enable_XSLT_Stylesheet = true;

		[
		Description("Set this to change the presentation style of the control. Using XSLT"),
		Category("Custom"),
		DefaultValue(""),
		EditorAttribute(typeof(System.Web.UI.Design.XslUrlEditor), typeof(UITypeEditor))
		]
		public string XsltStylesheetPath
		{
			get
			{
				return	_XSLT_Stylesheet;
			}
			set
			{
				_XSLT_Stylesheet = value;
			}
		}

		[
		Description("If True, the XsltStylesheetPath property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		EditorAttribute(typeof(System.Web.UI.Design.XslUrlEditor), typeof(UITypeEditor)),
		DefaultValue(true)
		]
		public bool XsltStylesheetPathInWBC
		{
			get
			{
				return _enable_XSLT_Stylesheet;
			}
			set
			{
				_enable_XSLT_Stylesheet = value;
			}
		}
		#endregion XSLT_Stylesheet
		#region TemplateName
		private string _TemplateName = "";
		private bool _enable_TemplateName = true;

		[
		Description("A comma delimted list of templates to search, if left blank all templates will be considered valid"),
		Category("Custom"),
		Browsable(true),
		DefaultValue("")
		]
		public string TemplateFilter
		{
			get
			{
				return _TemplateName;
			}
			set
			{
				_TemplateName = value;
			}
		}

		[
		Description("If True, the TemplateFilter property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool TemplateFilterInWBC
		{
			get
			{
				return _enable_TemplateName;
			}
			set
			{
				_enable_TemplateName = value;
			}
		}
		#endregion TemplateName
		#region RootNodeName

		/// <summary>
		/// Defaults to "root", but a stored empty rootnodename element replaces it with an empty
		/// string when editing of this setting is enabled.
		/// </summary>
		private string _RootNodeName = "root";
		private bool _enable_RootNodeName = true;

		[
		Description("This property can be used to override the default root node name used in the XML generated by the control."),
		Category("Custom"),
		Browsable(true),
		DefaultValue(m_cstrROOT_NODE)
		]
		public string XmlRootNodeName 
		{
			get
			{
				return _RootNodeName;
			}
			set
			{
				_RootNodeName = value;
			}
		}

		[
		Description("If True, the XmlRootNodeName property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool XmlRootNodeNameInWBC 
		{
			get
			{
				return _enable_RootNodeName;
			}
			set
			{
				_enable_RootNodeName = value;
			}
		}

		#endregion RootNodeName
		#region MaxReturnCount

		/// <summary>
		/// Stored as text and parsed back with int.Parse; text that does not parse, such as an
		/// empty box, leaves the previous value in place.
		/// </summary>
		private int _MaxReturn = 0;
		private bool _enable_MaxReturn = true;

		[
		Description("Set this if you wish to limit the number of items returned"),
		Category("Custom"),
		Browsable(true),
		DefaultValue(0)
		]
		public int MaxReturnCount 
		{
			get
			{
				return _MaxReturn;
			}
			set
			{
				_MaxReturn = value;
			}
		}

		[
		Description("If True, the MaxReturnCount property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool MaxReturnCountInWBC 
		{
			get
			{
				return _enable_MaxReturn;
			}
			set
			{
				_enable_MaxReturn = value;
			}
		}

		#endregion cmaMaxReturnCount
		#region MaxReturnPerChannel

		/// <summary>
		/// Saved as "true" or "false" and read back with bool.Parse.
		/// </summary>
		private bool _MaxPerChannel = false;
		private bool _enable_MaxPerChannel = true;

		[
		Description("If True, the value specified in MaxReturnCount is used for each channel."),
		Category("Custom"),
		Browsable(true),
		DefaultValue(false)
		]
		public bool MaxReturnPerChannel 
		{
			get
			{
				return _MaxPerChannel;
			}
			set
			{
				_MaxPerChannel = value;
			}
		}

		[
		Description("If True, the MaxReturnPerChannel property can be set by the page author in the edit mode"),
		Category("Enable_in_WBC"),
		Browsable(true),
		DefaultValue(true)
		]
		public bool MaxReturnPerChannelInWBC 
		{
			get
			{
				return _enable_MaxPerChannel;
			}
			set
			{
				_enable_MaxPerChannel = value;
			}
		}

		#endregion MaxReturnPerChannel
		#endregion WBC-Changeable Control Properties

		#region private fields
		
		/// <summary>
		/// Cached XML generated by the lister; see XmlOuput for when it is filled.
		/// </summary>
		private String _xmlOutput;
		private XmlDocument _xmlSettings = new XmlDocument();
	
		#endregion private fields
		#endregion property declarations

		#region FAQControl Events
		public FaqControl() : base()
		{
		}
			
		#region protected methods
		/// <summary>
		/// Sealed, so derived classes cannot override it; the license check runs before
		/// base.OnInit, and any exception it throws stops the control during Init.
		/// </summary>
		protected sealed override void OnInit(EventArgs e)
		{
            // validate license
            ValidateLicense();
            
            base.OnInit(e);
		}


        #region license validation
        /// <summary>
        /// Day on which the cached license was last validated; static like the license, so the
        /// once-a-day check applies per application domain, not per control.
        /// </summary>
        private static DateTime lastDate;
        /// <summary>
        /// Revalidates at most once per calendar day unless the cached license has been cleared. It
        /// then throws for the invalid, missing-key and expired states, and may throw a warning for
        /// a trial close to expiry.
        /// </summary>
        private void ValidateLicense()
        {
            bool validate = false;
            if (license == null)
            {
                validate = true;
            }
            else if (lastDate != DateTime.Today)
            {
                validate = true;
            }
            
            if (validate)
            {
               // lastDate is set here, before the switch, so a warning thrown below still counts
               // as today's validation; later calls on the same day skip both revalidation and the
               // warning.
               license = (PlusPackLicense)System.ComponentModel.LicenseManager.Validate(typeof(FaqControl), this);
               lastDate = DateTime.Today;
            }
            switch (license.Validity)
            {
                case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Invalid:
                    throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
                case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.NullKey:
                    throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
                case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Expired:
                    throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using the FAQ component please purchase the relevant license(s).");
                // The expiry warning is raised only on a call that revalidated, so an unchanged
                // cached license produces it once a day.
                case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Trial:
                    // is the license about to expire?
                    if (validate)
                    {
                        // The day count includes today: if expiry is five days after today,
                        // diff.Days is 5 and days is 6, which is within 7 and throws; if expiry is
                        // today, days is 1. Calling .Date drops the time of day from the expiry.
                        TimeSpan diff = license.ExpiryDate.Date.Subtract(lastDate);
                        int days = diff.Days + 1;

                        // The warning is delivered as a thrown exception, so in the last week of a
                        // trial the first request that initialises the control each day fails with
                        // this message.
                        if(days <= 7)
                        throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.",days));
                    }
                    break;
                case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid:
                    // don't do anything
                    break;
                // Any other state passes without action.
                default:
                    break;
            }
        }
        #endregion license validation

		#region CreateChildControls
		/// <summary>
		/// Only builds the inputs; LoadPlaceholderContentForAuthoring pushes the stored values into
		/// them later.
		/// </summary>
		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
			authoringContainer.Controls.Add(buildInterface());
		}

		/// <summary>
		/// All presentation loading happens here rather than in
		/// LoadPlaceholderContentForPresentation.
		/// </summary>
		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer) 
		{
			// Must run before the Visible check, because the stored "active" setting can switch
			// Visible off.
			this.LoadFromCMS();
			if (this.Visible == true)
			{
				// Every setting is copied before the lister is added to the page or asked for XML,
				// so the fields must hold their final values at this point.
				phLister = new postList();
				phLister.search_Channels = _search_Channels;
				phLister.search_Placeholders = _search_Placeholders;
				phLister.XSLT_Stylesheet = _XSLT_Stylesheet;
				phLister.TemplateName = _TemplateName;
				phLister.RootNodeName = _RootNodeName;
				phLister.MaxReturn = _MaxReturn;
				phLister.MaxPerChannel = _MaxPerChannel;
                // Handlers attached to this control after this point are not forwarded; see the
                // event declarations.
                if (ReprocessReady != null)
                {
                    phLister.reprocessReady += new EventHandler(OnReprocessReady);
                }
                if (PreTransform != null)
                {
                    phLister.preTransform += new EventHandler(preTransform);
                }
				// Outside Production mode the lister is never added to the control tree; only its
				// XML is shown.
				if (Mode != EnmMode.Production)
				{
                    if (_xmlOutput == null || _xmlOutput == "")
                    {
                        XmlDocument xmlOutput = phLister.getXML();
                        _xmlOutput = xmlOutput.InnerXml;
                    }
					// displayAsHTML escapes the markup, so the XML appears as text with each tag
					// in bold on its own line.
					Literal	lblProductionXML = new Literal();
					lblProductionXML.Text = this.displayAsHTML(_xmlOutput);
					presentationContainer.Controls.Add(lblProductionXML);
				}
				else
				{
                    // In Production mode the lister control is the only child added to the
                    // presentation container.
                    presentationContainer.Controls.Add(phLister);
				}
			}
		}
		#endregion CreateChildControls
		#region LoadPlaceholderContentForAuthoring
		/// <summary>
		/// EnsureChildControls must come first, because loadDataToInterface writes into the text
		/// boxes and check boxes that buildInterface creates.
		/// </summary>
		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			EnsureChildControls();
			this.LoadFromCMS();
			this.loadDataToInterface();
		}
		#endregion LoadPlaceholderContentForAuthoring
		#region LoadPlaceholderContentForPresentation
		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			// We don't need to do anything here as the CreatePresentationChildControls()
			// does all the work for us.
			return;
		}
		#endregion LoadPlaceholderContentForPresentation
		#region SavePlaceholderContent
		/// <summary>
		/// Reads the current input values back into the fields, then replaces the placeholder's
		/// entire content with a freshly built settings document.
		/// </summary>
		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			// The inputs must exist before getFromInterface reads them.
			EnsureChildControls();

			this.getFromInterface();
			string	strXML = this.saveToXML().InnerXml;
			// Settings whose _enable_ flag is false are still written with whatever value the
			// field holds, but LoadFromXML ignores them on the next load.
			this.BoundXmlPlaceholder.XmlAsString = strXML;
		}
		#endregion SavePlaceholderContent
		#endregion CreateOverrides
		#endregion FAQControl Events

		#region LoadFromCMS
		/// <summary>
		/// Reads the bound placeholder's XML into the fields in a way that depends on the authoring
		/// mode. Every exception is swallowed, including those from malformed or empty XML and from
		/// parsing in LoadFromXML, and the fields keep whatever values they already had.
		/// </summary>
		private void LoadFromCMS()
		{
			EnsureChildControls();

			// Get a reference to the CMS context
			WebAuthorContext wac = WebAuthorContext.Current;
			try
			{
				XmlDocument	xmlData = new XmlDocument();

				switch(wac.Mode)
				{
					// For a new placeholder the XML is parsed but never applied, so the fields
					// keep the values set on the control; the inner catch hides a parse failure
					// such as one on empty content.
					case WebAuthorContextMode.AuthoringNew:
						// The author is in authoring mode and the placeholder control
						// has NO data in it.
						try
						{
							xmlData.LoadXml(this.BoundXmlPlaceholder.XmlAsString);
						}
						catch
						{
						}
						break;
					// A failure here or inside LoadFromXML skips the remaining steps through the
					// outer catch.
					case WebAuthorContextMode.AuthoringReedit:
						// The author is in authoring mode and the placeholder control
						// has data in it.
						xmlData.LoadXml(this.BoundXmlPlaceholder.XmlAsString);
						this.LoadFromXML(xmlData);
						break;
					default:
						// The author is in presentation mode or some other mode
						// and the placeholder control has data in it.
						xmlData.LoadXml(this.BoundXmlPlaceholder.XmlAsString);
						this.LoadFromXML(xmlData);
						break;
				}   
			}
			catch (System.Exception)
			{
			}
		}
		#region private methods
		/// <summary>
		/// Settings are applied in a fixed order, so if one parse throws, the settings after it
		/// keep their previous values and the exception goes up to LoadFromCMS.
		/// </summary>
		private void LoadFromXML(XmlDocument xmlData)
		{
			if (this._enable_search_Channels)
			{
				this._search_Channels = LoadNode(mcstrXML_NODE_SEARCH_CHANNELS, xmlData);
			}

			if(this._enable_search_Placeholders)
			{
				this._search_Placeholders = LoadNode(mcstrXML_NODE_SEARCH_PLACEHOLDERS, xmlData);
			}

			if(this._enable_XSLT_Stylesheet)
			{
				this._XSLT_Stylesheet	= LoadNode(mcstrXML_NODE_XSLT_STYLESHEET, xmlData);
			}

			if(this._enable_TemplateName)
			{
				this._TemplateName		= LoadNode(mcstrXML_NODE_TEMPLATENAME, xmlData);
			}

			if(this._enable_RootNodeName)
			{
				this._RootNodeName = LoadNode(mcstrXML_NODE_ROOTNODENAME, xmlData);
			}

			if(this._enable_MaxReturn)
			{
				try
				{
					// A missing maxreturn element yields "0"; an empty or non-numeric one makes
					// int.Parse throw, which is caught here, and the previous value is kept.
					this._MaxReturn	= int.Parse(LoadNode(mcstrXML_NODE_MAXRETURN, xmlData, "0"));
				}
				catch
				{
				}

			}

			// bool.Parse accepts only true or false, in any letter case; any other text throws out
			// of this method.
			if(this._enable_MaxPerChannel)
			{
				this._MaxPerChannel	= bool.Parse(LoadNode(mcstrXML_NODE_MAXPERCHANNEL, xmlData, "false"));
			}

			// With no stored active element the default "false" applies, so stored content that
			// lacks it makes the control hide itself in presentation.
			if(this._enable_active)
			{
				this._active = bool.Parse(LoadNode(mcstrXML_NODE_ENABLELISTER, xmlData, "false"));
			}

		}
		/// <summary>
		/// Passing null makes a missing element read as an empty string.
		/// </summary>
		private string LoadNode(string strNode, XmlDocument xmlData)
		{
			return LoadNode(strNode, xmlData, null);
		}

		/// <summary>
		/// Returns the inner text of the first setting element whose name attribute matches, or the
		/// default when none matches. An element that is present but empty returns "" rather than
		/// the default, and if two elements share a name only the first is read.
		/// </summary>
		private string LoadNode(string strNode, XmlDocument xmlData, string strDefault)
		{
			string	strSubstitute = (strDefault == null ? "" : strDefault);
			string	strTempXPath = mcstrXML_XPATH.Replace("*N*", strNode);

			XmlNode	xnThis = xmlData.SelectSingleNode(strTempXPath);
			if(xnThis != null)
			{
				strSubstitute = xnThis.InnerText;
			}

			return strSubstitute;
		}

		/// <summary>
		/// Builds a &lt;settings&gt; root with eight &lt;setting&gt; elements in a fixed order, one
		/// per field, in the same format LoadNode reads.
		/// </summary>
		private XmlDocument saveToXML()
		{
			XmlDocument	xmlSave = new XmlDocument();

			// Create the new root node
			XmlElement	xnSettings = xmlSave.CreateElement("", mcstrXML_ROOT, "");
			
			// add nodes
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_SEARCH_CHANNELS, _search_Channels, xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_SEARCH_PLACEHOLDERS, _search_Placeholders, xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_XSLT_STYLESHEET, _XSLT_Stylesheet, xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_TEMPLATENAME, _TemplateName, xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_ROOTNODENAME, _RootNodeName, xmlSave));
			// The count is written with ToString and the flags as lowercase literal text, both of
			// which parse back in LoadFromXML.
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_MAXRETURN, _MaxReturn.ToString(), xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_MAXPERCHANNEL, (_MaxPerChannel?"true":"false"), xmlSave));
			xnSettings.AppendChild(saveNode(mcstrXML_NODE_ENABLELISTER, (_active?"true":"false"), xmlSave));
			
			//Append the root node to the xml doc
			xmlSave.AppendChild(xnSettings);

			return xmlSave;
		}

		/// <summary>
		/// Creates a &lt;setting name="strName"&gt; element but does not attach it; the caller
		/// appends it. Because the value is set through InnerText, it is stored as text, not as
		/// markup.
		/// </summary>
		private XmlElement saveNode(string strName, string strValue, XmlDocument xmlDoc)
		{
			XmlElement	xnThis = xmlDoc.CreateElement("", mcstrXML_TAG, "");
			
			// Set the name attribute
			XmlAttribute	xaName = xmlDoc.CreateAttribute("", mcstrXML_ATTRIBUTE_NAME, "");
			xaName.Value = strName;
			xnThis.Attributes.Append(xaName);

			// Set the inner text
			xnThis.InnerText = strValue;

			return xnThis;
		}
		#endregion private methods
		#endregion LoadFromCMS

		#region User Interface methods
		#region buildInterface
		/// <summary>
		/// Lays out a heading row spanning three columns, an optional help row, then one two-cell
		/// row for each enabled setting. The help cell sits in the third column and spans 15 rows,
		/// so it runs alongside the label and input cells beneath it.
		/// </summary>
		private Table buildInterface()
		{
			Table	tblFAQ = new Table();
			tblFAQ.CssClass = this.ControlBackgroundCss;
			tblFAQ.CellPadding = 4;
			tblFAQ.CellSpacing = 0;
		
			TableRow	trHeading = new TableRow();
			TableCell	tcHeading = new TableCell();
			tcHeading.CssClass = this.ControlTitleCss;
			tcHeading.ColumnSpan = 3;
			tcHeading.Text = this.ControlTitle;
			trHeading.Controls.Add(tcHeading);
			tblFAQ.Controls.Add(trHeading);

			// The spacer row's first cell spans the label and input columns, which leaves the
			// third column for the help text.
			if (this.DisplayHelp == true)
			{
				// Spacer row - a quick fudge so that the help text lines up with the checkboxes, etc.
				TableRow	trSpacer = new TableRow();
				TableCell	tcSpacer = new TableCell();
				tcSpacer.ColumnSpan = 2;
				trSpacer.Controls.Add(tcSpacer);
		
				// add table cell for control help text
				TableCell	tcHelpText = new TableCell();
				tcHelpText.CssClass = this.ControlHelpCss;
				tcHelpText.Text = this.ControlHelpText;
				tcHelpText.VerticalAlign = VerticalAlign.Top;
				// note, these css attributes cannot be set in attributes collection as are in <style> in HTML
				tcHelpText.RowSpan = 15;
				trSpacer.Controls.Add(tcHelpText);
		
				// finally, add the spacer row to the table
				tblFAQ.Controls.Add(trSpacer);
			}
		
			// Inputs are created only for enabled settings, so the input fields for disabled ones
			// stay null. loadDataToInterface and getFromInterface check the same flags, which
			// relies on the flags not changing between building the inputs and using them.
			if (this._enable_search_Channels)
			{
				txtsearch_channels = new System.Web.UI.WebControls.TextBox();
				txtsearch_channels.ID = mcstrID_SEARCH_CHANNELS;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_SEARCH_CHANNELS, txtsearch_channels));
			}
		
			if (this._enable_search_Placeholders)
			{
				txtsearch_placeholders = new System.Web.UI.WebControls.TextBox();
				txtsearch_placeholders.ID = mcstrID_SEARCH_PLACEHOLDERS;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_SEARCH_PLACEHOLDERS, txtsearch_placeholders));
			}
		
			if (this._enable_XSLT_Stylesheet)
			{
				txtxslt_stylesheet = new System.Web.UI.WebControls.TextBox();
				txtxslt_stylesheet.ID = mcstrID_XSLT_STYLESHEET;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_XSLT_STYLESHEET, txtxslt_stylesheet));
			}
		
			if (this._enable_TemplateName)
			{
				txttemplatename = new System.Web.UI.WebControls.TextBox();
				txttemplatename.ID = mcstrID_TEMPLATENAME;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_TEMPLATENAME, txttemplatename));
			}

			if (this._enable_RootNodeName)
			{
				txtrootnodename = new System.Web.UI.WebControls.TextBox();
				txtrootnodename.ID = mcstrID_ROOTNODENAME;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_ROOTNODENAME, txtrootnodename));
			}
			
			if (this._enable_MaxReturn)
			{
				txtmaxreturn = new System.Web.UI.WebControls.TextBox();
				txtmaxreturn.ID = mcstrID_MAXRETURN;
				txtmaxreturn.Width = Unit.Point(30);
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_MAXRETURN, txtmaxreturn));
			}
		
			if (this._enable_MaxPerChannel)
			{
				chkmaxperchannel = new System.Web.UI.WebControls.CheckBox();
				chkmaxperchannel.ID = mcstrID_MAXPERCHANNEL;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_MAXPERCHANNEL, chkmaxperchannel));
			}
		
			if (this._enable_active)
			{
				chkEnableLister = new System.Web.UI.WebControls.CheckBox();
				chkEnableLister.ID = mcstrID_ENABLELISTER;
				tblFAQ.Controls.Add(this.addRow(mcstrLABEL_ENABLELISTER, chkEnableLister));
			}

			return tblFAQ;
		}
		#endregion buildInterface

		#region addRow
		/// <summary>
		/// Puts the label in the first cell as literal text and the input in the second; the caller
		/// must still add the returned row to the table.
		/// </summary>
		private TableRow addRow(string strLabel, System.Web.UI.Control ctlControl)
		{
			// Adds a 2 column table row to the CMS edit mode interface
			TableRow	thisRow = new TableRow();

			// Add the label cell
			TableCell	thisCell = new TableCell();
			Literal		thisLiteral	= new Literal();
			thisLiteral.Text = strLabel;
			thisCell.Controls.Add(thisLiteral);
			thisRow.Controls.Add(thisCell);

			// Add the control cell
			thisCell = new TableCell();
			thisCell.Controls.Add(ctlControl);
			thisRow.Controls.Add(thisCell);

			return thisRow;
		}
		#endregion addRow

		#region loadDataToInterface
		/// <summary>
		/// Copies the field values into the inputs; it runs after LoadFromCMS so the inputs show
		/// the stored values.
		/// </summary>
		private void loadDataToInterface()
		{
			if (this._enable_search_Channels)
			{
				this.txtsearch_channels.Text = this._search_Channels;
			}

			if (this._enable_search_Placeholders)
			{
				this.txtsearch_placeholders.Text = this._search_Placeholders;
			}

			if (this._enable_XSLT_Stylesheet)
			{
				this.txtxslt_stylesheet.Text = this._XSLT_Stylesheet;
			}

			if (this._enable_TemplateName)
			{
				this.txttemplatename.Text = this._TemplateName;
			}

			if (this._enable_RootNodeName)
			{
				this.txtrootnodename.Text	= this._RootNodeName;
			}

			if (this._enable_MaxReturn)
			{
				this.txtmaxreturn.Text = this._MaxReturn.ToString();
			}

			if (this._enable_MaxPerChannel)
			{
				this.chkmaxperchannel.Checked = this._MaxPerChannel;
			}

			if (this._enable_active)
			{
				this.chkEnableLister.Checked = this._active;
			}

		}
		#endregion loadDataToInterface

		#region getFromInterface

		/// <summary>
		/// Does the reverse of loadDataToInterface, reading each enabled input back into its field
		/// before saveToXML serialises the fields.
		/// </summary>
		private void getFromInterface()
		{
			if (this._enable_search_Channels)
			{
				this._search_Channels = this.txtsearch_channels.Text;
			}
			
			if (this._enable_search_Placeholders)
			{
				this._search_Placeholders = this.txtsearch_placeholders.Text;
			}
			
			if (this._enable_XSLT_Stylesheet)
			{
				this._XSLT_Stylesheet = this.txtxslt_stylesheet.Text;
			}
			
			if (this._enable_TemplateName)
			{
				this._TemplateName = this.txttemplatename.Text;
			}
			
			if (this._enable_RootNodeName)
			{
				this._RootNodeName = this.txtrootnodename.Text;
			}
			
			if (this._enable_MaxReturn)
			{
				try
				{
					// An empty or non-numeric entry is ignored, so the previously loaded count is
					// kept and saved again.
					this._MaxReturn = int.Parse(this.txtmaxreturn.Text);
				}
				catch
				{
				}
			}
			
			if (this._enable_MaxPerChannel)
			{
				this._MaxPerChannel = this.chkmaxperchannel.Checked;
			}
			
			if (this._enable_active)
			{
				this._active = this.chkEnableLister.Checked;
			}

		}
		#endregion getFromInterface
		#endregion User Interface methods
		#region other public methods and properties
		/// <summary>
		/// Write-only; the value reaches the lister only when it exists, so a value set before
		/// presentation child controls are created, or in authoring mode, is dropped without
		/// notice.
		/// </summary>
		public System.Xml.Xsl.XsltArgumentList XslArguments
		{
			set
			{
				if (phLister != null)
				{
					phLister.XSL_Args = value;
				}
			}
		}

		#region reprocessResult
		/// <summary>
		/// Hands another stylesheet path to the lister and returns its result, or an empty string
		/// when no lister exists.
		/// </summary>
		public string reprocessResult(string XSL_Path)
		{
			string	strOutput = "";

			if (phLister != null)
			{
				strOutput = phLister.reprocessResult(XSL_Path);
			}

			return strOutput;
		}
        #endregion reprocessResult
        #endregion other public methods and properties

        #region helper methods
		#region BoundXmlPlaceholder
		/// <summary>
		/// A direct cast, so a bound placeholder of any other type throws InvalidCastException on
		/// first access.
		/// </summary>
		private XmlPlaceholder BoundXmlPlaceholder
		{
			get
			{
				return (XmlPlaceholder)this.BoundPlaceholder;
			}
		}
		#endregion BoundXmlPlaceholder
		#region displayAsHTML
		private string displayAsHTML(string strDisplay)
		{
			string	strHTML = strDisplay;

			// The order of these replacements matters. Adjacent tags are split first so that a
			// line break goes between them. Every remaining angle bracket is then escaped, with
			// markers left around it. Only after that are the markers turned into real tags, so
			// the inserted <b>, </b> and <br> tags are never escaped themselves. For example,
			// "<a><b/>" becomes "<b>&lt;a&gt;</b><br><b>&lt;b/&gt;</b>".
			strHTML = strHTML.Replace("><", "&gt;*BE**BR**B*&lt;");
			strHTML = strHTML.Replace("<", "*B*&lt;");
			strHTML = strHTML.Replace(">", "&gt;*BE*");
			strHTML = strHTML.Replace("*BR*", "<br>");
			strHTML = strHTML.Replace("*BE*", "</b>");
			strHTML = strHTML.Replace("*B*", "<b>");

			return strHTML;
		}
		#endregion displayAsHTML
        #endregion helper methods
        #region IDisposable Members

        /// <summary>
        /// Disposes the shared license and clears it, so the next ValidateLicense call from any
        /// instance validates again and can raise the trial warning again that same day.
        /// </summary>
        public override void Dispose()
        {
            // dispose license
            if (license != null)
            {
                license.Dispose();
                license = null;
            }

            base.Dispose();
        }

        #endregion 
    }
}
