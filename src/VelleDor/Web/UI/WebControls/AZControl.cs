/*
 * Renders an A to Z listing by gathering service-area and post data as XML and adding each entry's
 * published CMS URL. It then either transforms the combined document with an XSLT stylesheet or
 * shows the raw XML as readable markup. Render calls LoadPresentation, which calls the two
 * Add...Urls methods and then, depending on PresentationMode, the transform or displayAsHTML.
 * OnInit first validates a Plus Pack license, using static license and date fields that every
 * instance shares, that are refreshed once per day and that Dispose clears. AZDesigner supplies
 * the design-time preview.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Xml;
using System.IO;
using System.Xml.Xsl;
using System.Text;
using braveno.ComponentModel.LicenseProvider;
using VelleDor.Utilities;
using VelleDor.Utils;
using System.Drawing.Design;
using Microsoft.ContentManagement.Publishing;


namespace VelleDor.Web.UI.WebControls
{
    /// <summary>
    /// A-Z print listing
    /// </summary>
    [
    DefaultProperty("PresentationMode"),
    ToolboxData("<{0}:AZControl runat=server></{0}:AZControl>"),
    Designer(typeof(AZDesigner)),
    LicenseProvider(typeof(braveno.ComponentModel.LicenseProvider.PlusPackLicenseProvider))
    ]

    public class AZControl : WebControl
    {
        /// <summary>
        /// XPath paths evaluated from the document node, so each fragment needs a root element
        /// named data whose ServiceArea or Post children get annotated.
        /// </summary>
        private const string mcstrXMLSELECT_SERVICEAREA = "data/ServiceArea";
        private const string mcstrXMLSELECT_POSTING = "data/Post";

        /// <summary>
        /// Attributes read as the GUID, without braces, by which each ServiceArea or Post element
        /// is looked up in the CMS.
        /// </summary>
        private const string mcstrXML_SERVICE_GUID_ATTRIBUTE = "rootUrl";
        private const string mcstrXML_POSTING_GUID_ATTRIBUTE = "postGuid";

        /// <summary>
        /// Added only to elements whose GUID resolves, carrying the published URL.
        /// </summary>
        private const string mcstrXML_CMSURL_ATTRIBUTE = "cmsUrl";


        private static PlusPackLicense license = null;
        private static DateTime lastDate;

        /// <summary>
        /// Returns normally only for a Full license, or for a Partial one that has more than seven
        /// days left or was already checked today; every other path ends in an exception that
        /// aborts OnInit.
        /// </summary>
        private void ValidateLicense()
        {

            try
            {
                bool reValidateToday = false;

                if (license == null)
                {
                    reValidateToday = true;

                }
                else if (lastDate != System.DateTime.Today)
                {
                    reValidateToday = true;
                }


                if (reValidateToday)
                {
                    license = (braveno.ComponentModel.LicenseProvider.PlusPackLicense)System.ComponentModel.LicenseManager.Validate(typeof(AZControl), this);
                    lastDate = System.DateTime.Today;
                }


                switch (license.Validity)
                {
                    case MSIBLicenseValidator.LicenseState.Full:
                        return;

                    case MSIBLicenseValidator.LicenseState.Partial:
                        if (!reValidateToday)
                        {
                            // only show if first time - not the nagging
                            return;
                        }

                        DateTime d = license.ExpiryDate;
                        d = d.Date;
                        TimeSpan ts = d.Subtract(lastDate);
                        // Counts today as a remaining day: an expiry on the 10th checked on the
                        // 5th gives 5 + 1 = 6, which raises the warning.
                        int dayLeft = ts.Days + 1;

                        if (dayLeft <= 7)
                        {
                            throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", dayLeft));
                        }
                        return;

                    case MSIBLicenseValidator.LicenseState.Expired:
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");

                    default:
                        throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
                }
            }
            catch
            {
                // Invalid or None license
            }

            // Reached only when the try did not return: any exception raised inside it, including
            // the warning and expiry messages above, is discarded by the empty catch, so the
            // caller receives this message instead.
            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");

        }

        /// <summary>
        /// The license check runs before base.OnInit, so a failed check stops initialisation.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ValidateLicense();
            base.OnInit((System.EventArgs)e);
        }


        /// <summary>
        /// Clearing the static license affects every instance and forces revalidation at the next
        /// OnInit, even on the same day.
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
        /// Production renders the transform and hides errors, Debug renders the transform but
        /// appends error text, and OutputXML shows the generated XML as escaped, bolded markup
        /// instead of transforming it.
        /// </summary>
        public enum Mode
        {
            Production,
            Debug,
            OutputXML
        }

        [DefaultValue(Mode.Production),
        Category("A to Z"),
        Browsable(true),
        Description("Development mode")
        ]
        public Mode PresentationMode
        {
            get
            {
                return _productionMode;
            }
            set
            {
                _productionMode = value;
            }
        }
        /// <summary>
        /// When unset, the field holds Production, the enum's first member, which matches the
        /// DefaultValue attribute.
        /// </summary>
        private Mode _productionMode;

        /// <summary>
        /// Presentation XSLT editor
        /// </summary>
        [Editor(typeof(System.Web.UI.Design.XslUrlEditor),
     typeof(System.Drawing.Design.UITypeEditor)),
    Description("Location of presentation XSLT stylesheet"),
    Category("A to Z"),
    Browsable(true)
    ]
        public string XsltStylesheet
        {
            get { return m_stylesheet; }
            set { m_stylesheet = value; }
        }
        /// <summary>
        /// Application-relative path mapped with Request.MapPath; null selects the stylesheet
        /// embedded in the assembly.
        /// </summary>
        private string m_stylesheet;


        /// <summary>
        /// Load &amp; Transform posts 
        /// </summary>
        private string LoadPresentation()
        {
            // Builds an az_list element holding the annotated service-area fragment followed by
            // the post fragment, then returns the transformed HTML or the XML view; on any failure
            // it returns an empty string in Production and the error text in the other modes.
            Stream s = null;
            string _strhtml = "";

            try
            {

                // convert data to xml
                BeltaLin d = new BeltaLin();

                MemoryStream ms = new MemoryStream();
                System.Xml.XmlTextWriter objWriter;

                objWriter = new System.Xml.XmlTextWriter(ms, System.Text.Encoding.UTF8);
                objWriter.WriteStartDocument();
                objWriter.WriteStartElement("az_list");

                // add service categories
                string strServiceXml = d.GetServiceAreas();
                strServiceXml = AddServiceUrls(strServiceXml);
                // WriteRaw inserts the fragment without escaping, so it must already be
                // well-formed XML.
                objWriter.WriteRaw(strServiceXml);

                // add post categories
                string strPostXml = d.GetPosts();
                strPostXml = AddPostingUrls(strPostXml);
                objWriter.WriteRaw(strPostXml);


                objWriter.WriteEndElement();
                objWriter.WriteEndDocument();
                objWriter.Flush();

                // Rewinds before reading; the StreamReader detects and skips the UTF-8 byte-order
                // mark that Encoding.UTF8 writes.
                ms.Position = 0;
                StreamReader sr = new StreamReader(ms);

                string xmlAZ = sr.ReadToEnd();
                ms.Close();



                // show presentation
                if ( PresentationMode == Mode.OutputXML)
                {
                    _strhtml = displayAsHTML(xmlAZ);
                }
                else
                {
                    // load presentation
                    if ( m_stylesheet == null )
                    {
                        s = ReflectionUtil.GetFile("VelleDor.Web.UI.WebControls.AZDefault.xslt");
                    }
                    else
                    {
                        string strAbsFile = HttpContext.Current.Request.MapPath(m_stylesheet);
                        s = new FileStream(strAbsFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    XmlTextReader reader = new XmlTextReader(s);
                    // A null resolver keeps the stylesheet reader from fetching external entities
                    // or DTDs.
                    reader.XmlResolver = null;

                    // transform xml data
                    string strXmlTrans = "";
                    strXmlTrans = XmlUtil.transformXML(xmlAZ, reader);
                    s.Close();
                    _strhtml =  strXmlTrans;
                }

            }
            catch ( System.Exception exc)
            {
                // In Production an error produces no output, so a failure renders an empty
                // control.
                if ( PresentationMode != Mode.Production )
                {
                    _strhtml += LogDebugMsg("Error: ", exc);
                }
            }
            finally
            {
                // Also closes the stylesheet stream on failure paths, for example when the
                // transform throws after the file was opened.
                if ( s != null )
                {
                    s.Close();
                }
            }


            return _strhtml;

        }


        /// <summary>
        /// Formats an error as name, colon, message and a line break; the caller passes "Error: ",
        /// which gives "Error: : message&lt;br&gt;".
        /// </summary>
        private string LogDebugMsg(string nameFunction, System.Exception except )
        {
            string strHTML=nameFunction + ": " + except.Message + "<br>";

            return strHTML;

        }


        /// <summary>
        /// Looks up each data/ServiceArea element's rootUrl GUID, wrapped in braces so that abc
        /// becomes {abc}, through the current CMS context. It then adds a cmsUrl attribute holding
        /// the published URL of the Posting or Channel found.
        /// </summary>
        private string AddServiceUrls(string serviceXml)
        {
            string strResult = "";

            CmsContext ctx = CmsHttpContext.Current;
            Searches s = ctx.Searches;


            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(serviceXml);
            XmlNodeList xNodeList = xmlDoc.SelectNodes(mcstrXMLSELECT_SERVICEAREA);


            foreach (XmlNode xNode in xNodeList)
            {
                // An element without rootUrl throws here, which ends the whole build in
                // LoadPresentation's catch.
                string cmsGuid = xNode.Attributes[mcstrXML_SERVICE_GUID_ATTRIBUTE].InnerText;
                cmsGuid = "{" + cmsGuid + "}";
                string cmsUrl = "";

                HierarchyItem hi = s.GetByGuid(cmsGuid);

                // Unresolved GUIDs get no cmsUrl attribute, while items that are neither Posting
                // nor Channel get an empty one.
                if (hi != null)
                {

                    if (hi is Posting)
                    {
                        Posting p = (Posting)hi;
                        cmsUrl = p.UrlModePublished;
                    }

                    if (hi is Channel)
                    {
                        Channel c = (Channel)hi;
                        cmsUrl = c.UrlModePublished;
                    }

                    // create a new attribute for storing cmsUrl
                    XmlAttribute xACmsUrl = xmlDoc.CreateAttribute("", mcstrXML_CMSURL_ATTRIBUTE, "");
                    xACmsUrl.InnerText = cmsUrl;
                    xNode.Attributes.Append(xACmsUrl);

                }

            }

            // InnerXml turns the modified document back into a string for WriteRaw.
            strResult = xmlDoc.InnerXml;

            return strResult;
        }


        /// <summary>
        /// Same annotation as AddServiceUrls, but for data/Post elements keyed by postGuid.
        /// </summary>
        private string AddPostingUrls(string postXml)
        {
            string strResult = "";

            CmsContext ctx = CmsHttpContext.Current;
            Searches s = ctx.Searches;


            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(postXml);
            XmlNodeList xNodeList = xmlDoc.SelectNodes(mcstrXMLSELECT_POSTING);


            foreach (XmlNode xNode in xNodeList)
            {
                // A missing postGuid attribute throws here and aborts the whole listing.
                string cmsGuid = xNode.Attributes[mcstrXML_POSTING_GUID_ATTRIBUTE].InnerText;
                cmsGuid = "{" + cmsGuid + "}";
                string cmsUrl = "";

                HierarchyItem hi = s.GetByGuid(cmsGuid);

                if (hi != null)
                {

                    if (hi is Posting)
                    {
                        Posting p = (Posting)hi;
                        cmsUrl = p.UrlModePublished;
                    }

                    if (hi is Channel)
                    {
                        Channel c = (Channel)hi;
                        cmsUrl = c.UrlModePublished;
                    }

                    // create a new attribute for storing cmsUrl
                    XmlAttribute xACmsUrl = xmlDoc.CreateAttribute("", mcstrXML_CMSURL_ATTRIBUTE, "");
                    xACmsUrl.InnerText = cmsUrl;
                    xNode.Attributes.Append(xACmsUrl);

                }

            }

            strResult = xmlDoc.InnerXml;

            return strResult;
        }

        /// <summary>
        /// Escapes markup for viewing and bolds each tag, so "&lt;a&gt;&lt;b/&gt;" becomes
        /// "&lt;b&gt;&amp;lt;a&amp;gt;&lt;/b&gt;&lt;br&gt;&lt;b&gt;&amp;lt;b/&amp;gt;&lt;/b&gt;"; a
        /// line break appears only where one tag directly follows another.
        /// </summary>
        private string displayAsHTML(string strDisplay)
        {
            string strHTML = strDisplay;

            // convert to HTML

            strHTML = strHTML.Replace("><", "&gt;*BE**BR**B*&lt;");

            strHTML = strHTML.Replace("<", "*B*&lt;");
            strHTML = strHTML.Replace(">", "&gt;*BE*");

            // Markers become real tags only after every angle bracket from the XML has been
            // escaped.
            strHTML = strHTML.Replace("*BR*", "<br>");
            strHTML = strHTML.Replace("*BE*", "</b>");
            strHTML = strHTML.Replace("*B*", "<b>");


            return strHTML;
        }


        /// <summary>
        /// Render method to show the list
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            // site posts after transformation
            string htmlPost = LoadPresentation();

            // write output
            output.Write(htmlPost);

        }
    }


    /// <summary>
    /// Design-time view for AZControl that shows its ID, PresentationMode and XsltStylesheet in a
    /// bordered table.
    /// </summary>
    internal class AZDesigner : System.Web.UI.Design.ControlDesigner
    {
        public AZControl _azDirectory;

        public AZDesigner() : base() { }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            _azDirectory = (AZControl)component;
        }

        protected override string GetEmptyDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml("AZDirectory");
        }

        public override String GetDesignTimeHtml()
        {
            AZControl ctrl = (AZControl)base.Component;

            System.Text.StringBuilder br = new System.Text.StringBuilder();
            br.Append("<table border='0' cellpadding='0' cellspacing='2' bgcolor=\"#AAAAFF\"><tr><td>");
            br.Append("<table border='0' cellpadding='2' cellspacing='1'>");
            br.Append("<tr>");
            br.Append("<td colspan='2'>");  // header

            br.Append("<b><small>");

            br.Append(ctrl.ID);
            br.Append("</small></b>");
            br.Append("</td>");
            br.Append("</tr>");  // header

            br.Append("<tr>");

            //show the properties 
            br.Append("<td><small>PresentationMode</small></td><td bgcolor='#FFFFFF'><small>");
            // Appending the enum writes its name, such as Production.
            br.Append(ctrl.PresentationMode);
            br.Append("<br></small></td></tr>");

            br.Append("<tr><td><small>XsltStylesheet</small></td><td bgcolor='#FFFFFF'><small>");
            br.Append(ctrl.XsltStylesheet);
            br.Append("<br></small></td></tr>");

            br.Append("<tr><td colspan='2' bgcolor='#FFFFFF'><small>");
            br.Append("MSIB A to Z");
            br.Append("</small></td></tr>");
            br.Append("<tr><td>");
            br.Append("</td></tr>");
            br.Append("</table></td></tr></table>");

            return br.ToString();
        }


    }



}
