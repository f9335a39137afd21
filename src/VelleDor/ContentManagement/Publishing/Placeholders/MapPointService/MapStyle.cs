/*
 * Lists the rendering styles the map web service can draw a map in, as an XML-serializable enum.
 * XmlSerializer sends each member by its name. DefaultStyle is the first member, so an unset
 * MapStyle field (value 0) is DefaultStyle. Renaming a member changes the text sent to the
 * service.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders.MapPointService {
    using System.Xml.Serialization;
    
    /// <summary>
    /// The XmlType namespace ties these names to the service schema's enum type; Serializable
    /// allows the value to be stored with binary serialization.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://s.mappoint.net/mappoint-30/")]
    public enum MapStyle {
        
        /// <remarks/>
        DefaultStyle,
        
        /// <remarks/>
        Locator,
        
        /// <remarks/>
        Terrain,
        
        /// <remarks/>
        Road,
        
        /// <remarks/>
        Political,
        
        /// <remarks/>
        Small,
        
        /// <remarks/>
        LocatorBW,
        
        /// <remarks/>
        TerrainBW,
        
        /// <remarks/>
        RoadBW,
        
        /// <remarks/>
        PoliticalBW,
        
        /// <remarks/>
        SmallBW,
        
        /// <remarks/>
        Comprehensive,
        
        /// <remarks/>
        PhysicalFeatures,
        
        /// <remarks/>
        Tectonic,
        
        /// <remarks/>
        EarthByDay,
        
        /// <remarks/>
        EarthByNight,
        
        /// <remarks/>
        Ecoregions,
        
        /// <remarks/>
        Climate,
        
        /// <remarks/>
        TemperatureJanuary,
        
        /// <remarks/>
        TemperatureJuly,
        
        /// <remarks/>
        PrecipitationJanuary,
        
        /// <remarks/>
        PrecipitationJuly,
        
        /// <remarks/>
        PrecipitationAnnual,
        
        /// <remarks/>
        Languages,
        
        /// <remarks/>
        Religions,
        
        /// <remarks/>
        PopulationDensity,
 
        /// <remarks/>
        Parks,
 
        /// <remarks/>
        TimeZones,

        /// <remarks/>
        Outline,
    }
}
