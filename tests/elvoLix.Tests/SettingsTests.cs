using System;
using System.Xml;
using Custom;
using Xunit;

namespace elvoLix.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void MissingKeyIsNullNewKeyIsSavedDuplicateKeyThrows()
		{
			Assert.Null( Settings.Instance["NoSuchKey"] );

			string key = "Key" + Guid.NewGuid().ToString( "N" );
			Settings.Instance[key] = "saved";
			XmlDocument config = new XmlDocument();
			config.Load( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile );
			Assert.Equal( "saved", config.SelectSingleNode( "/configuration/appSettings/add[@key='" + key + "']/@value" ).Value );

			Assert.Equal( "Ambiguous key in config file", Assert.Throws<Exception>( () => Settings.Instance["DuplicateKey"] ).Message );
			Assert.Equal( "Ambiguous key in config file", Assert.Throws<Exception>( () => Settings.Instance["DuplicateKey"] = "3" ).Message );
		}
	}
}
