/*
 * Checks the settings reader against the test run's own config file. A missing key reads as null,
 * and a written key appears in appSettings on disk. A change made to the file by another process
 * is picked up, and a key listed twice throws on both read and write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Custom;
using Xunit;

namespace elvoLix.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void MissingKeyIsNullNewKeyIsSavedOutsideEditIsReadDuplicateKeyThrows()
		{
			Assert.Null( Settings.Instance["NoSuchKey"] );

			string key = "Key" + Guid.NewGuid().ToString( "N" );
			Settings.Instance[key] = "saved";
			string path = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			XmlDocument config = new XmlDocument();
			config.Load( path );
			Assert.Equal( "saved", config.SelectSingleNode( "/configuration/appSettings/add[@key='" + key + "']/@value" ).Value );

			// Another program edits the file while the settings are in use.
			string edited = Path.GetTempFileName();
			File.WriteAllText( edited, File.ReadAllText( path ).Replace( "value=\"saved\"", "value=\"edited\"" ) );
			// The file is replaced by cp, outside this process. WaitFor polls because the change
			// is not seen at once.
			Process.Start( "cp", string.Format( "\"{0}\" \"{1}\"", edited, path ) ).WaitForExit();
			Reach.WaitFor( () => Settings.Instance[key] == "edited" );

			// The test never writes DuplicateKey, so it relies on the config file already listing
			// that key more than once.
			Assert.Equal( "Ambiguous key in config file", Assert.Throws<Exception>( () => Settings.Instance["DuplicateKey"] ).Message );
			Assert.Equal( "Ambiguous key in config file", Assert.Throws<Exception>( () => Settings.Instance["DuplicateKey"] = "3" ).Message );
		}
	}
}
