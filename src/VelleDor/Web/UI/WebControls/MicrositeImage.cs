using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using Microsoft.ContentManagement.Publishing;
using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.Web.UI.WebControls
{
	//Which Resource property to show in Alt text when AlternateText is not explicitly defined
	public enum ResourceProperty
	{
		Name,
		DisplayName,
		DisplayDescription
	}

	[ToolboxData("<{0}:Micrositeimage runat=\"server\"></{0}:Micrositeimage>")]
	[ToolboxBitmap(typeof(MicrositeImage), "MicrositeImageIcon.BMP")]
	[ParseChildren(true)]
	[LicenseProvider(typeof(PlusPackLicenseProvider))]
	public class MicrositeImage:System.Web.UI.WebControls.Image
	{
		#region licensing code
		private static PlusPackLicense license=null;

		//DateTime to store the current day so that the license is validated just once every day
		private static DateTime lastDate;

		protected sealed override void OnInit(EventArgs e)
		{
			// Demand a license.
			ValidateLicense(); 
			base.OnInit(e);
		}

		private void ValidateLicense()
		{
			try
			{
				bool mustValidate=false;
				if(license==null)
					mustValidate=true;
				else if(lastDate!= DateTime.Today)
					mustValidate=true; 
				// The license is fetched again when none is cached yet or when the calendar day
				// has changed since the last fetch.
				if(mustValidate)
				{
					license=(PlusPackLicense)LicenseManager.Validate(typeof(MicrositeImage), this);
					lastDate = DateTime.Today;
				}
				// A check that reaches this switch and does not return falls through to the
				// generic license error below.
				switch(license.Validity)
				{
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid:
						return;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Trial:
						// The warning is raised only on the first validation of a day; later
						// requests that day return without it.
						if(mustValidate)
						{
							// lastDate was just set to today, so this counts whole days until
							// expiry. For example, if the license expires on the 10th and today is
							// the 4th, diff is 6 and days is 7, so the warning is shown.
							TimeSpan diff=license.ExpiryDate.Date.Subtract(lastDate);
							int days=diff.Days+1; //we add a day so that we warn starting in 7.. 6.. , not 6.. 5..
							if(days<=7)
								throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.",days));
						}
						return;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Demo:
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.NotFound: 
						break;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Expired:
						throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
				}
			}
			catch
			{
			}
			throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
		}
		#endregion

		private CmsHttpContext cmsHttpContext;
		private ResourceProperty alternateValue;
		private string resourceName;
		private bool includeChannelInAlt;  //prepend the Channel name to the AlternateText?
		private bool showHelperText;  //show hints in the Alt text while authoring?

		public MicrositeImage()
		{
			this.includeChannelInAlt=false;
			this.resourceName="";
			this.AlternateValue=ResourceProperty.DisplayName;
			this.showHelperText=true;
		}

		[DefaultValue(ResourceProperty.DisplayName),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("Which Resource property to use as the Image's AlternateText.")]
		public ResourceProperty AlternateValue
		{
			get{return this.alternateValue;}
			set{this.alternateValue=value;}
		}

		[DefaultValue(false),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("Should the Image AlternateText be prefixed with the name of the current Channel?")]
		public bool IncludeChannelInAlt
		{
			get{return this.includeChannelInAlt;}
			set{this.includeChannelInAlt=value;}
		}

		[DefaultValue(""),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("The name of the image item to locate in the CMS Resource gallery.")]
		public string ResourceName
		{
			get{return this.resourceName;}
			set{this.resourceName=value;}
		}

		[DefaultValue(true),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("Whether the image's AlternateText should include explanatory text in CMS Site Edit mode.")]
		public bool ShowHelperText
		{
			get{return this.showHelperText;}
			set{this.showHelperText=value;}
		}

		/// <summary>
		/// Locate the target resource gallery and target the current resource gallery item.
		/// If a matching item is found, update the image URL and, if desired, the alt text.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.cmsHttpContext=CmsHttpContext.Current;
			// Walks from the current channel up through its parents and stops before the root
			// channel, so the root's own gallery is never searched. The nearest gallery holding
			// the named item wins.
			for(Channel curChannel=this.cmsHttpContext.Channel; !curChannel.Equals(this.cmsHttpContext.RootChannel); curChannel=curChannel.Parent)
			{
				// The gallery path mirrors the channel path under /Resources. For example, channel
				// /Site/News maps to gallery /Resources/Site/News.
				ResourceGallery curGallery=(ResourceGallery)this.cmsHttpContext.Searches.GetByPath("/Resources"+curChannel.Path);
				//Does the current resource gallery contain the specified resource name?
				if(curGallery!=null && curGallery.Resources[this.ResourceName]!=null)
				{
					string altText="";
					Resource targetResource=curGallery.Resources[this.ResourceName];
			
					//Update the image URL
					this.ImageUrl=targetResource.Url;

					//Show helper text only in authoring modes
					if(this.showHelperText && (this.cmsHttpContext.Mode.Equals(PublishingMode.Update) || this.cmsHttpContext.Mode.Equals(PublishingMode.Unpublished)))
					{
						// The first placeholder is the current channel's name, and the gallery
						// named in the hint is the current channel's gallery under /Resources.
						// This holds even when the image actually came from a parent gallery.
						altText=string.Format("{0}\\{1}: In order to change this image, ensure that a resource named '{1}' exists in the resource gallery '{2}' or in a parent gallery.",
							CmsHttpContext.Current.Channel.Name,
							this.ResourceName,
							"/Resources"+this.cmsHttpContext.Channel.Path);
					}
					else
					{
						//Update the alt text
						switch(this.AlternateValue)
						{
							case ResourceProperty.DisplayDescription:
								altText=targetResource.Description;
								break;				
							case ResourceProperty.DisplayName:
								altText=targetResource.DisplayName;
								break;
							default:
								altText=targetResource.Name;
								break;
						}
						if(this.includeChannelInAlt)
							altText=string.Format("{0}: {1}", curGallery.Name, altText);
					}
					this.AlternateText=altText;
					// Stopping at the first match lets a child section's item override any item of
					// the same name in a parent gallery.
					break; //exit the for loop
				}
			}
			// If no gallery holds the item, ImageUrl and AlternateText keep whatever values were
			// set on the control.
			base.CreateChildControls();
		}

	}


	[ToolboxData("<{0}:MicrositeStylesheet runat=\"server\"></{0}:MicrositeStylesheet>")]
	[ToolboxBitmap(typeof(MicrositeStylesheet), "MicrositeStylesheetIcon.BMP")]
	[ParseChildren(true)]
	[LicenseProvider(typeof(PlusPackLicenseProvider))]
	public class MicrositeStylesheet : Control
	{
		#region licensing code
		private static PlusPackLicense license=null;

		//DateTime to store the current day so that the license is validated just once every day
		private static DateTime lastDate;

		protected sealed override void OnInit(EventArgs e)
		{
			// Demand a license.
			ValidateLicense(); 
			base.OnInit(e);
		}

		private void ValidateLicense()
		{
			try
			{
				bool mustValidate=false;
				if(license==null)
					mustValidate=true;
				else if(lastDate!= DateTime.Today)
					mustValidate=true; 
				if(mustValidate)
				{
					license=(PlusPackLicense)LicenseManager.Validate(typeof(MicrositeStylesheet), this);
					lastDate = DateTime.Today;
				}
				switch(license.Validity)
				{
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid:
						return;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Trial:
						// The warning is raised only on the first validation of a day; later
						// requests that day return without it.
						if(mustValidate)
						{
							// For example, if the license expires on the 10th and today is the
							// 4th, days is 7, so the warning is shown.
							TimeSpan diff=license.ExpiryDate.Date.Subtract(lastDate);
							int days=diff.Days+1; //we add a day so that we warn starting in 7.. 6.. , not 6.. 5..
							if(days<=7)
								throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.",days));
						}
						return;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Demo:
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.NotFound: 
						break;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Expired:
						throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
				}
			}
			catch
			{
			}
			throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
		}
		#endregion

		private string resourceName;
		private string defaultUrl;
		private bool xHtmlCompliant;
		protected string url;

		public MicrositeStylesheet()
		{
			this.resourceName="";
			this.defaultUrl="";
			this.url="";
			this.xHtmlCompliant=false;
		}
		[DefaultValue(""),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("The URL of the stylesheet to use when a valid item is not found in the Resource gallery"),
		Editor(typeof(System.Web.UI.Design.UrlEditor),typeof(UITypeEditor))]
		public string DefaultUrl
		{
			get{return this.defaultUrl;}
			set{this.defaultUrl=value;}
		}

		[DefaultValue(""),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("The name of the stylesheet item to locate in the CMS Resource gallery.")]
		public string ResourceName
		{
			get{return this.resourceName;}
			set{this.resourceName=value;}
		}

		[DefaultValue(false),
		Category("MSIB Plus Pack - Microsite"),
		Bindable(true),
		Description("Should the HTML be XHTML compliant?")]
		public bool XHtmlCompliant
		{
			get{return this.xHtmlCompliant;}
			set{this.xHtmlCompliant=value;}
		}

		/// <summary>
		/// Locate the target resource gallery and target the current resource gallery item.
		/// If a matching item is found, store its URL for rendering.
		/// </summary>
		protected override void CreateChildControls()
		{
			CmsHttpContext cmsHttpContext=CmsHttpContext.Current;
			// Clearing url first means Render falls back to DefaultUrl whenever no gallery holds
			// the item.
			this.url="";
			// The loop stops at the first gallery holding the item, or just before the root
			// channel. The root's gallery is never searched.
			for(Channel curChannel=cmsHttpContext.Channel; ((this.url.Length==0) && !(curChannel.Equals(cmsHttpContext.RootChannel))); curChannel=curChannel.Parent)
			{
				// The gallery path mirrors the channel path under /Resources.
				ResourceGallery curGallery=(ResourceGallery)cmsHttpContext.Searches.GetByPath("/Resources"+curChannel.Path);
				//Does the current resource gallery contain the specified resource name?
				if(curGallery!=null && curGallery.Resources[this.resourceName]!=null)
				{
					this.url=curGallery.Resources[this.resourceName].Url;
					break;
				}
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			//Render a link to the stylesheet if found or a default URL is set
			if(this.url.Length>0 || this.defaultUrl.Length>0)
			{
				writer.WriteBeginTag("LINK");
				writer.WriteAttribute("rel","stylesheet");
				writer.WriteAttribute("type","text/css");
				// A gallery item always takes precedence over DefaultUrl.
				if(this.url.Length>0)
					writer.WriteAttribute("href",this.url);
				else
					writer.WriteAttribute("href",this.defaultUrl);
				// Writing " /" closes the tag as a self-closing element, which XHTML requires for
				// an empty element like link.
				if(this.xHtmlCompliant)
					writer.Write(" /");
				writer.Write(">");
			}
		}
	}
}
