/*
 * Data types exchanged with the mapping web service's SOAP interface, each mapped by XmlSerializer
 * into the service's XML namespace. They carry request settings such as map views, image and map
 * options, search filters and result windows, and results such as scored finds. Most scalar fields
 * pair an initializer with a DefaultValueAttribute of the same value. XmlSerializer leaves such a
 * field out of the message while it still holds that value. Value fields without the attribute are
 * written whatever their value.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders.MapPointService {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class ViewByScale : MapView {
        
        /// <summary>
        /// Centre of the view as a latitude/longitude pair; while it is null, XmlSerializer leaves
        /// the element out of the message.
        /// </summary>
        public LatLong CenterPoint;
        
        [System.ComponentModel.DefaultValueAttribute(0)]
        public double MapScale = 0D;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class LatLong {
        
        /// <summary>
        /// Both coordinates default to 0, so a point at 0,0 serializes as a LatLong element with
        /// neither child element.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public double Latitude = 0D;
        
        [System.ComponentModel.DefaultValueAttribute(0)]
        public double Longitude = 0D;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class ViewByHeightWidth : MapView {
        
        /// <summary>
        /// Same centre shape as ViewByScale, but the extent is given by Height and Width instead of
        /// by a scale.
        /// </summary>
        public LatLong CenterPoint;
        
        [System.ComponentModel.DefaultValueAttribute(0)]
        public double Height = 0D;
        
        [System.ComponentModel.DefaultValueAttribute(0)]
        public double Width = 0D;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class ImageFormat {
        
        /// <summary>
        /// The defaults describe a 296 by 240 GIF image; changing only MimeType still leaves Height
        /// and Width out of the message.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute("image/GIF")]
        public string MimeType = "image/GIF";
        
        [System.ComponentModel.DefaultValueAttribute(240)]
        public int Height = 240;
        
        [System.ComponentModel.DefaultValueAttribute(296)]
        public int Width = 296;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class MapOptions {
        
        public RouteHighlightColor RouteHighlightColor;
        
        public RouteHighlightColor ConstructionDelayHighlightColor;
        
        public RouteHighlightColor ConstructionClosureHighlightColor;
        
        public ImageFormat Format;
        
        [System.ComponentModel.DefaultValueAttribute(MapFontSize.Smaller)]
        public MapFontSize FontSize = MapFontSize.Smaller;
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsOverviewMap = false;
        
        [System.ComponentModel.DefaultValueAttribute(MapReturnType.ReturnImage)]
        public MapReturnType ReturnType = MapReturnType.ReturnImage;
        
        /// <summary>
        /// Zoom defaults to 1 and is left out at that value, while PanHorizontal and PanVertical
        /// carry no default attribute and are written even when 0.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(1)]
        public double Zoom = 1;
        
        public double PanHorizontal;
        
        public double PanVertical;
        
        public MapStyle Style;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class SegmentOptions {
        
        /// <summary>
        /// Both flags start true and are written to the message only after being set to false.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CalculateSegmentMapView = true;
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CalculateDirectionMapView = true;
        
        public SegmentPreference Preference;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class DriverProfile {
        
        /// <summary>
        /// -1 is the default for both times and is not sent; any other value, including 0, is
        /// written.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int DayStartTime = -1;
        
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int DayEndTime = -1;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class CalculatedRouteRepresentation {
        
        /// <summary>
        /// XmlSerializer writes the byte array as base64 text inside the element, so the route
        /// representation passes through XML as opaque bytes.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Bits;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class WhereClause {
        
        /// <summary>
        /// Each entry is written as a Property element inside a SearchProperties wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Property")]
        public EntityPropertyValue[] SearchProperties;
        
        public SearchOperatorFlag SearchOperator;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindRange {
        
        /// <summary>
        /// The window starts at index 0 and holds 25 entries; for example, StartIndex 25 with Count
        /// 25 names the 25 positions that follow the first window.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int StartIndex = 0;
        
        [System.ComponentModel.DefaultValueAttribute(25)]
        public int Count = 25;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class GetInfoOptions {
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IncludeAddresses = true;
        
        /// <summary>
        /// At their default of true both flags are omitted; EntityTypesToReturn has no default and
        /// is written only when it is not null.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IncludeAllEntityTypes = true;
        
        public string[] EntityTypesToReturn;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class MapPointConstants {
        
        /// <summary>
        /// The conversion factors come in reciprocal pairs: for example, 1.609344 km per mile times
        /// 0.6213712 miles per km gives 1, and RadiansPerDegree is Pi / 180 = 0.0174533. Every
        /// field equals its DefaultValue, so a fresh instance serializes with none of them.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(6378.2D)]
        public double EarthRadiusInKilometers = 6378.2D;
        
        [System.ComponentModel.DefaultValueAttribute(3.141592653589793D)]
        public double Pi = 3.141592653589793D;
        
        [System.ComponentModel.DefaultValueAttribute(0.017453292519943295D)]
        public double RadiansPerDegree = 0.017453292519943295D;
        
        [System.ComponentModel.DefaultValueAttribute(57.295779513082323D)]
        public double DegreesPerRadian = 57.295779513082323D;
        
        [System.ComponentModel.DefaultValueAttribute(0.62137119223733397D)]
        public double MilesPerKilometer = 0.62137119223733397D;
        
        [System.ComponentModel.DefaultValueAttribute(1.6093440000000001D)]
        public double KilometersPerMile = 1.6093440000000001D;
        
        /// <summary>
        /// KilometersPerFoot is MetersPerFoot / 1000 (0.3048 / 1000 = 0.0003048), and
        /// FeetPerKilometer is FeetPerMeter × 1000.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0.00030480000000000002D)]
        public double KilometersPerFoot = 0.00030480000000000002D;
        
        [System.ComponentModel.DefaultValueAttribute(3280.8398950131232D)]
        public double FeetPerKilometer = 3280.8398950131232D;
        
        [System.ComponentModel.DefaultValueAttribute(0.85D)]
        public double FindScoreThreshold = 0.85D;
        
        [System.ComponentModel.DefaultValueAttribute(96)]
        public int AssumedDpi = 96;
        
        [System.ComponentModel.DefaultValueAttribute(3.2808398950131235D)]
        public double FeetPerMeter = 3.2808398950131235D;
        
        [System.ComponentModel.DefaultValueAttribute(0.30480000000000002D)]
        public double MetersPerFoot = 0.30480000000000002D;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindResult {
        
        /// <summary>
        /// Neither field has a default attribute, so Score is written even when 0.
        /// </summary>
        public double Score;
        
        public Location FoundLocation;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class CountryRegionContext {
        
        /// <summary>
        /// EntityID 0 is treated as the default and left out, and Iso2 is omitted while null, so a
        /// fresh context sends neither value.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int EntityID = 0;
        
        public string Iso2;
    }
}
