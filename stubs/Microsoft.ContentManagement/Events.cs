// Stand-in for Microsoft Content Management Server 2002: the events raised when items of the
// repository change (saving, approving), handed to the handlers of PostingEvents.Current.
using System;
using System.ComponentModel;

namespace Microsoft.ContentManagement.Publishing.Events
{
	public enum PublishingAction
	{
		Approve,
		Create,
		CustomPropertyChange,
		Decline,
		Delete,
		Move,
		PlaceholderPropertyChange,
		PropertyChange,
		Submit
	}

	public class PublishingEventArgs : EventArgs
	{
		private readonly object target;
		private readonly PublishingAction action;
		private readonly CmsContext context;

		internal PublishingEventArgs(object target, PublishingAction action, CmsContext context)
		{
			this.target = target;
			this.action = action;
			this.context = context;
		}

		public object Target
		{
			get { return target; }
		}

		public PublishingAction Action
		{
			get { return action; }
		}

		public CmsContext Context
		{
			get { return context; }
		}
	}

	public class ChangingEventArgs : PublishingEventArgs
	{
		private bool cancel;

		internal ChangingEventArgs(object target, PublishingAction action, CmsContext context) : base(target, action, context)
		{
		}

		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}
	}

	public class ChangedEventArgs : PublishingEventArgs
	{
		internal ChangedEventArgs(object target, PublishingAction action, CmsContext context) : base(target, action, context)
		{
		}
	}

	public class PropertyChangingEventArgs : ChangingEventArgs
	{
		private readonly string propertyName;

		internal PropertyChangingEventArgs(object target, PublishingAction action, CmsContext context, string propertyName) : base(target, action, context)
		{
			this.propertyName = propertyName;
		}

		public string PropertyName
		{
			get { return propertyName; }
		}
	}

	public class PropertyChangedEventArgs : ChangedEventArgs
	{
		private readonly string propertyName;

		internal PropertyChangedEventArgs(object target, PublishingAction action, CmsContext context, string propertyName) : base(target, action, context)
		{
			this.propertyName = propertyName;
		}

		public string PropertyName
		{
			get { return propertyName; }
		}
	}

	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
	public delegate void ChangedEventHandler(object sender, ChangedEventArgs e);

	/// <summary>The events of changes to postings, one set per process.</summary>
	public class PostingEvents
	{
		private static readonly PostingEvents current = new PostingEvents();

		public static PostingEvents Current
		{
			get { return current; }
		}

		public event ChangingEventHandler Changing;
		public event ChangedEventHandler Changed;
		public event ChangedEventHandler Approved;

		/// <summary>Raises Changing; false when a handler cancelled the change.</summary>
		internal bool RaiseChanging(object target, PublishingAction action, CmsContext context)
		{
			ChangingEventArgs e = new ChangingEventArgs(target, action, context);
			if (Changing != null)
			{
				Changing(this, e);
			}
			return !e.Cancel;
		}

		internal void RaiseChanged(object target, PublishingAction action, CmsContext context)
		{
			ChangedEventArgs e = new ChangedEventArgs(target, action, context);
			if (Changed != null)
			{
				Changed(this, e);
			}
			// Approved is raised only after Changed, with the same arguments. This stub declares
			// no Approving event, whereas MCMS also offers Approving, so here an approval can be
			// cancelled only through Changing.
			if (action == PublishingAction.Approve && Approved != null)
			{
				Approved(this, e);
			}
		}
	}
}
