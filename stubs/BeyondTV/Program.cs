// Stand-in for the BeyondTV server, which can't be had here. It answers the two SOAP 1.1 calls of
// the program's web reference at http://localhost:8129/wsdl/ and serves nothing else.
// BTVLicenseManager.Logon is BeyondTV's licence check: it is always refused, whatever is sent.
// BTVDispatcher.GetActiveRecordings lists the recordings of the text file named on the command
// line, read again on every call: recordings separated by a blank line, one Name=Value line per
// property.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace BeyondTV
{
	public class Program
	{
		const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		static void Main( string[] args )
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( "http://localhost:8129/wsdl/" );
			listener.Start();
			Console.WriteLine( "BeyondTV stand-in listening on http://localhost:8129/wsdl/" );

			while ( true )
			{
				HttpListenerContext context = listener.GetContext();
				string path = context.Request.Url.AbsolutePath;
				HttpListenerResponse response = context.Response;
				if ( path == "/wsdl/BTVLicenseManager.asmx" || path == "/wsdl/BTVDispatcher.asmx" )
				{
					response.ContentType = "text/xml; charset=utf-8";
					response.StatusCode = path == "/wsdl/BTVDispatcher.asmx" ? 200 : 500;
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Encoding = new UTF8Encoding( false );
					XmlWriter writer = XmlWriter.Create( response.OutputStream, settings );
					writer.WriteStartElement( "soap", "Envelope", SoapNamespace );
					writer.WriteStartElement( "soap", "Body", SoapNamespace );
					if ( response.StatusCode == 200 )
					{
						WriteActiveRecordings( writer, args[0] );
					}
					else
					{
						writer.WriteStartElement( "soap", "Fault", SoapNamespace );
						writer.WriteElementString( "faultcode", "soap:Server" );
						writer.WriteElementString( "faultstring", "Logon refused: the BeyondTV stand-in has no licence to grant." );
					}
					writer.WriteEndDocument();
					writer.Close();
				}
				else
				{
					response.StatusCode = 404;
				}
				response.Close();
			}
		}

		static void WriteActiveRecordings( XmlWriter writer, string recordingsFile )
		{
			writer.WriteStartElement( "GetActiveRecordingsResponse", "urn:BTVServer" );
			writer.WriteStartElement( "GetActiveRecordingsResult" );
			bool inBag = false;
			foreach ( string line in File.ReadAllLines( recordingsFile ) )
			{
				if ( line.Trim() == string.Empty )
				{
					if ( inBag )
					{
						writer.WriteEndElement(); // Properties
						writer.WriteEndElement(); // PVSPropertyBag
						inBag = false;
					}
				}
				else
				{
					if ( !inBag )
					{
						writer.WriteStartElement( "PVSPropertyBag" );
						writer.WriteStartElement( "Properties" );
						inBag = true;
					}
					int split = line.IndexOf( '=' );
					writer.WriteStartElement( "PVSProperty" );
					writer.WriteElementString( "Name", line.Substring( 0, split ) );
					writer.WriteElementString( "Value", line.Substring( split + 1 ) );
					writer.WriteEndElement(); // PVSProperty
				}
			}
		}
	}
}
