/*
 * Checks that a recording whose file ends in .tp gets an XML tape file written beside it, and that
 * a recording with another extension gets none. Recordings are built from name/value properties
 * like those the BeyondTV dispatcher returns. Generation runs against a real form, so the test can
 * read the form's activity log.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Custom;
using Xunit;

namespace elvoLix.Tests
{
	public class ActiveRecordingInfoTests
	{
		/// <summary>
		/// Sets the properties the generator reads. ActualStart is a Windows file time as text, and
		/// the test expects this 20:30 start back as dateCreated.
		/// </summary>
		static ActiveRecordingInfo Recording( string folder, string filename )
		{
			ActiveRecordingInfo recording = new ActiveRecordingInfo();
			recording.SetProperty( "GUID", "g-1" );
			recording.SetProperty( "FullName", Path.Combine( folder, filename ) );
			recording.SetProperty( "Filename", filename );
			recording.SetProperty( "DisplayTitle", "News" );
			recording.SetProperty( "ActualStart", new DateTime( 2004, 3, 15, 20, 30, 0 ).ToFileTime().ToString() );
			recording.SetProperty( "OriginalAirDate", "20040315" );
			recording.SetProperty( "EpisodeDescription", "" );
			recording.SetProperty( "Description", "The day's news from the café." );
			recording.SetProperty( "IsHD", "Y" );
			return recording;
		}

		[Fact]
		public void WritesTapeXmlBesideTpRecordingAndSkipsOthers()
		{
			// The folder name and the file names contain ".tp" in other places too. The asserts
			// only pass if the extension at the very end is the one that counts.
			string folder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ), "My.tpShows" );
			Directory.CreateDirectory( folder );
			// The tape file is named after the recording with this extension, so My.tpShow.tp
			// gives My.tpShow.syvato.
			Settings.Instance["MetaDataExtension"] = "syvato";
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				( (CheckBox)Reach.Field( form, "showMetadataCheckBox" ) ).Checked = true;
				ActiveRecordingInfo recording = Recording( folder, "My.tpShow.tp" );
				recording.GenerateMetaDataFile( form );

				Assert.True( recording.MetaDataGenerated );
				// With the detail checkbox on, each property is echoed to the log in the form "
				// GUID = g-1".
				Assert.Contains( "    GUID = g-1", Reach.Log( form ) );
				XmlDocument tape = new XmlDocument();
				tape.Load( Path.Combine( folder, "My.tpShow.syvato" ) );
				Assert.Equal( "My.tpShow", tape.SelectSingleNode( "/accessDTVTape/tapeName" ).InnerText );
				Assert.Equal( "2004-03-15T20:30:00", tape.SelectSingleNode( "/accessDTVTape/dateCreated" ).InnerText );
				Assert.Equal( "My.tpShow.tp", tape.SelectSingleNode( "/accessDTVTape/files/file" ).InnerText );
				XmlElement show = (XmlElement)tape.SelectSingleNode( "/accessDTVTape/Show" );
				// OriginalAirDate 20040315 comes back as midnight of that day, and IsHD "Y" comes
				// back as "true".
				Assert.Equal( "2004-03-15T00:00:00", show.GetAttribute( "OrigAirDate" ) );
				Assert.Equal( "true", show.GetAttribute( "HDTV" ) );
				Assert.Equal( "The day's news from the café.", show.InnerText );

				// These are the same properties with a .ts file. Nothing is written, so the folder
				// still holds only the one tape file.
				ActiveRecordingInfo other = Recording( folder, "My.tpShow.ts" );
				other.GenerateMetaDataFile( form );
				Assert.False( other.MetaDataGenerated );
				Assert.Single( Directory.GetFiles( folder ) );
			}
		}
	}
}
