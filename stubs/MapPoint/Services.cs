// Stand-in for the MapPoint .NET web services (common, find and render): answers the
// operations the nearest-places placeholder calls from the gazetteer in
// App_Data/gazetteer.xml. GetMap does not draw a map: it returns a blank image of the asked
// size and format.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using VelleDor.ContentManagement.Publishing.Placeholders.MapPointService;

namespace MapPoint
{
	internal class Gazetteer
	{
		internal const string Namespace = "http://s.mappoint.net/mappoint-30/";
		private static XmlDocument document;

		internal static XmlDocument Document
		{
			get
			{
				if (document == null)
				{
					XmlDocument loaded = new XmlDocument();
					loaded.Load(HttpContext.Current.Server.MapPath("~/App_Data/gazetteer.xml"));
					document = loaded;
				}
				return document;
			}
		}

		internal static Location ToLocation(XmlElement item)
		{
			Location location = new Location();
			location.LatLong = new LatLong();
			location.LatLong.Latitude = XmlConvert.ToDouble(item.GetAttribute("latitude"));
			location.LatLong.Longitude = XmlConvert.ToDouble(item.GetAttribute("longitude"));
			location.Entity = new Entity();
			location.Entity.Name = item.GetAttribute("name");
			location.Entity.DisplayName = item.GetAttribute("name");
			location.Entity.TypeName = item.GetAttribute("entityType");
			location.Address = new Address();
			location.Address.AddressLine = item.GetAttribute("addressLine");
			location.Address.PrimaryCity = item.GetAttribute("city");
			location.Address.PostalCode = item.GetAttribute("postcode");
			location.Address.CountryRegion = item.GetAttribute("country");
			return location;
		}

		/// <summary>The great-circle distance in miles, the unit the placeholder offers.</summary>
		internal static double Distance(LatLong a, LatLong b)
		{
			double radians = Math.PI / 180;
			double dLat = (b.Latitude - a.Latitude) * radians;
			double dLong = (b.Longitude - a.Longitude) * radians;
			double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
				+ Math.Cos(a.Latitude * radians) * Math.Cos(b.Latitude * radians) * Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
			return 2 * 3963.2 * Math.Asin(Math.Sqrt(h));
		}
	}

	[WebService(Namespace = Gazetteer.Namespace)]
	public class CommonService : WebService
	{
		[WebMethod]
		[SoapDocumentMethod(Gazetteer.Namespace + "GetEntityTypes", RequestNamespace = Gazetteer.Namespace, ResponseNamespace = Gazetteer.Namespace)]
		public EntityType[] GetEntityTypes(string dataSourceName)
		{
			ArrayList types = new ArrayList();
			foreach (XmlElement type in Gazetteer.Document.SelectNodes("/gazetteer/dataSource[@name='" + dataSourceName.Replace("'", "") + "']/entityType"))
			{
				EntityType entityType = new EntityType();
				entityType.Name = type.GetAttribute("name");
				entityType.DisplayName = type.GetAttribute("displayName");
				types.Add(entityType);
			}
			return (EntityType[])types.ToArray(typeof(EntityType));
		}

		[WebMethod]
		[SoapDocumentMethod(Gazetteer.Namespace + "GetDataSourceInfo", RequestNamespace = Gazetteer.Namespace, ResponseNamespace = Gazetteer.Namespace)]
		public DataSource[] GetDataSourceInfo(string[] dataSourceNames)
		{
			ArrayList sources = new ArrayList();
			foreach (string name in dataSourceNames)
			{
				XmlElement source = (XmlElement)Gazetteer.Document.SelectSingleNode("/gazetteer/dataSource[@name='" + name.Replace("'", "") + "']");
				if (source != null)
				{
					DataSource info = new DataSource();
					info.Name = name;
					info.Version = source.GetAttribute("version");
					info.Description = source.GetAttribute("description");
					info.Capability = (DataSourceCapability)Enum.Parse(typeof(DataSourceCapability), source.GetAttribute("capability"));
					sources.Add(info);
				}
			}
			return (DataSource[])sources.ToArray(typeof(DataSource));
		}
	}

