/*
 * Shows an authoring-console action that lists the publishing tasks the current user can use, and
 * redirects to the new-posting authoring page when one is chosen. OnInit first runs a license
 * check at most once per day, kept in static fields shared by all instances. OnLoad builds a label
 * and an auto-postback drop-down and fills it from the PublishingTasks configuration section. A
 * task is listed when its channel and template both resolve, its channel allows new postings and
 * its template sits in a registered gallery. The drop-down's change handler matches the selected
 * name back to its task and asks WebAuthorContext for the authoring URL.
 */
using System;
using System.Configuration;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;

using braveno.ComponentModel.LicenseProvider;


namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	[LicenseProvider(typeof(PlusPackLicenseProvider))]
	public class PublishingTaskAction : BaseWebAuthor 
	{
		// License Validating Data members
		static PlusPackLicense license = null;
		/// <summary>
		/// This is the day of the last license validation; together with a null license it decides
		/// whether LicenseManager.Validate runs again.
		/// </summary>
		static DateTime lastDate;

		protected sealed override void OnInit(EventArgs e)
		{
			ValidateLicense();
			
			// Continue if the license is valid...
			base.OnInit(e);
		}

		private void ValidateLicense()
		{
			try
			{												
				// *** License Installation ***
				// Check if the license object exists and was validated today, if not, validate it...
				bool isToday = false;
				// isToday means validation must be redone: there is no license yet, or it was last
				// validated on an earlier day, so validation happens at most once per day per
				// application.
				if (license == null)
					isToday = true;
				else if (lastDate != System.DateTime.Today)
					isToday = true;
				
				if (isToday)
				{
					license = (PlusPackLicense)LicenseManager.Validate(typeof(PublishingTaskAction), this);
					lastDate = System.DateTime.Today;
				}
						
				// *** License Validation ***			
				// check if license is valid
				switch (license.Validity)
				{
					case MSIBLicenseValidator.LicenseState.Valid: 
						break;

					case MSIBLicenseValidator.LicenseState.Invalid:
						break;

					case MSIBLicenseValidator.LicenseState.Trial:
						// If IsToday = true (first call after instanciation of the control, assumes someone consumes the control... so be more active!)

						if (isToday)
						{
							// check how many days until license expires
							System.DateTime dateExpiry = license.ExpiryDate.Date;
							// For example, an expiry on the 10th and a validation on the 5th give
							// 5 days, and the +1 counts today, so dayCount is 6, which falls
							// within the 7-day warning window.
							System.TimeSpan timeSpan = dateExpiry.Subtract(lastDate);
							int dayCount = timeSpan.Days + 1;

							if (dayCount <= 7)
							{
								// Like every exception inside this try, this one is caught by the
								// catch block below.
								throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", dayCount));
							}
						}
						break;
					case MSIBLicenseValidator.LicenseState.Expired:
						throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");								
				}

			}
			catch
			{
				// Do nothing...
				;
			}
			finally 
			{
				// Raise exception if invalid...
				if (license.Validity == MSIBLicenseValidator.LicenseState.Invalid)
				{
					// The finally block runs whether or not the try threw, so an Invalid license
					// stops OnInit here before base.OnInit runs.
					throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
				}
			}
			// license now validated
		}

		private System.Web.UI.WebControls.Label lblPublishingTask;
		private System.Web.UI.WebControls.DropDownList ddlPublishingTasks;

		public override bool Available
		{
			get
			{
				try
				{
					CmsContext cmsContext = CmsHttpContext.Current;
					
					// Available and Visible both follow the author right, and an access-denied
					// exception from the context counts as no right, which hides the action.
					return cmsContext.UserCanAuthor;
				}
				catch (CmsAccessDeniedException)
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
					CmsContext cmsContext = CmsHttpContext.Current;
					
					return cmsContext.UserCanAuthor;
				}
				catch (CmsAccessDeniedException)
				{
					return false;
				}
			}
		}


		protected override void OnLoad(System.EventArgs e)
		{    
			// the resource manager is stored in an application variable 
			// to avoid rebuilding it every time
			string sKeyForResourceManager = this.GetType().Assembly.FullName + 
				"ResourceManager";			
			// The key includes the assembly's full name, so each assembly gets its own entry in
			// the shared application state.
			if (this.Context.Application[sKeyForResourceManager] == null)
			{
				this.Context.Application[sKeyForResourceManager] = GetResourceManager();
			}
			ResourceManager rm = 
				(ResourceManager) (this.Context.Application[sKeyForResourceManager]);
							
			// instantiate the server controls
			lblPublishingTask = new Label();
			lblPublishingTask.Text = "Publishing tasks:";
	
			ddlPublishingTasks = new DropDownList();
			// Without view state the items are rebuilt in OnLoad on every request, which happens
			// before postback change events fire, so the selected value can still be matched in
			// PublishingTaskSelected.
			ddlPublishingTasks.EnableViewState = false;
			ddlPublishingTasks.AutoPostBack = true;
			ddlPublishingTasks.SelectedIndexChanged += new EventHandler(PublishingTaskSelected);

			Hashtable pubTasks = ConfigurationSettings.GetConfig("PublishingTasks") as Hashtable;

			CmsContext cmsContext = CmsHttpContext.Current;
							
			// The placeholder's value is empty, which matches no task name, so choosing it leads
			// to no redirect.
			this.ddlPublishingTasks.Items.Add(new ListItem("Please select a task...", string.Empty));
			foreach (object key in pubTasks.Keys)
			{
				if (pubTasks[key] is PublishingTask)
				{
					PublishingTask pubTask = pubTasks[key] as PublishingTask;
					Channel channel = pubTask.Channel;
					Template template = pubTask.Template;

					// Tasks whose channel or template cannot be resolved, or whose channel does
					// not allow creating postings, are left out.
					if ( (channel != null) && (template != null) && (channel.CanCreatePostings) )
					{
						bool add = false;		//help variable			

						//Checking registration of the template in the gallery...
						if (!template.Parent.IsRoot)
						{
							foreach (TemplateGallery tg in template.Parent.Parent.TemplateGalleries)
							{									
								if (tg.Equals ( template.Parent )  ) //Guid property will work too!
									add = true;										
							}												
						}
						else
							add = true;
						
						if (add)
							this.ddlPublishingTasks.Items.Add(new ListItem(pubTask.Name));
					}
				}
			}

			// add the child controls
			this.Controls.Add(lblPublishingTask);

			Literal l = new Literal ();
			// The literal puts a line break between the label and the drop-down.
			l.Text = "<BR>";
			this.Controls.Add (l);
			this.Controls.Add(ddlPublishingTasks);			
		}
		
		// Handle the SelectedIndexChanged event		
        protected void PublishingTaskSelected(object obj, EventArgs e) 
        {   
			Context.Trace.Write("PublishingTaskAction:PublishingTaskSelected", obj.ToString());
            
            // read publishing task from config file
			Hashtable pubTasks = ConfigurationSettings.GetConfig("PublishingTasks") as Hashtable;			
			object selectedTask = pubTasks[this.ddlPublishingTasks.SelectedItem.Value];

			foreach (object key in pubTasks.Keys)
			{
				if (pubTasks[key] is PublishingTask)
				{
					PublishingTask pubTask = pubTasks[key] as PublishingTask;
					// Tasks are matched by their Name against the selected item's value; the first
					// successful redirect ends the response.
					if ( (pubTask.Name).Equals(this.ddlPublishingTasks.SelectedItem.Value))
					{
						WebAuthorContext wc = WebAuthorContext.Current;
					
                        try
                        {
                            Channel channel = pubTask.Channel;
                            Template template = pubTask.Template;
                            // The channel and template are resolved again on this request, and the
                            // redirect targets the Web Author page for a new posting from that
                            // template in that channel.
                            this.Context.Response.Redirect(wc.GetAuthoringNewUrl(template, channel));
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // The redirect ends the response by aborting the thread: no failure.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Other failures, including an unresolved channel or template, are
                            // reported through the Web Author error event as FailedPublishingTask
                            // instead of propagating.
                            wc.RaiseErrorEvent(new WebAuthorErrorEventArgs("FailedPublishingTask",ex));
                        }
					}
				}
			}
		}

		private static ResourceManager GetResourceManager()
		{
			// The resources are found by this base name in the assembly that holds this control.
			ResourceManager rm = new ResourceManager(
				"PublishingTasks.ConsoleControls", 
				typeof(PublishingTaskAction).Assembly);
			return rm;
		}
	}
}
