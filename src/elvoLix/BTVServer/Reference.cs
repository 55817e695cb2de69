//------------------------------------------------------------------------------
// Web reference proxy for the BeyondTV server's SOAP web services, in the form that Add Web
// Reference generates, with only the members that the program calls. Each service's URL is read
// from the appSettings entry named after its class, through the program's own settings reader
// (under Mono, System.Web.Services hides the appSettings from ConfigurationManager).
//------------------------------------------------------------------------------

using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace elvoLix.BTVServer
{
	[WebServiceBinding( Name = "BTVLicenseManagerSoap", Namespace = "urn:BTVServer" )]
	public class BTVLicenseManager : SoapHttpClientProtocol
	{
		public BTVLicenseManager()
		{
			this.Url = Custom.Settings.Instance["elvoLix.BTVServer.BTVLicenseManager"];
		}

		[SoapDocumentMethod( "urn:BTVServer/Logon", RequestNamespace = "urn:BTVServer", ResponseNamespace = "urn:BTVServer" )]
		public void Logon( string networkLicense, string password )
		{
			this.Invoke( "Logon", new object[] { networkLicense, password } );
		}
	}

	[WebServiceBinding( Name = "BTVDispatcherSoap", Namespace = "urn:BTVServer" )]
	public class BTVDispatcher : SoapHttpClientProtocol
	{
		public BTVDispatcher()
		{
			this.Url = Custom.Settings.Instance["elvoLix.BTVServer.BTVDispatcher"];
		}

		[SoapDocumentMethod( "urn:BTVServer/GetActiveRecordings", RequestNamespace = "urn:BTVServer", ResponseNamespace = "urn:BTVServer" )]
		public PVSPropertyBag[] GetActiveRecordings()
		{
			object[] results = this.Invoke( "GetActiveRecordings", new object[0] );
			return (PVSPropertyBag[])results[0];
		}
	}

	[XmlType( Namespace = "urn:BTVServer" )]
	public class PVSPropertyBag
	{
		public PVSProperty[] Properties;
	}

	[XmlType( Namespace = "urn:BTVServer" )]
	public class PVSProperty
	{
		public string Name;
		public string Value;
	}
}
