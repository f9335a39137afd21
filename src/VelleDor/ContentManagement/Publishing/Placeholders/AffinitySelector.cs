using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Xml.Xsl;
using System.Web;
using System.Collections;
using System.Text;
using braveno.ComponentModel.LicenseProvider;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    /// <summary>
    /// A server control derived from BasePlaceholderControl that stores its content as Xml.
    /// </summary>
	[SupportedPlaceholderDefinitionType(typeof(XmlPlaceholderDefinition))]
	[Designer(typeof(AffinitySelectorDesigner))]
    [ToolboxData("<{0}:AffinitySelector runat=server></{0}:AffinitySelector>")]
    [LicenseProvider(typeof(PlusPackLicenseProvider))]
    public class AffinitySelector : BasePlaceholderControl
    {
        //****************************************************************
        // Define XML constants used to access the XML data file
        //****************************************************************
        private const string mcstrXML_SELECT_ALL_ITEMS = "/items/affinity_item";      // XPath to all items underneath the 'affinity' element
        private const string mcstrXML_TITLE_ATTRIBUTE = "title";        // The XML title attribute "title"
        private const string mcstrXML_CATEGORY_ATTRIBUTE = "category";  // The XML category attribute "category"
        private const string mcstrXML_VISIBLE_ATTRIBUTE = "visible";    // The XML visible attribute "visible"
        private const string mcstrXML_KEY_ATTRIBUTE = "key";            // The XML key attribute "key"
        //****************************************************************
        // Define XML constants used to create the XML data
        //****************************************************************
        private const string mcstrXML_ROOT_NODE = "items";
        private const string mcstrXML_AFFINITY_NODE = "affinity_item";
        private const string mcstrXML_DESCRIPTION_NODE = "description";
        private const string mcstrXML_DISPLAY_TEXT_NODE = "display_text";
        private const string mcstrXML_URL_NODE = "url";
        private const string mcstrXML_TARGET_NODE = "target";
        //****************************************************************
        // Define control constants
        //****************************************************************
        private const string mcstrTITLE = "Useful Links";  // The title of the list
        private const string mcstrCONTROL_DISPLAY_TITLE = "Affinity Items"; // The title of the control when in edit mode
        private const int mcintMAX_ITEMS = 5;   // The maximum number of affinity items permitted
        private const bool mcblnCATEGORY_LIST_LOCKED = false;

        AffinityEditor affinityEdit;

        ListSelector ListSelect;

        Literal litPresentation;

        private static PlusPackLicense license = null;
        private static DateTime lastDate;

        //**********************************************************************************
        // Uses the LicenseProvider functionality to check for a valid license
        //**************************************************************************************
        private void ValidateLicense()
        {
            // To reduce load, we only want to recheck the license if is
            // is invalid (to retry to validate it) or if the date is not
            // today (force a check if was validated yesterday)
            try
            {
                // The license and the date it was checked are static, so one check per day is
                // shared by every instance of this control in the process.
                bool blnRecheckLicense = false;


                // Is an error recorded?
                if (license == null)
                {
                    // A null license means no validation has run yet, or the last one was
                    // disposed, so validation must run again.
                    blnRecheckLicense = true;
                }
                else
                {
                    // Is it a wew day?
                    if (lastDate != System.DateTime.Today)
                    {
                        // The cached result is trusted only for the calendar day it was obtained
                        // on; the first request of a new day validates again.
                        blnRecheckLicense = true;
                    }
                }

                // If the date is today (DateTime.Today) then we don't want to recheck
                if (blnRecheckLicense)
                {
                    // Get a new validation
                    license = (PlusPackLicense)LicenseManager.Validate(typeof(AffinitySelector), this);
                    // Cache today's date
                    lastDate = System.DateTime.Today;
                }

                // Test the license state
                switch (license.Validity)
                {
                    // A fully valid license returns straight away, which is the only way past the
                    // throw that follows the try block.
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid:
                        return;
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.ValidWithExpiryDate:
                        // Trial License
                        // Implement a red warning if trial days to expiry is 7 or less
                        if (blnRecheckLicense)
                        {
                            // Days until expiry counts today, so an expiry date equal to lastDate
                            // gives 0 + 1 = 1 day. The warning is only raised on the request that
                            // rechecked the license, so it appears at most once per day per
                            // process.
                            if ((license.ExpiryDate.Date.Subtract(lastDate).Days + 1) <= 7) throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", (license.ExpiryDate.Date.Subtract(lastDate).Days + 1)));
                        }
                        // Outside the warning window a trial license behaves like a valid one.
                        return;
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.TrialExpired:
                        // Trial license has expired
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
                    default:
                        throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
                }
            }
            catch {} // Do nothing - we don't know what the exception is which will be at runtime
            // This is reached only when the try block did not return. Any exception raised inside
            // it, including the trial warnings, is swallowed above and replaced by this message.
            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
        }
        //**************************************************************************************
        // Override the OnInit method to check that we have a valid license
        //**************************************************************************************
        protected override void OnInit(EventArgs e)
        {
            // The license is checked before base initialisation, so an invalid license stops the
            // control before any placeholder work happens.
            ValidateLicense();
            base.OnInit(e);
        }
        //**************************************************************************************
        // Disposes of any resources used in the control
        //**************************************************************************************
        public override void Dispose()
        {
            if (license != null)
            {
                // The license is a shared static, so disposing any one instance clears it and
                // forces the next instance to validate again.
                license.Dispose();
                license = null;
            }
            base.Dispose();
        }
        //**************************************************************************************
        // Gets or sets the title of the control
        //**************************************************************************************
        private string _title = mcstrTITLE;
        [Description("The initial title of the affinity items when displayed in presentation")]
        [Bindable(true)]
        [DefaultValue(mcstrTITLE)]
        [Category("Settings")]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        //**************************************************************************************
        // Gets or sets the title of the control in authoring mode
        //**************************************************************************************
        private string _controlDisplayTitle = mcstrCONTROL_DISPLAY_TITLE;
        [Description("This sets the control display name in authoring mode")]
        [Bindable(true)]
        [DefaultValue(mcstrCONTROL_DISPLAY_TITLE)]
        [Category("Settings")]
        public string ControlDisplayTitle
        {
            get { return _controlDisplayTitle; }
            set { _controlDisplayTitle = value; }
        }
        //**************************************************************************************
        // Gets or sets the XML file 
        //**************************************************************************************
        private string _xmlDataFile = "";
        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        [Description("The XML file used to populate the control")]
        [Category("Settings")]
        [DefaultValue("")]
        public string XmlDataFile
        {
            get { return _xmlDataFile; }
            set { _xmlDataFile = value; }
        }
        //**************************************************************************************
        // Gets or sets the XSLT stylesheet used in presentation mode
        //**************************************************************************************
        private string _xsltStylesheet = "";
        [Editor(typeof(XslUrlEditor), typeof(UITypeEditor))]
        [Description("The XSLT file used in presentation mode")]
        [Category("Settings")]
        [DefaultValue("")]
        public string XsltStylesheet
        {
            get { return _xsltStylesheet; }
            set { _xsltStylesheet = value; }
        }
        //**************************************************************************************
        // Gets or sets a value determining if the categories listbox is to be hidden
        // in authoring mode
        //**************************************************************************************
        private bool _categoryListLocked = mcblnCATEGORY_LIST_LOCKED;
        [Description("Locks the category listbox")]
        [Category("Settings")]
        [Bindable(true)]
        [DefaultValue(mcblnCATEGORY_LIST_LOCKED)]
        public bool CategoryListLocked
        {
            get { return _categoryListLocked; }
            set { _categoryListLocked = value; }
        }
        //**************************************************************************************
        // Gets or sets the categories that should be displayed to the authors
        //**************************************************************************************
        private string _categoryList = "";
        [Description("A comma delimited list of categories to be made available for selection")]
        [Category("Settings")]
        [Bindable(true)]
        [DefaultValue("")]
        public string CategoryList
        {
            get { return _categoryList; }
            set { _categoryList = value; }
        }
        //**************************************************************************************
        // Gets or sets the maximum number of affinity items that are allowed
        //**************************************************************************************
        private int _maxItems = mcintMAX_ITEMS;
        [Description("The maximum number of affinity items allowed")]
        [Category("Settings")]
        [Bindable(true)]
        [DefaultValue(mcintMAX_ITEMS)]
        public int MaxItems
        {
            get { return _maxItems; }
            set { _maxItems = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's title in authoring mode
        //**************************************************************************************
        private string _CSSTitle = "";
        [Description("This sets the CSS class of the control's title in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssTitle
        {
            get { return _CSSTitle; }
            set { _CSSTitle = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's panel in authoring mode
        //**************************************************************************************
        private string _CSSPanel = "";
        [Description("This sets the CSS class of the control panel in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssPanel
        {
            get { return _CSSPanel; }
            set { _CSSPanel = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's available listbox in authoring mode
        //**************************************************************************************
        private string _CSSAvailableList = "";
        [Description("This sets the CSS class of the available items listbox in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssAvailableList
        {
            get { return _CSSAvailableList; }
            set { _CSSAvailableList = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's selected listbox in authoring mode
        //**************************************************************************************
        private string _CSSSelectedList = "";
        [Description("This sets the CSS class of the selected items listbox in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssSelectedList
        {
            get { return _CSSSelectedList; }
            set { _CSSSelectedList = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's category listbox in authoring mode
        //**************************************************************************************
        private string _CSSCategoryList = "";
        [Description("This sets the CSS class of the category listbox in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssCategoryList
        {
            get { return _CSSCategoryList; }
            set { _CSSCategoryList = value; }
        }
        //**************************************************************************************
        // Gets or sets the CSS class for the control's message display in authoring mode
        //**************************************************************************************
        private string _CSSMessage = "";
        [Description("This sets the CSS class of the controls message text in authoring mode")]
        [Category("CSS")]
        [DefaultValue("")]
        public string CssMessage
        {
            get { return _CSSMessage; }
            set { _CSSMessage = value; }
        }
        //**************************************************************************************
        // Gets or sets the selection mode to be applied to the available items list box
        // Only works in authoring mode
        //**************************************************************************************
        private ListSelectionMode _selectFromMode = ListSelectionMode.Multiple;
        [Category("Settings")]
        [Description("Gets or sets the selection mode of the Available items listbox.")]
        [Bindable(true)]
        [DefaultValue(ListSelectionMode.Multiple)]
        public ListSelectionMode SelectFromMode
        {
            get { return _selectFromMode; }
            set { _selectFromMode = value; }
        }
        //**************************************************************************************
        // Gets or sets the selection mode to be applied to the selected items list box
        // Only works in authoring mode
        //**************************************************************************************
        private ListSelectionMode _selectToMode = ListSelectionMode.Multiple;
        [Category("Settings")]
        [Description("Gets or sets the selection mode of the Selected items listbox.")]
        [Bindable(true)]
        [DefaultValue(ListSelectionMode.Multiple)]
        public ListSelectionMode SelectToMode
        {
            get { return _selectToMode; }
            set { _selectToMode = value; }
        }
        //**************************************************************************************
        // Gets or sets the mode in which the control is displayed
        //**************************************************************************************
        public enum Mode
        {
            Production = 1,
            Debug = 2,
			OutputXml = 3
        }
        private Mode _presentationMode = Mode.Production;
        [Description("The display mode of the control when viewed in CMS Presentation mode")]
        [Category("Settings")]
        [Bindable(true)]
        [DefaultValue(Mode.Production)]
        public Mode PresentationMode
        {
            get { return _presentationMode; }
            set { _presentationMode = value; }
        }

        StringBuilder _Errors = new StringBuilder();


        //************************************************************************************
        // Override to CreateChildControls to build 
        // the collection of child controls in the authoring container
        //************************************************************************************
        protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
        {
            // Every authoring setting is copied onto the child selector here, so property changes
            // made after CreateChildControls has run do not reach it.
            ListSelect = new ListSelector();
            ListSelect.ID = "lstSelector";
            ListSelect.XmlDataFile = this.XmlDataFile;
            ListSelect.ControlDisplayTitle = this.ControlDisplayTitle;
            ListSelect.Title = this.Title;
            ListSelect.MaxItems = this.MaxItems;
            ListSelect.CategoryList = this.CategoryList;
            ListSelect.CategoryListLocked = this.CategoryListLocked;
            ListSelect.CssCategoryList = this.CssCategoryList;
            ListSelect.CssSelectedList = this.CssSelectedList;
            ListSelect.CssMessage = this.CssMessage;
            ListSelect.CssPanel = this.CssPanel;
            ListSelect.CssAvailableList = this.CssAvailableList;
            ListSelect.CssTitle = this.CssTitle;
            ListSelect.SelectFromMode = this.SelectFromMode;
            ListSelect.SelectToMode = this.SelectToMode;

            affinityEdit = new AffinityEditor();
            affinityEdit.ID = "affinityEdit";
            // The editor is given the backing fields directly; they hold the same values the
            // public properties return.
            affinityEdit.XmlDataFile = this._xmlDataFile;
            affinityEdit.CssError = this._CSSMessage;
            affinityEdit.CssPanel = this._CSSPanel;
            affinityEdit.CssTitle = this._CSSTitle;
            try
            {
                // Adding to the container is wrapped so that a failure to add one child does not
                // stop the other from being added.
                authoringContainer.Controls.Add(ListSelect);
            }
            catch {} // Do nothing
            try
            {
                authoringContainer.Controls.Add(affinityEdit);
            }
            catch {} // Do nothing
        }
        //************************************************************************************
        // Override to CreateChildControls to build 
        // the collection of child controls in the presentation container
        //************************************************************************************
        protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
        {
            litPresentation = new Literal();
            try
            {
                presentationContainer.Controls.Add(litPresentation);
            }
            catch {} // Do nothing
        }
        //************************************************************************************
        // Override to LoadPlaceholderContentForAuthoring and populate the child controls
        //************************************************************************************
        protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
        {
            // The child controls must exist before ListSelect is used below and in the error
            // handler.
            EnsureChildControls();
            try
            {
                XmlDocument xmlData = GetXmlData();
                WebAuthorContext context = WebAuthorContext.Current;
                // Only a re-edit loads existing placeholder content; other authoring modes leave
                // the list to OnPopulatingDefaultContent.
                if (context.Mode == WebAuthorContextMode.AuthoringReedit)
                {
                    // Re-exit. Populate the list with the data in the placeholder. Remove any data that is no longer valid
                    // because the item has been removed from the XML data file.
                    string placeholderXml = ((XmlPlaceholder)BoundPlaceholder).XmlAsString;
                    // An empty placeholder has no saved selection, so the list is filled from the
                    // data file using the category filter.
                    if (placeholderXml.Length > 0)
                    {
                        try
                        {
                            // Saved items whose entries have left the data file are dropped before
                            // the list is loaded, so authors never see stale links.
                            string refinedXmlString = RemoveDeletedItems(placeholderXml, xmlData);
                            ListSelect.LoadForAuthoring(refinedXmlString);
                        }
                        catch (XmlException)
                        {
                            // Malformed saved XML falls back to a fresh list, and the saved
                            // selection is lost.
                            ListSelect.PopulateList(GetXPath(), null);
                        }
                        
                    }
                    else
                    {
                        ListSelect.PopulateList(GetXPath(), null);
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = "LoadPlaceholderContentForAuthoring Error";
                // An empty data file path is the most likely cause, so the message says so
                // explicitly.
                if (this._xmlDataFile.Length == 0)
                {
                    strMessage += ": Unable to locate XML data file";
                }
                LogError(ex, strMessage);
                // Errors are only collected by LogError in debug modes or while authoring new or
                // re-edited pages; otherwise an empty string is reported.
                ListSelect.ReportError(_Errors.ToString());
            }
        }
        //************************************************************************************
        // Override to LoadPlaceholderContentForPresentation and populate the child controls
        //************************************************************************************
        protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
        {
            try
            {
                string strPlaceholderXml = "";
                WebAuthorContext context = WebAuthorContext.Current;
                // In preview the unsaved selection in the editor is shown, not what is stored in
                // the placeholder.
                if (context.Mode == WebAuthorContextMode.AuthoringPreview)
                {
                    // If we're in authoring preview, we preview what the user has selected in the editor
                    try
                    {
                        ArrayList previewItems = ListSelect.GetPreviewItems();
                        strPlaceholderXml = ListSelect.GetPreviewXml(previewItems);
                    }
                    catch (Exception)
                    {
                        // When the preview fails, strPlaceholderXml stays empty and nothing is
                        // rendered.
                    }
                }
                else
                {
                    // Other mode. Just display the definition of the placeholder
                    strPlaceholderXml = ((XmlPlaceholder)BoundPlaceholder).XmlAsString;
                }
                // The literal is cleared first so that, when nothing is selected or the list is
                // hidden, the output is empty rather than left over from before.
                litPresentation.Text = "";
                if (_presentationMode == Mode.OutputXml)
                {
                    // The debug XML view shows the raw placeholder XML, ignoring the visible flag
                    // and the stylesheet.
                    if (strPlaceholderXml.Length > 0)
                    {
                        litPresentation.Text = DisplayAsHtml(strPlaceholderXml);
                    }
                }
                else
                {
                    // Check that the XML isnt empty or that the control has been set to visible
                    if ((strPlaceholderXml.Length > 0) && (IsControlVisible(strPlaceholderXml) == true))
                    {
                        StringBuilder strBrowserOutput = new StringBuilder();
                        // The stylesheet property is a virtual path, so it is mapped to a physical
                        // file path before loading.
                        string xsltStylesheet = HttpContext.Current.Server.MapPath(_xsltStylesheet);
                        StringReader strXml = new StringReader(strPlaceholderXml);
                        StringWriter strWriter = new StringWriter(strBrowserOutput);
                        XmlTextWriter xtwOut = new XmlTextWriter(strWriter);
                        XmlTextReader xtrIn = new XmlTextReader(strXml);
                        // With no resolver, the placeholder XML cannot pull in external entities
                        // or DTDs while it is parsed.
                        xtrIn.XmlResolver = null;
                        XPathDocument xpPath = new XPathDocument(xtrIn);
                        XslTransform xslTrans = new XslTransform();
                        // The stylesheet is loaded and compiled on every presentation request.
                        xslTrans.Load(xsltStylesheet);
                        xslTrans.Transform(xpPath, null, xtwOut);
                        litPresentation.Text = strBrowserOutput.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Visitors in Production mode see an empty control; the error text is only shown
                // in the two diagnostic modes.
                switch (this.PresentationMode)
                {
                    case Mode.Debug:
                        string strMessage = "LoadPlaceholderContentForPresentation Error";
                        if (this._xsltStylesheet.Length == 0)
                        {
                            strMessage += ": Unable to locate XSLT file";
                        }
                        LogError(ex, strMessage);
                        litPresentation.Text = _Errors.ToString();
                        break;

                    case Mode.OutputXml:
                        LogError(ex, "LoadPlaceholderContentForPresentation Error:");
                        // We still want to display the data even if there is an error
                        litPresentation.Text = _Errors.ToString() + DisplayAsHtml(((XmlPlaceholder)BoundPlaceholder).XmlAsString);
                        break;

                    default:
                        litPresentation.Text = "";
                        break;
                }
            }
        }
        //************************************************************************************
        // Override to SavePlaceholderContent and save the child controls data to the placeholder
        //************************************************************************************
        protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
        {
            EnsureChildControls();
            try
            {
                // The selector builds the full placeholder XML, including the visible flag and
                // keys. A failed save is reported to the author, and the placeholder keeps its
                // previous content.
                string strXml = ListSelect.GetPlaceholderXml();
                ((XmlPlaceholder)BoundPlaceholder).XmlAsString = strXml;
            }
            catch (Exception ex)
            {
                WebAuthorContext.Current.RaiseErrorEvent(new WebAuthorErrorEventArgs(ErrorModeContainer.FailedSavePlaceholder, ex));
            }
        }
        //************************************************************************************
        // Override to populate any default content
        //************************************************************************************
        protected override void OnPopulatingDefaultContent(PlaceholderControlCancelEventArgs e)
        {
            // New content starts from the data file items, narrowed to one category when
            // CategoryList names a known one.
            ListSelect.PopulateList(GetXPath(), null);
        }
        //************************************************************************************
        // Create an XPath string
        //************************************************************************************
        private string GetXPath()
        {
            // By default every affinity item in the data file is selected.
            string strXPath = mcstrXML_SELECT_ALL_ITEMS;

            // Handle the category setting            
            string strCategoryList = this._categoryList;
            if (strCategoryList != "")
            {
                // IndexOf returning 0 means the list starts with a comma. In that case the whole
                // string, not the first entry, is checked as a category.
                if (strCategoryList.IndexOf(",") > 0)
                {
                    // More than one category has been defined in the category list. We'll defer to the first in the list
                    strCategoryList = strCategoryList.Substring(0, strCategoryList.IndexOf(","));
                }
                // An unknown category leaves the XPath unfiltered, so all items are listed instead
                // of none.
                if (IsValidCategory(strCategoryList))
                {
                    // Category has been specified. Modify the XPath to select only those items of the category
                    strXPath = "/items/affinity_item[@category='" + strCategoryList + "']";
                }
            }
            return strXPath;
        }
        //************************************************************************************
        // Look through the XML data for the value category specified and return true or false
        //************************************************************************************
        private bool IsValidCategory(string sCategory)
        {
            bool blnIsValidCategory = true;
            // The data file is read again on every call; nothing is cached between calls.
            XmlDocument xmlData = GetXmlData();
            XmlNodeList objNodeList = xmlData.SelectNodes(mcstrXML_SELECT_ALL_ITEMS);
            string strCategory = "";
            StringBuilder strCategoryList = new StringBuilder();
            foreach (XmlNode objNode in objNodeList)
            {
                try 
                {
                    // Items without a category attribute throw here and are skipped, so they never
                    // count as a category.
                    strCategory = objNode.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].Value;
                    strCategoryList.Append(strCategory);
                    strCategoryList.Append(",");
                }
                catch {} // Do nothing
            }
            string sCategoryList = strCategoryList.ToString();
            // Wrapping both sides in commas matches whole entries only. For "News", ",NEWS,"
            // matches ",NEWS,SPORT,," but not ",NEWSLETTER,".
            string sCategoryToSearch = "," + sCategory.ToUpper() + ",";
            string sCategoryListToSearch = "," + sCategoryList.ToUpper() + ",";
            // The comparison is case-insensitive because both sides are upper-cased, while the
            // XPath built from the same name is case-sensitive.
            blnIsValidCategory = (sCategoryListToSearch.IndexOf(sCategoryToSearch) > -1);
            return blnIsValidCategory;
        }
        //************************************************************************************
        // Look the visible property of the XML passed to this routine
        //************************************************************************************
        private bool IsControlVisible(string sXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Malformed XML throws here, outside the try block, and reaches the caller's handler.
            xmlDoc.LoadXml(sXml);
            bool blnIsVisible = false;
            try
            {
                XmlNode objRootNode = xmlDoc.SelectSingleNode(mcstrXML_ROOT_NODE);
                string strIsVisible = objRootNode.Attributes[mcstrXML_VISIBLE_ATTRIBUTE].Value;
                // A missing root, a missing attribute or anything other than true or false (in any
                // letter case) counts as hidden.
                blnIsVisible = Boolean.Parse(strIsVisible);
            }
            catch
            {
                blnIsVisible = false;
            }
            return blnIsVisible;
        }
        //************************************************************************************
        // Look through the XML data to see that any deleted items in the XML data file are 
        // no longer in the previously saved XML in the placeholder. If a deleted item is found
        // it is removed from the XML placeholder.
        //************************************************************************************
        private string RemoveDeletedItems(string placeholderXml, XmlDocument xmlData)
        {
            string strRefinedXmlString = "";
            try
            {
                XmlDocument xmlPlaceholder = new XmlDocument();
                xmlPlaceholder.XmlResolver = null;
                xmlPlaceholder.LoadXml(placeholderXml);
                XmlNodeList objNodeList = xmlPlaceholder.SelectNodes(mcstrXML_SELECT_ALL_ITEMS);
                foreach (XmlNode objNode in objNodeList)
                {
                    // Keys have the form display text, an asterisk, then category. For "Home*News"
                    // the category is "News" and the description is "Home".
                    string strKey = objNode.Attributes[mcstrXML_KEY_ATTRIBUTE].InnerText;
                    string strCategory = strKey.Substring(strKey.IndexOf("*") + 1);
                    // A key without an asterisk makes IndexOf return -1 and this Substring throw,
                    // so the whole refinement falls back to the unchanged XML.
                    string strDescription = strKey.Substring(0, strKey.IndexOf("*"));
                    // Find the item in xmlData
                    string strXPath = "/items/affinity_item[@category='" + strCategory + "']";
                    XmlNodeList objXmlDataNodeList = xmlData.SelectNodes(strXPath);
                    bool blnFound = false;
                    foreach (XmlNode objXmlDataNode in objXmlDataNodeList)
                    {
                        // A data item without a display_text child throws here, which also
                        // abandons the refinement.
                        string sXmlDataDisplayText = objXmlDataNode.SelectSingleNode(mcstrXML_DISPLAY_TEXT_NODE).InnerText;
                        if (strDescription == sXmlDataDisplayText)
                        {
                            // Item found in XmlData
                            blnFound = true;
                        }
                    }
                    if (blnFound == false)
                    {
                        // Item no longer exists. Remove it from the placeholderXml
                        XmlNode objRootNode = xmlPlaceholder.SelectSingleNode(mcstrXML_ROOT_NODE);
                        // Removing during the loop is tolerated here because SelectNodes returned
                        // a separate list of nodes. Only direct children of the root are removed.
                        objRootNode.RemoveChild(objNode);
                    }
                }
                // InnerXml of the document has no XML declaration, unlike a full save of the
                // document.
                strRefinedXmlString = xmlPlaceholder.InnerXml;
            }
            catch (Exception)
            {
                // On any failure the saved XML is kept as it was, so a problem in the data file
                // never deletes an author's choices.
                strRefinedXmlString = placeholderXml;   // No change is being performed to the xml
            }
            return strRefinedXmlString;
        }
        //************************************************************************************
        // Convert chars in the string s for the purposes of outputting text to the browser
        //************************************************************************************
        private string DisplayAsHtml(string strDisplay)
        {
            string strConverted = strDisplay;
            // Adjacent tags are split first so that each tag starts on its own line. Placeholder
            // markers are used so that the angle brackets added later are not escaped again.
            strConverted = strConverted.Replace("><", "&gt;*BE**BR**B*&lt;");
            // Every remaining opening bracket starts a bold, escaped tag.
            strConverted = strConverted.Replace("<", "*B*&lt;");
            strConverted = strConverted.Replace(">", "&gt;*BE*");
            // The markers are only expanded after all brackets are escaped. For "<a><b/>" the
            // result is bold "&lt;a&gt;", a line break, then bold "&lt;b/&gt;".
            strConverted = strConverted.Replace("*BR*", "<br>");
            strConverted = strConverted.Replace("*BE*", "</b>");
            strConverted = strConverted.Replace("*B*", "<b>");
            return strConverted;
        }
        //************************************************************************************
        // Gets the XML from the XML data file configured for the affinity
        //************************************************************************************
        private XmlDocument GetXmlData()
        {
            XmlDocument xmlData = new XmlDocument();
            // The data file property is used as given, without mapping, so it must be a path or
            // URL the reader can open.
            XmlTextReader xmlReader = new XmlTextReader(this.XmlDataFile);
            try
            {
                // Load the XML data
                xmlData.Load(xmlReader);
            }
            catch (Exception ex)
            {
                // Rethrow
                throw ex;
            }
            finally
            {
                // The reader is closed whether or not loading succeeded.
                xmlReader.Close();
            }
            return xmlData;
        }
        //************************************************************************************
        // Log an error and display an alert if required
        //************************************************************************************
        private void LogError(Exception e)
        {
            LogError(e, null, null);
        }
        private void LogError(Exception e, string sCustomText)
        {
            LogError(e, sCustomText, null);
        }
        private void LogError(Exception e, string sCustomText, string sOrigin)
        {
            StringBuilder strError = new StringBuilder();
            WebAuthorContext context = WebAuthorContext.Current;
            // Details are gathered only in the Debug or OutputXml modes, or while authoring a new
            // or re-edited page. Production visitors get nothing appended.
            if (this.PresentationMode != Mode.Production || context.Mode == WebAuthorContextMode.AuthoringNew || context.Mode == WebAuthorContextMode.AuthoringReedit)
            {
                if (e != null)
                {
                    strError.Append(e.Message);
                    // The text is shown as HTML, so a break separates each part.
                    strError.Append("<br>");
                    if (e.InnerException != null)
                    {
                        strError.Append(e.InnerException.Message);
                        strError.Append("<br>");
                    }
                }
                if (sCustomText != null)
                {
                    strError.Append(sCustomText);
                    strError.Append("<br>");
                }
                if (sOrigin != null)
                {
                    strError.Append(sOrigin);
                    strError.Append("<br>");
                }
                // Errors build up in one buffer for the lifetime of this instance, and each
                // display shows every error recorded so far.
                _Errors.Append(strError.ToString());
            }
        }
        //***************************************************
        // Override to strip the container <span> from around the rendering
        //***************************************************
        protected override void Render(HtmlTextWriter writer)
        {
            // Only the presentation output has its outer span removed; authoring output is written
            // unchanged.
            if (PresentationChildControlsAreAvailable)
            {
                TextWriter tw = new StringWriter();
                base.Render(new HtmlTextWriter(tw));
                string html = tw.ToString();
                string strClean = CleanHtml(html);
                writer.Write(strClean);
            }
            else
            {
                base.Render(writer);
            }
        }
        private string CleanHtml(string html)
        {
            string newHtml = "";
            // This removes everything up to and including the first closing bracket, which is the
            // wrapper's opening tag. The output must therefore start with that wrapper.
            newHtml = html.Remove(0, html.IndexOf(">") + 1);
            // This removes the last closing span. If the output has no span, LastIndexOf returns
            // -1 and Remove throws during rendering.
            newHtml = newHtml.Remove(newHtml.LastIndexOf("</span>"), 7);
            return newHtml;
        }
    }
}
