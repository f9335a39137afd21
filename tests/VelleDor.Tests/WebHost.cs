using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace VelleDor.Tests
{
	/// <summary>
	/// Runs test code inside an ASP.NET application domain rooted at the test's output folder
	/// (its web.config is the tests' App.config), with HttpContext.Current set to a request of
	/// the given page and query.
	/// </summary>
	public class WebHost : MarshalByRefObject
	{
		private static WebHost host;

		public static void Run(string page, string query, Action body)
		{
			Run(page, query, null, body);
		}

		/// <summary>As Run, a POST of the url-encoded form when form is given.</summary>
		public static void Run(string page, string query, string form, Action body)
		{
			if (host == null)
			{
				// ASP.NET loads the application's assemblies from its bin folder only
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				Directory.CreateDirectory(Path.Combine(dir, "bin"));
				foreach (string file in Directory.GetFiles(dir))
				{
					if (file.EndsWith(".dll") || file.EndsWith(".exe"))
					{
						File.Copy(file, Path.Combine(Path.Combine(dir, "bin"), Path.GetFileName(file)), true);
					}
				}
				host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", AppDomain.CurrentDomain.BaseDirectory);
			}
			host.Execute(page, query, form, body);
		}

		public void Execute(string page, string query, string form, Action body)
		{
			StringWriter output = new StringWriter();
			HttpContext.Current = new HttpContext(form == null ? new SimpleWorkerRequest(page, query, output) : new PostRequest(page, query, form, output));
			try
			{
				body();
			}
			catch (Exception e)
			{
				// the assertions' exceptions do not cross application domains
				throw new Exception(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		private class PostRequest : SimpleWorkerRequest
		{
			private readonly byte[] body;

			public PostRequest(string page, string query, string form, TextWriter output) : base(page, query, output)
			{
				body = System.Text.Encoding.UTF8.GetBytes(form);
			}

			public override string GetHttpVerbName()
			{
				return "POST";
			}

			public override string GetKnownRequestHeader(int index)
			{
				if (index == HeaderContentType)
				{
					return "application/x-www-form-urlencoded";
				}
				if (index == HeaderAcceptLanguage)
				{
					return "en-GB";
				}
				return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return body;
			}

			public override int GetPreloadedEntityBodyLength()
			{
				return body.Length;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return true;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
