using System;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// Summary description for ProfileSavingEventArgs.
	/// </summary>
	public class ProfileSavingEventArgs : EventArgs
	{
		private string mstrValue; 
		private string mstrProfileName;
		private Microsoft.ContentManagement.Publishing.Posting mPosting;

		/// <summary>
		/// Carries the profile name, its value and the posting being profiled; all three are stored
		/// as given, and null is passed through unchecked.
		/// </summary>
		public ProfileSavingEventArgs(string Value, string ProfileName, Microsoft.ContentManagement.Publishing.Posting p )
		{
			// Value is the profile value being saved, read back unchanged through the Value
			// property.
			mstrValue = Value;
			mstrProfileName = ProfileName;
			mPosting = p;
		}  

		/// <summary>
		/// Value
		/// </summary>
		public string Value
		{
			get
			{
				return mstrValue;
			}
		}

		/// <summary>
		/// Name of the page profile
		/// </summary>
		public string ProfileName
		{
			get
			{
				return mstrProfileName;
			}
		}
	
		/// <summary>
		/// Returns the posting on which the profile is on.
		/// </summary>
		public Microsoft.ContentManagement.Publishing.Posting PostingToProfile
		{
			get
			{
				return mPosting;
			}
		}
	}
}
