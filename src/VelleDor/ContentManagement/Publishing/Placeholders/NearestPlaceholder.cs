/*
 * Provides an abstract CMS placeholder control for a nearest-place search. It stores its
 * parameters as XML in an XmlPlaceholder and hands the search and map work to a
 * NearestMapPointProvider it creates. A license check runs in OnInit before anything else. In
 * authoring and presentation modes the child-control step attaches the control's ViewState to the
 * provider and checks service connectivity. The content-loading step calls EnsureChildControls to
 * keep that order, then copies the five stored parameters into the provider, and saving copies
 * them back into XML.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Web.UI;
using System.Xml.Serialization;

using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using Microsoft.ContentManagement.Publishing;

using braveno.ComponentModel.LicenseProvider;

using VelleDor.Xml.Serialization;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	// ======================================================================
	// Nearest Placeholder
	// ======================================================================

	[
	ToolboxData("<{0}:NearestPlaceholder runat=\"server\"></{0}:NearestPlaceholder>"),
	ToolboxBitmap(typeof(NearestPlaceholder),"NearestPlaceholderIcon.bmp"),
	LicenseProvider(typeof(PlusPackLicenseProvider)), // NET 1.1 licensing
	ParseChildren(true),  // evaluate and convert child tags to properties and methods
	SupportedPlaceholderDefinitionType(typeof(XmlPlaceholderDefinition))
	] 
	public abstract class NearestPlaceholder : BasePlaceholderControl
	{


        // Validate the license
        protected sealed override void OnInit(EventArgs e)
        {
            // Runs before base initialisation, so an invalid license stops the control before any
            // base setup.
            ValidateLicense();

            base.OnInit(e);

        } // end of method: OnInit

        /// <summary>
        /// Static, so the validated license and its date are shared by every instance in the
        /// process and the license is revalidated at most once per day.
        /// </summary>
        private static PlusPackLicense license = null;
        private static DateTime lastDate;

        // Validated the License
        private void ValidateLicense()
        {
            try
            {
                // Revalidate license every day
                bool validate = false;
                // Revalidates on first use and whenever the date has changed since the last
                // validation.
                if (license == null) validate = true;
                else if (lastDate != System.DateTime.Today) validate = true;
                if (validate)
                {
                    license = (PlusPackLicense)System.ComponentModel.LicenseManager.Validate(typeof(NearestPlaceholder), this);
                    lastDate = System.DateTime.Today;
                }

                // A state other than the three handled falls out of the switch to the final
                // exception.
                switch (license.Validity)
                {
                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.IsValid:
                        return;

                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.IsTrialValid:

                        // The expiry warning is considered only on the call that revalidated, the
                        // first one of each day.
                        if (validate == true)
                        {
                            // Show warning messages 7 days before expiry
                            TimeSpan remainingPeriod = license.ExpiryDate.Date.Subtract(lastDate);
                            // Whole days from today to the expiry date, plus one so the expiry day
                            // counts. For example, an expiry two days ahead gives 3.
                            int expiryDays = remainingPeriod.Days + 1;
                            if (expiryDays <= 7)
                                throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", expiryDays));
                        }
                        return;

                    case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.InValidTrialExpired:
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
                }

            }
            catch
            {
            } // End of Try

            // Reached whenever the try block did not return, including when it threw. The catch
            // discards every exception raised above, the warning and expiry ones included, so this
            // is the only exception a caller sees.
            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");

        } // end of method: ValidateLicense



		
		// Constructor
		public NearestPlaceholder()
		{
			// instantiate the processing provider for the user control
			this.mapProvider = new NearestMapPointProvider();
		}


		#region private variables
		
		/// <summary>
		/// Created in the constructor as a NearestMapPointProvider; the MapPointProvider property
		/// casts it back to that type.
		/// </summary>
		private INearestMapProvider mapProvider;

		#endregion

		
		#region public properties
		
		[Category("MSIB Plus Pack - NearestPlaceholder")]
		[Bindable(true)]
        [Description("")]
		[DefaultValue("")]
        public NearestMapPointProvider MapPointProvider  
		{
			get
			{
				// The cast holds because the constructor assigns a NearestMapPointProvider and
				// nothing shown reassigns the field.
				return (NearestMapPointProvider) this.mapProvider;
			}
		}

		#endregion

		
		#region private properties

		private XmlPlaceholder BoundXmlPlaceholder
		{
			get
			{
				// The cast relies on the class attribute that limits this control to XML
				// placeholder definitions.
				return (XmlPlaceholder) base.BoundPlaceholder;
			}
		}

		#endregion

		
		#region PlaceholderControl implementation


        protected sealed override void OnPopulatingDefaultContent(Microsoft.ContentManagement.WebControls.PlaceholderControlCancelEventArgs e)
        {
            // A serializer built with no input supplies the default XML for new content.
            NearestXMLSerializer nearestXML = new NearestXMLSerializer();
            this.BoundXmlPlaceholder.XmlAsString = nearestXML.XML;
        }


        // create child controls for CMS authoring mode 

		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
            // View state is attached first, so later property sets from placeholder content are
            // stored in it. ValidateConnectivity then throws if either data source cannot be
            // reached or lacks its capability.
            MapPointProvider.LoadViewState(ViewState);
			MapPointProvider.ValidateConnectivity();
		}


		// retrieves information for the CMS authoring mode interface from the CMS content repository
		// - populate user control object properties

		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			// Forces CreateAuthoringChildControls to run first, so the provider has its StateBag
			// before the setters below.
			this.EnsureChildControls();
		
			try
			{

				// deserialized XML shema definition
				NearestXMLSerializer nearestXML = new NearestXMLSerializer(this.BoundXmlPlaceholder.XmlAsString);

                try
                {
                    // Values from the stored XML replace those restored from view state. If one
                    // assignment throws, it and the ones after it are skipped.
                    this.MapPointProvider.EntityTypeValue = nearestXML.EntityTypeValue;
                    this.MapPointProvider.Keywords = nearestXML.Keywords;
                    this.MapPointProvider.MapPointDataSource = nearestXML.MapPointDataSource;
                    this.MapPointProvider.PointsOfInterestDataSource = nearestXML.PointsOfInterestDataSource;
                    this.MapPointProvider.Range = nearestXML.Range;
                }
                catch
                {
                }

			}
			catch
			{
			}

		}


		// called to save the currently viewed user controls object properties to the underlying placeholder
		// during CMS edit 

		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			
			// create a serializer definition
			NearestXMLSerializer nearestXML = new NearestXMLSerializer();

			// pass parameter values
            nearestXML.EntityTypeValue = this.MapPointProvider.EntityTypeValue;
            nearestXML.Keywords = this.MapPointProvider.Keywords;
            nearestXML.MapPointDataSource = this.MapPointProvider.MapPointDataSource;
            nearestXML.PointsOfInterestDataSource = this.MapPointProvider.PointsOfInterestDataSource;
            nearestXML.Range = this.MapPointProvider.Range;

            // Writes the five provider values, including any changed during this request, as the
            // placeholder's XML.
            this.BoundXmlPlaceholder.XmlAsString = nearestXML.XML;
		}

		
		// create child controls for CMS presentation mode 

		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{
            // Same order as in authoring mode: attach view state, then check connectivity.
            MapPointProvider.LoadViewState(ViewState);
            MapPointProvider.ValidateConnectivity();
		}


		// retrieves information needed to render the placeholder from the repository into placeholder controls 
		// and populates private member variables

		protected override void LoadPlaceholderContentForPresentation (PlaceholderControlEventArgs e)
		{

            // Unlike the authoring path, an exception while building the serializer from the
            // stored XML is not caught here; only failures while copying the values are ignored.
            this.EnsureChildControls();

            // deserialized XML shema definition
            NearestXMLSerializer nearestXML = new NearestXMLSerializer(this.BoundXmlPlaceholder.XmlAsString);

            try
            {
                this.MapPointProvider.EntityTypeValue = nearestXML.EntityTypeValue;
                this.MapPointProvider.Keywords = nearestXML.Keywords;
                this.MapPointProvider.MapPointDataSource = nearestXML.MapPointDataSource;
                this.MapPointProvider.PointsOfInterestDataSource = nearestXML.PointsOfInterestDataSource;
                this.MapPointProvider.Range = nearestXML.Range;
            }
            catch
            {
            }

		}


		#endregion

	}

}
