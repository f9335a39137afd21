using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.ContentManagement.Publishing;

namespace VelleDor.Tests
{
	/// <summary>
	/// Drives a placeholder control as its page would, past the licence check in OnInit: the
	/// stand-in's steps are called directly, inside a WebHost request.
	/// </summary>
	public static class Placeholders
	{
		public static object Call(Control control, string method, params object[] args)
		{
			try
			{
				return control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(control, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>Event arguments of the named kind for the current posting.</summary>
		public static object Args(string kind)
		{
			Type type = typeof(Microsoft.ContentManagement.WebControls.BasePlaceholderControl).Assembly.GetType("Microsoft.ContentManagement.WebControls.PlaceholderControl" + kind + "EventArgs");
			return Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { CmsHttpContext.Current.Posting }, null);
		}

		/// <summary>A page with a server form holding the control, serving the current request.</summary>
		public static Page OnPage(Control control)
		{
			Page page = new Page();
			// there was no earlier response whose controls the post could be checked against
			page.EnableEventValidation = false;
			foreach (FieldInfo field in typeof(Page).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (field.FieldType == typeof(HttpContext))
				{
					field.SetValue(page, HttpContext.Current);
				}
				else if (field.FieldType == typeof(HttpRequest))
				{
					field.SetValue(page, HttpContext.Current.Request);
				}
				else if (field.FieldType == typeof(HttpResponse))
				{
					field.SetValue(page, HttpContext.Current.Response);
				}
			}
			HtmlForm form = new HtmlForm();
			page.Controls.Add(form);
			form.Controls.Add(control);
			return page;
		}

		/// <summary>Loads the posted form into the controls, as the page does before Load.</summary>
		public static void Post(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				IPostBackDataHandler handler = child as IPostBackDataHandler;
				if (handler != null)
				{
					handler.LoadPostData(child.UniqueID, HttpContext.Current.Request.Form);
				}
				Post(child);
			}
		}

		public static string Render(Control control)
		{
			StringWriter text = new StringWriter();
			control.RenderControl(new HtmlTextWriter(text));
			return text.ToString();
		}

		public static Control Find(Control parent, string id)
		{
			foreach (Control child in parent.Controls)
			{
				Control found = child.ID == id ? child : Find(child, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
