/*
 * SOAP client classes for the MapPoint .NET web services, plus the types XmlSerializer maps their
 * messages to. Each client derives from SoapHttpClientProtocol, and each web method passes its own
 * name and arguments to Invoke, then casts the first element of the returned array to the response
 * type. Requests are built from FindSpecification, FindNearbySpecification and MapSpecification,
 * which nest options, filters, views and pushpins. Responses arrive as EntityType and DataSource
 * arrays, FindResults or MapImage arrays.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders.MapPointService {
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    /// <summary>
    /// The MapPoint .NET services the nearest-places placeholder calls. Each client's URL is the
    /// appSettings value named after it (MapPointCommonService, MapPointFindService,
    /// MapPointRenderService, MapPointRouteService).
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="CommonServiceSoap", Namespace="http://s.mappoint.net/mappoint-30/")]
    public class CommonServiceSoap : SoapHttpClientProtocol {
        
        /// <summary>
        /// The key is read once per instance, in the constructor. A missing key gives null from
        /// AppSettings, and that null is what Url receives.
        /// </summary>
        public CommonServiceSoap() {
            this.Url = ConfigurationSettings.AppSettings["MapPointCommonService"];
        }
        
        /// <summary>
        /// Document/literal wrapped: the request body is one GetEntityTypes element in the service
        /// namespace with dataSourceName as its child. The first argument is sent as the SOAPAction
        /// header.
        /// </summary>
        [SoapDocumentMethodAttribute("http://s.mappoint.net/mappoint-30/GetEntityTypes", RequestNamespace="http://s.mappoint.net/mappoint-30/", ResponseNamespace="http://s.mappoint.net/mappoint-30/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public EntityType[] GetEntityTypes(string dataSourceName) {
            // Invoke finds this method's SOAP attributes by the name given, so the string must
            // match the method name exactly. results[0] holds the single return value.
            object[] results = this.Invoke("GetEntityTypes", new object[] {dataSourceName});
            return ((EntityType[])(results[0]));
        }
        
        [SoapDocumentMethodAttribute("http://s.mappoint.net/mappoint-30/GetDataSourceInfo", RequestNamespace="http://s.mappoint.net/mappoint-30/", ResponseNamespace="http://s.mappoint.net/mappoint-30/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public DataSource[] GetDataSourceInfo(string[] dataSourceNames) {
            // XmlSerializer writes the array as one dataSourceNames element that wraps a 'string'
            // element for each name.
            object[] results = this.Invoke("GetDataSourceInfo", new object[] {dataSourceNames});
            return ((DataSource[])(results[0]));
        }
    }
    
    [System.Web.Services.WebServiceBindingAttribute(Name="FindServiceSoap", Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindServiceSoap : SoapHttpClientProtocol {
        
        public FindServiceSoap() {
            this.Url = ConfigurationSettings.AppSettings["MapPointFindService"];
        }
        
        [SoapDocumentMethodAttribute("http://s.mappoint.net/mappoint-30/Find", RequestNamespace="http://s.mappoint.net/mappoint-30/", ResponseNamespace="http://s.mappoint.net/mappoint-30/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public FindResults Find(FindSpecification specification) {
            object[] results = this.Invoke("Find", new object[] {specification});
            return ((FindResults)(results[0]));
        }
        
        /// <summary>
        /// Returns the same FindResults type as Find, so both kinds of search are read the same
        /// way; the centre point and radius come from the specification.
        /// </summary>
        [SoapDocumentMethodAttribute("http://s.mappoint.net/mappoint-30/FindNearby", RequestNamespace="http://s.mappoint.net/mappoint-30/", ResponseNamespace="http://s.mappoint.net/mappoint-30/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public FindResults FindNearby(FindNearbySpecification specification) {
            object[] results = this.Invoke("FindNearby", new object[] {specification});
            return ((FindResults)(results[0]));
        }
    }
    
    [System.Web.Services.WebServiceBindingAttribute(Name="RenderServiceSoap", Namespace="http://s.mappoint.net/mappoint-30/")]
    public class RenderServiceSoap : SoapHttpClientProtocol {
        
        public RenderServiceSoap() {
            this.Url = ConfigurationSettings.AppSettings["MapPointRenderService"];
        }
        
        [SoapDocumentMethodAttribute("http://s.mappoint.net/mappoint-30/GetMap", RequestNamespace="http://s.mappoint.net/mappoint-30/", ResponseNamespace="http://s.mappoint.net/mappoint-30/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MapImage[] GetMap(MapSpecification specification) {
            // The cast works because XmlSerializer has already built the MapImage array from the
            // response's repeated elements.
            object[] results = this.Invoke("GetMap", new object[] {specification});
            return ((MapImage[])(results[0]));
        }
    }
    
    [System.Web.Services.WebServiceBindingAttribute(Name="RouteServiceSoap", Namespace="http://s.mappoint.net/mappoint-30/")]
    public class RouteServiceSoap : SoapHttpClientProtocol {
        
        public RouteServiceSoap() {
            this.Url = ConfigurationSettings.AppSettings["MapPointRouteService"];
        }
    }
    
    /// <summary>
    /// XmlType puts each type in the service namespace, so the elements it writes and reads match
    /// the service's schema. The public fields are the members that get serialized.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class EntityType {
        
        public string Name;
        
        public string DisplayName;
    }
    
    /// <summary>
    /// Flags: one Capability value can combine members. For example, 1 | 4 = 5 means CanDrawMaps
    /// and CanFindNearby; test with (Capability &amp; DataSourceCapability.CanFindNearby) != 0.
    /// XmlSerializer writes such a value as space-separated names, here 'CanDrawMaps
    /// CanFindNearby'.
    /// </summary>
    [System.FlagsAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum DataSourceCapability {
        
        CanDrawMaps = 1,
        
        CanFindPlaces = 2,
        
        CanFindNearby = 4,
        
        CanRoute = 8,
        
        CanFindAddress = 16,
        
        HasIcons = 32,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class DataSource {
        
        public string Name;
        
        public string Version;
        
        public string Description;
        
        public DataSourceCapability Capability;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindOptions {
        
        public FindRange Range;
        
        /// <summary>
        /// DefaultValue makes XmlSerializer leave ThresholdScore out whenever it equals 0.85. The
        /// initializer sets that same value, so an untouched FindOptions sends no ThresholdScore
        /// element.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(0.85D)]
        public double ThresholdScore = 0.85D;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindSpecification {
        
        public string DataSourceName;
        
        public string InputPlace;
        
        public FindOptions Options;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindFilter {
        
        public string EntityTypeName;
        
        public WhereClause WhereClause;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindNearbySpecification {
        
        public string DataSourceName;
        
        public LatLong LatLong;
        
        public double Distance;
        
        public FindFilter Filter;
        
        public FindOptions Options;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class FindResults {
        
        public int NumberFound;
        
        public int StartIndex;
        
        /// <summary>
        /// If the response carries no Results element, this field stays null rather than becoming
        /// an empty array, so check it before iterating.
        /// </summary>
        public FindResult[] Results;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class Location {
        
        public LatLong LatLong;
        
        public Entity Entity;
        
        public Address Address;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class Entity {
        
        public string Name;
        
        public string DisplayName;
        
        public string TypeName;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class Address {
        
        public string AddressLine;
        
        public string PrimaryCity;
        
        public string SecondaryCity;
        
        public string PostalCode;
        
        public string CountryRegion;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class EntityPropertyValue {
        
        public string Name;
        
        /// <summary>
        /// Declared as object, so XmlSerializer writes the runtime type as xsi:type. Only types the
        /// serializer knows round-trip.
        /// </summary>
        public object Value;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum SearchOperatorFlag {
        
        /// <summary>
        /// Enums travel by member name, so 'And' and 'Or' appear in the XML, never 0 or 1; renaming
        /// a member changes the value sent.
        /// </summary>
        And,
        
        Or,
    }
    
    /// <summary>
    /// XmlInclude names the concrete views, so a MapView[] can hold any of them. Each is written
    /// with an xsi:type naming its subtype, and because the base is abstract it is never sent as
    /// itself.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewByBoundingLocations))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewByHeightWidth))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViewByScale))]
    public abstract class MapView {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class ViewByBoundingLocations : MapView {
        
        public Location[] Locations;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class Pushpin {
        
        public string PinID;
        
        public string IconName;
        
        public string IconDataSource;
        
        public LatLong LatLong;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class MapSpecification {
        
        public string DataSourceName;
        
        public MapView[] Views;
        
        public Pushpin[] Pushpins;
        
        public MapOptions Options;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class MapImage {
        
        public MimeData MimeData;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public class MimeData {
        
        public string MimeType;
        
        /// <summary>
        /// The image bytes travel as base64 text inside the element, and XmlSerializer decodes them
        /// back into the byte array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Bits;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum RouteHighlightColor {
        
        DefaultColor,
        
        Green,
        
        Red,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum MapFontSize {
        
        None,
        
        Smallest,
        
        Smaller,
        
        Normal,
        
        Larger,
        
        Largest,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum MapReturnType {
        
        ReturnImage,
        
        ReturnUrl,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum SegmentPreference {
        
        Quickest,
        
        Shortest,
    }
}
