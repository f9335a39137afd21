using System;
using System.Xml;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	/// <summary>
	/// An event as CreatePHDataXmlDocument writes it: the root element, then the title, each
	/// part of the start and end dates, the location, the category and the description.
	/// </summary>
	internal class EventPlaceHolderData
	{
		internal const string xmlRootNode = "VelleDorEventPlaceHolderData";

		internal string EventTitle;
		internal DateTime StartDate;
		internal DateTime EndDate;
		internal string Category;
		internal string Location;
		internal string Description;

		/// <summary>
		/// The event in the XML, or null when the XML is not event data.
		/// </summary>
		internal static EventPlaceHolderData Read(string sXml)
		{
			XmlDocument oPhDataDoc = new XmlDocument();
			oPhDataDoc.XmlResolver = null;
			try
			{
				oPhDataDoc.LoadXml(sXml);
			}
			catch (XmlException)
			{
				return null;
			}
			XmlElement oRoot = oPhDataDoc.DocumentElement;
			if (oRoot == null || oRoot.Name != xmlRootNode)
			{
				return null;
			}
			EventPlaceHolderData oData = new EventPlaceHolderData();
			oData.EventTitle = Text(oRoot, "Title");
			oData.StartDate = Date(oRoot, "Start");
			oData.EndDate = Date(oRoot, "End");
			oData.Location = Text(oRoot, "Location");
			oData.Category = Text(oRoot, "Category");
			oData.Description = Text(oRoot, "Description");
			return oData;
		}

		private static string Text(XmlElement oRoot, string sName)
		{
			XmlNode oNode = oRoot.SelectSingleNode(sName);
			return oNode == null ? "" : oNode.InnerText;
		}

		private static DateTime Date(XmlElement oRoot, string sPrefix)
		{
			return new DateTime(int.Parse(Text(oRoot, sPrefix + "Year")), int.Parse(Text(oRoot, sPrefix + "Month")), int.Parse(Text(oRoot, sPrefix + "Day")),
				int.Parse(Text(oRoot, sPrefix + "Hour")), int.Parse(Text(oRoot, sPrefix + "Minute")), int.Parse(Text(oRoot, sPrefix + "Second")));
		}
	}

	public partial class EventPlaceHolder
	{
		/// <summary>
		/// Fills the event fields from the placeholder's XML; XML that is not event data leaves
		/// them as they are.
		/// </summary>
		private void LoadPHDataXmlDocument(string sXml)
		{
			EventPlaceHolderData oData = EventPlaceHolderData.Read(sXml);
			if (oData != null)
			{
				EventTitle = oData.EventTitle;
				StartDate = oData.StartDate;
				EndDate = oData.EndDate;
				Location = oData.Location;
				Category = oData.Category;
				Description = oData.Description;
			}
		}
	}
}
