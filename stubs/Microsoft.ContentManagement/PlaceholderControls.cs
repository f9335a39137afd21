// Stand-in for Microsoft Content Management Server 2002: the base of placeholder controls and
// the Web Author console's actions, posted by the template page as the form field cmsAction
// (Save: every placeholder control saves its content and the posting is saved; Approve: the
// current posting is approved).
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Events;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;

namespace Microsoft.ContentManagement.WebControls
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class SupportedPlaceholderDefinitionTypeAttribute : Attribute
	{
		public SupportedPlaceholderDefinitionTypeAttribute(Type definitionType)
		{
		}
	}

	public class PlaceholderControlEventArgs : EventArgs
	{
		private readonly Posting posting;

		internal PlaceholderControlEventArgs(Posting posting)
		{
			this.posting = posting;
		}

		public Posting Posting
		{
			get { return posting; }
		}
	}

	public class PlaceholderControlCancelEventArgs : PlaceholderControlEventArgs
	{
		private bool cancel;

		internal PlaceholderControlCancelEventArgs(Posting posting) : base(posting)
		{
		}

		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}
	}

	public class PlaceholderControlSavingEventArgs : PlaceholderControlCancelEventArgs
	{
		internal PlaceholderControlSavingEventArgs(Posting posting) : base(posting)
		{
		}

		public bool IsTemporarySaveForPreview
		{
			// Always false, because this stub makes no preview saves. MCMS sets this during the
			// temporary save behind a preview.
			get { return false; }
		}
	}

	public class PlaceholderControlSaveEventArgs : PlaceholderControlEventArgs
	{
		internal PlaceholderControlSaveEventArgs(Posting posting) : base(posting)
		{
		}

		public bool IsTemporarySaveForPreview
		{
			get { return false; }
		}
	}

	/// <summary>The error codes of the Web Author's error events.</summary>
	public class ErrorModeContainer
	{
		public const string FailedSavePlaceholder = "FailedSavePlaceholder";
	}

	/// <summary>The container of a placeholder control's authoring or presentation controls.</summary>
	public class BaseModeContainer : Control, INamingContainer
	{
	}

	public abstract class BasePlaceholderControl : Control, INamingContainer
	{
		private const string AuthoringContainerID = "AuthoringModeControlsContainer";
		private const string PresentationContainerID = "PresentationModeControlsContainer";
		private string placeholderToBind = "";

		public string PlaceholderToBind
		{
			get { return placeholderToBind; }
			set { placeholderToBind = value; }
		}

		/// <summary>The bound placeholder of the current posting, or null.</summary>
		public Placeholder BoundPlaceholder
		{
			get
			{
				CmsHttpContext cms = CmsHttpContext.Current;
				return cms == null || cms.Posting == null ? null : cms.Posting.Placeholders[placeholderToBind];
			}
		}

		private static bool Authoring
		{
			get
			{
				WebAuthorContextMode mode = WebAuthorContext.Current.Mode;
				return mode == WebAuthorContextMode.AuthoringNew || mode == WebAuthorContextMode.AuthoringReedit;
			}
		}

		protected abstract void CreateAuthoringChildControls(BaseModeContainer authoringContainer);
		protected abstract void CreatePresentationChildControls(BaseModeContainer presentationContainer);
		protected abstract void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e);
		protected abstract void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e);
		protected abstract void SavePlaceholderContent(PlaceholderControlSaveEventArgs e);

		protected virtual void OnPopulatingDefaultContent(PlaceholderControlCancelEventArgs e)
		{
		}

		protected virtual void OnSavingContent(PlaceholderControlSavingEventArgs e)
		{
		}

		private bool presentationCreated;

		/// <summary>Whether the presentation controls were created (not the authoring ones).</summary>
		protected bool PresentationChildControlsAreAvailable
		{
			get { return presentationCreated; }
		}

		protected override void CreateChildControls()
		{
			BaseModeContainer container = new BaseModeContainer();
			if (Authoring)
			{
				container.ID = AuthoringContainerID;
				Controls.Add(container);
				CreateAuthoringChildControls(container);
			}
			else
			{
				container.ID = PresentationContainerID;
				Controls.Add(container);
				CreatePresentationChildControls(container);
				presentationCreated = true;
			}
		}

		/// <summary>The control's output, wrapped in a span.</summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span id=\"" + ClientID + "\">");
			base.Render(writer);
			writer.Write("</span>");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();
			Posting posting = CmsHttpContext.Current.Posting;
			bool firstRequest = Page == null || !Page.IsPostBack;
			if (!Authoring)
			{
				LoadPlaceholderContentForPresentation(new PlaceholderControlEventArgs(posting));
			}
			else if (firstRequest)
			{
				if (WebAuthorContext.Current.Mode == WebAuthorContextMode.AuthoringNew)
				{
					OnPopulatingDefaultContent(new PlaceholderControlCancelEventArgs(posting));
				}
				LoadPlaceholderContentForAuthoring(new PlaceholderControlEventArgs(posting));
			}
		}

		/// <summary>Saves this control's content; false when the saving was cancelled.</summary>
		internal bool Save(Posting posting)
		{
			EnsureChildControls();
			PlaceholderControlSavingEventArgs saving = new PlaceholderControlSavingEventArgs(posting);
			OnSavingContent(saving);
			if (saving.Cancel)
			{
				return false;
			}
			Placeholder placeholder = BoundPlaceholder;
			CmsContext context = CmsHttpContext.Current;
			if (!PostingEvents.Current.RaiseChanging(placeholder, PublishingAction.PlaceholderPropertyChange, context))
			{
				return false;
			}
			SavePlaceholderContent(new PlaceholderControlSaveEventArgs(posting));
			PostingEvents.Current.RaiseChanged(placeholder, PublishingAction.PlaceholderPropertyChange, context);
			return true;
		}

		internal static ArrayList FindAll(Control parent, ArrayList found)
		{
			foreach (Control child in parent.Controls)
			{
				if (child is BasePlaceholderControl)
				{
					found.Add(child);
				}
				FindAll(child, found);
			}
			return found;
		}
	}

	/// <summary>Edits an Html placeholder in a text area, and shows its HTML.</summary>
	public class HtmlPlaceholderControl : BasePlaceholderControl
	{
		private TextBox editor;
		private Literal display;
		private Unit editControlHeight = Unit.Empty;
		private Unit editControlWidth = Unit.Empty;

		public Unit EditControlHeight
		{
			get { return editControlHeight; }
			set { editControlHeight = value; }
		}

		public Unit EditControlWidth
		{
			get { return editControlWidth; }
			set { editControlWidth = value; }
		}

		/// <summary>The HTML being edited or shown.</summary>
		public string Html
		{
			get
			{
				EnsureChildControls();
				return editor != null ? editor.Text : display.Text;
			}
		}

		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
			// A plain multiline text box takes the place of the rich HTML editor that MCMS shows
			// when authoring.
			editor = new TextBox();
			editor.ID = "HtmlEditor";
			editor.TextMode = TextBoxMode.MultiLine;
			editor.Height = editControlHeight;
			editor.Width = editControlWidth;
			authoringContainer.Controls.Add(editor);
		}

		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{
			display = new Literal();
			presentationContainer.Controls.Add(display);
		}

		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			EnsureChildControls();
			editor.Text = ((HtmlPlaceholder)BoundPlaceholder).Html;
		}

		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			EnsureChildControls();
			display.Text = ((HtmlPlaceholder)BoundPlaceholder).Html;
		}

		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			EnsureChildControls();
			// the text area may be posted back with the indentation it was rendered with
			((HtmlPlaceholder)BoundPlaceholder).Html = editor.Text.Trim();
		}
	}

	/// <summary>Edits an Image placeholder's source and alternate text, and shows the image.</summary>
	public class SingleImagePlaceholderControl : BasePlaceholderControl
	{
		private TextBox source;
		private TextBox alternate;
		private Image display;

		protected override void CreateAuthoringChildControls(BaseModeContainer authoringContainer)
		{
			// Two plain text boxes, for the source URL and the alternate text, take the place of
			// the MCMS dialog for choosing an image.
			source = new TextBox();
			source.ID = "ImageSrc";
			alternate = new TextBox();
			alternate.ID = "ImageAlt";
			authoringContainer.Controls.Add(source);
			authoringContainer.Controls.Add(alternate);
		}

		protected override void CreatePresentationChildControls(BaseModeContainer presentationContainer)
		{
			display = new Image();
			presentationContainer.Controls.Add(display);
		}

		protected override void LoadPlaceholderContentForAuthoring(PlaceholderControlEventArgs e)
		{
			EnsureChildControls();
			ImagePlaceholder image = (ImagePlaceholder)BoundPlaceholder;
			source.Text = image.Src;
			alternate.Text = image.Alt;
		}

		protected override void LoadPlaceholderContentForPresentation(PlaceholderControlEventArgs e)
		{
			EnsureChildControls();
			ImagePlaceholder image = (ImagePlaceholder)BoundPlaceholder;
			display.ImageUrl = image.Src;
			display.AlternateText = image.Alt;
			display.Visible = image.Src.Length > 0;
		}

		protected override void SavePlaceholderContent(PlaceholderControlSaveEventArgs e)
		{
			EnsureChildControls();
			ImagePlaceholder image = (ImagePlaceholder)BoundPlaceholder;
			image.Src = source.Text;
			image.Alt = alternate.Text;
		}
	}

	/// <summary>
	/// Carries out the console's actions: registered in the site's web.config, it watches each
	/// page for the posted cmsAction.
	/// </summary>
	public class CmsConsoleModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.PreRequestHandlerExecute += new EventHandler(Application_PreRequestHandlerExecute);
		}

		public void Dispose()
		{
		}

		private static void Application_PreRequestHandlerExecute(object sender, EventArgs e)
		{
			Page page = ((HttpApplication)sender).Context.Handler as Page;
			if (page != null)
			{
				page.LoadComplete += new EventHandler(Page_LoadComplete);
			}
		}

		/// <summary>Carries out the console action the page posted.</summary>
		private static void Page_LoadComplete(object sender, EventArgs e)
		{
			Page page = (Page)sender;
			string action = page.Request.Form["cmsAction"];
			CmsHttpContext cms = CmsHttpContext.Current;
			Posting posting = cms.Posting;
			if (posting == null || action == null)
			{
				return;
			}
			// Only Save and Approve are carried out, and any other posted action does nothing. The
			// MCMS console also offers actions such as Submit, Decline and Delete.
			if (action == "Save")
			{
				bool saved = true;
				foreach (BasePlaceholderControl control in BasePlaceholderControl.FindAll(page, new ArrayList()))
				{
					saved &= control.Save(posting);
				}
				if (saved)
				{
					bool created = posting.NewIn != null;
					posting.Save();
					if (created)
					{
						PostingEvents.Current.RaiseChanged(posting, PublishingAction.Create, cms);
						page.Response.Redirect(posting.Url + "&WBCMODE=AuthoringReedit");
					}
				}
			}
			else if (action == "Approve" && PostingEvents.Current.RaiseChanging(posting, PublishingAction.Approve, cms))
			{
				posting.Approve();
				PostingEvents.Current.RaiseChanged(posting, PublishingAction.Approve, cms);
			}
		}

	}
}
