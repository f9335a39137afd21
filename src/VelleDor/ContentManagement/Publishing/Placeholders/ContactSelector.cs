using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{

	/// <summary>
	/// This is a Placeholder Control that allows establishing and presenting information from 
	/// a MCMS Contact selected from within a specified channel hierarchy.
	/// </summary>
	[LicenseProvider(typeof(PlusPackLicenseProvider))]
	[DefaultProperty("StartChannelPath"), 
	ToolboxData("<{0}:ContactSelector runat=server></{0}:ContactSelector>")]
	public class ContactSelector : BasePlaceholderControl
	{
		
	
		#region Fields, Variables and Constants
		
		// =========
		// = Fields =
		// =========

		private static PlusPackLicense license = null;
		/// <summary>
		/// Holds the day the shared static license was last fetched; ValidateLicense compares it to
		/// DateTime.Today so validation runs at most once per day per application, not once per
		/// request.
		/// </summary>
		private static DateTime lastDate;
		
		// ==================
		// = Embedded Types =
		// ==================

		private enum cmsPostProperties
		{
			/// <summary>
			/// Only the member names matter: getPostData calls ToString on them, giving the
			/// attribute names "name", "displayname", "url" and "guid" on each post element.
			/// </summary>
			name = 1,
			displayname,
			url,
			guid,
			number
		}

		// ========================
		// = Constant Definitions =
		// ========================
		private const bool m_cbln_VISIBLE_DEFAULT_PRESENTATION = false;
		/// <summary>
		/// Entries are matched after spaces are removed and case is ignored against checkbox IDs
		/// minus "chk_", so "Name, Mail" checks the checkboxes for the Name and Mail placeholders.
		/// </summary>
		private const string m_cstr_DEFAULT_CHECKED_CHECKBOXES = "Name, Mail, MoreInfoURL";
		/// <summary>
		/// Default name of the HTML placeholder whose Text labels a contact in the authoring label
		/// and in each tree entry.
		/// </summary>
		private const string m_cstr_PLACEHOLDER_FOR_AUTH_DISPLAY = "Name";

		// =============
		// = Variables =
		// =============

		private CheckBox chkEnable;
		/// <summary>
		/// Presentation output literal; it stays hidden unless
		/// LoadContactPlaceholderContentForPresentation produces content or, outside production
		/// mode, an error message.
		/// </summary>
		private Literal contactInfo;
		/// <summary>
		/// Authoring literal that receives the transformed tree HTML from writeTreeHTML.
		/// </summary>
		private Literal litTree;
		/// <summary>
		/// Filled in CreateContactAuthoringChildControls with one CheckBox per non-excluded
		/// placeholder; the same order drives the saved attributes and the client ID list used by
		/// the toggle script.
		/// </summary>
		private ArrayList _chkBoxes = new ArrayList();

		/// <summary>
		/// Default root element name of the saved XML; NodeName must match what was stored, because
		/// RetrieveGuid and both load methods look the root up by this name.
		/// </summary>
		private const string m_cstr_NODE_NAME = "contact";
		private const string m_cstr_AUTH_CONTROL_TITLE = "Select Contact";
		private const string m_cstr_PRES_CONTROL_TITLE_NODE_NAME = "controlTitle";
		private const string m_cstr_PRES_LINK_TEXT = "More";
		private const string m_cstr_PRES_HYPERLINK_SYMBOL = ">>";
		private const string m_cstr_PRES_CONTROL_TITLE_VALUE = "Contact";
		private const string m_cstr_AUTH_CONTROL_TITLE_CLASS = "ContactTitle";
		private const string m_cstr_AUTH_SELECTED_CONTACT_TEXT = "Current page contact:<br>";
		private const string m_cstr_AUTH_NO_CONTACT_SELECTED_TEXT = "None defined<br>";
		private const string m_cstr_AUTH_CONTACT_NOT_PUBLISHED_TEXT = " (page not published)";
		private const string m_cstr_REPLACE_LIST = "";
		private const string m_cstr_REPLACE_VALUES = "";
		/// <summary>
		/// Compared after lowercasing and removing spaces, so "Metadata, Photo" excludes
		/// placeholders named metadata and photo in any case.
		/// </summary>
		private const string m_cstr_EXCLUDE_PLACEHOLDERS = "metadata";
		private const string m_cstr_CHECKBOX_TEXT = "Visible";
		private const string m_cstr_DROPDOWN_DEFAULT_TEXT = "Select...";
		private const string m_cstr_XML_NODE_CHANNELS = "channels";
		private const string m_cstr_XML_NODE_CHANNEL = "channel";
		private const string m_cstr_XML_ENABLED_ATTRIBUTE = "enabled";
		private const string m_cstr_XML_DISPLAY_FIELD_ATTRIBUTE = "displayField";
		/// <summary>
		/// In production mode errors only go to the trace; debug modes show messages in the page
		/// and debugXML also saves intermediate XML files.
		/// </summary>
		private const EnmContactMode m_cint_CONTROL_MODE = EnmContactMode.production;
		/// <summary>
		/// Debug files are written to Server.MapPath of this path plus a fixed file name, so the
		/// folder must exist and be writable.
		/// </summary>
		private const string m_cstr_XML_DEBUG_VIRTUAL_PATH = "/debug/";
		private const string m_cstr_XML_ATTRIBUTE_PRES_TABLE_CLASS = "presTableClass";
		private const string m_cstr_XML_ATTRIBUTE_PRES_TITLE_CLASS = "presTitleClass";
		private const string m_cstr_XML_ATTRIBUTE_PRES_DETAILS_CLASS = "presDetailsClass";
		private const string m_cstr_XML_ATTRIBUTE_MAIL_IMAGE_PATH = "mailImgPath";
		private const string m_cstr_XML_ATTRIBUTE_PHONE_IMAGE_PATH = "phoneImgPath";
		private const string m_cstr_XML_ATTRIBUTE_LINE_IMAGE_PATH = "lineImgPath";
		private const string m_cstr_XML_ATTRIBUTE_LINK_TEXT = "linkText";
		private const string m_cstr_XML_ATTRIBUTE_LINK_SYMBOL = "linkSymbol";
		private const string m_cstr_XML_CONTACT_GUID_ELEMENT = "contactGuid";
		private const string m_cstr_XML_SETTINGS_ELEMENT = "presentationSettings";
		private const string m_cstr_XML_SELECTED_PH_ELEMENT = "selectedPlaceholder";
		/// <summary>
		/// Regular contacts are written as post elements; departmentPost is used only in authoring
		/// modes for postings whose Name contains DepartmentPostingName.
		/// </summary>
		private const string m_cstrXML_NODE_POST = "post";
		private const string m_cstrXML_NODE_DEPARTMENT_POST = "departmentPost";
		private const string m_cstrXML_NODE_PLACEHOLDER = "placeholder";
		private const string m_cstrXML_NODE_NAME = "name";
		private const string m_cstrXML_NODE_VALUE = "value";
		private const bool m_blnPUBLISHED_CONTACTS = true;
		/// <summary>
		/// Both XSLT paths are passed through Server.MapPath, so relative values resolve against
		/// the current request's path.
		/// </summary>
		private const string m_cstrXSL_AUTH_TREEVIEW_PATH = "auth_treeview.xslt";
		private const string m_cstrXSL_CONTACT_PRESENTATION = "contact_presentation.xslt";
		private const string m_cstrEDIT_BUTTON_TEXT = "Edit contact";
		/// <summary>
		/// Matched as a case-insensitive substring of the posting Name, so "sales-Department" and
		/// "department01" both qualify.
		/// </summary>
		private const string m_cstrDEPARTMENT_POSTING_IDENTIFIER = "department";

		/// <summary>
		/// These authoring controls are created only in CreateContactAuthoringChildControls; in
		/// presentation mode they remain null.
		/// </summary>
		private Label lblSelectedPostPath;
		private Label lblCurrContactText;
		private Button btnEdit;

		private string _authTitleClass = "";
		private string _authDetailsClass = "";
		private string _authTableClass = "";
		private string _presTitleClass = "";
		private string _presDetailsClass = "";
		private string _presTableClass = "";
		private string _authContactNameClass = "";
		private string _startChannelPath = "";
		private string _replaceList = m_cstr_REPLACE_LIST;
		private string _replaceValues = m_cstr_REPLACE_VALUES;
		private string _authDisplayField = m_cstr_PLACEHOLDER_FOR_AUTH_DISPLAY;
		private EnmContactMode _mode = m_cint_CONTROL_MODE;
		private string _nodeName = m_cstr_NODE_NAME;
		private string _controlTitle = m_cstr_AUTH_CONTROL_TITLE;
		private string _checkBoxText = m_cstr_CHECKBOX_TEXT;
		private string _contactNotPublishedText = m_cstr_AUTH_CONTACT_NOT_PUBLISHED_TEXT;
		private bool _bPublishedPostingsOnly = m_blnPUBLISHED_CONTACTS;
		private string _mailImgPath = "";
		private string _phoneImgPath = "";
		private string _lineImgPath = "";
		private string _presentationLinkText = m_cstr_PRES_LINK_TEXT;
		private string _presentationHyperlinkSymbol = m_cstr_PRES_HYPERLINK_SYMBOL;
		private string _listPlusImgPath = "";
		private string _listMinusImgPath = "";
		private string _currContactText = m_cstr_AUTH_SELECTED_CONTACT_TEXT;
		private string _noContactSelectedText = m_cstr_AUTH_NO_CONTACT_SELECTED_TEXT;
		private bool _bDefaultVisibilityInPresentation = m_cbln_VISIBLE_DEFAULT_PRESENTATION; 
		/// <summary>
		/// Set only while loading, when a stored GUID resolves to a posting; it stays false before
		/// the load methods run.
		/// </summary>
		private bool _bPageHasContact = false;
		private string _defaultCheckedCheckboxes = m_cstr_DEFAULT_CHECKED_CHECKBOXES;

		private string _xslAuthTreeviewPath = m_cstrXSL_AUTH_TREEVIEW_PATH;
		private string _xslContactPresentation = m_cstrXSL_CONTACT_PRESENTATION;
		private string _excludePlaceholders = m_cstr_EXCLUDE_PLACEHOLDERS;
		private string _XmlDebugVirtualPath = m_cstr_XML_DEBUG_VIRTUAL_PATH;
		private string _DepartmentPostingName = m_cstrDEPARTMENT_POSTING_IDENTIFIER;
		#endregion Fields, Variables and Constants

		// ========================
		// = Licensing Mechanisms =
		// ========================
		
		protected sealed override void OnInit(EventArgs e)
		{
			// Validation runs before base initialisation, so an exception here stops the control
			// from initialising at all.
			this.ValidateLicense();

			base.OnInit(e);
		}

		/// <summary>
		/// Fetches a new license when none is cached or the day has changed, then checks its state.
		/// Only Valid and Trial return normally; every other state, and any exception raised inside
		/// the try, ends at the final throw below.
		/// </summary>
		private void ValidateLicense()
		{
			try
			{
				bool requestNewLicense = false;

				if (license == null)
				{
					requestNewLicense = true;
				}
				else
				{
					if (lastDate != DateTime.Today)  // if we're on the next day then re-validate
					{
						requestNewLicense = true;
					}
				}

				if (requestNewLicense == true)
				{
					// LicenseManager.Validate uses the LicenseProvider attribute on this class to
					// create the license; the result is cast to the provider's license type.
					license = (PlusPackLicense)LicenseManager.Validate(typeof(ContactSelector), this);

					lastDate = DateTime.Today;
				}

				switch (license.Validity)
				{
					case MSIBLicenseValidator.LicenseState.Valid:
						//		all ok
						return;

					case MSIBLicenseValidator.LicenseState.Trial:
						//		warn how many days
						if (requestNewLicense == true)
						{
							// Counts the expiry day itself: an expiry six days after lastDate
							// gives 6 + 1 = 7, the largest count that enters the warning branch;
							// expiry today gives 0 + 1 = 1.
							TimeSpan remaining = (license.ExpiryDate.Date).Subtract(lastDate);
							int daysLeft = remaining.Days + 1;
	
							// The check sits inside requestNewLicense, so it runs only on the
							// first validation of each day.
							if (daysLeft <= 7)
							{
								throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. " +
									"This component will function normally for the remainder of today.", daysLeft));
							}
						}

						return;

					case MSIBLicenseValidator.LicenseState.ExpiredTrial:
						throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");

					default:
						break;
				}
			}
			catch
			{
			}

			// Reached for expired trials, unknown states and anything thrown above, since the
			// empty catch discards the original exception.
			throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
		}

		#region Custom Properties

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Sets default control visibility (presentation mode only) for new pages using this control")]
		public bool VisibleByDefaultInPresentation
		{
			get
			{
				return _bDefaultVisibilityInPresentation;
			}
			set
			{
				_bDefaultVisibilityInPresentation = value;
			}
		}

		/// <summary>
		/// Read only when a new page is authored and VisibleByDefaultInPresentation is true.
		/// </summary>
		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Comma-separated list of placeholders, the associated checkboxes of which should be checked by default (for new pages) in authoring mode")]
		public string DefaultCheckedCheckboxes
		{
			get
			{
				return _defaultCheckedCheckboxes;
			}
			set
			{
				_defaultCheckedCheckboxes = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Label text preceeding value of current contact in authoring mode")]
		public string CurrentContactText
		{
			get
			{
				return _currContactText;
			}
			set
			{
				_currContactText = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Text displayed in authoring mode if no contact is defined")]
		public string NoContactDefinedText
		{
			get
			{
				return _noContactSelectedText;
			}
			set
			{
				_noContactSelectedText = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Text displayed adjacent to contact in authoring mode if selected contact's posting is not in 'published' state")]
		public string ContactNotPublishedText
		{
			get
			{
				return _contactNotPublishedText;
			}
			set
			{
				_contactNotPublishedText = value;
			}
		}

		/// <summary>
		/// Split on commas and paired by position with ReplaceValues in getPlaceholderData; for
		/// example "Tel:,Fax:" with "T:" turns "Tel:" into "T:" and removes "Fax:".
		/// </summary>
		[Category("Settings"),
			Browsable(true),
			DefaultValue(""),
			Description("Comma-separated list of string values (case-sensitive) to filter " +
			"from placeholder HTML of selected contact posting. Any spaces are assumed to be part " +
			"of string rather than delimiter. Used with ReplaceValues property.")]
		public string ReplaceList
		{
			get
			{
				return _replaceList;
			}
			set
			{
				_replaceList = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Comma-separated list of string values (case-sensitive) to replace " +
			"values specified in ReplaceList. Any spaces are assumed to be part of string rather than delimiter. " +
			"Used with ReplaceList property.")]
		public string ReplaceValues
		{
			get
			{
				return _replaceValues;
			}
			set
			{
				_replaceValues = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to 'plus' image used in treeview in authoring mode"), 
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string PlusImagePath
		{
			get
			{
				return _listPlusImgPath;
			}
			set
			{
				_listPlusImgPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to 'minus' image used in treeview in authoring mode"), 
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string MinusImagePath
		{
			get
			{
				return _listMinusImgPath;
			}
			set
			{
				_listMinusImgPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to line image used in presentation mode (optional)"), 
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string LineImagePath
		{
			get
			{
				return _lineImgPath;
			}
			set
			{
				_lineImgPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to image displayed next to e-mail in presentation mode"), 
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string MailImagePath
		{
			get
			{
				return _mailImgPath;
			}
			set
			{
				_mailImgPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to image displayed next to phone number in presentation mode"), 
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string PhoneImagePath
		{
			get
			{
				return _phoneImgPath;
			}
			set
			{
				_phoneImgPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Text displayed next to optional hyperlink in presentation mode")]
		public string PresentationLinkText
		{
			get
			{
				return _presentationLinkText;
			}
			set
			{
				_presentationLinkText = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Text displayed as actual 'more info' hyperlink in presentation mode")]
		public string PresentationLinkSymbol
		{
			get
			{
				return _presentationHyperlinkSymbol;
			}
			set
			{
				_presentationHyperlinkSymbol = value;
			}
		}

		[Category("CSS Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("CSS class of control title in Authoring mode")]
		public string AuthoringTitleClass
		{
			get
			{
				return _authTitleClass;
			}
			set
			{
				_authTitleClass = value;
			}
		}

		[Category("CSS Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("CSS class of control content in Authoring mode")]
		public string AuthoringDetailsClass
		{
			get
			{
				return _authDetailsClass;
			}
			set
			{
				_authDetailsClass = value;
			}
		}

		[Category("CSS Settings"),
		Browsable(true) ,
		DefaultValue(""),
		Description("CSS class of table in Authoring mode")]
		public string AuthoringTableClass
		{
			get
			{
				return _authTableClass;
			}
			set
			{
				_authTableClass = value;
			}
		}

		[Category("CSS Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("CSS class of control title in Presentation mode")]
		public string PresentationTitleClass
		{
			get
			{
				return _presTitleClass;
			}
			set
			{
				_presTitleClass = value;
			}
		}

		[Category("CSS Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("CSS class of control content in Presentation mode")]
		public string PresentationDetailsClass
		{
			get
			{
				return _presDetailsClass;
			}
			set
			{
				_presDetailsClass = value;
			}
		}

		[Category("CSS Settings"),
		Browsable(true) ,
		DefaultValue(""),
		Description("CSS class of table in Presentation mode")]
		public string PresentationTableClass
		{
			get
			{
				return _presTableClass;
			}
			set
			{
				_presTableClass = value;
			}
		}

		[Category("CSS Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("CSS class of label which displays name of page contact in Authoring mode")]
		public string AuthoringContactNameLabelClass
		{
			get
			{
				return _authContactNameClass;
			}
			set
			{
				_authContactNameClass = value;
			}
		}

		/// <summary>
		/// Resolved by getChannel(string): a leading ".." is relative to the current channel, a
		/// leading "/" is rooted under "/channels", and anything else is appended to the current
		/// channel's path. An empty value also stops searchPost from adding placeholder data.
		/// </summary>
		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to top-level channel hosting contact channels/postings")]
		public string StartChannelPath
		{
			get
			{
				return _startChannelPath;
			}
			set
			{
				_startChannelPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Name of HTML placeholder which stores name (or alternative identification field) of contact")]
		public string AuthoringDisplayField
		{
			get
			{
				return _authDisplayField;
			}
			set
			{
				_authDisplayField = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to XSL file for presentation mode transformation"), 
		Editor(typeof(System.Web.UI.Design.XslUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string XSLPathPresentation
		{
			get
			{
				return _xslContactPresentation;
			}
			set
			{
				_xslContactPresentation = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to XSL file for transformation of treeview used in authoring mode"), 
		Editor(typeof(System.Web.UI.Design.XslUrlEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string XSLPathAuthoringTreeview
		{
			get
			{
				return _xslAuthTreeviewPath;
			}
			set
			{
				_xslAuthTreeviewPath = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Path to folder where XML output files are created in debug mode")]
		public string XMLDebugVirtualPath
		{
			get
			{
				return _XmlDebugVirtualPath;
			}
			set
			{
				_XmlDebugVirtualPath = value;
			}
		}

		/// <summary>
		/// Checked in getPostData against each posting Name, case-insensitively.
		/// </summary>
		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("String used to identify special Postings which represent a department.\t" +
			"The Name of any such Posting should contain this string to be recognised.")]
		public string DepartmentPostingName
		{
			get
			{
				return _DepartmentPostingName;
			}
			set
			{
				_DepartmentPostingName = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(EnmContactMode.production), 
		Description("Presentation mode of control")]
		public EnmContactMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		[Category("XML_Settings"), 
		Browsable(true), 
		DefaultValue("contact"), 
		Description("Name of root node in XML file")]
		public string NodeName
		{
			get
			{
				return _nodeName;
			}
			set
			{
				_nodeName = value;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue("Select Contact"), 
		Description("Title for control in authoring mode")]
		public string ControlTitle
		{
			get
			{
				return _controlTitle;
			}
			set
			{
				_controlTitle = value;
			}
		}

		[Category("Custom"), 
		Browsable(true), 
		DefaultValue(true), 
		Description("If true only contact postings which are approved will be available for selection.")]
		public bool PublishedContactsOnly
		{
			get
			{
				return _bPublishedPostingsOnly;
			}
			set
			{
				_bPublishedPostingsOnly = value;
			}
		}

		/// <summary>
		/// Read-only; becomes true only after a load method finds the stored contact posting during
		/// the current request.
		/// </summary>
		[Category("Custom"), 
		Browsable(true), 
		DefaultValue(false), 
		Description("If true, a contact has been specified (and stored) for the current page.")]
		public bool PageHasContact
		{
			get
			{
				return _bPageHasContact;
			}
		}

		[Category("Settings"), 
		Browsable(true), 
		DefaultValue(""), 
		Description("Comma-separated list of placeholders in contact template which are to be excluded from list available for display in presentation mode.")]
		public string ExcludePlaceholders
		{
			get
			{
				return _excludePlaceholders;
			}
			set
			{
				_excludePlaceholders = value;
			}
		}

		#endregion

		//------------------------------------------------------------------------------//
		//TreeView

		protected virtual string BuildTreeHTML()
		{
			//work out the variables
			HttpRequest request = HttpContext.Current.Request;
			
			string strTreeHTML = "";

			// Builds <channels> around the tree produced by getChannelPostOnlyXML; if anything
			// throws, the exception is traced and whatever the document holds at that point is
			// still passed to the transform.
			XmlDocument xmlDoc = new XmlDocument();

			try
			{
				XmlElement root = xmlDoc.CreateElement("",m_cstr_XML_NODE_CHANNELS,"");
				XmlElement elem = getChannelPostOnlyXML(xmlDoc);

				root.AppendChild(elem);
				xmlDoc.AppendChild(root);

				// In debugXML mode the untransformed tree is saved as tree.xml for inspection; a
				// failed write is only traced.
				if (Mode == EnmContactMode.debugXML)
				{
					try
					{
						xmlDoc.Save(HttpContext.Current.Server.MapPath(XMLDebugVirtualPath + "tree.xml"));	
					}
					catch(Exception ex1)
					{
						HttpContext.Current.Trace.Warn("MSIB Contact control","Error writing to XML debug file. Check permissions and that directory exists.",ex1);
					}
				}

			}
			catch(Exception ex)
			{
				HttpContext.Current.Trace.Warn("MSIB Contact control","Error building treeview from XML structure. Check 'tree.xml' debug file to verify XML structure.",ex);
			}

			// transform the XML file of the tree structure and resulting HTML tree for display in browser
			strTreeHTML = xmlDoc.OuterXml;
			// The tree XSLT turns the channel/posting XML into the HTML placed in litTree.
			strTreeHTML = transformXML(strTreeHTML,_xslAuthTreeviewPath);

			return strTreeHTML;
		}

		/// <summary>
		/// Must run after CreateContactAuthoringChildControls, since litTree is created there.
		/// </summary>
		private void writeTreeHTML()
		{
			//print the tree
			litTree.Text =  BuildTreeHTML();
		}

		/// <summary>
		/// Returns the channel of the current CMS request; getChannel(string) uses it for relative
		/// and unrooted paths.
		/// </summary>
		private Channel getChannel()
		{
			CmsAspContext cms = (CmsAspContext) CmsHttpContext.Current;

			return cms.Channel; 
		}

		/// <summary>
		/// Examples: "../Contacts" goes to GetByRelativePath; "/Contacts" becomes
		/// "/channels/Contacts"; "/Channels/Contacts" is kept because the prefix test ignores case;
		/// "Contacts" becomes the current channel path plus "/Contacts".
		/// </summary>
		private Channel getChannel(string sChannel)
		{
			int iPos = sChannel.IndexOf("/");
			if (sChannel.IndexOf("..")==0)
			{
				return getChannelRelative(sChannel);
			}
			else
			{
				string sPath = "";
				if (sChannel.IndexOf("/")==0)
				{
					if (sChannel.ToLower().IndexOf("/channels")!=0)
					{
						sPath = "/channels" + sChannel;
					} 
					else 
					{ 
						sPath = sChannel; 
					}; 
				}
				else
				{
					sPath = getChannel().Path + "/" + sChannel;
				}

				// Collapses doubled slashes from the joins above, so "/channels" + "//Contacts"
				// becomes "/channels/Contacts".
				sPath = sPath.Replace("//","/");

				Channel cmsChannel = (Channel) CmsHttpContext.Current.Searches.GetByPath(sPath);
				return cmsChannel;
			}
		}

		private Channel getChannelRelative(string sPath)
		{
			Channel cmsChannel = (Channel) getChannel().GetByRelativePath(sPath);
			return cmsChannel;
		}

		/// <summary>
		/// Treats text as empty unless more than three characters remain after removing
		/// "&amp;nbsp;": "&amp;nbsp;&amp;nbsp;" and "Bob" give false, "Anna" gives true.
		/// </summary>
		private bool hasRealData(string sValue)
		{
			sValue = sValue.Replace("&nbsp;","");

			if (sValue.Length > 3)
			{
				return true;
			} 
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The control only works bound to an XmlPlaceholder; any other placeholder type makes this
		/// cast throw.
		/// </summary>
		private XmlPlaceholder BoundXmlPlaceholder { get { return (XmlPlaceholder)BoundPlaceholder; } }

		/// <summary>
		/// Returns the text of the first /NodeName/contactGuid element, or "" when none exists or
		/// the XPath cannot be evaluated, such as when NodeName is not a valid XML name.
		/// </summary>
		private string RetrieveGuid(XmlDocument xmlData)
		{
			try
			{
				XPathNavigator o_nav = xmlData.CreateNavigator();			
				XPathNodeIterator o_iter = o_nav.Select("/" + NodeName + "/contactGuid");

				while (o_iter.MoveNext())
				{
					// The XPath already matches the element name exactly; this second test
					// compares it again ignoring case and whitespace.
					if (o_iter.Current.LocalName.ToLower().Trim() == m_cstr_XML_CONTACT_GUID_ELEMENT.ToLower().Trim())
					{
						return o_iter.Current.Value;
					}
				}

				//	if we get here then no valid attribute has been found!
				return "";
			}
			catch
			{
				return "";
			}
		}

		private void saveContactGUID(string strGuid)
		{
		
			XmlDocument xmlDoc = new XmlDocument();		
			// Writes <NodeName enabled controlTitle presTitleClass
			// presDetailsClass><contactGuid/><presentationSettings .../></NodeName>. enabled must
			// stay the first attribute, since presentation loading reads Attributes[0], and
			// contactGuid must precede presentationSettings for the authoring reader's walk.
			XmlElement root = xmlDoc.CreateElement("",_nodeName,"");

			//write elements & appropriate values to XML doc
			//save their values to XML fragment structure

			root.Attributes.Append(getAttribute(xmlDoc,m_cstr_XML_ENABLED_ATTRIBUTE,chkEnable.Checked.ToString()));
			root.Attributes.Append(getAttribute(xmlDoc,m_cstr_PRES_CONTROL_TITLE_NODE_NAME,m_cstr_PRES_CONTROL_TITLE_VALUE));
			root.Attributes.Append(getAttribute(xmlDoc,m_cstr_XML_ATTRIBUTE_PRES_TITLE_CLASS,_presTitleClass));
			root.Attributes.Append(getAttribute(xmlDoc,m_cstr_XML_ATTRIBUTE_PRES_DETAILS_CLASS,_presDetailsClass));

			root.AppendChild(getElement(xmlDoc,m_cstr_XML_CONTACT_GUID_ELEMENT,strGuid));

			//save checkbox states for future retrieval/presentation of just desired placeholders
			XmlElement settings = xmlDoc.CreateElement("",m_cstr_XML_SETTINGS_ELEMENT,"");

			for (int i=0; i<_chkBoxes.Count; i++)
			{
				CheckBox o_chk = (CheckBox) _chkBoxes[i];
				// Each checkbox becomes one attribute named after its placeholder, valued "True"
				// or "False" from bool.ToString, which is why readers compare lowercased values
				// with "true".
				settings.Attributes.Append(getAttribute(xmlDoc,o_chk.ID.Replace("chk_",""),o_chk.Checked.ToString()));
			}

			root.AppendChild(settings);
			
			xmlDoc.AppendChild(root);
		
			if (Mode == EnmContactMode.debugXML)
			{
				try
				{
					xmlDoc.Save(HttpContext.Current.Server.MapPath(XMLDebugVirtualPath + "savePH.xml"));	
				}
				catch(Exception ex1)
				{
					HttpContext.Current.Trace.Warn("MSIB Contact control","Error writing to XML debug file. Check permissions and that directory exists.",ex1);
				}
			}

			// Replaces the entire stored XML; nothing from the previous content is merged.
			BoundXmlPlaceholder.XmlAsString = xmlDoc.OuterXml;
		}

		private PlaceholderCollection getTemplatePlaceholders(Posting oPosting)
		{
			return oPosting.Placeholders;
		}


		/// <summary>
		/// Looks up the channel at an exact path; any exception, including a non-channel result,
		/// gives null.
		/// </summary>
		private Posting getFirstPosting(string sChannelPath)
		{
			try
			{
				Channel cmsChannel = (Channel) CmsHttpContext.Current.Searches.GetByPath(sChannelPath);
				return getFirstPosting(cmsChannel);	
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Depth-first search: the channel's own first posting wins, otherwise subchannels are
		/// tried in collection order and the first one that yields a posting anywhere below it is
		/// returned.
		/// </summary>
		private Posting getFirstPosting(Channel oChannel)
		{
			try
			{
				Posting oPosting = getFirstPostingFromChannel(oChannel);
		
				if (oPosting == null)
				{
					foreach (Channel subChannel in oChannel.Channels)
					{
						// Checked at the top of the loop so the search stops as soon as the
						// previous subchannel produced a posting.
						if (oPosting != null)
						{
							break;
						}
						
						oPosting = getFirstPosting(subChannel);
					}
				}

				return oPosting;
			}
			catch
			{
				return null;
			}
		}

		private Posting getFirstPostingFromChannel(Channel oChannel)
		{
			if (oChannel.Postings.Count > 0)
			{
				// Only index 0 is taken, so the result depends on the collection's ordering.
				return oChannel.Postings[0]; // return only the first posting found
			}
			else
			{
				return null;
			}		
		}
		
		/// <summary>
		/// Opens the stored contact posting through its unpublished URL so the author can edit it;
		/// Response.Redirect ends the current response.
		/// </summary>
		private void btnEdit_Click(Object sender, EventArgs e)
		{
			XmlDocument xmlDoc = new XmlDocument();
			string sXML = this.BoundXmlPlaceholder.XmlAsString;

			// Stored XML of length 0 or 1 cannot hold a contact, so the redirect is skipped.
			if (sXML.Length > 1)
			{
				xmlDoc.InnerXml = sXML;
				string sGuid = this.RetrieveGuid(xmlDoc);
				
				Posting oPosting = (Posting) CmsHttpContext.Current.Searches.GetByGuid(sGuid);
				
				if (oPosting != null)
				{
					HttpContext.Current.Response.Redirect(oPosting.UrlModeUnpublished);
				}
			}

			return;
		}

		//-----------------------------------------------------------------------------
		
		#region BasePlaceholderControl overrides
		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
			// Each override forwards to a virtual Contact* method for the same stage, so
			// subclasses can replace one stage without touching the base hooks.
			CreateContactAuthoringChildControls(authoringContainer);
		}
		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{
			CreateContactPresentationChildControls(presentationContainer);
		}
		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			LoadContactPlaceholderContentForAuthoring(e);
		}

		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			LoadContactPlaceholderContentForPresentation(e);
		}
		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			SaveContactPlaceholderContent(e);
		}
		#endregion

		#region Presentation and Authoring Mode child controls
		/// <summary>
		/// Builds the authoring table row by row: title, a hidden-field row, current-contact
		/// caption, selected-name label with Edit button, tree literal, Visible checkbox, then
		/// either the placeholder checkboxes or an error row.
		/// </summary>
		protected virtual void CreateContactAuthoringChildControls(BaseModeContainer authoringContainer)
		{
			Table tbl = new Table();
				tbl.BorderWidth = Unit.Pixel(0);
				tbl.Width = Unit.Percentage(100);
				tbl.CssClass = _authTableClass;

			TableRow tr = new TableRow(); 
			TableCell td = new TableCell();
				td.ColumnSpan = 3;
				td.CssClass = _authTitleClass; 
				td.Text = ControlTitle; 
				tr.Cells.Add(td);
			tbl.Rows.Add(tr);

			tr = new TableRow(); 
			td = new TableCell();

				// preload present guid value to get around JavaScript refresh issue with first time authoring of control 

				XmlDocument xmlLoadDoc = new XmlDocument();
				string sPresentationGUID = "";

				// Prefilling the hidden field on re-edit means a save without picking a new
				// contact still posts the stored GUID, so SaveContactPlaceholderContent rewrites
				// the XML, including changed checkboxes, instead of seeing an empty value and
				// skipping.
				if (WebAuthorContext.Current.Mode == WebAuthorContextMode.AuthoringReedit)
				{
					try
					{
						xmlLoadDoc.LoadXml(this.BoundXmlPlaceholder.XmlAsString);							
						sPresentationGUID = RetrieveGuid(xmlLoadDoc); 
					}
					catch(Exception ex)
					{
						HttpContext.Current.Trace.Warn("MSIB Contact control","Error retrieving GUID of stored contact Posting from placeholder.",ex);
					}
				}

				// The fixed field name is shared with the insertGuid client script and with
				// SaveContactPlaceholderContent, which reads it from Request.Form.
				this.Page.RegisterHiddenField("txtSelectedPostGuid",sPresentationGUID);

			tr.Cells.Add(td);
			tbl.Rows.Add(tr);

			tr = new TableRow(); 
			td = new TableCell();
				td.ColumnSpan = 2;
				td.CssClass = _authDetailsClass;

				lblCurrContactText = new Label(); 
				lblCurrContactText.Text = _currContactText; 
				td.Controls.Add(lblCurrContactText);

			tr.Cells.Add(td); 
			tbl.Rows.Add(tr);

			tr = new TableRow(); 
			td = new TableCell();
				td.ColumnSpan = 2;

					// label showing the selected contact and button to edit it

					Table tblLabel = new Table();

					TableRow trLabel = new TableRow();	
					TableCell tdLabel = new TableCell();
						tdLabel.Attributes.Add("width","70%");
						lblSelectedPostPath = new Label();
						// The literal id and name attributes must match the insertGuid script,
						// which sets document.all.lblSelectedPostPath.innerText.
						lblSelectedPostPath.Attributes.Clear(); lblSelectedPostPath.CssClass = _authContactNameClass; lblSelectedPostPath.Attributes["id"] = "lblSelectedPostPath"; lblSelectedPostPath.Attributes["name"] = "lblSelectedPostPath";
						tdLabel.Controls.Add(lblSelectedPostPath);
					trLabel.Cells.Add(tdLabel);

					tdLabel = new TableCell();
						btnEdit = new Button();
						// Disabled until authoring load resolves the stored GUID to a posting and
						// enables it.
						btnEdit.Enabled = false; btnEdit.ID = "btnEdit"; btnEdit.Text = m_cstrEDIT_BUTTON_TEXT; btnEdit.Click += new EventHandler(btnEdit_Click);
						tdLabel.Controls.Add(btnEdit);
					trLabel.Cells.Add(tdLabel);
				tblLabel.Rows.Add(trLabel);

			td.Controls.Add(tblLabel);
			tr.Cells.Add(td);
			tbl.Rows.Add(tr);

			tr = new TableRow(); 
			td = new TableCell();
			litTree = new Literal();
				td.ColumnSpan = 2; td.Controls.Add(litTree);
			tr.Cells.Add(td); tbl.Rows.Add(tr);

			tr = new TableRow(); 
			td = new TableCell();
				td.ColumnSpan = 2; td.CssClass = _authDetailsClass;
			chkEnable = new CheckBox(); 
				// The handler calls toggleCheckBoxes, which
				// LoadContactPlaceholderContentForAuthoring registers.
				chkEnable.Attributes.Add("onclick","toggleCheckBoxes()");
				chkEnable.Text = _checkBoxText; 
			td.Controls.Add(chkEnable);
			tr.Cells.Add(td); 
			tbl.Rows.Add(tr);

			// call to get first posting based upon supplied channel path

			Posting oFirstContact = getFirstPosting(_startChannelPath);

			// The checkbox list mirrors the placeholders of whatever posting getFirstPosting
			// finds, so saved settings for other contacts apply by placeholder name.
			if (oFirstContact != null)
			{
				Table tblInner = new Table();
				tblInner.BorderWidth = Unit.Pixel(0); 
				tblInner.Width = Unit.Percentage(100);

				PlaceholderCollection oPlaceholders = getTemplatePlaceholders(oFirstContact);

				CheckBox o_chkListItem; 
				string[] o_strExcludePH; 
				string o_strPHName; bool o_blnSaveMember;

				for (int i = 0; i < oPlaceholders.Count; i++)
				{
					// The exclude list is normalised in place on every pass; spaces are dropped
					// and case lowered, e.g. "Metadata, Photo" becomes ["metadata","photo"].
					_excludePlaceholders = _excludePlaceholders.Replace(" ","").ToLower();
					o_strExcludePH = _excludePlaceholders.Split(',');
					o_strPHName = ""; o_blnSaveMember = true;

					for (int j = 0; j < o_strExcludePH.Length; j++)
					{
						// Split always returns at least one entry, so this assignment runs before
						// the name is used for the checkbox below.
						o_strPHName =  oPlaceholders[i].Name;

						if (o_strPHName.ToLower() == o_strExcludePH[j])
						{
							o_blnSaveMember = false;
							break;
						}
					}

					if (o_blnSaveMember)
					{
						tr = new TableRow(); td = new TableCell();
						o_chkListItem = new CheckBox(); 
							o_chkListItem.Text = o_strPHName; 
							// The "chk_" prefix is stripped again when saving and loading,
							// recovering the placeholder name used as the XML attribute name.
							o_chkListItem.ID = "chk_" + o_strPHName;

						// Order of addition fixes the order of saved attributes and of client IDs
						// in the toggle script.
						this._chkBoxes.Add(o_chkListItem);

						td.Controls.Add(o_chkListItem);
						tr.Cells.Add(td); tblInner.Rows.Add(tr);
					}
				}

				//-------------------------------------
				//add the check boxes now
				tr = new TableRow(); 
					// A narrow empty first cell indents the nested checkbox table.
					td = new TableCell(); 
					td.Width = Unit.Percentage(5);
					tr.Cells.Add(td); 

					td = new TableCell(); 
					td.Controls.Add(tblInner);
					tr.Cells.Add(td);

				tbl.Rows.Add(tr);

			}
			else
			{
				tr = new TableRow(); 
				td = new TableCell();

				Literal litNoPostings = new Literal();
				litNoPostings.Text = "<br>Error: no postings found - check StartChannel value";
		
				td.Controls.Add(litNoPostings); 
				tr.Cells.Add(td); 
				tbl.Rows.Add(tr);
			}

			try
			{
				// A failure to attach the table is only written to the trace; the control then
				// renders without its authoring UI.
				authoringContainer.Controls.Add(tbl);
			}
			catch(Exception ex)
			{
				HttpContext.Current.Trace.Write("MSIB Contact control","Error adding table to control tree.",ex);
			}
		}

		protected virtual void CreateContactPresentationChildControls(BaseModeContainer presentationContainer)
		{
			// Ensures child controls exist first; contactInfo is then created for
			// LoadContactPlaceholderContentForPresentation to fill.
			this.EnsureChildControls();

			contactInfo = new Literal(); 
			try
			{
				presentationContainer.Controls.Add(contactInfo);
			}
			catch(Exception ex)
			{
				HttpContext.Current.Trace.Write("MSIB Contact control","Error adding 'contactInfo' literal to control tree.",ex);
			}
		}
		#endregion

		#region CmsPlaceholderControl overrides
		protected virtual void LoadContactPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			// Child controls must exist before the tree, labels and checkboxes below are used;
			// writeTreeHTML writes into litTree.
			this.EnsureChildControls();

			// write the tree display to the authoring container
			writeTreeHTML();	

			// build client scripts which can be shared
			
			// client script to toggle tree view
			StringBuilder strBTreeToggle = new StringBuilder("", 600);
			
			// Expand toggles a span between hidden and inline and swaps the image whose id is
			// "img" plus the span id, using the configured plus and minus image paths.
			strBTreeToggle.Append("<script language=JavaScript>function Expand(strSpan) { ");
			strBTreeToggle.Append("var strPlusImgSrc = '" + _listPlusImgPath + "';");
			strBTreeToggle.Append("var strMinusImgSrc = '" + _listMinusImgPath + "';");
			strBTreeToggle.Append("if (document.all[strSpan].style.display == 'inline' || document.all[strSpan].style.display == '' || document.all[strSpan].style.display == 'block' ) { ");
			strBTreeToggle.Append("document.all[strSpan].style.display = 'none'; document.all['img' + strSpan].src = strPlusImgSrc; ");
			strBTreeToggle.Append("} else { ");
			strBTreeToggle.Append("document.all(strSpan).style.display = 'inline'; document.all['img' + strSpan].src = strMinusImgSrc; }} ");			
			strBTreeToggle.Append("</script>");

			// Each block is registered under a fixed key, so with several instances on a page only
			// the first instance's script is emitted.
			if (!this.Page.IsClientScriptBlockRegistered("listController"))
			{
				this.Page.RegisterClientScriptBlock("listController", strBTreeToggle.ToString());
			}

			// client script to populate hidden field
			StringBuilder strBHidden = new StringBuilder("", 400);

				// insertGuid stores a GUID in the hidden field and shows the display name in the
				// selected-contact label; both element names are fixed.
				strBHidden.Append("<script language=JavaScript> function insertGuid(strGuid, strDisplayName) {");
				strBHidden.Append("document.forms[0].txtSelectedPostGuid.value = strGuid;");
				strBHidden.Append("document.all.lblSelectedPostPath.innerText = strDisplayName; }");
				strBHidden.Append("</script>");

				if (!this.Page.IsClientScriptBlockRegistered("populateHidden"))
				{
					this.Page.RegisterClientScriptBlock("populateHidden", strBHidden.ToString());
				}

			// first build a list of the clientIDs of each of the checkboxes

			string o_strClientIDs = "";
			CheckBox o_chk;
			string o_str;

			// Produces "id1,id2," with a trailing comma, so the client-side split yields one extra
			// empty entry.
			for (int i = 0; i < _chkBoxes.Count; i++)
			{
				o_chk = (CheckBox) _chkBoxes[i];
				o_str = o_chk.ClientID;
				o_strClientIDs = o_strClientIDs + o_str + ",";				
			}

			//	register array of client IDs in client scope
		
			StringBuilder strBSelectedDefaults = new StringBuilder("", 600);
			
			strBSelectedDefaults.Append("<script language=JavaScript> ");
			strBSelectedDefaults.Append("var strAllCheckBoxClientIDs = '" + o_strClientIDs + "';");

			// remove white space and split list value on commas

			strBSelectedDefaults.Append("var re = new RegExp (' ', 'gi');");
			strBSelectedDefaults.Append("strAllCheckBoxClientIDs = strAllCheckBoxClientIDs.replace(re, ''); ");
			strBSelectedDefaults.Append("strAllCheckBoxClientIDs = strAllCheckBoxClientIDs.split(','); ");
			strBSelectedDefaults.Append("</script>");
			
			if (!this.Page.IsClientScriptBlockRegistered("defaultChecks"))
			{
				this.Page.RegisterClientScriptBlock("defaultChecks", strBSelectedDefaults.ToString());
			}

			// client script for loop (replaces use of set default checkbox values)
			StringBuilder strB = new StringBuilder("", 600);
			
			strB.Append("<script language=JavaScript>function toggleCheckBoxes() {");
			// Stops at length-1 to skip the empty entry left by the trailing comma: with
			// ['id1','id2',''] it visits indexes 0 and 1.
			strB.Append("for (i=0; i<strAllCheckBoxClientIDs.length-1; i++) { ");
			strB.Append("if (document.forms[0]." + this.chkEnable.ClientID + ".checked == true) {");
			strB.Append("document.forms[0][strAllCheckBoxClientIDs[i]].disabled = false; ");
			strB.Append("} else {");
			strB.Append("document.forms[0][strAllCheckBoxClientIDs[i]].disabled = true; ");
			strB.Append("} } }");
			strB.Append("</script>");

			if (!this.Page.IsClientScriptBlockRegistered("toggleChecks"))
			{
				this.Page.RegisterClientScriptBlock("toggleChecks", strB.ToString());
			}

			// and call it once to init the settings
			string sStart = "<script language=JavaScript>toggleCheckBoxes(); ";
			sStart += "</script>";
			if (!this.Page.IsClientScriptBlockRegistered("callToggle"))
			{
				Page.RegisterStartupScript("callToggle", sStart);
			}

			WebAuthorContext o_context = WebAuthorContext.Current;

			try
			{
					// user has not selected a contact (get saved values if any) 
				switch (o_context.Mode)
				{
					// On re-edit, restores the Visible checkbox, contact label and placeholder
					// checkboxes from the stored XML.
					case WebAuthorContextMode.AuthoringReedit:
		
						// get values from xml structure
						bool blnChecksSaved = false; XmlDocument doc = new XmlDocument(); string xmlData = this.BoundXmlPlaceholder.XmlAsString;

						if (xmlData.Length > 0) 
						{
							doc.LoadXml(xmlData);

							if (Mode == EnmContactMode.debugXML)
							{
								try
								{
									doc.Save(HttpContext.Current.Server.MapPath(XMLDebugVirtualPath + "loadph_auth.xml"));	
								}
								catch(Exception ex1)
								{
									HttpContext.Current.Trace.Warn("MSIB Contact control","Error writing to XML debug file. Check permissions and that directory exists.",ex1);
								}
							}
							XPathNavigator o_nav = doc.CreateNavigator();
							
							// The first child is the root element; blnChecksSaved is set only when
							// enabled is "true" in any case, so checkbox states are restored only
							// for a contact saved as visible.
							o_nav.MoveToFirstChild();
							if ((o_nav.LocalName == NodeName) && (o_nav.GetAttribute(m_cstr_XML_ENABLED_ATTRIBUTE,"").ToLower() == "true"))
							{
								chkEnable.Checked = true;
								blnChecksSaved = true;
							}	
							
							// Moves to the root's first child element, then MoveToNext walks
							// contactGuid followed by presentationSettings.
							o_nav.MoveToFirstChild();	// because this is an attribute

							do
							{
								try
								{
									switch(o_nav.LocalName)
									{
										case m_cstr_XML_CONTACT_GUID_ELEMENT:

											if (o_nav.Value.Length > 0)
											{
												// An empty GUID skips the lookup and shows
												// NoContactDefinedText instead.
												Posting o_posting = (Posting) CmsHttpContext.Current.Searches.GetByGuid(o_nav.Value);

												if (o_posting != null)
												{
													
													_bPageHasContact = true;

													// get the values from template to display to user in authoring mode to give an idea of the contact's details
														btnEdit.Enabled = true;
														
														HtmlPlaceholder o_ph;
														try
														{
															// If the display placeholder is missing or not an
															// HTML placeholder, the catch falls back to the
															// posting's DisplayName.
															o_ph = (HtmlPlaceholder) o_posting.Placeholders[_authDisplayField];
															lblSelectedPostPath.Text = o_ph.Text;
														}
														catch(Exception ex)
														{
															lblSelectedPostPath.Text = o_posting.DisplayName;
															HttpContext.Current.Trace.Warn("MSIB Contact control","Unable to find placeholder with name '" + _authDisplayField + "' in contact template. Using DisplayName instead.",ex);
														}

														// Any state other than Approved appends
														// ContactNotPublishedText to the label.
														if (o_posting.State != PostingState.Approved)
														{
															lblSelectedPostPath.Text += " " + _contactNotPublishedText;
														}
														
												}
												else
												{
													lblSelectedPostPath.Text = "Unable to find page for selected contact";
												}
												
											} 
											else
											{
												lblSelectedPostPath.Text = NoContactDefinedText;
											}
											
											break;

									
										case m_cstr_XML_SETTINGS_ELEMENT:
											
											if (blnChecksSaved)
											{
								
												// now check any attributes that we might have - <presentationSettings> element
												                     				     	
												o_nav.MoveToFirstAttribute(); //will find thru specifying the parent and all attr returned	 				                     				     	
													     	
												do
												{
													for (int i = 0; i < _chkBoxes.Count; i++)
													{
														CheckBox chk = (CheckBox) _chkBoxes[i];
														string sControlName = chk.ID.Replace("chk_","");
														// Attribute names match checkboxes ignoring case;
														// attributes without a checkbox are ignored and
														// unmatched checkboxes stay unchecked.
														if (o_nav.LocalName.ToLower() == sControlName.ToLower())
														{
															if (o_nav.Value.ToLower() == "true")
															{
																chk.Checked = true;
															}

															break;
														}
													}

												} while (o_nav.MoveToNextAttribute());
								
											}

											break;
									}


								}
								catch(Exception ex)
								{
									HttpContext.Current.Trace.Warn("MSIB Contact control","Error reading XML structure.",ex);
								}

							} while (o_nav.MoveToNext());
						}
						else
						{
							lblSelectedPostPath.Text = NoContactDefinedText;
						}

						break;


					// For a new page there is no stored XML, so defaults are applied only when
					// VisibleByDefaultInPresentation is true.
					case WebAuthorContextMode.AuthoringNew:

						lblSelectedPostPath.Text = NoContactDefinedText;
						
						// check 'visible' and checkboxes not set to save defaults if this is a new page

						if (_bDefaultVisibilityInPresentation)
						{
							chkEnable.Checked = true;
						
							// With "Name, Mail, MoreInfoURL" the entries Name, Mail and
							// MoreInfoURL each check the checkbox whose ID minus "chk_" matches
							// ignoring case.
							string o_strDefaults = this._defaultCheckedCheckboxes.Replace(" ",""); 

							string[] o_strChkBoxDefaults = o_strDefaults.Split(',');
						
							for (int i = 0; i < o_strChkBoxDefaults.Length; i++)
							{
								for (int j = 0; j < _chkBoxes.Count; j++)
								{
									CheckBox chk = (CheckBox) _chkBoxes[j];
									string sControlName = chk.ID.Replace("chk_","");
									if (sControlName.ToLower() == o_strChkBoxDefaults[i].ToLower())
									{
										chk.Checked = true;
									}
								}
							}
						}

						break;
				}
			}
			catch(Exception ex)
			{
				// In debug modes the error message is appended to the tree literal so it shows on
				// the page; otherwise it only goes to the trace.
				if ((Mode==EnmContactMode.debug) || (Mode==EnmContactMode.debugXML))
				{
					litTree.Text += "<br><br>Error loading placeholder content<br><br>" + ex.Message;
					HttpContext.Current.Trace.Warn("MSIB Contact control","Error retrieving data from contact Posting.",ex);
				}
				else
				{
					HttpContext.Current.Trace.Warn("MSIB Contact control","Error loading placeholder content.",ex);
				}
			}
		}

		/// <summary>
		/// Renders the stored contact only when the saved enabled flag is true, at least one
		/// placeholder flag is true, and the GUID resolves to a posting; contactInfo stays hidden
		/// otherwise.
		/// </summary>
		private void LoadContactPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			string sEnabled = "";
			this.EnsureChildControls();			
			contactInfo.Visible = false; 

			// a placeholder never saved with a contact holds no XML: no contact is shown
			if (this.BoundXmlPlaceholder.XmlAsString.Length == 0)
				return;

			//check Xml
			XmlDocument xmlData = new XmlDocument();
			xmlData.LoadXml(this.BoundXmlPlaceholder.XmlAsString);

			if (Mode == EnmContactMode.debugXML)
			{
				try
				{
					xmlData.Save(HttpContext.Current.Server.MapPath(XMLDebugVirtualPath + "loadph_present.xml"));	
				}
				catch(Exception ex1)
				{
					HttpContext.Current.Trace.Warn("MSIB Contact control","Error writing to XML debug file. Check permissions and that directory exists.",ex1);
				}
			}
			
			// Selects the root element by NodeName; Attributes[0] is enabled because
			// saveContactGUID appends it first.
			XmlNode nodeContact = xmlData.SelectSingleNode(NodeName);
			sEnabled = (nodeContact.Attributes)[0].Value;

			if (sEnabled.ToLower() == "true")
			{
				// enabled so get on with the rest

				// check if any placeholders to display before proceeding
				bool blnItemCheckedInPresentMode = false;
				nodeContact = xmlData.SelectSingleNode("//presentationSettings");
			
				// Any single "true" attribute in presentationSettings is enough to proceed; with
				// none, nothing is rendered.
				if (nodeContact.Attributes.Count > 0)
				{
					XPathNavigator nav = nodeContact.CreateNavigator();
					nav.MoveToFirstAttribute();

					do
					{
						if (nav.Value.ToLower() == "true")
						{
							blnItemCheckedInPresentMode = true;
							break;
						}
					}
					while (nav.MoveToNextAttribute());
				}
				
				if (blnItemCheckedInPresentMode)
				{
				
					//if we get here and are happy
					try
					{
						// RetrieveGuid returns "" on any lookup problem, which leaves contactInfo
						// hidden.
						string strGuid = RetrieveGuid(xmlData);					
					
						if (strGuid.Length > 0)
						{ 
							Posting oPosting = (Posting) CmsHttpContext.Current.Searches.GetByGuid(strGuid);
					
							if (oPosting != null)
							{	
								_bPageHasContact = true;

								string sCheckTitleClass = "", sCheckPHClass = "", sCheckTableClass = "";

								//use the presentation class settings
								sCheckTitleClass = _presTitleClass; 
								sCheckPHClass = _presDetailsClass; 
								sCheckTableClass = _presTableClass;
								
								//Build the xml file, append the Transform XSL and then pass the whole catastrophe to the transform
								//method and then putting the string returned into the Literal for display
						
								XmlDocument xDocPresentation = new XmlDocument();
								XmlElement eContactRoot, eAttrib;
							
								eContactRoot = xDocPresentation.CreateElement("", this._nodeName,"");
								
								// Copies the stored presentationSettings element and adds styling,
								// image and link attributes, so the presentation XSLT reads
								// placeholder flags and settings from one element.
								eAttrib = (XmlElement) xDocPresentation.ImportNode(xmlData.SelectSingleNode("//presentationSettings"), true);
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_PRES_CONTROL_TITLE_NODE_NAME,m_cstr_PRES_CONTROL_TITLE_VALUE));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_PRES_TABLE_CLASS,sCheckTableClass));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_PRES_TITLE_CLASS,sCheckTitleClass));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_PRES_DETAILS_CLASS,sCheckPHClass));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_PHONE_IMAGE_PATH,_phoneImgPath));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_MAIL_IMAGE_PATH,_mailImgPath));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_LINE_IMAGE_PATH,_lineImgPath));
								// Link text and symbol are HTML-encoded here; the whole transform
								// output is HTML-decoded below.
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_LINK_TEXT,HttpContext.Current.Server.HtmlEncode(_presentationLinkText)));
								eAttrib.Attributes.Append(getAttribute(xDocPresentation,m_cstr_XML_ATTRIBUTE_LINK_SYMBOL,HttpContext.Current.Server.HtmlEncode(_presentationHyperlinkSymbol)));
								eContactRoot.AppendChild(eAttrib);
																			
								// searchPost adds the contact's post element with one placeholder
								// child per non-empty value, but only when StartChannelPath is
								// non-empty.
								eContactRoot.AppendChild(searchPost(xDocPresentation,oPosting));
								xDocPresentation.AppendChild(eContactRoot);

								if (Mode == EnmContactMode.debugXML)
								{
									try
									{
										xDocPresentation.Save(HttpContext.Current.Server.MapPath(XMLDebugVirtualPath + "xml_for_trans.xml"));	
									}
									catch(Exception ex1)
									{
										HttpContext.Current.Trace.Warn("MSIB Contact control","Error writing to XML debug file. Check permissions and that directory exists.",ex1);
									}
								}
						
								// do the main transform then decode the HTML strings
								string strPresentContact = transformXML(xDocPresentation.OuterXml, _xslContactPresentation);

									// getElement HTML-encodes placeholder values before storing
									// them, so decoding the output turns, for example, "&lt;b&gt;"
									// back into "<b>" and lets the placeholder markup render.
									string strDecoded = HttpContext.Current.Server.HtmlDecode(strPresentContact);
									contactInfo.Text = strDecoded;

								contactInfo.Visible = true;
							}
						}
					}
					catch(Exception ex)
					{
						// Production mode keeps errors in the trace; other modes also show the
						// message and source in the page.
						if (Mode == EnmContactMode.production)
						{
							HttpContext.Current.Trace.Warn("MSIB Contact control","Error retrieving data from contact Posting.",ex);
						}
						else
						{
							contactInfo.Text = "Error - <br>" + ex.Message + "<br>" + ex.Source;
								HttpContext.Current.Trace.Warn("MSIB Contact control","Error retrieving data from contact Posting.",ex);
							contactInfo.Visible = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the GUID posted in txtSelectedPostGuid and rewrites the placeholder only when it
		/// resolves to a posting; an empty value leaves the stored XML unchanged.
		/// </summary>
		protected virtual void SaveContactPlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			this.EnsureChildControls();

			//get the Guid from the form
			string strGuid = this.Page.Request.Form["txtSelectedPostGuid"];
			

			if (strGuid.Length > 0)
			{
				Posting oPosting = (Posting) CmsHttpContext.Current.Searches.GetByGuid(strGuid);
					
				if (oPosting != null)
				{
					this.saveContactGUID(strGuid);
				}
			}
		}

		//------------------------------------------------------------------------------//

		private XmlElement searchChannel(XmlDocument xmlDoc, Channel cmsChannel)
		{

			// Builds a channel element holding each of the channel's postings with its placeholder
			// data.
			XmlElement root = getChannelData(xmlDoc, cmsChannel);		

			foreach (Posting cmsPost in cmsChannel.Postings)
			{
				root.AppendChild(searchPost(xmlDoc,cmsPost));

			} // post loop

			return root;
		}

		private XmlElement searchPost(XmlDocument xmlDoc, Posting cmsPost)
		{

			XmlElement root = getPostData(xmlDoc, cmsPost);

			// Placeholder values are added only when StartChannelPath is set; otherwise the post
			// element carries just its attributes.
			if (_startChannelPath.Length > 0)
			{
				foreach (Placeholder cmsPH in cmsPost.Placeholders)
				{
				
					XmlElement ph = getPlaceholderData(xmlDoc, (Placeholder) cmsPH);

					// getPlaceholderData returns null for empty or very short values, which are
					// left out.
					if (ph != null)
					{
						root.AppendChild(ph);
					}

				}// placeholder loop
			}
			
			return root;
		}

		/// <summary>
		/// Department postings become departmentPost only in authoring modes; presentation and
		/// other modes always get a plain post element.
		/// </summary>
		private XmlElement getPostData(XmlDocument xmlDoc, Posting cmsPost)
		{
			XmlElement post;

			if (cmsPost.Name.ToLower().IndexOf(this.DepartmentPostingName.ToLower()) > -1)
			{
				switch (WebAuthorContext.Current.Mode)
				{
					case WebAuthorContextMode.AuthoringReedit:
					case WebAuthorContextMode.AuthoringNew:
						post = xmlDoc.CreateElement("",m_cstrXML_NODE_DEPARTMENT_POST,"");
						break;

					default:
						post = xmlDoc.CreateElement("",m_cstrXML_NODE_POST,"");
						break;
				}
			}
			else
			{
				post = xmlDoc.CreateElement("",m_cstrXML_NODE_POST,"");
			}

			// Writes name, displayname, url and guid attributes, named from the enum members.
			post.Attributes.Append(getAttribute(xmlDoc,cmsPostProperties.name.ToString(),cmsPost.Name));
			post.Attributes.Append(getAttribute(xmlDoc,cmsPostProperties.displayname.ToString(),cmsPost.DisplayName));
			post.Attributes.Append(getAttribute(xmlDoc,cmsPostProperties.url.ToString(),cmsPost.Url));
			post.Attributes.Append(getAttribute(xmlDoc,cmsPostProperties.guid.ToString(),cmsPost.Guid));
			
			return post;
		}


		/// <summary>
		/// Picks the value by type name: image placeholders give Src, HTML placeholders give
		/// cleaned Html, all others give raw content; the result then goes through ReplaceList.
		/// </summary>
		private XmlElement getPlaceholderData(XmlDocument xmlDoc, Placeholder cmsPH)
		{
			
			XmlElement ph = xmlDoc.CreateElement("", m_cstrXML_NODE_PLACEHOLDER, "");
			ph.SetAttribute(m_cstrXML_NODE_NAME, cmsPH.Name);
			
			// handle placeholders
			string strValue;
			System.Type cmsType = cmsPH.GetType();

			if (cmsType.UnderlyingSystemType.ToString().IndexOf("Image") > 0)
			{
				//	ImagePlaceholder
				strValue = ((ImagePlaceholder) cmsPH).Src;
			} 
			else if (cmsType.UnderlyingSystemType.ToString().IndexOf("Html") > 0)
			{
				//	HtmlPlaceholder
				HtmlPlaceholder php = (HtmlPlaceholder) cmsPH;
				
				strValue = php.Html;

				//	check if empty, if so return quickly
				string sHTMLField = php.Text;
				// Empty HTML placeholders, as judged by hasRealData on the Text, are dropped
				// before any cleanup.
				if (hasRealData(sHTMLField) == false) { return null; }

				// fixes for specific types of content

				int iStartPos = (strValue.IndexOf("mailto:")>0) ? strValue.IndexOf("mailto:") : 0;
					// remove mailto part - note that we assume any mailtos are not used for any other purposes in the placeholder
						
				if (iStartPos>0)
				{
					int iEndPos = strValue.LastIndexOf("\"");
					strValue = strValue.Substring(iStartPos + 7, iEndPos - (iStartPos + 7));

					// remove double backslashes in email address
					if (strValue.LastIndexOf("\\")>0)
					{
						// Removes every backslash from the extracted address.
						strValue = strValue.Replace("\\","");
					}
				}

				// fixes for presentation mode html- removal of anchor tags and decoding		
				if ((strValue.ToLower().IndexOf("href",0,strValue.Length) > -1) 
					|| (strValue.ToLower().IndexOf("www.",0,strValue.Length) > -1))
				{
					
					
					int iRefHREFPos = (strValue.IndexOf("href") > 0) ? strValue.IndexOf("href") : 0;

					if (iRefHREFPos>0)
					{
						int iStartPos2 = strValue.IndexOf("href=\"") + 5;
						int iEndPos = strValue.IndexOf("\"",iStartPos2 + 1);
						strValue = strValue.Substring(iStartPos2 + 1,iEndPos - iStartPos2 - 1);
					}
					else
					{
						strValue = strValue.ToLower().Replace("<p>","");
						strValue = strValue.ToLower().Replace("</p>","");

						if ((strValue.ToLower().IndexOf("http://",0,strValue.Length) == -1)
							&& (strValue.ToLower().IndexOf("https://",0,strValue.Length) == -1))
						{
							strValue = "http://" + strValue;
						}
					}

				}					
			} 
			else
			{
				strValue = cmsPH.Datasource.RawContent;	
			}

			// perform any string replacements as required

			if (this._replaceList.Length > 0)
			{
				// Removals and replacements pair by index; an entry beyond the replacement list is
				// replaced with "".
				string[] strRemove = _replaceList.Split(',');
				string[] strReplace = _replaceValues.Split(',');

				for (int i=0; i < strRemove.Length; i++)
				{					
					// a string without a replacement value is removed; an empty entry replaces nothing
					if (strRemove[i].Length > 0)
						strValue = strValue.Replace(strRemove[i], i < strReplace.Length ? strReplace[i] : "");
				}
			}

			ph.AppendChild(getElement(xmlDoc,m_cstrXML_NODE_VALUE,strValue));
			
			// The value element is appended first, but a value of 0 or 1 characters discards the
			// whole placeholder element.
			if (strValue.Length > 1)
			{
				return ph;
			} 
			else
			{
				return null;
			}
		}

		private XmlElement getChannelData(XmlDocument xmlDoc, Channel cmsChannel)
		{
			XmlElement channel = xmlDoc.CreateElement("",m_cstr_XML_NODE_CHANNEL,"");
			
			channel.Attributes.Append(getAttribute(xmlDoc,m_cstrXML_NODE_NAME, cmsChannel.DisplayName.Replace("&","&amp;")));
			channel.Attributes.Append(getAttribute(xmlDoc,"guid", cmsChannel.Guid));
			channel.Attributes.Append(getAttribute(xmlDoc,"url", cmsChannel.UrlModePublished));
			// postcount is the channel's full posting count, regardless of PublishedContactsOnly.
			channel.Attributes.Append(getAttribute(xmlDoc,"postcount", cmsChannel.Postings.Count.ToString()));
						
			return channel;
		}

		private XmlElement getChannelPostOnlyXML(XmlDocument xmlDoc)
		{
			// Resolves StartChannelPath through getChannel(string); a null result leads to the
			// error branch instead of a tree.
			Channel cmsChannel = getChannel(_startChannelPath);
			XmlElement elem;
			
			if (cmsChannel != null)
			{
				//	found ok
				elem = buildChannelPostOnlyXML(xmlDoc, cmsChannel, 0);
			}
			else
			{
				//	error
				switch (WebAuthorContext.Current.Mode)
				{
					case WebAuthorContextMode.AuthoringNew:
					case WebAuthorContextMode.AuthoringReedit:
						litTree.Text = "Error: Specified location for contacts is not a channel";
						break;
				}

				elem = xmlDoc.CreateElement("error");
				elem.Value = "Specified location for contacts is not a channel";
			}

			return elem;
		}


		/// <summary>
		/// Adds a selectedPlaceholder child holding the display field's text with line breaks
		/// flattened: "Jo Smith\r\nSales" becomes "Jo Smith, Sales". Any failure falls back to the
		/// posting's DisplayName.
		/// </summary>
		private XmlElement buildPostXML(XmlDocument xmlDoc, Posting oPosting)
		{
			XmlElement elem = getPostData(xmlDoc,oPosting);			

			// get placeholder from which to get name field

			//	get values from placeholder to use if any instances of white space

			string sNmPlaceHolder = "";
			XmlElement elem2;

			try
			{
				
				HtmlPlaceholder oPH = (HtmlPlaceholder) oPosting.Placeholders[_authDisplayField];
				sNmPlaceHolder = oPH.Text;
				sNmPlaceHolder = sNmPlaceHolder.Replace("\r",", ");
				sNmPlaceHolder = sNmPlaceHolder.Replace("\n","");
				elem2 = getElement(xmlDoc,m_cstr_XML_SELECTED_PH_ELEMENT,sNmPlaceHolder);
				elem.AppendChild(elem2);

			}
			catch
			{
				elem2 = getElement(xmlDoc,m_cstr_XML_SELECTED_PH_ELEMENT,oPosting.DisplayName);
				elem.AppendChild(elem2);
			}

			return elem;
		}

		private XmlElement buildChannelXML(XmlDocument xmlDoc, Channel oChannel, int iLevel)
		{
			XmlElement elem = getChannelData(xmlDoc,oChannel);
			// level records depth in the tree: the start channel is 0, its subchannels 1, and so
			// on.
			elem.Attributes.Append(getAttribute(xmlDoc,"level",iLevel.ToString()));
			return elem;
		}

		/// <summary>
		/// Recursively builds the tree: the channel element, then its postings (only Approved ones
		/// when PublishedContactsOnly is true), then each subchannel one level deeper.
		/// </summary>
		private XmlElement buildChannelPostOnlyXML(XmlDocument xmlDoc, Channel oChannel, int iLevel)
		{
			// call function to get xmlelement of channel
			XmlElement elem = buildChannelXML(xmlDoc, oChannel, iLevel);

			// step thru postings and add them to this elem
			foreach(Posting oPosting in oChannel.Postings)
			{
				if (_bPublishedPostingsOnly)
				{
					if (oPosting.State == PostingState.Approved)
					{
						elem.AppendChild(buildPostXML(xmlDoc,oPosting));
					}
				}
				else
				{
					elem.AppendChild(buildPostXML(xmlDoc,oPosting));
				}
			}

			// if we are still here then time to see if there are any child channels. if so then recursively iterate thru them
			if (oChannel.Channels.Count > 0)
			{
				// Incremented once before the loop, so every sibling subchannel gets the same
				// level.
				iLevel++;

				foreach(Channel oChannelSub in oChannel.Channels)
				{
					elem.AppendChild(buildChannelPostOnlyXML(xmlDoc,oChannelSub,iLevel));
				}
			}
			
			return elem;
		}

		private XmlAttribute getAttribute(XmlDocument xmlDoc, string sName, string sValue)
		{
			XmlAttribute attrib = xmlDoc.CreateAttribute(sName);
			attrib.Value = sValue;
			return attrib;
		}

		/// <summary>
		/// Encodes the value and parses it as inner XML, so the element's text equals the original
		/// string; if parsing still fails, the encoded text is stored as plain text and its
		/// entities then appear literally.
		/// </summary>
		private XmlElement getElement(XmlDocument xmlDoc, string sName, string sValue)
		{
			XmlElement e = xmlDoc.CreateElement("",sName,"");
			//	encode string values provided to prevent XML parsing errors
			sValue = HttpUtility.HtmlEncode(sValue);	
			
			try
			{
				e.InnerXml = sValue;	
			}
			catch
			{
				e.InnerText = sValue;
			}			
			
			return e;
		}
		#endregion

		#region XSLT Transformation
		/// <summary>
		/// Transforms an XML string with an XSLT file mapped from a virtual path. Load or transform
		/// errors are returned inside an &lt;Error&gt; element rather than thrown, while parse
		/// errors in strXML are thrown before the try.
		/// </summary>
		private static string transformXML(string strXML, string strXSLFile)
		{	

			StringBuilder builder = new StringBuilder();

			strXSLFile = HttpContext.Current.Server.MapPath(strXSLFile);

			StringReader strXMLReader = new StringReader(strXML);
			StringWriter strXSLWriter = new StringWriter(builder);
			XmlTextWriter xslWriter = new XmlTextWriter(strXSLWriter);

			XPathDocument xpathTemp = new XPathDocument(strXMLReader);
			XslTransform xslUtil = new XslTransform();

			try
			{
				xslUtil.Load(strXSLFile);
				xslUtil.Transform(xpathTemp, null, xslWriter);       
			}
			catch(Exception ex)
			{
				builder.Append("<Error>");
				builder.Append(ex.Message); builder.Append(" - ");builder.Append(ex.InnerException);
				builder.Append("</Error>");
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// Same transform using an already opened XSLT reader; errors are rethrown to the caller.
		/// </summary>
		private static string transformXML(string strXML, XmlTextReader xmlXSL)
		{
			StringBuilder builder = new StringBuilder();

			StringReader strXMLReader = new StringReader(strXML);
			StringWriter strXSLWriter = new StringWriter(builder);
			XmlTextWriter xslWriter = new XmlTextWriter(strXSLWriter);

			XPathDocument xpathTemp = new XPathDocument(strXMLReader);
			XslTransform xslUtil = new XslTransform();
			try
			{
				xslUtil.Load(xmlXSL);
				xslUtil.Transform(xpathTemp, null, xslWriter);       
			}
			catch(Exception ex)
			{
				throw ex;
			}

			return builder.ToString();
		}

		/// <summary>
		/// Transforms an XmlDocument with optional XSLT arguments; errors are rethrown to the
		/// caller.
		/// </summary>
		private static string transformXML(XmlDocument xmlNav, XmlReader xmlXSL, XsltArgumentList xslArgs)
		{
			StringBuilder builder = new StringBuilder();

			StringWriter strXSLWriter = new StringWriter(builder);
			XmlTextWriter xslWriter = new XmlTextWriter(strXSLWriter);

			XslTransform xslUtil = new XslTransform();
			try
			{
				xslUtil.Load(xmlXSL);
				xslUtil.Transform(xmlNav, xslArgs, xslWriter);       
			}
			catch(Exception ex)
			{
				throw ex;
			}

			return builder.ToString();
		}

		#endregion

		#region Clean up

		public override void Dispose()
		{
			// The license is static, so disposing any one instance clears it for all of them and
			// the next OnInit fetches a new one.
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
