/*
 * Holds one recording's name/value properties in a Hashtable and writes them as an XML metadata
 * file beside the recording file. GenerateMetaDataFile reads properties such as GUID, FullName,
 * Filename and ActualStart, and builds the XML in memory with an XmlTextWriter over a
 * StringWriter. It then writes the XML with a hand-written declaration to a path whose extension
 * comes from the form's MetaDataExtension. Progress goes to the form's UpdateStatus, with
 * per-property detail when ShowMetadataDetail is set. Once _metaDataGenerated is set, later calls
 * do nothing, and it is set only when the file name ends in ".tp".
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace elvoLix
{
	public class ActiveRecordingInfo
	{
		public bool MetaDataGenerated
		{
			get
			{
				return _metaDataGenerated;
			}
		}

		public void SetProperty( string name, string value )
		{
			// Hashtable.Add throws on a duplicate name, so each property can be set only once.
			_properties.Add( name, value );
		}

		public string GetProperty( string name )
		{
			// A name that was never set gives null.
			return (string)_properties[name];
		}

		public ICollection Keys
		{
			get
			{
				return _properties.Keys;
			}
		}

		public void GenerateMetaDataFile( ElvoLixForm elvoLixForm )
		{
			if ( _metaDataGenerated == false )
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter textWriter = new XmlTextWriter( sw );
				textWriter.Formatting = Formatting.Indented;

				string status = String.Format( "Creating accessDTV Metadata file for: {0}",
					GetProperty( "DisplayTitle" ) );
				elvoLixForm.UpdateStatus( status );
				if ( elvoLixForm.ShowMetadataDetail == true )
				{
					foreach( string key in Keys )
					{
						status = String.Format( "    {0} = {1}", key, GetProperty( key ) );
						elvoLixForm.UpdateStatus( status );
					}
				}
				
				string guid					= GetProperty( "GUID" );
				string filepath				= GetProperty( "FullName" );
				string tapeName				= GetProperty( "Filename" );
				string tp;
				string metadatapath;
				string actualstart;

				// Other file names produce no file and leave the flag false, so a later call tries
				// again.
				if ( tapeName.EndsWith( ".tp" ) )
				{
					// Strips the three-character ".tp", so "Show.tp" becomes "Show".
					tp = tapeName.Substring( 0, tapeName.Length - 3 );
					string extension = elvoLixForm.MetaDataExtension;
					if ( extension.StartsWith( "." ) == false )
					{
						extension = "." + extension;
					}
					// Example: with extension "syvato", "C:\Rec\Show.tp" becomes "C:\Rec\Show.syvato".
					// Only the ending ".tp" is replaced.
					metadatapath = Path.ChangeExtension( filepath, extension );
					actualstart = GetProperty( "ActualStart" );

					string channel				= GetProperty( "Channel" );
					string majorchannel			= GetProperty( "MajorChannel" );
					string minorchannel			= GetProperty( "MinorChannel" );
					string episodetitle			= GetProperty( "EpisodeTitle" );
					string episodedescription	= GetProperty( "EpisodeDescription" );
					// Falls back to the general Description when the episode description is null
					// or empty.
					if ( episodedescription == null || episodedescription == string.Empty )
					{
						episodedescription = GetProperty( "Description" );
					}
					string displaytitle			= GetProperty( "DisplayTitle" );
					string category				= GetProperty( "Genre" );
					// Only an exact "Y" maps to "true"; anything else, including null, gives
					// "false".
					string hdtv					= GetProperty( "IsHD" ) == "Y" ? "true" : "false";
					string rating				= GetProperty( "Rating" );
					string credits				= GetProperty( "Actors" );
					string origairdateRaw		= GetProperty( "OriginalAirDate" );
					string origairdate			= "";

					// Convert OriginalAirDate to format expected by accessDTV
					//
					if ( origairdateRaw != null && origairdateRaw.Length == 8 )
					{
						origairdate = String.Format( "{0}-{1}-{2}T00:00:00", 
							origairdateRaw.Substring( 0, 4 ), origairdateRaw.Substring( 4, 2 ), origairdateRaw.Substring( 6, 2 ) );
					}

					// ActualStart is read as a Windows file time in 100-nanosecond ticks, and
					// FromFileTime converts it to local time.
					_dateCreated = DateTime.FromFileTime( Convert.ToInt64( actualstart ) );

					//
					// Write metadata file
					//
					textWriter.WriteStartElement( "accessDTVTape" );
					textWriter.WriteElementString( "guid", guid );
					textWriter.WriteElementString( "tapeName", tp );
					textWriter.WriteElementString( "dateCreated", _dateCreated.ToString( "yyyy-MM-ddTHH:mm:ss" ) );
					textWriter.WriteElementString( "referenceChannel", majorchannel );
					textWriter.WriteElementString( "rfChannel", channel );
					textWriter.WriteElementString( "subChannel", minorchannel );

					textWriter.WriteStartElement( "files" );

					textWriter.WriteStartElement( "file" );
					// Each generation gives the file element a new random GUID, separate from the
					// recording's own guid.
					textWriter.WriteAttributeString( "guid", System.Guid.NewGuid().ToString() );
					textWriter.WriteString( tapeName );
					textWriter.WriteEndElement(); // file
					textWriter.WriteEndElement(); // files

					textWriter.WriteStartElement( "Show" );
					textWriter.WriteAttributeString( "Category", category );
					textWriter.WriteAttributeString( "Credits", credits );
					textWriter.WriteAttributeString( "Episode", episodetitle );
					// The same genre value is written to both Category and ExtendedCategory.
					textWriter.WriteAttributeString( "ExtendedCategory", category );
					textWriter.WriteAttributeString( "HDTV", hdtv );
					textWriter.WriteAttributeString( "OrigAirDate", origairdate );
					textWriter.WriteAttributeString( "TVRating", rating );
					textWriter.WriteAttributeString( "Title", displaytitle );
					textWriter.WriteString( episodedescription );
					textWriter.WriteEndElement(); // show

					textWriter.WriteEndElement(); // accessDTVTape

					// The XmlTextWriter never wrote a declaration, so one is written here first;
					// CreateText writes UTF-8 and overwrites any existing file.
					StreamWriter sw2 = File.CreateText( metadatapath );
					sw2.WriteLine( "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"no\" ?>" );
					sw2.Write( sw.ToString() );
					sw2.Close();

					_metaDataGenerated = true;
				}
			}
		}

		private Hashtable _properties = new Hashtable();
		private bool _metaDataGenerated = false;
		private DateTime _dateCreated = DateTime.MaxValue;
	}
}
