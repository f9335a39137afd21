/*
 * Wraps the map web service for a nearest-place search. It checks two data sources, geocodes a
 * keyword location and finds nearby entities of one type within a range, then renders a map of
 * them. Parameters live in fields and are mirrored into the host control's StateBag once
 * LoadViewState has attached it; setters called before that only raise an Updated flag, which
 * LoadViewState replays. FindNearest keeps the map specification in session state, RenderMap and
 * the Move methods adjust and re-render it, and the static MapImage properties read the last image
 * back from session. Service clients come from one static object shared by all instances.
 */
using System;
using System.Net;
using System.Web;
using System.Web.UI; 
using System.Web.SessionState;
using System.Xml.Serialization;
using System.ComponentModel;

using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.WebControls;


namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    // ======================================================================
    // Nearest Map Point Provider
    // ======================================================================

    public class NearestMapPointProvider : INearestMapProvider
    {

        /// <summary>
        /// Created once in the static constructor and shared by all instances in the process; every
        /// service call and the proxy go through it.
        /// </summary>
        private static NearestMapPointGlobal mapPointGlobal; 

        /// <summary>
        /// Null until MapEntityTypes is first read, then filled once by GetEntityTypes and kept for
        /// the life of this instance.
        /// </summary>
        private NearestMapEntityType[] mapEntityTypes; // List of available entity types in the POI data source
        /// <summary>
        /// Empty until ValidateConnectivity fills it with one line per data source.
        /// </summary>
        private string _version;  // Version of the MapPoint.NA server + Data sources used

        // Service Parameters
        private string _entityTypeValue;
        /// <summary>
        /// Each Updated flag records that its setter ran while viewState was still null, so
        /// LoadViewState must replay that value into the StateBag; nothing shown ever clears the
        /// flags.
        /// </summary>
        private bool _entityTypeValueUpdated;

        private string _keywords;
        private bool _keywordsUpdated;

        private int _range;
        private bool _rangeUpdated;

        private bool _searchActive;
        private bool _searchActiveUpdated;

        private bool _mapRendered;
        private bool _mapRenderedUpdated;

        private string _mapPointDataSource;
        private bool _mapPointDataSourceUpdated;

        private string _pointsOfInterestDataSource;
        private bool _pointsOfInterestDataSourceUpdated;

        // Output Properties
        NearestResult[] nearestResults;

        /// <summary>
        /// Null until LoadViewState runs. While it is null, setters only raise their Updated flags,
        /// and FindNearest, which writes to it without a check, must not be called.
        /// </summary>
        private StateBag viewState;


        static NearestMapPointProvider()
        {
            mapPointGlobal = new NearestMapPointGlobal();
        }

        /// <summary>
        /// Sets the defaults. _keywords is left null, so FindNearest reports failure until Keywords
        /// is assigned.
        /// </summary>
        internal NearestMapPointProvider()
        {
            _mapPointDataSource = "MapPoint.EU";
            _pointsOfInterestDataSource = "NavTech.EU";
            _version = "";
            _entityTypeValue = "";
            _range = 10;
            _searchActive = false;
            _mapRendered = false;
            mapEntityTypes = null;
            // An empty array rather than null, so NearestResults can test Length and fall back to
            // view state.
            nearestResults = new NearestResult[0];


            _pointsOfInterestDataSourceUpdated = false;
            _mapPointDataSourceUpdated = false;
            _entityTypeValueUpdated = false;
            _keywordsUpdated = false;
            _rangeUpdated = false;
            _searchActiveUpdated = false;
            _mapRenderedUpdated = false;

        } // end of constructor: NearestMapPointProvider


        /// <summary>
        /// Attaches the control's StateBag and then restores from it. Pending values are replayed
        /// first, through the setters, which now write to the bag, so a value set before attachment
        /// replaces whatever the bag held from the previous request. The reads below then pick up
        /// those same values.
        /// </summary>
        internal void LoadViewState(StateBag ViewState)
        {
            viewState = ViewState;

            if(_pointsOfInterestDataSourceUpdated) PointsOfInterestDataSource = _pointsOfInterestDataSource;
            if(_mapPointDataSourceUpdated) MapPointDataSource = _mapPointDataSource;
            if(_entityTypeValueUpdated) EntityTypeValue = _entityTypeValue;
            if(_keywordsUpdated) Keywords = _keywords;
            if(_rangeUpdated) Range = _range;
            if(_searchActiveUpdated) SearchActivePrivate = _searchActive;
            if(_mapRenderedUpdated) MapRenderedPrivate = _mapRendered;

            // A missing key keeps the current field value, so a first request keeps the
            // constructor defaults. Only five keys are read back here; the two data source names
            // keep their constructor or setter values, and NearestResults is restored later by its
            // getter.
            if (ViewState["MapPointProvider.EntityTypeValue"] != null)
                _entityTypeValue = (string)ViewState["MapPointProvider.EntityTypeValue"];

            if (ViewState["MapPointProvider.Keywords"] != null)
                _keywords = (string)ViewState["MapPointProvider.Keywords"];

            if (ViewState["MapPointProvider.Range"] != null)
                _range = (int)ViewState["MapPointProvider.Range"];

            if (ViewState["MapPointProvider.SearchActive"] != null)
                _searchActive = (bool)ViewState["MapPointProvider.SearchActive"];

            if (ViewState["MapPointProvider.MapRendered"] != null)
                _mapRendered = (bool)ViewState["MapPointProvider.MapRendered"];


        }


        // ----------------------------------------------------------------------
        // System Logic
        // ----------------------------------------------------------------------

        // Gets the proxy setting
        public IWebProxy WebServiceProxy
        {
            get
            {
                // Comes from the shared static object, so every instance reports the same proxy.
                return mapPointGlobal.Proxy;
            }
        }



        // ----------------------------------------------------------------------
        // Service Parameters Logic
        // ----------------------------------------------------------------------


        [DefaultValue("NavTech.EU")]
        [Description("MapPoint Web Services Points Of Interest Data Source")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public string PointsOfInterestDataSource
        {
            get
            {
                return _pointsOfInterestDataSource;
            }
            set
            {
                // While no StateBag is attached the value stays only in the field and is flagged
                // for LoadViewState; after that it is also stored under its own key for later
                // requests.
                _pointsOfInterestDataSource = value;

                if (viewState == null)
                    _pointsOfInterestDataSourceUpdated = true;
                else
                    viewState["MapPointProvider.PointsOfInterestDataSource"] = value;
            }
        }


        [DefaultValue("MapPoint.EU")]
        [Description("MapPoint Web Services Data Source")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public string MapPointDataSource
        {
            get
            {
                return _mapPointDataSource;
            }

            set
            {
                _mapPointDataSource = value;

                // As with the points-of-interest source, LoadViewState never reads this key back,
                // so a later request starts from the constructor value until the placeholder
                // content sets it again.
                if (viewState == null)
                    _mapPointDataSourceUpdated = true;
                else
                    viewState["MapPointProvider.MapPointDataSource"] = value;
            }
        }


        [DefaultValue("")]
        [Description("The Value of the Entity Type to search for")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public string EntityTypeValue
        {
            get
            {

                return _entityTypeValue;
            }
            set
            {

                // An empty string still passes FindNearest's null check and is sent as the
                // filter's entity type name.
                _entityTypeValue = value;

                if(viewState==null)
                    _entityTypeValueUpdated=true;
				else
                    viewState["MapPointProvider.EntityTypeValue"] = value;
            }
        }



        [DefaultValue("")]
        [Description("Keywords search parameter - postcode?")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public string Keywords
        {
            get
            {
                return _keywords;
            }
            set
            {
                // FindNearest geocodes this text as it is; only null makes the search fail before
                // any service call.
                _keywords = value;

				if (viewState==null)
                    _keywordsUpdated=true;
				else
                    viewState["MapPointProvider.Keywords"] = value;
            }
        }


        [DefaultValue("10")]
        [Description("nearest search range from location")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public int Range
        {
            get
            {
                return _range;
            }
            set
            {
                // FindNearest uses this value twice, as the maximum number of nearby results and
                // as the search distance. For example, 10 asks for at most 10 places within a
                // distance of 10.
                _range = value;

                if (viewState == null)
                    _rangeUpdated = true;
                else
                    viewState["MapPointProvider.Range"] = value;
            }
        }



        // ----------------------------------------------------------------------
        // Output Properties
        // ----------------------------------------------------------------------

        [DefaultValue("false")]
        [Description("Search Active")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public bool SearchActive
        {
            get
            {
                // Read-only to callers. Only FindNearest changes it, through SearchActivePrivate,
                // so it reflects the outcome of the last search.
                return _searchActive;
            }
        }

        /// <summary>
        /// Write-only counterpart that follows the same StateBag or Updated-flag rule as the public
        /// setters.
        /// </summary>
        private bool SearchActivePrivate
        {
            set
            {
                _searchActive = value;

                if (viewState == null)
                    _searchActiveUpdated = true;
                else
                    viewState["MapPointProvider.SearchActive"] = value;
            }
        }

        [DefaultValue("false")]
        [Description("Map Rendered")]
        [Category("MSIB Plus Pack - NearestPlaceholder")]
        [Bindable(true)]
        public bool MapRendered
        {
            get
            {
                // True only when the last FindNearest also rendered its first map without an
                // exception.
                return _mapRendered;
            }
        }

        private bool MapRenderedPrivate
        {
            set
            {
                _mapRendered = value;

                if (viewState == null)
                    _mapRenderedUpdated = true;
                else
                    viewState["MapPointProvider.MapRendered"] = value;
            }
        }

        public string Version
        {
            get
            {
                // Holds whatever ValidateConnectivity last built; empty before it runs.
                return _version;
            }
        }

        // Get the entity types for the POI data source
        public NearestMapEntityType[] MapEntityTypes
        {
            get
            {
                // Fetched on first read, so the service is contacted only when the list is needed.
                // The list reflects the points-of-interest source set at that moment; later
                // changes to the source do not refresh it.
                if (mapEntityTypes == null)
                    GetEntityTypes();
                return mapEntityTypes;
            }
        }
        private void GetEntityTypes()
        {

            // One service call returns every entity type of the source. Each is copied, in the
            // order returned, into a NearestMapEntityType made of display name and name.
            MapPointService.EntityType[] entityTypes = mapPointGlobal.CommonService.GetEntityTypes(_pointsOfInterestDataSource);
            mapEntityTypes = new NearestMapEntityType[entityTypes.Length];
            int i = 0;
            foreach (MapPointService.EntityType entityType in entityTypes)
                mapEntityTypes[i++] = new NearestMapEntityType(entityType.DisplayName, entityType.Name);

        }


        // Results obtained from last "Find Nearest" operation
        public NearestResult[] NearestResults
        {
            get
            {
                // Restores the previous request's results only while the current array is empty
                // and a StateBag is attached. A search run in this request therefore takes
                // precedence, and FindNearest also stores its own array under this key.
                if (viewState != null && nearestResults.Length == 0 && viewState["MapPointProvider.NearestResults"] != null)
                    nearestResults = (NearestResult[])viewState["MapPointProvider.NearestResults"];
                return nearestResults;
            }
        }


        // ----------------------------------------------------------------------
        // Nearest Map Point Logic
        // ----------------------------------------------------------------------

        internal void ValidateConnectivity()
        {

            // Checks the map source for place finding and the points-of-interest source for nearby
            // search. Either failure throws out of this method, so Version is replaced only when
            // both pass.
            string MapPointDataSourceVersion, POIDataSourceVersion;

            ValidateDataSource("MapPoint", _mapPointDataSource, "Find Places", MapPointService.DataSourceCapability.CanFindPlaces, out MapPointDataSourceVersion);
            ValidateDataSource("Points Of Interest", _pointsOfInterestDataSource, "Find Nearby", MapPointService.DataSourceCapability.CanFindNearby, out POIDataSourceVersion);

            // Version gets two lines, one per data source, each ending in a period.
            _version = string.Format("{0}.\n{1}. ", MapPointDataSourceVersion, POIDataSourceVersion);

        } // end of method: validateConnectivity

        /// <summary>
        /// Asks the service about one named source and requires every bit of RequiredCapability in
        /// its capability flags. It either returns true or throws: a WebException becomes an
        /// exception naming the source, and an empty reply or a missing capability becomes the
        /// "does not support" exception.
        /// </summary>
        private bool ValidateDataSource(string DataSourceDescription, string DataSourceName, string RequiredCapabilityDescription, MapPointService.DataSourceCapability RequiredCapability, out string DataSourceVersion)
        {
            bool Valid = false;
            DataSourceVersion = "";

            MapPointService.DataSource[] dataSources = null;

            // retrieve DataSourceInfo
            try
            {
                string[] dataSourceNames = { DataSourceName };
                dataSources = mapPointGlobal.CommonService.GetDataSourceInfo(dataSourceNames);
            }
            catch (WebException ex)
            {
                throw new Exception(string.Format("The {0} data source '{1}' could not be contacted. {2}", DataSourceDescription, DataSourceName, ex.Message));
            }

            if (dataSources != null && dataSources.Length > 0)
            {
                // Bitwise test: when several flags are required, all of them must be present, not
                // just one.
                if ((dataSources[0].Capability & RequiredCapability) == RequiredCapability)
                    Valid = true;
                // Built from the first returned entry only.
                DataSourceVersion = string.Format("{0} ({1}): {2}", dataSources[0].Name, dataSources[0].Version, dataSources[0].Description);
            }

            if (!Valid)
                throw new Exception(string.Format("The {0} data source '{1}' does not support {2} search capability required by the MSIB Plus Pack Nearest component.", DataSourceDescription, DataSourceName, RequiredCapabilityDescription));

            return true;
        }


        /// <summary>
        /// Runs two service searches and renders a map, returning whether the search part
        /// succeeded. The keyword text is geocoded on the map source, and the first match becomes
        /// the centre of a nearby search on the points-of-interest source, filtered by entity type.
        /// The results fill NearestResults, and a map spec with one pin per result plus one for the
        /// centre is kept in session for RenderMap. A rendering failure is swallowed and only
        /// leaves MapRendered false.
        /// </summary>
        public bool FindNearest()
        {

            bool SearchSuccesfull = true;
            // This local hides the MapRendered property and is passed to MapRenderedPrivate at the
            // end.
            bool MapRendered = false;

            // Cleared first, so a failed search ends with, and stores, an empty result set rather
            // than the previous one.
            nearestResults = new NearestResult[0];	

            if (_entityTypeValue == null || _keywords == null) 
                SearchSuccesfull = false;

            MapPointService.FindResults findResults = null;

            if (SearchSuccesfull)
            {
                // Find the address of the location
                MapPointService.FindOptions options = new MapPointService.FindOptions();
                // A threshold of 0 keeps every match whatever its score; only the first result is
                // used below.
                options.ThresholdScore = 0; // no thresholding

                MapPointService.FindSpecification findSpec= new MapPointService.FindSpecification();
                findSpec.DataSourceName= _mapPointDataSource;
                findSpec.InputPlace= _keywords;
                findSpec.Options = options;

                findResults = mapPointGlobal.FindService.Find(findSpec);

                // With no geocoded match the search stops here: SearchActive becomes false and no
                // map is built.
                if (findResults.NumberFound == 0)
                    SearchSuccesfull = false;
            }

            if (SearchSuccesfull)
            {
                MapPointService.FindOptions fnOptions = new MapPointService.FindOptions();
                fnOptions.Range = new MapPointService.FindRange();
                // _range is both the result count limit here and the search distance a few lines
                // below.
                fnOptions.Range.Count = _range;

                MapPointService.FindNearbySpecification fnSpec = new MapPointService.FindNearbySpecification();
                fnSpec.Options = fnOptions;

                fnSpec.DataSourceName = _pointsOfInterestDataSource;
                fnSpec.Distance = Convert.ToDouble(_range);
                // The centre of the nearby search is the first match for the keywords, even when
                // several were found.
                fnSpec.LatLong = findResults.Results[0].FoundLocation.LatLong;

                fnSpec.Filter = new MapPointService.FindFilter();
                fnSpec.Filter.EntityTypeName = _entityTypeValue;

                MapPointService.FindResults fnResults = mapPointGlobal.FindService.FindNearby(fnSpec);

                // Update the results collection
                MapPointService.Location[] locs = new MapPointService.Location[fnResults.Results.Length + 1];
                // Both arrays get one spare slot at the end, reserved for the searched location
                // after the loop.
                MapPointService.Pushpin[] pins = new MapPointService.Pushpin[fnResults.Results.Length + 1];

                int IndexCnt = 0;
                // Sized exactly to the results, without the spare slot.
                nearestResults = new NearestResult[fnResults.Results.Length];

                // Build search results

                foreach (MapPointService.FindResult res in fnResults.Results)
                {
                    locs[IndexCnt] = new MapPointService.Location();
                    locs[IndexCnt].LatLong = res.FoundLocation.LatLong;

                    pins[IndexCnt] = new MapPointService.Pushpin();
                    pins[IndexCnt].PinID = "pin" + IndexCnt.ToString();
                    pins[IndexCnt].IconName = string.Format("RedCircle{0}", IndexCnt + 1);
                    pins[IndexCnt].IconDataSource = "MapPoint.Icons";
                    pins[IndexCnt].LatLong = res.FoundLocation.LatLong;

                    // IndexCnt is the array index on the lines above and is pre-incremented here,
                    // so each result gets a 1-based rank. With three results the pins are pin0 to
                    // pin2 with icons RedCircle1 to RedCircle3, the ranks are 1 to 3, and IndexCnt
                    // ends at 3, the spare slot.
                    nearestResults[IndexCnt] = new NearestResult(
                        ++IndexCnt,
                        res.Score,
                        res.FoundLocation.Entity.DisplayName,
                        res.FoundLocation.Address.AddressLine,
                        res.FoundLocation.Address.PrimaryCity,
                        res.FoundLocation.Address.SecondaryCity,
                        res.FoundLocation.Address.PostalCode,
                        res.FoundLocation.Address.CountryRegion,
                        res.FoundLocation.LatLong.Longitude,
                        res.FoundLocation.LatLong.Latitude);
                }

                // Fills the spare slot with the searched location and a pin whose icon name is
                // "0". Any exception here is ignored and leaves the slot null.
                try 
                {
                    locs[IndexCnt] = findResults.Results[0].FoundLocation;
                    pins[IndexCnt] = new MapPointService.Pushpin();
                    pins[IndexCnt].PinID = "pin" + IndexCnt.ToString();
                    pins[IndexCnt].IconName = "0";
                    pins[IndexCnt].IconDataSource = "MapPoint.Icons";
                    pins[IndexCnt].LatLong = findResults.Results[0].FoundLocation.LatLong;
                }
                catch
                {
                }

                // A single view bounded by all the locations, so the map frames every result and
                // the searched location.
                MapPointService.ViewByBoundingLocations[] views = new MapPointService.ViewByBoundingLocations[1];
                views[0] = new MapPointService.ViewByBoundingLocations();
                views[0].Locations = locs;

                // Render map

                MapPointService.MapSpecification mapSpec = new MapPointService.MapSpecification();

                mapSpec.Pushpins = pins;
                mapSpec.Views = views;
                mapSpec.DataSourceName = _mapPointDataSource;

                mapSpec.Options = new MapPointService.MapOptions();
                mapSpec.Options.Format = new MapPointService.ImageFormat();
                // The image size is fixed at 500 by 500.
                mapSpec.Options.Format.Width = 500;
                mapSpec.Options.Format.Height = 500;

                // Kept in session so later pan and zoom calls, made on other requests, adjust this
                // same spec.
                HttpContext.Current.Session["myMapSpec"] = mapSpec;

                try
                {
                    // Zero adjustments render the spec as built. If rendering throws, MapRendered
                    // stays false, but the search still counts as successful.
                    RenderMap(0.0, 0.0, 0.0);
                    MapRendered = true;
                }
                catch
                {
                }
            }

            SearchActivePrivate = SearchSuccesfull;
            MapRenderedPrivate = MapRendered;

            // Needs the StateBag attached by LoadViewState.
            viewState["MapPointProvider.NearestResults"] = nearestResults;

            return SearchSuccesfull;

        } // end of method: FindNearest


        public void MoveIn()
        {
            // A negative zoom value moves in and a positive one moves out; each step is a quarter
            // unit.
            RenderMap(0.0,0.0, -0.25);
        } // end of method: MoveIn

        public void MoveOut()
        {
            RenderMap(0.0, 0.0, 0.25);
        } // end of method: MoveOut

        public void MoveWest()
        {
            // Each pan step adds a quarter unit to the current offset. Negative horizontal pans
            // west and positive vertical pans north, as the sibling methods show.
            RenderMap(-0.25,0.0, 0.0);
        } // end of method: MoveWest

        public void MoveEast()
        {
            RenderMap(0.25, 0.0,0.0);
        } // end of method: MoveEast

        public void MoveNorth()
        {
            RenderMap(0.0, 0.25, 0.0);
        } // end of method: MoveNorth

        public void MoveSouth()
        {
            RenderMap(0.0, -0.25,0.0);
        } // end of method: MoveSouth

        // PanHorizontal pans the map horizontal; PanVertical pans the map vertical; Zoom zooms the map. 
        private void RenderMap(double myPanHorizontalAdjustment, double myPanVerticalAdjustment, double myZoomValue)
        {
            // Needs a spec placed in session by an earlier FindNearest. Pan offsets build up
            // across calls: two MoveEast calls leave PanHorizontal 0.5 above its starting value.
            HttpSessionState ses = HttpContext.Current.Session;
            MapPointService.MapSpecification mymapspec = (MapPointService.MapSpecification)ses["myMapSpec"];
            mymapspec.Options.PanHorizontal = mymapspec.Options.PanHorizontal + myPanHorizontalAdjustment;
            mymapspec.Options.PanVertical = mymapspec.Options.PanVertical + myPanVerticalAdjustment;
            // Zoom changes only when the result stays above zero. For example, at 0.25 a MoveIn
            // would give 0, so the zoom is left as it was.
            if (mymapspec.Options.Zoom + myZoomValue > 0)
                mymapspec.Options.Zoom = mymapspec.Options.Zoom + myZoomValue;
            try
            {
                // Only the first returned image is kept. Image and spec are written to session
                // only when GetMap succeeds; any failure is rethrown with a prefixed message.
                MapPointService.MapImage[] mapImages = mapPointGlobal.RenderService.GetMap(mymapspec);
                ses["myMapImage"] = mapImages[0];
                ses["myMapSpec"] = mymapspec;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred attempting to get a map: " + ex.Message);
            }

        }


        // Retrieve an image stream

        public static string MapImageMimeType
        {
            get
            {
                // Reads the image stored in this session by the last successful RenderMap; there
                // is none until a map has been rendered.
                MapPointService.MapImage mapimage = (MapPointService.MapImage)HttpContext.Current.Session["myMapImage"];
                return mapimage.MimeData.MimeType;
            }

        }

        public static byte[] MapImageBits
        {
            get
            {
                // Same session entry as MapImageMimeType; these are the raw image bytes that go
                // with that MIME type.
                MapPointService.MapImage mapimage = (MapPointService.MapImage)HttpContext.Current.Session["myMapImage"];
                return mapimage.MimeData.Bits;
            }

        } // end of method: MapImageBits

    }

}
