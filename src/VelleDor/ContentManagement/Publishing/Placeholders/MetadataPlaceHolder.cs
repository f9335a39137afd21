/*
 * Lets CMS authors edit metadata fields that an XML configuration file defines, stores the values
 * as XML in the bound placeholder, and renders them as HTML meta tags for visitors. In authoring
 * mode the config drives a table of label, input and help-text rows. The stored XML is then pushed
 * into those inputs by rebuilding each input's naming-container path from its URL-encoded field
 * name. Saving walks the config again, reads posted form values under the same path, checks
 * required fields and raises ProfileSavingEvent for each posted field. In presentation mode the
 * stored XML becomes a meta-tag string, written to a named Literal or through a response filter,
 * after a per-day license check in OnInit.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Diagnostics;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// Summary description for MetadataPlaceHolder.
	/// </summary>
	[ParseChildren(true), 
	SupportedPlaceholderDefinitionType 
	(typeof(Microsoft.ContentManagement.Publishing.Extensions.Placeholders.XmlPlaceholderDefinition)),
	LicenseProviderAttribute(typeof(braveno.ComponentModel.LicenseProvider.PlusPackLicenseProvider)),
    ToolboxData("<{0}:MetadataPlaceHolder runat=server></{0}:MetadataPlaceHolder>")]
	public class MetadataPlaceHolder : BasePlaceholderControl, INamingContainer
	{
		/// <summary>
		/// Static, so one validation result is shared by every instance in the app domain. Null
		/// forces validation on first use.
		/// </summary>
		static braveno.ComponentModel.LicenseProvider.PlusPackLicense license = null;
		/// <summary>
		/// Raises the Init event
		/// </summary>
		protected sealed override void OnInit(EventArgs e)
		{
			// The license check comes before base initialisation, so a failed check throws before
			// any placeholder work starts.
			ValidateLicense();
			base.OnInit (e);
		}
		/// <summary>
		/// Calendar day of the last validation. Together with license, it limits provider calls to
		/// at most one per day, per app domain.
		/// </summary>
		static DateTime lastDate;
		/// <summary>
		/// Ensures that a valid license exists to run the control.
		/// </summary>
		private void ValidateLicense()
		{
			try
			{
				// validate is true on first use or when the cached result is from an earlier day;
				// for example, validated yesterday and requested today.
				bool validate = false;
				if(license == null)
					validate = true;
				else if (lastDate != DateTime.Today)
					validate = true;

				if (validate)
				{   
					// Asks the provider named in the class's LicenseProvider attribute for a
					// license, then caches it with today's date.
					license = (braveno.ComponentModel.LicenseProvider.PlusPackLicense)LicenseManager.Validate(typeof(MetadataPlaceHolder),this);
					lastDate = DateTime.Today;
				}
				switch (license.Validity)
				{
					case (braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid):
						return;
					case (braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.TrialLicense):
						if (validate)
						{

							// Counts both today and the expiry day: an expiry six days after
							// lastDate gives 6 + 1 = 7. It is computed only on a call that
							// revalidated.
							TimeSpan trialdays = license.ExpiryDate.Date.Subtract(lastDate);
							int actualdays = trialdays.Days + 1;
							if (actualdays <= 7)
								throw new Exception(string.Format(@"Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.",actualdays));
						}
						return;
					case (braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Invalid):
					case (braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.InvalidLicense):
						break;
					case (braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.ExpiredTrial):
						throw new Exception(@"Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
				}
			}
			catch
			{
			}
			// Reached by every path that did not return inside the switch, including states with
			// no matching case.
			throw new Exception(@"You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
		}
		#region Properties
		/// <summary>
		/// Location of the field configuration. GetConfigXml passes it to new Uri, so it must parse
		/// as an absolute URI or a rooted file path; a relative path throws.
		/// </summary>
		[
		Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(UITypeEditor)),
        Description("ConfigurationFile"),
		CategoryAttribute("Data"),
		Bindable(true),
		Browsable(true)
		]
		public string ConfigFile
		{
			get { return mstrConfigFile; }
			set { mstrConfigFile = value; }
		}

		/// <summary>
		/// Chooses how each rendered meta tag closes: " /&gt;" when true, "&gt;" otherwise.
		/// </summary>
		[
		CategoryAttribute("Data"),
		Bindable(true),
		Browsable(true),
		DefaultValue(false),
		Description("Set to true to ensure that the <meta> tags are well-formed xml.")
		]
		public bool UseXHTML
		{
			get { return mblnUseXHTML; }
			set { mblnUseXHTML = value; }
		}
		/// <summary>
		/// Looked up with Page.FindControl during presentation load. If nothing is found, or the
		/// control is not a Literal, the markup goes out through a response filter instead.
		/// </summary>
		[
		CategoryAttribute("Data"),
		Bindable(true),
		Browsable(true),
		Description("Specifies the name of a System.Web.UI.WebControls.Literal that the metadata should be written out to. This control should be located in the <head> of the document. If the Literal cannot be found or does not exist, the metadata will be written out using a Filter, which has a performance implication on the website")
		]
		public string ControlToBind
		{
			get { return mstrControlToBind; }
			set { mstrControlToBind = value; }
		}

		public string Title
		{
			get{ return mTitle;}
			set{mTitle = value;}
		}
		/// <summary>
		/// Created lazily with a solid blue border and a width of 800. The authoring table reads
		/// the field tsDC rather than this property, so the style is applied only if something has
		/// called this getter first.
		/// </summary>
		private TableStyle tsDC;
		/// <summary>
		/// Style properties for the metadata table.
		/// </summary>
		[Category("Style")]
		[Description("The style to be applied to alternate items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual TableStyle MetadataStyle{

			get
			{
				if ( tsDC == null )
				{
					tsDC = new TableStyle();
					
					tsDC.BorderStyle = BorderStyle.Solid;
					tsDC.Width = 800;
					tsDC.BorderColor = Color.Blue;
					
					// A style created after view-state tracking has begun must start tracking
					// itself, or its later changes would not be saved in view state.
					if (IsTrackingViewState)
						( (IStateManager) tsDC ).TrackViewState();
				}

				return tsDC;
			}
		}

		/// <summary>
		/// Defaults to an AntiqueWhite background. Authoring rows use it only when ItemStyle has
		/// also been created.
		/// </summary>
		private TableItemStyle tisAlternating;
		/// <summary>
		/// Style properties for the AlternatingItemTemplate.
		/// </summary>
		[Category("Style")]
		[Description("The style to be applied to alternate items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual TableItemStyle AlternatingItemStyle{

			get
			{
				if ( tisAlternating == null )
				{
					tisAlternating = new TableItemStyle();
					
					tisAlternating.BackColor = Color.AntiqueWhite;
					if (IsTrackingViewState)
						( (IStateManager) tisAlternating ).TrackViewState();
				}

				return tisAlternating;
			}
		}
		/// <summary>
		/// Authoring rows are styled only when this field is non-null, even if an alternating style
		/// exists.
		/// </summary>
		private TableItemStyle tisStandard;
		/// <summary>
		/// Style properties for the ItemTemplate.
		/// </summary>
		[Category("Style")]
		[Description("The style to be applied to alternate items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual TableItemStyle ItemStyle{

			get
			{
				if ( tisStandard == null )
				{
					tisStandard = new TableItemStyle();
					if (IsTrackingViewState)
						( (IStateManager) tisStandard ).TrackViewState();
				}

				return tisStandard;
			}
		}
		/// <summary>
		/// Defaults to bold text and is merged into the header row of the authoring table.
		/// </summary>
		private TableItemStyle tisHeader;
		/// <summary>
		/// Style properties for the HeaderTemplate.
		/// </summary>
		[Category("Style")]
		[Description("The style to be applied to alternate items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public virtual TableItemStyle HeaderStyle{

			get
			{
				if ( tisHeader == null )
				{
					tisHeader = new TableItemStyle();

					tisHeader.Font.Bold = true;
					if (IsTrackingViewState)
						( (IStateManager) tisHeader ).TrackViewState();
				}

				return tisHeader;
			}
		}
		#endregion Properties
		#region Fields
		/// <summary>
		/// The dcc pair is bound for XPath over the configuration file. The dc pair names the
		/// stored content and is used to build and read it.
		/// </summary>
		private  const string strMetadataConfigNamespaceURI = "http://www.brivodex.com/Metadataconfig";
		private  const string strMetadataConfigNamespacePrefix = "dcc";
		private  const string strMetadataNamespaceURI = "http://www.brivodex.com/Metadata";
		private  const string strMetadataNamespacePrefix = "dc";
		private  string mTitle;
		private Microsoft.ContentManagement.WebControls.BaseModeContainer authoringContainer;
		private const string strChildControlIDPrefix = "";
		private string mstrConfigFile;
		private string mstrControlToBind;
		private bool mblnUseXHTML;
		/// <summary>
		/// Meta-tag markup built on each presentation load and then handed to the Literal or the
		/// response filter.
		/// </summary>
		private string	mstrMetaData;
        #endregion Fields
        /// <summary>
        /// Backing delegate for ProfileSavingEvent. SavePlaceholderContent invokes it once for each
        /// config field found in the posted form.
        /// </summary>
        private ProfileSaving profileSavingHandler;
		#region Functions
		/// <summary>
		/// Builds the authoring table. A header row spans the three columns, then each config
		/// element gets a row with a label, an input and help text. Inputs are given URL-encoded
		/// field names as IDs, so the load and save paths can find them again by path.
		/// </summary>
		protected override void CreateAuthoringChildControls(BaseModeContainer authorContainer)
		{
            Table table = new Table();
			//Ensure the child controls are created first
			EnsureChildControls();
			try
			{
				// The config is read again on every authoring build. A load failure goes to the
				// outer catch, which writes the message to the response and adds no table.
				XmlDocument metadataconfigXML = GetConfigXml();
				XmlNamespaceManager metadataconfignsm = new XmlNamespaceManager(metadataconfigXML.NameTable);

				metadataconfignsm.AddNamespace(strMetadataConfigNamespacePrefix, strMetadataConfigNamespaceURI);

				//Create the Header Control
				TableRow trHeader = new TableRow();
				TableCell tcHeader = new TableCell();

				if (tisHeader != null)
					trHeader.MergeStyle(tisHeader);
				
				tcHeader.ColumnSpan = 3;
				// The root element's title attribute sets the header text; without it, the fixed
				// default text is shown.
				XmlNode xNodeTitle = metadataconfigXML.SelectSingleNode("/dcc:elements/@title",metadataconfignsm);
				if (xNodeTitle == null )
					tcHeader.Text = "Dublin Core Metadata";
				else
					tcHeader.Text = xNodeTitle.Value;

				trHeader.Cells.Add(tcHeader);
				table.Rows.Add(trHeader);

				XmlNodeList elementCollection = metadataconfigXML.SelectNodes("/dcc:elements/dcc:element",metadataconfignsm);
				authoringContainer = authorContainer;
                // Starts false and flips after each added row, so rows 1, 3, 5 use ItemStyle and
                // rows 2, 4 use AlternatingItemStyle.
                bool boolAlternate = false;
				foreach (XmlNode metadataNode in elementCollection)
				{
					try
					{
                        TableRow trRow = new TableRow();
                        TableCell tcLabel = new TableCell();
                        TableCell tcControl = new TableCell();
                        TableCell tcHelp = new TableCell();

                        Control thctrl = null;

                        Label lblControlDisplayName = new Label();
                        // The label falls back to the name attribute. A missing name throws
                        // NullReferenceException, which is caught below, and that element gets no
                        // row.
                        if (metadataNode.Attributes.GetNamedItem("displayName") != null)
                            lblControlDisplayName.Text = metadataNode.Attributes.GetNamedItem("displayName").Value;
                        else
                            lblControlDisplayName.Text = metadataNode.Attributes["name"].Value;

                        // HttpServerUtility.UrlEncode turns a space into '+', so "Date Created"
                        // becomes the ID "Date+Created". Loading and saving apply the same
                        // encoding to match it.
                        string strControlName = this.Context.Server.UrlEncode(metadataNode.Attributes.GetNamedItem("name").Value);
                        string strControlType = "";
                        if (metadataNode.Attributes.GetNamedItem("type") != null)
                            strControlType = metadataNode.Attributes.GetNamedItem("type").Value;

                        int intControlSize = 0;
                        XmlNode xnControlSize = metadataNode.Attributes.GetNamedItem("size");
                        if(xnControlSize != null)
                            intControlSize = int.Parse(metadataNode.Attributes.GetNamedItem("size").Value);

                        string strDefaultValue = "";
                        if (metadataNode.Attributes.GetNamedItem("defaultValue") != null)
                            strDefaultValue = metadataNode.Attributes.GetNamedItem("defaultValue").Value;

                        Label lblHelpText = new Label();
                        lblHelpText.Text = metadataNode.InnerText;

                        // Only this exact full type name produces a ListBox; any other type, or
                        // none, produces a TextBox.
                        if (strControlType.Equals("System.Web.UI.WebControls.ListBox"))
                        {
                            ListBox lbSelectList = new ListBox();
                            lbSelectList.SelectionMode = ListSelectionMode.Single;
                            // One visible row by default. A non-zero size attribute sets the
                            // visible row count.
                            lbSelectList.Rows = 1;

                            if (intControlSize != 0)
                                lbSelectList.Rows = intControlSize;

                            XmlNodeList classifications = metadataNode.SelectNodes("./dcc:option",metadataconfignsm);
                            foreach (XmlNode classification in classifications)
                            {
                                // Each dcc:option becomes an item: the name attribute is the text,
                                // the value attribute the value. An option whose value equals
                                // defaultValue is pre-selected.
                                ListItem tmpItem = new ListItem(classification.Attributes.GetNamedItem("name").Value, classification.Attributes.GetNamedItem("value").Value);
                                if (strDefaultValue.Equals(classification.Attributes.GetNamedItem("value").Value))
                                    tmpItem.Selected = true;
                                lbSelectList.Items.Add(tmpItem);
                            }
                            thctrl = lbSelectList;
                        }
                        else
                            thctrl = new TextBox();

                        if (thctrl is TextBox && strDefaultValue.Length > 0)
                        {
                            TextBox tbSelectList = (TextBox)thctrl;
                            tbSelectList.Text = strDefaultValue;
                        }

						// defaultProperty "DisplayName" fills the TextBox with the posting's
						// display name for any posting that is not new. It runs after
						// defaultValue, so it replaces that value.
						if(thctrl is TextBox && metadataNode.Attributes.GetNamedItem("defaultProperty") != null)
						{
							string strDefaultProperty = metadataNode.Attributes.GetNamedItem("defaultProperty").Value;

							if(strDefaultProperty.Equals("DisplayName") && !CmsHttpContext.Current.Posting.State.Equals(PostingState.New))
							{
								TextBox defaultDisplayName = (TextBox)thctrl;
								defaultDisplayName.Text = CmsHttpContext.Current.Posting.DisplayName;
							}
						}

                        // Only the exact text "true" marks a field as required; "True" or "yes"
                        // does not.
                        if (metadataNode.Attributes.GetNamedItem("mandatory") != null && metadataNode.Attributes["mandatory"].Value.Equals("true"))
                            lblControlDisplayName.Text += "(Required)";

                        thctrl.ID = strControlName;

                        // The else belongs to the inner if. With tisStandard null, no row style is
                        // applied; otherwise alternate rows get tisAlternating when it exists.
                        if (tisStandard != null)
                            if (tisAlternating != null && boolAlternate)
                                trRow.MergeStyle(tisAlternating);
                            else
                                trRow.MergeStyle(tisStandard);

                        tcLabel.Controls.Add(lblControlDisplayName);
                        tcControl.Controls.Add(thctrl);
                        tcHelp.Controls.Add(lblHelpText);

                        trRow.Cells.Add(tcLabel);
                        trRow.Cells.Add(tcControl);
                        trRow.Cells.Add(tcHelp);

                        table.Rows.Add(trRow);

                        boolAlternate = !boolAlternate;
					}
					catch(NullReferenceException expNull)
					{
						this.Page.Trace.Warn("CreateAuthoringChildControls","Null Reference Exception:" + expNull.Message);
						continue;
					}
                }
                // Applied only if MetadataStyle was read earlier, because this checks the field.
                if (tsDC != null)
                    table.MergeStyle(tsDC);

				DataBind();

				authorContainer.Controls.Add(table);
			}
			catch(Exception expGeneral)
			{
				// Any other failure is shown as raw text in the response instead of the table.
				this.Page.Response.Write(expGeneral.Message);
			}
		}
		/// <summary>
		/// Create the presentation child controls
		/// </summary>
		/// <param name="presentationContainer"></param>
		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{
			//No controls needed in presentation mode
		}
		/// <summary>
		/// Loads the saved metadata values into the authoring controls.
		/// </summary>
		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			//Ensure the child controls are created first
			EnsureChildControls();

			try
			{
				XmlPlaceholder thisPlaceholder = (XmlPlaceholder)base.BoundPlaceholder;

				// A new posting has no stored XML yet, so its inputs keep their config defaults.
				if (!e.Posting.State.Equals(PostingState.New))
				{
					
					XmlDocument xmlMetadata = new XmlDocument();
					xmlMetadata.XmlResolver = null;
					XmlNamespaceManager xmlMetadatansm = new XmlNamespaceManager(xmlMetadata.NameTable);

					xmlMetadatansm.AddNamespace(strMetadataNamespacePrefix, strMetadataNamespaceURI);

					// Invalid stored XML throws XmlException here, which the outer catch traces
					// and rethrows.
					xmlMetadata.LoadXml(thisPlaceholder.XmlAsString);
			

					// Stored layout: a dc:elements root with dc:element children. Each child
					// carries a name attribute and either text or dc:multivalue children.
					XmlNodeList newNodeList = xmlMetadata.SelectNodes("/dc:elements/dc:element",xmlMetadatansm);
					foreach (XmlNode metadataNode in newNodeList)
					{
						try
						{
							// The lookup path must match the naming container path used when the
							// authoring controls were created, namely the control ID, then the
							// authoring container, then the URL-encoded field name. A stored name
							// with no control is not found, and the resulting null is caught and
							// the field skipped.
							Control c = this.Page.FindControl(this.ID + IdSeparator + "AuthoringModeControlsContainer" + IdSeparator + this.Context.Server.UrlEncode(metadataNode.Attributes["name"].Value));
							// Compares exact types, so a control derived from TextBox or ListBox
							// is left unfilled.
							if (c.GetType().Equals(typeof(TextBox)))
							{
								TextBox t = (TextBox)c;
								// For a multi-valued element, InnerText joins the text of all its
								// dc:multivalue children with no separator.
								t.Text = metadataNode.InnerText;
							}
							else if (c.GetType().Equals(typeof(ListBox)))
							{
								ListBox l = (ListBox)c;
                                // Clearing first replaces any defaultValue selection from the
                                // config. Only the first item whose value matches is selected;
                                // with no match, nothing is selected.
                                l.ClearSelection();
								foreach (ListItem li in l.Items)
									if (li.Value.Equals(metadataNode.InnerText))
                                    {
                                        li.Selected = true;
										break;
                                    }
							}
						}
						catch(NullReferenceException expNull)
						{
							this.Page.Trace.Warn("MetadataPlaceHolder.LoadPlaceholderContentForAuthoring","Null reference exception caught:" + expNull.Message);
							continue;
						}
					}
				}
			}
			catch(Exception expGeneral)
			{
				// The failure is traced and then propagated, so bad stored content stops the
				// authoring load.
				string strEx = expGeneral.Message;
				this.Context.Trace.Warn(strEx);
				throw(expGeneral);
			}
		}
		/// <summary>
		/// Rebuilds the meta tags on every request, except in Unpublished mode, where nothing is
		/// written.
		/// </summary>
		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			// Reset first, so markup from a previous load on this instance is never reused.
			mstrMetaData = "";
			CmsHttpContext cmsContext = CmsHttpContext.Current;
			if (cmsContext.Mode!= PublishingMode.Unpublished)
			{
				XmlPlaceholder thisPlaceholder = (XmlPlaceholder)base.BoundPlaceholder;
				try
				{
					if(!cmsContext.Posting.State.Equals(PostingState.New))
					{
						XmlDocument xmlMetadata = new XmlDocument();
						xmlMetadata.XmlResolver = null;
						XmlNamespaceManager xmlMetadatansm = new XmlNamespaceManager(xmlMetadata.NameTable);

						xmlMetadatansm.AddNamespace(strMetadataNamespacePrefix, strMetadataNamespaceURI);

						xmlMetadata.LoadXml(thisPlaceholder.XmlAsString);
				

						XmlNodeList newNodeList = xmlMetadata.SelectNodes("/dc:elements/dc:element",xmlMetadatansm);
						foreach (XmlNode metadataNode in newNodeList)
						{
							// Blank or whitespace-only values produce no tag.
							if(metadataNode.InnerText.Trim().Length > 0)
							{
								try
								{
									// For a name of "DC.Title" with the value "A & B", this builds
									// <meta Name="DC.Title" content="A &amp; B">; the enum's
									// ToString gives "Name".
									mstrMetaData +="<";
									mstrMetaData += "meta";
									mstrMetaData +=" ";
									mstrMetaData +=HtmlTextWriterAttribute.Name.ToString();
									mstrMetaData +="=\"";
									mstrMetaData +=metadataNode.Attributes.GetNamedItem("name").Value;
									mstrMetaData +="\"";
									mstrMetaData +=" ";
									mstrMetaData +="content";
									mstrMetaData +="=\"";
									// Multi-valued elements are encoded one by one, each followed
									// by ';', so the values "a" and "b" give content="a;b;".
									XmlNodeList multiValue = metadataNode.SelectNodes("dc:multivalue",xmlMetadatansm);
									if(multiValue != null && multiValue.Count > 0)
									{
										string strSeparatedvalues = "";
										foreach(XmlElement x in multiValue)
											strSeparatedvalues +=  HttpUtility.HtmlEncode(x.InnerText) + ";";

										mstrMetaData += strSeparatedvalues;
									}
									else
										mstrMetaData+= HttpUtility.HtmlEncode(metadataNode.InnerText);
									mstrMetaData +="\"";
									// The optional scheme attribute is copied from the stored
									// element, HTML-encoded.
									if(metadataNode.Attributes["scheme"] != null)
									{
										mstrMetaData +=" ";
										mstrMetaData +="scheme";
										mstrMetaData +="=\"";
										mstrMetaData +=HttpUtility.HtmlEncode(metadataNode.Attributes["scheme"].Value);
										mstrMetaData +="\"";
									}
									if(UseXHTML)
										mstrMetaData +=" />";
									else
										mstrMetaData +=">";
								}
								catch(NullReferenceException expNull)
								{
									this.Page.Trace.Warn("MetadataPlaceHolder.LoadPlaceholderContentForPresentation","Null reference exception caught:" + expNull.Message);
									continue;
								}
							}
						}
					}
				}
				catch(NullReferenceException expNull)
				{
					// Raised outside the per-element catch, for example when no posting is
					// current. Tags built before the failure are kept.
					this.Page.Trace.Warn("MetadataPlaceHolder.LoadPlaceholderContentForPresentation","Null reference exception caught:" + expNull.Message);
				}
				catch(XmlException)
				{
					// ignore
					// if the metadata XML is borked, do NOT stop the page from loading
				}
				// HTML-encoded before tracing, so the markup shows as text in the trace output.
				if (Context.Trace.IsEnabled)
					Context.Trace.Write("MetaData", Context.Server.HtmlEncode(mstrMetaData));
				// The lookup starts at the page. A Literal inside another naming container needs
				// its full path in ControlToBind, or the filter path is taken.
				Control coControlToBind = this.Page.FindControl(ControlToBind);
				if (coControlToBind != null && coControlToBind is Literal)
				{
					Literal literalToBind = coControlToBind as Literal;
					literalToBind.Text = mstrMetaData;
				}
				else
					this.Page.Response.Filter = new MetaDataStream(this.Page.Response.Filter, mstrMetaData);
			}
		}
		protected override void OnPopulatingDefaultContent(PlaceholderControlCancelEventArgs e)
		{
			// nothing to do
		}
        /// <summary>
        /// Custom accessors store subscribers in profileSavingHandler, which save calls once for
        /// each posted field.
        /// </summary>
        public event ProfileSaving ProfileSavingEvent
        {
            add
            {
                profileSavingHandler = (ProfileSaving)Delegate.Combine(profileSavingHandler, value);
            }
            remove
            {
                profileSavingHandler = (ProfileSaving)Delegate.Remove(profileSavingHandler, value);
            }
        }

		/// <summary>
		/// Rebuilds the entire stored XML from the config and the posted form. Config fields
		/// missing from the form are left out, so their old values are not kept.
		/// </summary>
		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			// This runs outside the try, so a config load failure propagates out of the save
			// instead of raising the author error event.
			XmlDocument configXML = this.GetConfigXml();
			XmlDocument metadataXML = new XmlDocument();
			XmlPlaceholder thisPlaceholder = (XmlPlaceholder)base.BoundPlaceholder;

			try
			{
				XmlNamespaceManager metadataConfigNamespaceManager = new XmlNamespaceManager(configXML.NameTable);

				metadataConfigNamespaceManager.AddNamespace(strMetadataConfigNamespacePrefix, strMetadataConfigNamespaceURI);

                XmlNamespaceManager metadataNamespaceManager = new XmlNamespaceManager(configXML.NameTable);

				metadataNamespaceManager.AddNamespace(strMetadataNamespacePrefix, strMetadataNamespaceURI);

				// Root of the new content, in the dc namespace, so the load paths' dc:elements
				// query matches it.
				XmlElement xmlSetElement = metadataXML.CreateElement(strMetadataNamespacePrefix, "elements", strMetadataNamespaceURI);

				if(!thisPlaceholder.Equals(null))
				{
					// Build out the Return XML
					ArrayList alErrors = new ArrayList();

					// Need to loop thru entries in metadata_config.xml and check for existence of required fields.
					XmlNodeList nlElements =  configXML.SelectNodes("/dcc:elements/dcc:element",metadataConfigNamespaceManager);
					foreach(XmlElement elementDut in nlElements)
					{
						// The form key is rebuilt from the configured name URL-encoded, as the
						// control IDs were.
						string formfieldname = this.ID + IdSeparator + "AuthoringModeControlsContainer" + IdSeparator + this.Context.Server.UrlEncode(elementDut.Attributes.GetNamedItem("name").Value);
						// Fields absent from the posted form are omitted entirely rather than
						// saved as empty. A ListBox with nothing selected posts nothing, so its
						// value is dropped and, when mandatory, reported missing.
						if(this.Context.Request.Form[formfieldname] == null)
						{
							CheckMandatory(elementDut, "", alErrors);
						}
						else
						{

                            // Raise our custom event just before we save metadata
                            if (profileSavingHandler != null)
                            {
                                try
                                {
                                    // Passes the raw posted value, the element's Profile attribute
                                    // and the current posting. Multiple values arrive comma-joined
                                    // by the Form indexer. A missing Profile attribute throws; the
                                    // exception is traced here, and the field is still saved.
                                    profileSavingHandler(this, new ProfileSavingEventArgs(this.Context.Request.Form[formfieldname], elementDut.Attributes.GetNamedItem("Profile").Value, CmsHttpContext.Current.Posting));
                                }
                                catch (Exception ex)
                                {
                                    this.Context.Trace.Warn("ProfileSaving", ex.Message, ex);
                                }         
                            }


							// The new element copies the name and, when present, the scheme from
							// the config element; the posted value is not used for either.
							XmlElement newElement = metadataXML.CreateElement(strMetadataNamespacePrefix,"element",strMetadataNamespaceURI);
							XmlAttribute newNameAttribute = metadataXML.CreateAttribute("name");
							newNameAttribute.Value = elementDut.Attributes["name"].Value;

							if(elementDut.Attributes["scheme"] != null)
							{
								XmlAttribute newScheme = metadataXML.CreateAttribute("scheme");
								newScheme.Value = elementDut.Attributes["scheme"].Value;
								newElement.Attributes.Append(newScheme);
							}
							newElement.Attributes.Append(newNameAttribute);

							// An upper bound above zero means two or more posted values. For
							// example, a multi-select sending "a" and "b" gives upper bound 1 and
							// two dc:multivalue children. A single value takes the else branch as
							// plain text.
							if (this.Context.Request.Form.GetValues(formfieldname).GetUpperBound(0)  > 0)
							{
								string [] strArrFormVals = this.Context.Request.Form.GetValues(formfieldname);
								for (int i = 0;i <= strArrFormVals.GetUpperBound(0) ;i++)
								{
                                    XmlElement newMultiValueElement = metadataXML.CreateElement(strMetadataNamespacePrefix, "multivalue",strMetadataNamespaceURI);
									XmlText xmText = metadataXML.CreateTextNode(strArrFormVals[i]);
                                    newMultiValueElement.AppendChild(xmText);
									newElement.AppendChild(newMultiValueElement);
								}
								
							}
							else
							{
								XmlText newValue = metadataXML.CreateTextNode(this.Context.Request.Form[formfieldname]);
								// check for any missing mandatory fields
								CheckMandatory(elementDut, newValue.Value, alErrors);
								
								newElement.AppendChild(newValue);


							}

							xmlSetElement.AppendChild(newElement);
						}
					}
					metadataXML.AppendChild(xmlSetElement);
					// Messages are joined with "<Br>" after each, so two missing fields become one
					// error text with two line breaks. One error event is raised for all of them.
					if(alErrors.Count > 0)
					{
						string strShowErrorEvent = "";
						foreach(string x in alErrors)
							strShowErrorEvent += x + "<" + HtmlTextWriterTag.Br + ">";
                        WebAuthorContext.Current.RaiseErrorEvent(new WebAuthorErrorEventArgs("FailedSavePlaceholder", new Exception(strShowErrorEvent)));
					}
				}
			}
			catch(Exception expGeneral)
			{
				string strEx = expGeneral.Message;
				this.Context.Trace.Warn(strEx);
				// The stored metadata is kept, and the author is told the save failed.
				WebAuthorContext.Current.RaiseErrorEvent(new WebAuthorErrorEventArgs("FailedSavePlaceholder", expGeneral));
				return;
			}
			// The stored XML is assigned even when the required-field check failed.
			thisPlaceholder.XmlAsString = metadataXML.InnerXml;
		}

		/// <summary>
		/// Adds the missing-field message when a mandatory config element has an empty value.
		/// </summary>
		private static void CheckMandatory(XmlElement elementDut, string value, ArrayList alErrors)
		{
			// Requires the exact attribute value "true" and an empty value; whitespace counts as
			// filled in. The message prefers displayName over name.
			if (elementDut.SelectSingleNode("@mandatory") != null && elementDut.SelectSingleNode("@mandatory").Value.Equals("true") && value.Equals(""))
			{
				//Hold display name or name attribute value
				string strErrorDutElement = elementDut.SelectSingleNode("@name").Value;
				if (elementDut.SelectSingleNode("@displayName") != null)
					strErrorDutElement = elementDut.SelectSingleNode("@displayName").Value;
				//create error message
				alErrors.Add("Required Metadata field (" + strErrorDutElement +")" +" is missing");
			}
		}

		#endregion Functions
		#region Delegates and Events
        /// <summary>
        /// Signature for ProfileSavingEvent subscribers, who receive a ProfileSavingEventArgs per
        /// saved field.
        /// </summary>
        public delegate void ProfileSaving(object sender, ProfileSavingEventArgs profileArgs);

		#endregion Events

		/// <summary>
		/// Loads the config on each call: http and https go through XmlTextReader by URL, and
		/// anything else is opened as a local file. FileShare.ReadWrite allows opening it while
		/// another process has it open for writing.
		/// </summary>
		private XmlDocument GetConfigXml()
		{
			Uri uriConfigFile = new Uri(ConfigFile);

			XmlDocument xmlConfigFile = new XmlDocument();
			xmlConfigFile.XmlResolver = null;

			if (uriConfigFile.Scheme.Equals("http") || uriConfigFile.Scheme.Equals("https"))
				xmlConfigFile.Load(new XmlTextReader(ConfigFile));
			else
			{
				string sourceFile = ConfigFile;
				if (sourceFile.StartsWith("file:///"))
					sourceFile = sourceFile.Replace("file:///","");
				using (System.IO.FileStream stream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					xmlConfigFile.Load(stream);
				}

			}
			return xmlConfigFile;
		}
	}
}
