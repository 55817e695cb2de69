/*
 * Drives the main form through its life in-process: first load with empty settings, the tray
 * menu's open and exit items, the hide button, resizing, saving settings across two form
 * instances, and the activity log. Private controls are reached by their field names, so renaming
 * a designer field breaks these tests. The tests write to the shared config file.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Custom;
using Xunit;

namespace elvoLix.Tests
{
	public class ElvoLixFormTests
	{
		[Fact]
		public void LoadWritesDefaultsBackFillsFieldsHidesAndStartsMonitor()
		{
			// Empty values count as unset. Loading writes the defaults 5000 and syvato back into
			// the config file and into the text boxes.
			Settings.Instance["PollingIntervalMS"] = "";
			Settings.Instance["MetaDataExtension"] = "";
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();

				Assert.Equal( "5000", Settings.Instance["PollingIntervalMS"] );
				Assert.Equal( "syvato", Settings.Instance["MetaDataExtension"] );
				Assert.Equal( "5000", Reach.Text( form, "beyondTVPollingIntervalTextBox" ) );
				Assert.Equal( "syvato", Reach.Text( form, "metaDataExtensionTextBox" ) );
				// The form hides itself on load, and the monitor thread starts and logs in the
				// background.
				Assert.False( form.Visible );
				Reach.WaitFor( () => Reach.Log( form ).Contains( "Monitor Starting" ) );
				form.Close();
			}
		}

		[Fact]
		public void OpenShowsResizeFillsCloseHidesExitStopsMonitor()
		{
			ElvoLixForm form = new ElvoLixForm();
			form.Show();
			// The thread is fetched before exit so the test can check afterwards that it ends
			// within a second.
			Thread monitor = (Thread)Reach.Field( form, "_monitorThread" );

			( (MenuItem)Reach.Field( form, "menuItem1" ) ).PerformClick();
			// menuItem1 brings the form back in the Normal window state.
			Assert.True( form.Visible );
			Assert.Equal( FormWindowState.Normal, form.WindowState );

			form.Size = new Size( 600, 500 );
			TextBox log = (TextBox)Reach.Field( form, "statusTextBox" );
			// Resizing keeps the log 30 pixels above the form's bottom and sets its width from its
			// Left offset. For example, a width of 600 and a Left of 12 give 600 - 36 = 564.
			Assert.Equal( form.Height - log.Top - 30, log.Height );
			Assert.Equal( form.Width - 3 * log.Left, log.Width );

			( (Button)Reach.Field( form, "hideButton" ) ).PerformClick();
			Assert.False( form.Visible );

			( (MenuItem)Reach.Field( form, "menuItem2" ) ).PerformClick();
			// Exit disposes the form and hides the tray icon. That is why this test uses no using
			// block.
			Assert.True( form.IsDisposed );
			Assert.False( ( (NotifyIcon)Reach.Field( form, "notifyIcon1" ) ).Visible );
			Assert.True( monitor.Join( 1000 ) );
		}

		[Fact]
		public void SaveSettingsWritesFieldsAndNextStartShowsThem()
		{
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();
				( (MenuItem)Reach.Field( form, "menuItem1" ) ).PerformClick();
				( (TextBox)Reach.Field( form, "beyondTVKeyTextBox" ) ).Text = "KEY-1";
				( (TextBox)Reach.Field( form, "beyondTVPasswordTextBox" ) ).Text = "secret";
				( (TextBox)Reach.Field( form, "beyondTVPollingIntervalTextBox" ) ).Text = "1234";
				( (TextBox)Reach.Field( form, "metaDataExtensionTextBox" ) ).Text = "meta";
				( (CheckBox)Reach.Field( form, "showMetadataCheckBox" ) ).Checked = true;
				( (Button)Reach.Field( form, "saveButton" ) ).PerformClick();
				form.Close();
			}

			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();
				// Values saved by the first form are read back by a new form from the config file.
				Assert.Equal( "KEY-1", Reach.Text( form, "beyondTVKeyTextBox" ) );
				Assert.Equal( "secret", Reach.Text( form, "beyondTVPasswordTextBox" ) );
				Assert.Equal( "1234", Reach.Text( form, "beyondTVPollingIntervalTextBox" ) );
				Assert.Equal( "meta", Reach.Text( form, "metaDataExtensionTextBox" ) );
				Assert.True( form.ShowMetadataDetail );
				form.Close();
			}
			// Puts ShowMetadata back so that detail logging is off for the tests that follow.
			Settings.Instance["ShowMetadata"] = "False";
		}

		[Fact]
		public void ActivityLogStampsLinesTakesOtherThreadsAndKeeps513Lines()
		{
			using ( ElvoLixForm form = new ElvoLixForm() )
			{
				form.Show();
				// A call from another thread is queued for the form's thread. The line shows only
				// once that thread pumps messages, which WaitFor does.
				Thread other = new Thread( () => form.UpdateStatus( "from the monitor" ) );
				other.Start();
				other.Join();
				Assert.DoesNotContain( "from the monitor", Reach.Log( form ) );
				Reach.WaitFor( () => Reach.Log( form ).Contains( "from the monitor" ) );

				// Each log line starts with this yyyy-MM-dd hh:mm:ss AM/PM stamp, and
				// lastUpdateTextBox holds the same stamp.
				string stamp = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d [AP]M";
				Assert.Matches( "(?m)^" + stamp + " : from the monitor\r?$", Reach.Log( form ) );
				Assert.Matches( "^" + stamp + "$", Reach.Text( form, "lastUpdateTextBox" ) );

				TextBox log = (TextBox)Reach.Field( form, "statusTextBox" );
				// "first" plus 512 "old" lines makes 513 lines. Adding "newest" makes 514, and the
				// log trims back to 513: "first" is dropped, an "old" line leads, and "newest" is
				// last.
				log.Text = "first" + new StringBuilder().Insert( 0, "\r\nold", 512 );
				form.UpdateStatus( "newest" );
				string[] lines = log.Text.Split( '\n' );
				Assert.Equal( 513, lines.Length );
				Assert.Equal( "old\r", lines[0] );
				Assert.EndsWith( " : newest", lines[512] );
				form.Close();
			}
		}
	}
}
