/*
 * Tests the publishing-task drop-down inside a WebHost request for a template page. The test calls
 * OnLoad and the selection handler by reflection, the way the page would. It checks which tasks
 * are listed, where a chosen task redirects, and that Visible depends on HttpContext.Current.User
 * when the property is read.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class PublishingTaskActionTests
	{
		[Fact]
		public void ListsTheValidTasksAndRedirectsToTheNewPosting()
		{
			WebHost.Run("Templates/Tasks.aspx", "", () =>
			{
				PublishingTaskAction action = new PublishingTaskAction();
				// With the request's default user the control starts visible. The reader case at
				// the end shows that Visible is worked out again from the current user each time
				// it is read.
				Assert.True(action.Visible);
				Call(action, "OnLoad", EventArgs.Empty);
				// OnLoad builds the child controls, and the drop-down is the third of them.
				DropDownList tasks = (DropDownList)action.Controls[2];
				// There are three items, but only the two task names are checked.
				Assert.Equal(3, tasks.Items.Count);
				Assert.NotNull(tasks.Items.FindByText("New FAQ question"));
				Assert.NotNull(tasks.Items.FindByText("New story"));

				tasks.SelectedValue = "New story";
				try
				{
					// Response.Redirect ends the response by aborting the thread. ResetAbort lets
					// the test carry on and read RedirectLocation.
					Call(action, "PublishingTaskSelected", tasks, EventArgs.Empty);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				Assert.Equal("/Templates/Page.aspx?WBCMODE=AuthoringNew&NRCHANNELGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000010%7d&NRTEMPLATEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000101%7d",
					HttpContext.Current.Response.RedirectLocation);

				// a reader is no author: the console hides the control
				HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("VELLEDOR\\reader"), null);
				Assert.False(action.Visible);
			});
		}
	}
}
