<%@ WebService Language="C#" Class="MapPoint.FindService, MapPointStandIn" %>
