namespace VelleDor.Web.UI.WebControls
{
	/// <summary>
	///		The presentation modes of the accessibility control
	/// </summary>
	public enum Mode
	{
		/// <summary>
		/// Display renders the size and colour links in the page body; Head renders stylesheet
		/// links for the page head.
		/// </summary>
		Display = 1,
		Head = 2
	}
}
