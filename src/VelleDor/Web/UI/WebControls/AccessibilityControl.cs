using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using VelleDor.Utils;
using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.Web.UI.WebControls
{
	/// <summary>
	///		VELSAVO Accessibility Control allows users alter the text shown to users at run-time
	/// </summary>
	[DesignerAttribute(typeof(AccessibilityDesigner))]
	[ToolboxData("<{0}:AccessibilityControl runat=server></{0}:AccessibilityControl>")]
	[System.ComponentModel.DefaultPropertyAttribute("Text"), LicenseProvider(typeof(PlusPackLicenseProvider))]
	public class AccessibilityControl : System.Web.UI.WebControls.WebControl
	{
		private const Mode mcenmMODE_DISPLAY = Mode.Display;
		private const Mode mcenmMODE_CSS = Mode.Head;
		private const Mode mcenmDEFAULT_MODE = Mode.Display;
		/// <summary>
		/// These query-string keys must stay in step with the literal "textsize=" and
		/// "colorscheme=" built into the links in displayOptions.
		/// </summary>
		private const String mcstrTEXT_SIZE = @"textsize";
		private const String mcstrCOLOR_SCHEME = @"colorscheme";
		private const string mcstrCOLOR_CAPTION = @"Change to high contrast colour";
		private const string mcstrTEXTSIZE_CAPTION = @"Text Size";
		private const String mcstrDISPLAY_SMALLEST_MESSAGE = @"Display is set to smallest text";
		private const String mcstrDISPLAY_LARGEST_MESSAGE = @"Display is set to largest text";
		private const String mcstrINCREASE_TEXTSIZE_TITLE = "Increase text size";
		private const String mcstrDECREASE_TEXTSIZE_TITLE = @"Decrease text size";
		private const String mcstrNORMAL_COLOR_TITLE = @"Normal";
		private const String mcstrHIGHCONTRAST_COLOR_TITLE=  @"High contrast";
		/// <summary>
		/// This is static, so it is shared by every instance in the process. Together with the
		/// static license, it limits re-validation to the first call of each day, or to a call made
		/// after the license was cleared.
		/// </summary>
		private static DateTime lastDate;

		/// <summary>Validate the VELSAVO Plus Pack license. This must be done in each control
		/// that relies on its own VelleDor.Licensing.dll</summary>
		private void ValidateLicense()
		{

			try
			{
				// Validate when no license is held yet, or when the date has moved on since the
				// last validation.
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
					license = (PlusPackLicense)LicenseManager.Validate(typeof(AccessibilityControl), this);
					lastDate = DateTime.Today;
				}
                // If there is a problem with the license throw an exception
                if (license.Validity != VELSAVOLicenseValidator.LicenseState.Valid)
                {
                    // There is a license problem - throw an exception
                    if (license.Validity == VELSAVOLicenseValidator.LicenseState.Trial)
                    {
                        // The trial warning is raised only on a validating call, so it can appear
                        // at most once per day per process.
                        if (validate)
                        {
                            // Worked example: an expiry date equal to today gives ts.Days 0 and
                            // days 1, which is within the 7-day warning window.
                            TimeSpan ts = license.ExpiryDate.Date.Subtract(lastDate);
                            int days = ts.Days + 1;
                            if (days <= 7)
                            {
                                throw new Exception(string.Format("Warning: Your trial license of VELSAVO Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", days));
                            }
                        }
                    }
                    else if(license.Validity == VELSAVOLicenseValidator.LicenseState.Expired)
                    {
                        throw new Exception("Your trial VELSAVO Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
                    }
                    else
                    {
                        throw new Exception("You need a valid VELSAVO Plus Pack license. Please purchase the relevant license(s).");
                    }
                }
			}
			catch
			{

			}
		}

        /// <summary>
        /// This is sealed, so derived controls cannot skip the license check before the base
        /// initialisation runs.
        /// </summary>
        protected sealed override void OnInit(EventArgs e)
        {
            ValidateLicense();
            base.OnInit(e);
        }
        
		#region Properties & Variables

		private Mode _presentationMode = mcenmDEFAULT_MODE;
		private string _BaseHref = "";
		private string _netscapeStylesheet = "";
		private string _standardStylesheet = "";

		private string _colorCaption = mcstrCOLOR_CAPTION;
		private string _textSizeCaption = mcstrTEXTSIZE_CAPTION;
		private string _cssCaption = "";
		private string _increaseTextSizeImage = "";
		private String _decreaseTextSizeImage = "";
		private string _normalColorImage = "";
		private string _highContrastColorImage = "";

		/// <summary>
		/// The *S* placeholder is replaced by the stylesheet path in getStandardStyleSheet.
		/// </summary>
		private string _StyleSheet = "<link href=\"*S*\" type=\"text/css\" rel=\"stylesheet\">";
		private string _displaySmallestMessage = mcstrDISPLAY_SMALLEST_MESSAGE;
		private string _displayLargestMessage = mcstrDISPLAY_LARGEST_MESSAGE;

		/// <value>
		/// Gets or sets the Presentation Mode Dialog property of the control.
		/// If DisplayMode.Display is selected the control output is Adjustment
		/// of text size and colour directly within the client's browser.
		/// If DisplayMode.CSS is selected, the control will attempt to retrieve a matching css file based
		/// on the user's text size and colour preference for use.
		/// </value>
        [
        Description("The display mode of the control"),
        Category("Display Mode"),
        DefaultValue(mcenmDEFAULT_MODE)
        ]
		public Mode PresentationMode
		{
			get { return _presentationMode; }
			set
			{
				_presentationMode = value;
				// A value cast from an int outside the enum falls back to Display. For example,
				// (Mode)0 is stored as Mode.Display.
				if (_presentationMode != Mode.Head && _presentationMode != Mode.Display) //forces a display mode out of the control
				{
					_presentationMode = Mode.Display;
				}
			}

		}

		/// <value>This property (hidden) holds the pointer to the Standard Stylesheet e.g., /stylesheets/*S* </value>
		[Browsable(false)]
		public string StandardStyleSheet
		{
			get { return _standardStylesheet; }
			set { _standardStylesheet = value; }
		}

		[Browsable(false)]
		public string BaseHref
		{
			get { return _BaseHref; }
			set
			{
				_BaseHref = value + "/";
				_BaseHref = _BaseHref.Replace("//", "/");
			}
		}
		/// <value>This property (hidden) holds the pointer to the NetScape Stylesheet e.g., /stylesheets/*S*</value>
		[Browsable(false)]
		public string NetscapeStylesheet
		{
			get { return _netscapeStylesheet; }
			set { _netscapeStylesheet = value; }
		}

		/// <value>This property holds the caption for the 'Change to high contrast colour' caption </value>
        [
        DefaultValue(mcstrCOLOR_CAPTION),
        Category("Display Mode Settings"),
        Description("The caption for the change color buttons")
        ]
		public string ColorCaption
		{
			get { return _colorCaption; }
			set { _colorCaption = value; }
		}

		/// <value>This property holds the caption for the 'Text Size' caption </value>
        [
        DefaultValue(mcstrTEXTSIZE_CAPTION),
        Category("Display Mode Settings"),
        Description("The caption for the text size buttons")
        ]
		public string TextSizeCaption
		{
			get { return _textSizeCaption; }
			set { _textSizeCaption = value; }
		}

		/// <value>This property holds the optional CSS class for the control's caption </value>
        [
        Category("Display Mode Settings"),
        DefaultValue(""),
        Description("The CSS class of the control's caption")
        ]
		public string CssCaption
		{
			get { return _cssCaption; }
			set { _cssCaption = value; }
		}

		/// <value>This property hold the URL of the image used for the increase text size link </value>
        [
        Description("The image used for the increase text size link"),
        Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)),
        DefaultValue(""),
        Category("Display Mode Settings")
        ]
		public string IncreaseTextSizeImage
		{
			get { return _increaseTextSizeImage; }
			set { _increaseTextSizeImage = value; }
		}

		/// <value>This property hold the URL of the image used for the decrease text size link </value>
        [
        Description("The image used for the decrease text size link"),
        Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)),
        DefaultValue(""),
        Category("Display Mode Settings")
        ]
		public String DecreaseTextSizeImage
		{
			get { return _decreaseTextSizeImage; }
			set { _decreaseTextSizeImage = value; }
		}

		/// <value>This property hold the URL of the image used for the change to normal colourscheme link </value>
        [
        Description("The image used for the change to normal colourscheme link"),
        Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)),
        DefaultValue(""),
        Category("Display Mode Settings")
        ]
		public string NormalColorImage
		{
			get { return _normalColorImage; }
			set { _normalColorImage = value; }
		}

		/// <value>This property hold the URL of the image used for the change to high-contrast colourscheme link </value>
        [
        Description("The image used for the change to normal colourscheme link"),
        Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(System.Drawing.Design.UITypeEditor)),
        DefaultValue(""),
        Category("Display Mode Settings")
        ]
		public string HighContrastColorImageColorImage
		{
			get { return _highContrastColorImage; }
			set { _highContrastColorImage = value; }
		}

		#endregion

		#region Head Mode

		/// <summary>
		/// Order matters. The query-string choices must be written to the session before
		/// processAdjuster reads it back, so the links reflect this request.
		/// </summary>
		private string mainCSS()
		{
			checkForAdjust_Text();
			checkForAdjust_Color();

			return processAdjuster();

		}

		private string processAdjuster()
		{
			HttpBrowserCapabilities b = HttpContext.Current.Request.Browser;
			// Netscape browsers get no adjustment stylesheets here. Their sheet comes only from
			// getStandardStyleSheet.
			if (b.Type.ToUpper().IndexOf("NETSCAPE") > -1)
			{
				return "";
			}

			// Worked example: with BaseHref "/css/", size 3 and scheme 1, this emits links to
			// /css/textsize/normal.css and /css/colorscheme/normal.css.
			string vstrCSSPath = "<link rel=\"stylesheet\" type=\"text/css\" href=\"*B*";
			vstrCSSPath = vstrCSSPath.Replace("*B*", _BaseHref);
			VELSAVOHelper.textSize penmCurrentTextSize;
			// When the session holds no size, normal (3) is used.
			penmCurrentTextSize = ((VELSAVOHelper.textSize)(VELSAVOHelper.getSessionInt(HttpContext.Current.Session, VELSAVOHelper.sessionValues.textSize, ((int)VELSAVOHelper.textSize.normal))));
			System.Text.StringBuilder vstrCSSLinks = new System.Text.StringBuilder();
			vstrCSSLinks.Append(vstrCSSPath);
			vstrCSSLinks.Append("textsize/");
			vstrCSSLinks.Append(VELSAVOHelper.getTextSizeName(penmCurrentTextSize));
			vstrCSSLinks.Append(".css\">");

			VELSAVOHelper.colorScheme penmCurrentScheme = ((VELSAVOHelper.colorScheme)(VELSAVOHelper.getSessionInt(HttpContext.Current.Session, VELSAVOHelper.sessionValues.cssColor, ((int)VELSAVOHelper.colorScheme.normal))));
			vstrCSSLinks.Append(vstrCSSPath);
			vstrCSSLinks.Append("colorscheme/");
			vstrCSSLinks.Append(VELSAVOHelper.getColorSchemeName(penmCurrentScheme));
			vstrCSSLinks.Append(".css\">");
			return vstrCSSLinks.ToString();
		}

		private void checkForAdjust_Text()
		{
			checkForAdjust(mcstrTEXT_SIZE, VELSAVOHelper.sessionValues.textSize, ((int)(VELSAVOHelper.textSize.normal)));
		}

		private void checkForAdjust_Color()
		{
			checkForAdjust(mcstrCOLOR_SCHEME, VELSAVOHelper.sessionValues.cssColor, ((int)(VELSAVOHelper.colorScheme.normal)));
		}

		/// <summary>
		/// The 999 sentinel tells a missing session value apart from a stored one, so the caller's
		/// default is used only when nothing is stored. A query value that is no number, or names
		/// no text size or colour scheme, leaves the current value.
		/// </summary>
		private void checkForAdjust(string sQueryString, VELSAVOHelper.sessionValues sessionValue, int iDefault)
		{
			string vstrAdjustText = HttpContext.Current.Request.QueryString[sQueryString];
			int viCurrentTextSize = VELSAVOHelper.getSessionInt(HttpContext.Current.Session, sessionValue, 999);
			viCurrentTextSize = viCurrentTextSize == 999 ? iDefault : viCurrentTextSize;
			int viAdjust;
			if (vstrAdjustText != null && int.TryParse(vstrAdjustText, out viAdjust)
				&& Enum.IsDefined(sessionValue == VELSAVOHelper.sessionValues.textSize ? typeof(VELSAVOHelper.textSize) : typeof(VELSAVOHelper.colorScheme), viAdjust))
			{
				//Set Text Size
				viCurrentTextSize = viAdjust;
			}

			try
			{
				// The value is written on every call, even when unchanged, so the session entry
				// always exists after a Head-mode render.
				VELSAVOHelper.setSessionInt(HttpContext.Current.Session, sessionValue, viCurrentTextSize);
			}
			catch (Exception ex)
			{
				//check web.config
				throw new Exception("Check web.config", ex);
			}
		}

		#endregion

		#region Display Mode

		private string mainDisplay()
		{
			string targetResult = "";
			if (!isNetScape())
			{
				targetResult = displayOptions();
			}
			return targetResult;
		}

		private string displayOptions()
		{
			// This only reads the session. The query-string value is stored by checkForAdjust,
			// which runs only in Head mode.
			int iTextSize = VELSAVOHelper.getSessionInt(HttpContext.Current.Session, VELSAVOHelper.sessionValues.textSize, ((int)(VELSAVOHelper.textSize.normal)));

			System.Text.StringBuilder ps_strResult = new System.Text.StringBuilder();
			int iMax = VELSAVOHelper.maxTextSize;
			int iMin = 1;

			_displaySmallestMessage = mcstrDISPLAY_SMALLEST_MESSAGE;

			String strImg = "<img src=\"" + _decreaseTextSizeImage + "\" border=\"0\"/>";
			// By default the decrease link is an inert "#" link titled with the smallest-size
			// message. It is replaced below only when a smaller size exists.
			String lstrAHref = VELSAVOHelper.formatHyperlink("#", "", strImg, "_self", _displaySmallestMessage);

			string vstrCurPath = HttpContext.Current.Request.RawUrl;
			Microsoft.ContentManagement.Publishing.CmsAspContext cmsPubContext = (Microsoft.ContentManagement.Publishing.CmsAspContext)Microsoft.ContentManagement.Publishing.CmsHttpContext.Current;
			Microsoft.ContentManagement.Publishing.Posting curPosting = cmsPubContext.Posting;
			// When a query string is present, the path becomes the posting URL, so new parameters
			// are not appended to the old ones. A "?" at position 0 is not matched, because the
			// test is > 0.
			if (vstrCurPath.IndexOf("?") > 0)
			{
				vstrCurPath = vstrCurPath.Substring(0, vstrCurPath.IndexOf("?"));
				vstrCurPath = curPosting.Url;
			}

			ps_strResult.Append("<noindex><table cellpadding='0' cellspacing='3' border='0'>");
			ps_strResult.Append("<tr><td>");

			if (iTextSize > iMin)
			{
				// Worked example: at size 3 this links to ...?textsize=2. At size 1 the inert link
				// is kept.
				lstrAHref = VELSAVOHelper.formatHyperlink(vstrCurPath + (vstrCurPath.IndexOf("?") > 0 ? "&" : "?") + "textsize=" + (iTextSize - 1), "", strImg, "", mcstrDECREASE_TEXTSIZE_TITLE);
			}

			ps_strResult.Append(lstrAHref);
			ps_strResult.Append("</td><td>");

			_displayLargestMessage = mcstrDISPLAY_LARGEST_MESSAGE;

			string strImg2 = "<img src=\"" + _increaseTextSizeImage + "\" border=\"0\"/>";
			lstrAHref = VELSAVOHelper.formatHyperlink("#", "", strImg2, "_self", _displayLargestMessage);
			// At the maximum size (5) the inert "largest text" link is kept.
			if (iTextSize < iMax)
			{
				lstrAHref = VELSAVOHelper.formatHyperlink(vstrCurPath + (vstrCurPath.IndexOf("?") > 0 ? "&" : "?") + "textsize=" + (iTextSize + 1), "", strImg2, "", mcstrINCREASE_TEXTSIZE_TITLE);
			}
			ps_strResult.Append(lstrAHref);

			ps_strResult.Append("</td><td>");

			ps_strResult.Append("<font class=\"" + _cssCaption + "\">");

			string vstrTextSizeName = VELSAVOHelper.getTextSizeName(iTextSize);

			string vstrTextSize = _textSizeCaption;

			ps_strResult.Append(vstrTextSize);

			ps_strResult.Append(" - ");
			// This capitalises the first letter of the enum name, so "normal" is shown as "Text
			// Size - Normal".
			ps_strResult.Append(vstrTextSizeName.Substring(0, 1).ToUpper());
			ps_strResult.Append(vstrTextSizeName.Substring(1));
			ps_strResult.Append("</font>");

			ps_strResult.Append("</td><td width=\"10\"></td>");
			iMax = VELSAVOHelper.maxColorScheme;
			iMin = 1;
			// One link is rendered per scheme from 1 to maxColorScheme. Any scheme whose name is
			// not "normal" uses the high-contrast image and title.
			for (int i = iMin; i <= iMax; i++)
			{
				string vstrColorSchemeName = VELSAVOHelper.getColorSchemeName(i);
				string strImage = "";
				string strMessage = "";
				if (vstrColorSchemeName == "normal")
				{
					strImage = "<img src=\"" + _normalColorImage + "\" border=\"0\"/>";
					strMessage = mcstrNORMAL_COLOR_TITLE;
				}
				else
				{
					strImage = "<img src=\"" + _highContrastColorImage + "\" border=\"0\"/>";
					strMessage = mcstrHIGHCONTRAST_COLOR_TITLE;
				}
				ps_strResult.Append("<td>");
				lstrAHref = VELSAVOHelper.formatHyperlink(vstrCurPath + (vstrCurPath.IndexOf("?") > 0 ? "&" : "?") + "colorscheme=" + i.ToString(), "", strImage, "_self", strMessage);
				ps_strResult.Append(lstrAHref);
				ps_strResult.Append("</td>");
			}

			ps_strResult.Append("<td><font class=\"" + _cssCaption + "\">" + ColorCaption + "</font></td>");
			ps_strResult.Append("</tr></table></noindex>");

			return ps_strResult.ToString();
		}

		#endregion

		#region Shared methods

		private string getStandardStyleSheet()
		{
			string StyleReference = "";
			// Outside Head mode no standard stylesheet link is produced.
			if (PresentationMode == Mode.Head)
			{
				if (isNetScape())
				{
					// check netscape stylesheet
					if (NetscapeStylesheet.Length > 0)
					{
						StyleReference = _StyleSheet.Replace("*S*", checkBrowser());
					}
					else
					{
						StyleReference = _StyleSheet.Replace("*S*", _standardStylesheet);
					}
				}
				else
				{
					StyleReference = _StyleSheet.Replace("*S*", _standardStylesheet);
				}
			}
			return StyleReference;
		}

		private string checkBrowser()
		{
			//Check for IE based on HttpBrowserCapabilities
			string selectStylesheet = "";
			if (isNetScape())
			{
				// Browser is Netscape
				selectStylesheet = NetscapeStylesheet;
			}
			return selectStylesheet;
		}

		/// <summary>
		/// This matches any browser Type containing "NETSCAPE" in any case, for example
		/// "Netscape7".
		/// </summary>
		private bool isNetScape()
		{
			HttpBrowserCapabilities b = HttpContext.Current.Request.Browser;
			return b.Type.ToUpper().IndexOf("NETSCAPE") > -1;
		}

		#endregion

		/// <summary>Render this control to the output parameter specified.
		/// This mehod is overidden by derived types to customise the output</summary>
		/// <param name="output">Output</param>
		protected override void Render(HtmlTextWriter output)
		{
			string mainOutput = "";
			// Any mode other than Head renders the display links.
			switch (PresentationMode)
			{
				case Mode.Head:
					mainOutput = getStandardStyleSheet();
					mainOutput += mainCSS();
					break;

				default://Mode.Display
					mainOutput = mainDisplay();
					break;
			}


			output.Write(mainOutput);
		}

		#region Licensing

		/// <summary>The control's license.</summary>
        private static PlusPackLicense license = null;

        /// <summary>Clean up any resources being used.</summary>
        public override void Dispose()
        {
            // The license is static, so disposing any instance clears it for all of them, and the
            // next OnInit re-validates.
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
