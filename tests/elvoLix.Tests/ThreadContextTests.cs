using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Custom;
using Xunit;

namespace elvoLix.Tests
{
	/// <summary>
	/// Runs the BeyondTV stand-in on a recordings file in a new temporary folder.
	/// </summary>
	public class BeyondTVStandIn : IDisposable
	{
		public readonly string Folder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );
		Process _server;

		public BeyondTVStandIn()
		{
			Directory.CreateDirectory( Folder );
			List();
			ProcessStartInfo start = new ProcessStartInfo( "mono", string.Format( "\"{0}\" \"{1}\"",
				Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "BeyondTV.exe" ), Path.Combine( Folder, "recordings.txt" ) ) );
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			_server = Process.Start( start );
			_server.StandardOutput.ReadLine();
		}

		/// <summary>
		/// Lists one .tp recording in the folder for each title.
		/// </summary>
		public void List( params string[] titles )
		{
			string recordings = "";
			foreach ( string title in titles )
			{
				recordings += string.Format( "GUID={0}\nFullName={1}.tp\nFilename={0}.tp\nDisplayTitle={0}\nActualStart=127000000000000000\n\n",
					title, Path.Combine( Folder, title ) );
			}
			File.WriteAllText( Path.Combine( Folder, "recordings.txt" ), recordings );
		}

		public void Dispose()
		{
			_server.Kill();
		}
	}

	public class ThreadContextTests : IClassFixture<BeyondTVStandIn>
	{
		BeyondTVStandIn _standIn;

		public ThreadContextTests( BeyondTVStandIn standIn )
		{
			_standIn = standIn;
			// A one-second poll keeps the waits short.
			Settings.Instance["PollingIntervalMS"] = "1000";
			Settings.Instance["MetaDataExtension"] = "syvato";
		}

		static int Count( ElvoLixForm form, string line )
		{
			return Regex.Matches( Reach.Log( form ), Regex.Escape( line ) ).Count;
		}

		[Fact]
		public void LoggedInMonitorFindsNewRecordingsOnceAndForgetsEndedOnes()
		{
			_standIn.List( "Alpha", "Beta" );
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();
				typeof( ThreadContext ).GetField( "_loggedIn", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( Reach.Field( form, "_monitorContext" ), true );

				// Waiting for Beta's tape file also means Alpha, listed first, has been handled.
				Reach.WaitFor( () => Count( form, "Creating accessDTV Metadata file for: Beta" ) == 1 );
				Assert.Equal( 1, Count( form, "New recording found: Alpha" ) );
				Assert.Contains( "<tapeName>Alpha</tapeName>", File.ReadAllText( Path.Combine( _standIn.Folder, "Alpha.syvato" ) ) );
				Assert.Contains( "<tapeName>Beta</tapeName>", File.ReadAllText( Path.Combine( _standIn.Folder, "Beta.syvato" ) ) );

				// Listing Delta in place of Beta drops Beta. When Beta returns it is reported a
				// second time, so recordings that end are forgotten. Alpha stays listed throughout
				// and is found and written only once.
				_standIn.List( "Alpha", "Delta" );
				Reach.WaitFor( () => Count( form, "New recording found: Delta" ) == 1 );
				_standIn.List( "Alpha", "Beta" );
				Reach.WaitFor( () => Count( form, "New recording found: Beta" ) == 2 );
				form.Close();

				Assert.Equal( 1, Count( form, "New recording found: Alpha" ) );
				Assert.Equal( 1, Count( form, "Creating accessDTV Metadata file for: Alpha" ) );
				Assert.DoesNotContain( "Error logging into BeyondTV", Reach.Log( form ) );
			}
		}

		[Fact]
		public void LogonIsRefusedAndNoRecordingIsLookedAt()
		{
			_standIn.List( "Gamma" );
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();
				Reach.WaitFor( () => Reach.Log( form ).Contains( "Error logging into BeyondTV: Logon refused" ) );
				form.Close();

				Assert.DoesNotContain( "New recording found", Reach.Log( form ) );
				Assert.False( File.Exists( Path.Combine( _standIn.Folder, "Gamma.syvato" ) ) );
			}
		}
	}
}
