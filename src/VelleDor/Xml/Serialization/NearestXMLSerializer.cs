using System;
using System.Xml;

using VelleDor.ContentManagement.Publishing.Placeholders;

namespace VelleDor.Xml.Serialization
{
	/// <summary>
	/// XML Serializer class for NearestPlaceholder values
	/// </summary>
	internal class NearestXMLSerializer
	{

		#region Private Members

		private string	entityTypeValue;
		private string	keywords;
		private string	mapPointDataSource;
		private string	pointsOfInterestDataSource;
		private int		range;

		#endregion

		#region Public Members

		/// <summary>
		/// A new serializer starts with the defaults: range 10 and the EU data sources.
		/// </summary>
		internal NearestXMLSerializer()
		{
			SetDefaultState();
		}

		// Initialise the serializer with content retrieved from the CMS
		internal NearestXMLSerializer(string xml)
		{
			this.XML = xml;
		}

		// Reset the placeholder content to its default state
		private void SetDefaultState()
		{
			// Empty strings here make EntityTypeValue and Keywords return null until real values
			// are loaded.
			this.entityTypeValue = "";
			this.keywords = "";
			this.range = 10;
			this.mapPointDataSource = "MapPoint.EU";
			this.pointsOfInterestDataSource = "NavTech.EU";
		}

		// Encode a value as XML element text
		private static string EscapeText(string value)
		{
			if(value == null)
				return null;
			return System.Security.SecurityElement.Escape(value);
		}

		// XML represenation of the placeholder state
		internal string XML
		{
			get
			{
				// The numbered slots are not in element order: Range uses {2}, and the two data
				// sources use {3} and {4}.
				string xml = "<Nearest>" + 
					"<EntityTypeValue>{0}</EntityTypeValue>" + 
					"<Keywords>{1}</Keywords>" +
					"<MapPointDataSource>{3}</MapPointDataSource>" +
					"<PointsOfInterestDataSource>{4}</PointsOfInterestDataSource>" +
					"<Range>{2}</Range>" + 
					"</Nearest>";
				return string.Format(xml, 
					EscapeText(this.entityTypeValue),
					EscapeText(this.keywords),
					this.range,
					EscapeText(this.mapPointDataSource),
					EscapeText(this.pointsOfInterestDataSource));
			}
			// Defaults are applied first, so any missing element or Range that won't parse keeps
			// its default instead of failing the whole load. Badly formed XML still throws from
			// LoadXml.
			set
			{
				// set the default state of the placeholder members
				SetDefaultState();
				XmlDocument xml = new XmlDocument();
				// With no resolver, no external resources are fetched while the XML loads.
				xml.XmlResolver = null;
				xml.LoadXml(value);
				// retrieve placeholder member values from XML fragment

				// Entity Type Value
				try
				{
					this.entityTypeValue = xml.SelectSingleNode("/Nearest/EntityTypeValue").InnerText;
				}
				catch{} // do nothing, leave empty
				// Keywords
				try
				{
					this.keywords = xml.SelectSingleNode("/Nearest/Keywords").InnerText;
				}
				catch{}
				// MapPoint DataSource
				try
				{
					this.mapPointDataSource = xml.SelectSingleNode("/Nearest/MapPointDataSource").InnerText;
				}
				catch{}
				// PointsOfInterest DataSource
				try
				{
					this.pointsOfInterestDataSource = xml.SelectSingleNode("/Nearest/PointsOfInterestDataSource").InnerText;
				}
				catch{}
				// Range
				try
				{
					this.range = int.Parse(xml.SelectSingleNode("/Nearest/Range").InnerText);
				}
				catch{ }
			}
		}

		// Placeholder members exposed by the serializer class
		internal string EntityTypeValue
		{
			// A value that is blank or only spaces counts as "not set" and is returned as null.
			get
			{	
				if(entityTypeValue == null)
					return null;
				if(entityTypeValue.Trim().Length == 0)
					return null;
				return entityTypeValue;
			}
			set
			{
				entityTypeValue=value;
			}
		}
		internal string Keywords
		{
			get
			{	
				if(keywords == null)
					return keywords;
				if(keywords.Trim().Length == 0)
					return null;
				return keywords;
			}
			set
			{
				keywords = value;
			}
		}
		internal string MapPointDataSource
		{
			get{	return mapPointDataSource;}
			set
			{
				mapPointDataSource = value;
			}
		}
		internal string PointsOfInterestDataSource
		{
			get{	return pointsOfInterestDataSource;}
			set
			{
				pointsOfInterestDataSource = value;
			}
		}
		internal int Range
		{
			get{	return range;}
			set
			{
				range = value;
			}
		}
		#endregion
	}
}
