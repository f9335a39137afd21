// Stand-in for Microsoft Content Management Server 2002: the contexts through which the code
// reaches the repository (see Repository.cs).
using System;
using System.Xml;

namespace Microsoft.ContentManagement.Publishing
{
	public class Searches
	{
		internal Searches()
		{
		}

		/// <summary>The item with that GUID (braced or not, any case), or null.</summary>
		public HierarchyItem GetByGuid(string guid)
		{
			return Repository.Wrap(Repository.FindByGuid(guid));
		}

		/// <summary>The item at an MCMS path such as /Channels/news/item1, or null.</summary>
		public HierarchyItem GetByPath(string path)
		{
			return Repository.Wrap(Repository.FindByPath(path));
		}
	}

	public abstract class CmsContext : IDisposable
	{
		private readonly Searches searches = new Searches();
		internal PublishingMode mode = PublishingMode.Published;

		public Searches Searches
		{
			get { return searches; }
		}

		public Channel RootChannel
		{
			get { return (Channel)searches.GetByPath("/Channels"); }
		}

		public PublishingMode Mode
		{
			get { return mode; }
		}

		/// <summary>The signed-in user, or null.</summary>
		public User User
		{
			get { return User.Current; }
		}

		public bool UserCanAuthor
		{
			get { return User.Current != null && User.Current.CanAuthor; }
		}

		public bool UserCanApprove
		{
			get { return User.Current != null && User.Current.CanApprove; }
		}

		/// <summary>Writes every change back to the repository file.</summary>
		public void CommitAll()
		{
			Repository.Save();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>The context of a program outside a web request.</summary>
	public class CmsApplicationContext : CmsContext
	{
		public void AuthenticateAsCurrentUser()
		{
			XmlDocument loaded = Repository.Document;
		}

		/// <summary>Succeeds only for a user listed in the repository with that password.</summary>
		public void AuthenticateAsUser(string logon, string password, PublishingMode publishingMode)
		{
			XmlElement user = Repository.FindUser(logon);
			if (user == null)
			{
				throw new CmsAccessDeniedException("Access denied", new Exception("The user " + logon + " is not known to the server."));
			}
			if (user.GetAttribute("password") != password)
			{
				throw new CmsAccessDeniedException("Access denied", new Exception("The password given for " + logon + " is wrong."));
			}
			mode = publishingMode;
			User.Signed = new User(user);
		}
	}
}

namespace Microsoft.ContentManagement.Publishing
{
	/// <summary>The context of a page: its channel and posting.</summary>
	public abstract class CmsAspContext : CmsContext
	{
		internal Channel channel;
		internal Posting posting;

		public Channel Channel
		{
			get { return channel; }
		}

		public Posting Posting
		{
			get { return posting; }
		}
	}

	/// <summary>
	/// The context of a web request: NRNODEGUID names the current posting (its parent is the
	/// current channel) or channel, NRMODE the publishing mode; with WBCMODE=AuthoringNew,
	/// NRCHANNELGUID and NRTEMPLATEGUID make a new, unsaved posting of that template there.
	/// </summary>
	public class CmsHttpContext : CmsAspContext
	{
		public static CmsHttpContext Current
		{
			get
			{
				System.Web.HttpContext http = System.Web.HttpContext.Current;
				if (http == null)
				{
					return null;
				}
				CmsHttpContext context = (CmsHttpContext)http.Items[typeof(CmsHttpContext)];
				if (context == null)
				{
					context = new CmsHttpContext(http.Request.QueryString);
					http.Items[typeof(CmsHttpContext)] = context;
				}
				return context;
			}
		}

		private CmsHttpContext(System.Collections.Specialized.NameValueCollection query)
		{
			string nodeMode = query["NRMODE"];
			if (nodeMode != null && nodeMode.Length > 0)
			{
				mode = (PublishingMode)Enum.Parse(typeof(PublishingMode), nodeMode, true);
			}
			string node = query["NRNODEGUID"];
			HierarchyItem item = node == null ? null : Searches.GetByGuid(node);
			if (string.Compare(query["WBCMODE"], "AuthoringNew", true) == 0 && query["NRCHANNELGUID"] != null)
			{
				Template template = Searches.GetByGuid(query["NRTEMPLATEGUID"] ?? "") as Template;
				Channel parent = Searches.GetByGuid(query["NRCHANNELGUID"]) as Channel;
				if (template != null && parent != null)
				{
					item = Posting.CreateNew(parent, template);
				}
			}
			posting = item as Posting;
			channel = posting != null ? (Channel)posting.Parent : item as Channel;
		}
	}
}

namespace Microsoft.ContentManagement.Publishing
{
	/// <summary>
	/// A repository user (<user logon="WINNT://DOMAIN/name" password="..." rights="author approve"/>).
	/// In a web request the user is the request's signed-in user, else the one named by
	/// appSettings "CmsUser" (the site's Windows sign-in); in a program, the one authenticated.
	/// </summary>
	public class User
	{
		[ThreadStatic]
		internal static User Signed;
		private readonly XmlElement element;

		internal User(XmlElement element)
		{
			this.element = element;
		}

		internal static User Current
		{
			get
			{
				System.Web.HttpContext http = System.Web.HttpContext.Current;
				if (http == null)
				{
					return Signed;
				}
				string logon = http.User != null && http.User.Identity.IsAuthenticated
					? http.User.Identity.Name
					: System.Configuration.ConfigurationManager.AppSettings["CmsUser"];
				XmlElement user = logon == null ? null : Repository.FindUser(logon.StartsWith("WINNT://") ? logon : "WINNT://" + logon.Replace('\\', '/'));
				return user == null ? null : new User(user);
			}
		}

		/// <summary>The logon, WINNT://DOMAIN/name.</summary>
		public string ServerAccountName
		{
			get { return element.GetAttribute("logon"); }
		}

		private bool Has(string right)
		{
			return (" " + element.GetAttribute("rights") + " ").IndexOf(" " + right + " ") >= 0;
		}

		internal bool CanAuthor
		{
			get { return Has("author"); }
		}

		internal bool CanApprove
		{
			get { return Has("approve"); }
		}
	}
}
