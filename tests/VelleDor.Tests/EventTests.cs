/*
 * Tests the event placeholder, the module that records approved events, and the event list
 * control. Authoring tests post the placeholder's form fields, let OnSavingContent validate them,
 * and then save the XML. Presentation reads the stored event back. Approval tests run the console
 * module's load-complete handler so that the posting's event is written to the events database,
 * which the list control then queries by category and date range. Reflection is used to reach the
 * module's non-public handler and its connection field.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using VelleDor.ContentManagement.Publishing.Placeholders;
using VelleDor.ContentManagement.Publishing.ServerControl;
using VelleDor.Web;
using Xunit;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	public class EventTests
	{
		private const string Fair = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000051";

		/// <summary>
		/// Builds a posted form whose field names carry the event id and its
		/// AuthoringModeControlsContainer prefix, so posting it fills the authoring controls; the
		/// start minute field is posted as 2 and the end minute as 0.
		/// </summary>
		private static string Form(string start, string end)
		{
			string field = "&event%24AuthoringModeControlsContainer%24";
			return "x=1" + field + "tbAuthEventTitleText=Book+sale" + field + "tbAuthEventStartText=" + start
				+ field + "lbAuthEventStartTextHour=09" + field + "lbAuthEventStartTextMinute=2"
				+ field + "tbAuthEventEndTextDay=" + end + field + "lbAuthEventEndTextHour=12" + field + "lbAuthEventEndTextMinute=0"
				+ field + "tbAuthEventLocationText=Library" + field + "tbAuthEventCategoryText=Books" + field + "tbAuthEventDescriptionText=Old+books";
		}

		/// <summary>
		/// The ID must be event so that the names built by Form match the child controls.
		/// </summary>
		private static EventPlaceHolder Event()
		{
			EventPlaceHolder placeholder = new EventPlaceHolder();
			placeholder.ID = "event";
			placeholder.PlaceholderToBind = "Event";
			placeholder.CalendarPopUp = "/Calendar.aspx";
			OnPage(placeholder);
			Call(placeholder, "EnsureChildControls");
			return placeholder;
		}

		/// <summary>Carries out the console action that the request posted, as the console module
		/// does once the page has loaded.</summary>
		private static void ConsoleAction(Page page)
		{
			// Page_LoadComplete is non-public and static, so it is invoked by reflection with the
			// page as sender.
			typeof(CmsConsoleModule).GetMethod("Page_LoadComplete", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { page, EventArgs.Empty });
		}

		[Fact]
		public void AuthoringSavesThePostedEventAndReeditShowsIt()
		{
			WebHost.Run("Templates/Event.aspx", Fair + "&WBCMODE=AuthoringReedit", Form("2026-08-01", "2026-08-02"), () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Event"];
				string original = stored.XmlAsString;
				EventPlaceHolder placeholder = Event();
				Post(placeholder);
				PlaceholderControlSavingEventArgs saving = (PlaceholderControlSavingEventArgs)Args("Saving");
				// OnSavingContent does the validation; Cancel stays false when the dates are
				// valid.
				Call(placeholder, "OnSavingContent", saving);
				Assert.False(saving.Cancel);
				Call(placeholder, "SavePlaceholderContent", Args("Save"));
				// Start hour 09 is stored as 9 and the posted minute value 2 as 30, and the start
				// date is split into day, month and year elements.
				Assert.Contains("<Title>Book sale</Title><StartDay>1</StartDay><StartMonth>8</StartMonth><StartYear>2026</StartYear><StartHour>9</StartHour><StartMinute>30</StartMinute>", stored.XmlAsString);

				EventPlaceHolder reedit = Event();
				Call(reedit, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.Equal("Book sale", ((TextBox)Find(reedit, "tbAuthEventTitleText")).Text);
				// Reedit shows the end date as a short date in the current culture and selects 12
				// in the hour list.
				Assert.Equal(new DateTime(2026, 8, 2).ToShortDateString(), ((TextBox)Find(reedit, "tbAuthEventEndTextDay")).Text);
				Assert.Equal("12", ((ListBox)Find(reedit, "lbAuthEventEndTextHour")).SelectedValue);
				// The start text box is marked readonly.
				Assert.Equal("readonly", ((TextBox)Find(reedit, "tbAuthEventStartText")).Attributes["readonly"]);
				stored.XmlAsString = original;
			});
		}

		[Fact]
		public void EndBeforeStartCancelsTheSave()
		{
			WebHost.Run("Templates/Event.aspx", Fair + "&WBCMODE=AuthoringReedit", Form("2026-08-02", "2026-08-01"), () =>
			{
				EventPlaceHolder placeholder = Event();
				Post(placeholder);
				PlaceholderControlSavingEventArgs saving = (PlaceholderControlSavingEventArgs)Args("Saving");
				Call(placeholder, "OnSavingContent", saving);
				// An end date before the start date cancels the save.
				Assert.True(saving.Cancel);
			});
		}

		[Fact]
		public void ReeditSavedUnchangedKeepsTheEvent()
		{
			WebHost.Run("Templates/Event.aspx", Fair + "&WBCMODE=AuthoringReedit", "x=1", () =>
			{
				// the culture of the site (example/web.config), which its authors' browsers share
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				// en-GB is set for the load and save, and the previous culture is restored in
				// finally.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				try
				{
					XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Event"];
					string original = stored.XmlAsString;
					EventPlaceHolder placeholder = Event();
					Call(placeholder, "LoadPlaceholderContentForAuthoring", Args(""));
					PlaceholderControlSavingEventArgs saving = (PlaceholderControlSavingEventArgs)Args("Saving");
					Call(placeholder, "OnSavingContent", saving);
					Assert.False(saving.Cancel);
					Call(placeholder, "SavePlaceholderContent", Args("Save"));
					// Saving without any edits gives back exactly the original XML.
					Assert.Equal(original, stored.XmlAsString);
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = culture;
				}
			});
		}

		[Fact]
		public void DateThatDoesNotParseIsRefusedAndTheEventKept()
		{
			// cmsAction=Save makes the console action carry out a save, and the start value
			// someday cannot be parsed.
			WebHost.Run("Templates/Event.aspx", Fair + "&WBCMODE=AuthoringReedit", "cmsAction=Save&" + Form("someday", "2026-08-02"), () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Event"];
				string original = stored.XmlAsString;
				EventPlaceHolder placeholder = Event();
				Post(placeholder);
				ConsoleAction(placeholder.Page);
				// The validation message appears in the error literal, and the stored XML is left
				// as it was.
				Assert.Contains("An error occured whilst validating the Event data.", ((Literal)Find(placeholder, "ltAuthEventErrorControl")).Text);
				Assert.Equal(original, stored.XmlAsString);
			});
		}

		[Fact]
		public void PresentationShowsTheStoredEvent()
		{
			WebHost.Run("Templates/Event.aspx", Fair, () =>
			{
				EventPlaceHolder placeholder = Event();
				Call(placeholder, "LoadPlaceholderContentForPresentation", Args(""));
				// EventTitle and EndDate are filled from the stored XML during the presentation
				// load.
				Assert.Equal("Summer fair", placeholder.EventTitle);
				Assert.Equal(new DateTime(2026, 7, 4, 16, 30, 0), placeholder.EndDate);
				Assert.Equal(new DateTime(2026, 7, 4).ToShortDateString(), ((Literal)Find(placeholder, "ltPresEventStartDateText")).Text);
				string html = Render(placeholder);
				// The ampersand in the description is HTML-encoded in the output.
				Assert.Contains("Stalls &amp; music", html);
				Assert.Contains("The park", html);
			});
		}

		[Fact]
		public void ApprovalWritesTheEventThatTheListShows()
		{
			WebHost.Run("Templates/Page.aspx", Fair, "cmsAction=Approve", () =>
			{
				// Init attaches the module to the application so that the approve action, run
				// through ConsoleAction, records the posting's event.
				new EventApproved().Init(new HttpApplication());
				Page page = OnPage(new Literal());
				ConsoleAction(page);

				EventServerControl events = new EventServerControl();
				// Filtering on Community returns one row, whose URL is built from the Event
				// template and the braced, percent-encoded posting GUID.
				events.m_EventCategory = "Community";
				DataTable rows = events.GetEventList().Tables["Events"];
				Assert.Equal(1, rows.Rows.Count);
				Assert.Equal("Summer fair", rows.Rows[0]["Title"]);
				Assert.Equal("The park", rows.Rows[0]["Location"]);
				Assert.Equal("/Templates/Event.aspx?NRNODEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000051%7d", rows.Rows[0]["CMS_URL"]);

				// A start date on the day after the event excludes it; a start at noon on the
				// event day with a later end date includes it again.
				events.m_EventStartDate = new DateTime(2026, 7, 5);
				Assert.Equal(0, events.GetEventList().Tables["Events"].Rows.Count);
				events.m_EventStartDate = new DateTime(2026, 7, 4, 12, 0, 0);
				events.m_EventEndDate = new DateTime(2026, 7, 31);
				Assert.Equal(1, events.GetEventList().Tables["Events"].Rows.Count);
			});
		}


		[Fact]
		public void AnEventWithoutItsPostingIsListedAndAFailedWriteIsShownUntilTheModuleGoes()
		{
			WebHost.Run("Templates/Page.aspx", Fair, "cmsAction=Approve", () =>
			{
				string connection = System.Configuration.ConfigurationManager.AppSettings["msibEventDB"];
				System.Collections.Hashtable lost = new System.Collections.Hashtable();
				// A GUID for which the site has no posting.
				lost["@PGUID"] = "{9A2F3C10-1B44-4D6E-8C0A-0000000000FF}";
				lost["@EventTitle"] = "Lost event";
				// Dated three days ahead so the list shows it; after rendering, the same row is
				// moved to a past date so later lists drop it.
				lost["@StartDT"] = lost["@EndDT"] = DateTime.Today.AddDays(3).ToString("s");
				lost["@Location"] = lost["@Category"] = lost["@Description"] = null;
				new VelleDor.Utils.DataUtil().ExecuteFunction(connection, "sp_UpdateEvent", lost);
				EventServerControl events = new EventServerControl();
				OnPage(events);
				Call(events, "EnsureChildControls");
				string html = Render(events);
				lost["@StartDT"] = lost["@EndDT"] = "2000-01-01T00:00:00";
				new VelleDor.Utils.DataUtil().ExecuteFunction(connection, "sp_UpdateEvent", lost);
				// An event without a posting is still listed, with an empty href.
				Assert.Contains("<a href=\"\">Lost event</a>", html);

				EventApproved failing = new EventApproved();
				failing.Init(new HttpApplication());
				// The private connection field is pointed at an unreachable port, so the module's
				// write fails.
				typeof(EventApproved).GetField("sDBConn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(failing, "Host=127.0.0.1;Port=1;Database=velledor;Username=velledor;Password=velledor");
				Page page = OnPage(new Literal());
				// The page is made the request handler, and the failure message is appended as its
				// last control.
				HttpContext.Current.Handler = page;
				ConsoleAction(page);
				int shown = page.Controls.Count;
				Assert.Contains("cmsError", ((LiteralControl)page.Controls[shown - 1]).Text);
				// After Dispose the module no longer reacts, so a second console action adds no
				// control.
				failing.Dispose();
				ConsoleAction(page);
				Assert.Equal(shown, page.Controls.Count);
			});
		}

		[Fact]
		public void TheListShowsTheEventsOfTheNextMonth()
		{
			WebHost.Run("Templates/Page.aspx", "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000052", "cmsAction=Approve", () =>
			{
				// Seven days ahead falls within the next month, which the list shows by default.
				DateTime soon = DateTime.Today.AddDays(7);
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Event"];
				// Writes event XML into the second posting's placeholder, which the approval then
				// records.
				stored.XmlAsString = "<VelleDorEventPlaceHolderData><Title>Book sale</Title><StartDay>" + soon.Day + "</StartDay><StartMonth>" + soon.Month
					+ "</StartMonth><StartYear>" + soon.Year + "</StartYear><StartHour>9</StartHour><StartMinute>0</StartMinute><StartSecond>0</StartSecond><EndDay>"
					+ soon.Day + "</EndDay><EndMonth>" + soon.Month + "</EndMonth><EndYear>" + soon.Year
					+ "</EndYear><EndHour>12</EndHour><EndMinute>0</EndMinute><EndSecond>0</EndSecond><Location>Library</Location><Category>Books</Category><Description /></VelleDorEventPlaceHolderData>";
				new EventApproved().Init(new HttpApplication());
				Page page = OnPage(new Literal());
				ConsoleAction(page);

				EventServerControl events = new EventServerControl();
				OnPage(events);
				Call(events, "EnsureChildControls");
				string html = Render(events);
				Assert.Contains("<a href=\"/Templates/Event.aspx?NRNODEGUID=%7b9A2F3C10-1B44-4D6E-8C0A-000000000052%7d\">Book sale</a>", html);
				Assert.Contains(soon.ToShortDateString(), html);
				// The earlier event is not shown in this list.
				Assert.DoesNotContain("Summer fair", html);
			});
		}
	}
}
