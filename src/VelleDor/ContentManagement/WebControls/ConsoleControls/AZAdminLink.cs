/*
 * Renders a link to an admin site, opening in a new window, for users whom the CMS context reports
 * as able to approve. It refuses to initialise without a usable Plus Pack license. License
 * checking runs in OnInit before base initialisation. The validated license and the day it was
 * checked live in static fields shared by every instance, so validation runs at most once per
 * calendar day until Dispose clears it. OnLoad builds the anchor from AdminUrl and adds it as a
 * child only when Available and Visible are both true, and AZDesigner supplies the design-time
 * preview table.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI.Design;
using System.Configuration.Assemblies;
using System.Resources;
using System.Security.Cryptography;
using System.EnterpriseServices;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security.Principal;
using System.Drawing.Design;

//CMS
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;
using braveno.ComponentModel.LicenseProvider;
using VelleDor.Utilities;


namespace VelleDor.ContentManagement.WebControls.ConsoleControls
{
	[ToolboxData("<{0}:AZAdminLink runat=server></{0}:AZAdminLink>"),
    LicenseProvider(typeof(PlusPackLicenseProvider)),
	Designer(typeof(AZDesigner)),
	DefaultProperty("AdminUrl")]
	public class AZAdminLink : BaseWebAuthor
	{

		/// <summary>
		/// Shared by all instances of this control in the process; while it is null, the next
		/// ValidateLicense call runs LicenseManager.Validate.
		/// </summary>
		private static PlusPackLicense license = null;
        /// <summary>
        /// Day of the last Validate call, compared with DateTime.Today so that the first check on a
        /// new day revalidates.
        /// </summary>
        private static DateTime lastDate;

        System.Web.UI.WebControls.Literal ltrLink;

        /// <summary>
        /// Throws, which aborts OnInit, when the license is invalid, missing or expired, or is a
        /// trial in its last seven days on the first check of the day; otherwise it returns
        /// quietly, including for states matched by the default case.
        /// </summary>
        private void ValidateLicense()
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
                license = (braveno.ComponentModel.LicenseProvider.PlusPackLicense)System.ComponentModel.LicenseManager.Validate(typeof(AZAdminLink), this);
                lastDate = System.DateTime.Today;
            }

            switch (license.Validity)
            {
                case MSIBLicenseValidator.LicenseState.Full:
                    break;

                case MSIBLicenseValidator.LicenseState.Partial:
                    if (!reValidateToday)
                    {
                        // only show if first time - not the nagging
                        break;
                    }

                    // Days left counts today: an expiry on the 10th checked on the 5th gives a
                    // difference of 5, plus one, so 6, and the warning is thrown; later checks
                    // that day skip this because reValidateToday is false.
                    DateTime d = license.ExpiryDate;
                    d = d.Date;
                    TimeSpan ts = d.Subtract(lastDate);
                    int dayLeft = ts.Days + 1;

                    if (dayLeft <= 7)
                    {
                        throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", dayLeft));
                    }
                    break;

                case MSIBLicenseValidator.LicenseState.Invalid:
                case MSIBLicenseValidator.LicenseState.None:
                    throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");

                case MSIBLicenseValidator.LicenseState.Expired:
                    throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using the AZAdminLink component please purchase the relevant license(s).");

                default:
                    break;
            }


        }


        /// <summary>
        /// The license check runs before base.OnInit, so a failing check throws before the base
        /// class initialises.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ValidateLicense();
            base.OnInit((System.EventArgs)e);
        }





        /// <summary>
        /// Clearing the static license affects every instance, so the next control initialised
        /// anywhere revalidates even on the same day.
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
        /// Specifies whether the Web author control is available for rendering.
        /// </summary>
        public override bool Available
        {

            get
            {
                try
                {
                    // A CmsAccessDeniedException from the context is treated as not allowed to
                    // approve, so the control reports itself unavailable instead of failing the
                    // page.
                    return CmsHttpContext.Current.UserCanApprove;
                }
                catch ( CmsAccessDeniedException )
                {
                    return false;
                }
            }
        }

        public override bool Visible
        {

            get
            {
                try
                {
                    // Same approval test as Available, so the two checks in OnLoad always agree.
                    return CmsHttpContext.Current.UserCanApprove;
                }
                catch ( CmsAccessDeniedException )
                {
                    return false;
                }
            }
        }


        private string _adminUrl;
        /// <summary>
        /// URL to the admin site
        /// </summary>
        public string AdminUrl
        {
            get { return _adminUrl; }
            set { _adminUrl = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // raises the Load event for its subscribers
            base.OnLoad(e);

            string strHTML = "";
            // Any exception while building the link is swallowed, so the page renders without the
            // link.
            try
            {
                // With no AdminUrl set nothing is created or added, and the control has no
                // children.
                if ( _adminUrl != null )
                {
                    // create control
                    ltrLink = new Literal();

                    // set text
                    strHTML = "<a href=\"" + _adminUrl + "\" target=\"_blank\">A to Z Admin Site</a>";
                    ltrLink.Text = strHTML;

                    // is control visible
                    if ( Available &&
                        this.Visible )
                    {
                        // add to control
                        this.Controls.Add(ltrLink);
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }
	}



	/// <summary>
	/// Design-time view for AZAdminLink: Initialize keeps a typed reference to the component, and
	/// GetDesignTimeHtml draws a bordered table with the control ID, the current AdminUrl and a
	/// caption.
	/// </summary>
	internal class AZDesigner : ControlDesigner
	{
		// designer declarations

		public AZAdminLink _azAdminLink;

		public AZDesigner () : base () {}

		public override void Initialize ( IComponent component )
		{
			base.Initialize(component);
			_azAdminLink = (AZAdminLink)component;
		}

		protected override string GetEmptyDesignTimeHtml()
		{
			// Placeholder the designer shows when there is no design-time HTML to display.
			return CreatePlaceHolderDesignTimeHtml("AZAdminLink");
		}

		public override String GetDesignTimeHtml()
		{
			AZAdminLink ctrl = (AZAdminLink)base.Component;

			StringBuilder br = new StringBuilder();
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
			br.Append("<tr><td><small>AdminUrl</small></td><td bgcolor='#FFFFFF'><small>");
			// A null AdminUrl appends nothing, which leaves the value cell empty.
			br.Append(ctrl.AdminUrl);
			br.Append("<br></small></td></tr>");

			br.Append("<tr><td colspan='2' bgcolor='#FFFFFF'><small>");
		    br.Append("MSIB A to Z Admin Link");
			br.Append("</small></td></tr>");
			br.Append("<tr><td>");					
			br.Append("</td></tr>");
			br.Append("</table></td></tr></table>");

			return br.ToString();
		}
	}

}
