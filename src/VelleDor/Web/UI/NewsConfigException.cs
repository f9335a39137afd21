using System;

namespace VelleDor.Web.UI
{
	/// <summary>
	/// Raised when the news configuration is invalid
	/// </summary>
	internal class NewsConfigException : Exception
	{
		#region Private Variables
		/// <summary>
		/// These fields back the new Source and Message members, which hide the base Exception
		/// properties.
		/// </summary>
		private string _source = "";
		private string _message = "";
		#endregion
		#region Constructors
		internal NewsConfigException()
		{
		}
		/// <summary>
		/// Creates the exception with the specified source and message
		/// </summary>
		/// <param name="source">Where the error occurred</param>
		/// <param name="message">Description of the error</param>
		internal NewsConfigException(string source, string message) : base(message)
		{
			Source = source;
			Message = message;
		}
		#endregion
		#region Properties
		internal new string Source
		{
			get
			{
				return _source;
			}
			set
			{
				_source = value;
			}
		}
		/// <summary>
		/// Code that reads Message through an Exception reference gets the message given to the
		/// constructor.
		/// </summary>
		internal new string Message
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
			}
		}
		#endregion
	}
}
