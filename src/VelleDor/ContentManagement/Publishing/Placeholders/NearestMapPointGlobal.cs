/*
 * Holds one client for each of four SOAP services of the mapping service. The constructor builds
 * all four with one credential read from application settings and sets each to pre-authenticate.
 * After setup it reads the proxy from the common service client. Each service property puts that
 * proxy back on its client before returning it, so all four clients use the same proxy.
 */
using System;
using System.Net;
using System.Configuration;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	internal class NearestMapPointGlobal
	{
		private IWebProxy proxy;

		private MapPointService.RenderServiceSoap renderService;
		private MapPointService.FindServiceSoap findService;
		private MapPointService.RouteServiceSoap routeService;
		private MapPointService.CommonServiceSoap commonService;

		internal NearestMapPointGlobal()
		{
			InitializeMPNetConnection();
		}

		internal IWebProxy Proxy
		{
			get
			{
				return proxy;
			}
		}

		private void InitializeMPNetConnection()
		{
			try
			{
				// AppSettings returns null for a missing MPUser or MPPass key; the single
				// credential object is assigned to all four clients.
				NetworkCredential networkCredential = new NetworkCredential(
					ConfigurationSettings.AppSettings["MPUser"],
						ConfigurationSettings.AppSettings["MPPass"]);

				this.renderService = new MapPointService.RenderServiceSoap();
				this.renderService.Credentials = networkCredential;
				// PreAuthenticate lets the client send the credential with later requests without
				// waiting for an authentication challenge.
				this.renderService.PreAuthenticate = true;

				this.findService = new MapPointService.FindServiceSoap();
				this.findService.Credentials = networkCredential;
				this.findService.PreAuthenticate = true;

				this.routeService = new MapPointService.RouteServiceSoap();
				this.routeService.Credentials = networkCredential;
				this.routeService.PreAuthenticate = true;

				this.commonService = new MapPointService.CommonServiceSoap();
				this.commonService.Credentials = networkCredential;
				this.commonService.PreAuthenticate = true;
			}
			catch (Exception ex)
			{
				// Any failure while building the clients is rethrown as a plain Exception that
				// carries only the original message, so construction fails and no instance is
				// returned.
				throw new Exception("Exception attempting to connect to MapPoint .NET: " + ex.Message);
			}

			// Reached only after all four clients were created; the proxy read here is pushed onto
			// each client by its property.
			proxy = this.commonService.Proxy;
		}

		internal MapPointService.RenderServiceSoap RenderService
		{
			get
			{
				// The proxy field is set only during construction, so this assignment writes the
				// same value on every call.
				this.renderService.Proxy = this.proxy;
				return this.renderService;
			}
		}

		internal MapPointService.FindServiceSoap FindService
		{
			get
			{
				this.findService.Proxy = this.proxy;
				return this.findService;
			}
		}

		internal MapPointService.RouteServiceSoap RouteService
		{
			get
			{
				this.routeService.Proxy = this.proxy;
				return this.routeService;
			}
		}

		internal MapPointService.CommonServiceSoap CommonService
		{
			get
			{
				this.commonService.Proxy = this.proxy;
				return this.commonService;
			}
		}
	}
}
