<%@ WebService Language="C#" Class="MapPoint.RenderService, MapPointStandIn" %>
