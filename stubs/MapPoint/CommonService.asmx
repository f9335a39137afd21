<%@ WebService Language="C#" Class="MapPoint.CommonService, MapPointStandIn" %>
