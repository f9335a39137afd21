/*
 * Exercises the nearest-places placeholder: searching by keywords and range, showing results and
 * the map, reporting an unknown place, panning and zooming the map, and choosing the entity type
 * in authoring. Each test first attaches a session, because the map specification is read from it,
 * then builds the placeholder on a page and loads its content. Only after that does it act on the
 * buttons or on MapPointProvider. The authoring test saves into the shared Nearest placeholder and
 * restores its original XML afterwards.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using VelleDor.ContentManagement.Publishing.Placeholders;
using Xunit;
using MapPoint = VelleDor.ContentManagement.Publishing.Placeholders.MapPointService;
using static VelleDor.Tests.Placeholders;

namespace VelleDor.Tests
{
	/// <summary>The nearest-places placeholder against the MapPoint stand-in that scripts/test serves.</summary>
	public class NearestTests
	{
		private const string Nearest = "NRNODEGUID=9A2F3C10-1B44-4D6E-8C0A-000000000023";

		private static void WithSession()
		{
			// Attaches an in-process session with a 20-minute timeout to the current context; the
			// pan and zoom test reads the map specification back from it.
			SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
		}

		private static NearestPlaceholderExample Placeholder()
		{
			NearestPlaceholderExample nearest = new NearestPlaceholderExample();
			nearest.ID = "nearest";
			nearest.PlaceholderToBind = "Nearest";
			OnPage(nearest);
			// The placeholder is put on a page before its children are built.
			Call(nearest, "EnsureChildControls");
			return nearest;
		}

		[Fact]
		public void SearchListsTheNearestPointsWithinTheRange()
		{
			WebHost.Run("Templates/Nearest.aspx", Nearest, () =>
			{
				WithSession();
				NearestPlaceholderExample nearest = Placeholder();
				Call(nearest, "LoadPlaceholderContentForPresentation", Args(""));
				((TextBox)Field(nearest, "tbKeywords")).Text = "vd1 1aa";
				((DropDownList)Field(nearest, "ddlRange")).SelectedValue = "5";
				// The click handler is called directly, with no sender.
				nearest.btnSearch_Click(null, EventArgs.Empty);
				NearestResult[] results = nearest.MapPointProvider.NearestResults;
				// A range of 5 around "vd1 1aa" yields two places, with the higher score first.
				Assert.Equal(2, results.Length);
				Assert.Equal("Central Library", results[0].Name);
				Assert.Equal("North Library", results[1].Name);
				Assert.True(results[0].Score > results[1].Score);
				// The address parts are joined with ", " in the results table.
				Assert.Contains("1 High Street, Velledor, VD1 1AB", Render((Control)Field(nearest, "tblSearchResults")));
				Assert.True(nearest.MapPointProvider.MapRendered);

				// an address holding a brace is shown as it is
				results[1] = new NearestResult(2, 0.5, "Mill Yard", "Unit {4}", "Velledor", null, "VD1 1AB", "United Kingdom", 0, 0);
				// The table is rebuilt from the same array, so the new address shows without a new
				// search.
				Call(nearest, "PopulateNearestResults");
				Assert.Contains("Unit {4}, Velledor, VD1 1AB", Render((Control)Field(nearest, "tblSearchResults")));

				// Narrowing the range to 2 and searching again leaves one place.
				nearest.MapPointProvider.Range = 2;
				nearest.MapPointProvider.FindNearest();
				Assert.Single(nearest.MapPointProvider.NearestResults);
			});
		}

		[Fact]
		public void UnknownPlaceShowsTheControlsMessage()
		{
			WebHost.Run("Templates/Nearest.aspx", Nearest, () =>
			{
				WithSession();
				NearestPlaceholderExample nearest = Placeholder();
				Call(nearest, "LoadPlaceholderContentForPresentation", Args(""));
				((TextBox)Field(nearest, "tbKeywords")).Text = "Atlantis";
				nearest.btnSearch_Click(null, EventArgs.Empty);
				// An unknown place ends the search: the location error panel shows and the results
				// panel stays hidden.
				Assert.False(nearest.MapPointProvider.SearchActive);
				Assert.True(((Panel)Field(nearest, "pnlResultsLocationError")).Visible);
				Assert.False(((Panel)Field(nearest, "pnlResults")).Visible);
			});
		}

		[Fact]
		public void PanAndZoomChangeTheMapSpecification()
		{
			WebHost.Run("Templates/Nearest.aspx", Nearest, () =>
			{
				WithSession();
				NearestPlaceholderExample nearest = Placeholder();
				Call(nearest, "LoadPlaceholderContentForPresentation", Args(""));
				nearest.MapPointProvider.Keywords = "Velledor";
				nearest.MapPointProvider.FindNearest();
				// After one zoom in, one step east and one step north, the session's specification
				// is expected to hold a zoom of 0.75 and pans of 0.25 each, checked to three
				// decimals.
				nearest.btnMoveIn_Click(null, EventArgs.Empty);
				nearest.btnMoveEast_Click(null, EventArgs.Empty);
				nearest.btnMoveNorth_Click(null, EventArgs.Empty);
				MapPoint.MapSpecification map = (MapPoint.MapSpecification)HttpContext.Current.Session["myMapSpec"];
				Assert.Equal(0.75, map.Options.Zoom, 3);
				Assert.Equal(0.25, map.Options.PanHorizontal, 3);
				Assert.Equal(0.25, map.Options.PanVertical, 3);
				Assert.Equal("image/GIF", NearestMapPointProvider.MapImageMimeType);
				// The first four bytes "GIF8" are the GIF file signature, which matches the MIME
				// type.
				Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(NearestMapPointProvider.MapImageBits, 0, 4));
			});
		}

		[Fact]
		public void AuthoringOffersTheEntityTypesAndSavesTheChoice()
		{
			WebHost.Run("Templates/Nearest.aspx", Nearest + "&WBCMODE=AuthoringReedit", () =>
			{
				XmlPlaceholder stored = (XmlPlaceholder)CmsHttpContext.Current.Posting.Placeholders["Nearest"];
				string original = stored.XmlAsString;
				NearestPlaceholderExample nearest = Placeholder();
				Call(nearest, "LoadPlaceholderContentForAuthoring", Args(""));
				DropDownList types = (DropDownList)Find(nearest, "ddlEntityType");
				// Before any edit the stored choice SIC4013 is selected, and the list starts with
				// "Cash machine".
				Assert.Equal("SIC4013", types.SelectedValue);
				Assert.Equal("Cash machine", types.Items[0].Text);
				// The literal right after the list describes the data source the types come from.
				Assert.Contains("MapPoint.EU (1.0): Places of the stand-in gazetteer", ((LiteralControl)types.Parent.Controls[types.Parent.Controls.IndexOf(types) + 1]).Text);

				types.SelectedValue = "SIC5800";
				Call(nearest, "SavePlaceholderContent", Args("Save"));
				// The chosen value is saved under EntityTypeValue, and a fresh placeholder below
				// loads it back.
				Assert.Contains("<EntityTypeValue>SIC5800</EntityTypeValue>", stored.XmlAsString);

				NearestPlaceholderExample reedit = Placeholder();
				Call(reedit, "LoadPlaceholderContentForAuthoring", Args(""));
				Assert.Equal("SIC5800", ((DropDownList)Find(reedit, "ddlEntityType")).SelectedValue);
				stored.XmlAsString = original;
			});
		}
	}
}