	[WebService(Namespace = Gazetteer.Namespace)]
	public class FindService : WebService
	{
		/// <summary>The places whose name or postcode is the input (or, failing that, starts with it).</summary>
		[WebMethod]
		[SoapDocumentMethod(Gazetteer.Namespace + "Find", RequestNamespace = Gazetteer.Namespace, ResponseNamespace = Gazetteer.Namespace)]
		public FindResults Find(FindSpecification specification)
		{
			string input = specification.InputPlace == null ? "" : specification.InputPlace.Trim().ToUpper();
			ArrayList found = new ArrayList();
			// Every place in the gazetteer is searched and specification.DataSourceName is never
			// read, whereas MapPoint searches only the data source the specification names.
			foreach (XmlElement place in Gazetteer.Document.SelectNodes("/gazetteer/place"))
			{
				string name = place.GetAttribute("name").ToUpper();
				string postcode = place.GetAttribute("postcode").ToUpper();
				double score = input == name || input == postcode ? 1.0
					: input.Length > 0 && (name.StartsWith(input) || postcode.StartsWith(input)) ? 0.9 : 0;
				if (score > 0)
				{
					FindResult result = new FindResult();
					result.Score = score;
					result.FoundLocation = Gazetteer.ToLocation(place);
					found.Add(result);
				}
			}
			return Results(found);
		}

		/// <summary>The points of interest of the entity type within the distance, nearest first.</summary>
		[WebMethod]
		[SoapDocumentMethod(Gazetteer.Namespace + "FindNearby", RequestNamespace = Gazetteer.Namespace, ResponseNamespace = Gazetteer.Namespace)]
		public FindResults FindNearby(FindNearbySpecification specification)
		{
			ArrayList found = new ArrayList();
			ArrayList distances = new ArrayList();
			// Points are chosen by entity type alone. The specification's DataSourceName is not
			// read, unlike MapPoint, which searches only that data source.
			foreach (XmlElement point in Gazetteer.Document.SelectNodes("/gazetteer/poi[@entityType='" + specification.Filter.EntityTypeName.Replace("'", "") + "']"))
			{
				FindResult result = new FindResult();
				result.FoundLocation = Gazetteer.ToLocation(point);
				double distance = Gazetteer.Distance(specification.LatLong, result.FoundLocation.LatLong);
				if (distance <= specification.Distance)
				{
					result.Score = 1 - distance / specification.Distance;
					int at = 0;
					while (at < distances.Count && (double)distances[at] <= distance)
					{
						at++;
					}
					distances.Insert(at, distance);
					found.Insert(at, result);
				}
			}
			// Only Range.Count is applied and Range.StartIndex is not read, so the results always
			// begin at the nearest point. MapPoint first skips StartIndex results.
			int count = specification.Options != null && specification.Options.Range != null ? specification.Options.Range.Count : found.Count;
			if (found.Count > count)
			{
				found.RemoveRange(count, found.Count - count);
			}
			return Results(found);
		}

		private static FindResults Results(ArrayList found)
		{
			FindResults results = new FindResults();
			results.NumberFound = found.Count;
			results.Results = (FindResult[])found.ToArray(typeof(FindResult));
			return results;
		}
	}

	[WebService(Namespace = Gazetteer.Namespace)]
	public class RenderService : WebService
	{
		/// <summary>A blank image of the asked size and format.</summary>
		[WebMethod]
		[SoapDocumentMethod(Gazetteer.Namespace + "GetMap", RequestNamespace = Gazetteer.Namespace, ResponseNamespace = Gazetteer.Namespace)]
		public MapImage[] GetMap(MapSpecification specification)
		{
			ImageFormat format = specification.Options != null && specification.Options.Format != null ? specification.Options.Format : new ImageFormat();
			MapImage image = new MapImage();
			image.MimeData = new MimeData();
			image.MimeData.MimeType = format.MimeType;
			using (Bitmap bitmap = new Bitmap(format.Width, format.Height))
			using (MemoryStream bits = new MemoryStream())
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);
				}
				string type = format.MimeType.ToLower();
				bitmap.Save(bits, type == "image/png" ? System.Drawing.Imaging.ImageFormat.Png : type == "image/jpeg" ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Gif);
				image.MimeData.Bits = bits.ToArray();
			}
			return new MapImage[] { image };
		}
	}
}
