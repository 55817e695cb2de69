/*
 * A tray-resident window edits the monitor's settings, shows an activity log and owns the
 * background monitor thread. On Load it fills its fields from Settings, hides itself and starts a
 * thread running ThreadContext.ThreadFunc; Closing stops that thread. The property getters write a
 * default back to the configuration file when a key is missing. UpdateStatus is the log entry
 * point for any thread and hands off-thread calls to the UI thread. The tray icon's menu and
 * double-click reopen or close the window, and minimizing hides it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Custom;

namespace elvoLix
{
	public class ElvoLixForm : System.Windows.Forms.Form
	{
		private ThreadContext _monitorContext = null;
		private Thread _monitorThread = null;

		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox beyondTVKeyTextBox;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.TextBox statusTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox beyondTVPasswordTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox beyondTVPollingIntervalTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox lastUpdateTextBox;
		private System.Windows.Forms.Button hideButton;
		private System.Windows.Forms.TextBox metaDataExtensionTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox showMetadataCheckBox;
		private string _beyondTVKey;
		private string _beyondTVPassword;
		private string _beyondTVPollingInterval;
		private string _metaDataExtension;

		public string BeyondTVKey
		{
			get
			{
				// Each read goes to Settings; a missing key is stored as an empty string, which
				// saves the file, while an existing empty value is kept.
				_beyondTVKey = Settings.Instance["BeyondTVKey"];
				if ( _beyondTVKey == null )
				{
					_beyondTVKey = "";
					Settings.Instance["BeyondTVKey"] = _beyondTVKey;
				}
				return _beyondTVKey;
			}
		}

		public string BeyondTVPassword
		{
			get
			{
				_beyondTVPassword = Settings.Instance["BeyondTVPassword"];
				if ( _beyondTVPassword == null )
				{
					_beyondTVPassword = "";
					Settings.Instance["BeyondTVPassword"] = _beyondTVPassword;
				}
				return _beyondTVPassword;
			}
		}

		public string BeyondTVPollingInterval
		{
			get
			{
				_beyondTVPollingInterval = Settings.Instance["PollingIntervalMS"];
				// Both null and empty are replaced by 5000 ms and saved, unlike the key and
				// password getters.
				if ( _beyondTVPollingInterval == null || _beyondTVPollingInterval == string.Empty )
				{
					_beyondTVPollingInterval = "5000";
					Settings.Instance["PollingIntervalMS"] = _beyondTVPollingInterval;
				}
				return _beyondTVPollingInterval;
			}
		}

		public string MetaDataExtension
		{
			get
			{
				// Null or empty becomes "syvato" and is saved; ActiveRecordingInfo adds the
				// leading dot.
				_metaDataExtension = Settings.Instance["MetaDataExtension"];
				if ( _metaDataExtension == null || _metaDataExtension == string.Empty )
				{
					_metaDataExtension = "syvato";
					Settings.Instance["MetaDataExtension"] = _metaDataExtension;
				}
				return _metaDataExtension;
			}
		}

		public bool ShowMetadataDetail
		{
			get
			{
				// Reflects the checkbox as it is now, not the stored ShowMetadata value.
				return showMetadataCheckBox.Checked;
			}
		}

		public ElvoLixForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public void UpdateStatus( string status )
		{
			// The catch below discards any exception, so a failed log update never reaches the
			// caller.
			try
			{
				// The controls belong to the form's thread: a call from another thread is handed
				// to it without waiting.
				if ( InvokeRequired )
				{
					BeginInvoke( new Action<string>( UpdateStatus ), status );
					return;
				}

				// The timestamp uses a 12-hour clock with an AM/PM marker.
				lastUpdateTextBox.Text = string.Format( "{0}", DateTime.Now.ToString( "yyyy-MM-dd hh:mm:ss tt" ) );

				if ( ( status != null )
					&& ( status != string.Empty ) )
				{
					// Don't let the textbox grow too big, trim a line off the top
					string src = statusTextBox.Text;
					src.Replace( "\r\n", "\n" );
					string[] lines = src.Split( new char[] { '\n' } );
					// Past 512 lines, everything up to and including the first "\r\n" is removed,
					// dropping the oldest line; one line goes per call, so the log stays near that
					// size.
					if ( lines.Length > 512 )
					{
						statusTextBox.Text = statusTextBox.Text.Remove( 0, statusTextBox.Text.IndexOf( "\r\n" ) + 2 );
					}

					// Start a new line if there is already text
					if ( statusTextBox.Text.Length > 0 )
					{
						statusTextBox.Text += "\r\n";
					}

					// Add update
					statusTextBox.Text += string.Format( "{0} : {1}", DateTime.Now.ToString( "yyyy-MM-dd hh:mm:ss tt" ), status );
					// Moving the caret to the end and scrolling keeps the newest entry in view.
					statusTextBox.SelectionStart = statusTextBox.Text.Length;
					statusTextBox.ScrollToCaret();
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void StartBeyondTVMonitor()
		{
			// The context receives this form, and the new thread runs its ThreadFunc.
			_monitorContext = new ThreadContext( this );
			ThreadStart starter = new ThreadStart( _monitorContext.ThreadFunc );
			// Threads are foreground by default, so this one can keep the process alive until
			// StopBeyondTVMonitor ends it.
			_monitorThread = new Thread( starter );
			_monitorThread.Start();
		}

		private void StopBeyondTVMonitor()
		{
			if ( ( _monitorContext != null ) && ( _monitorThread != null ) )
			{
				// The thread is signalled first, then awaited for up to 5000 ms; the references
				// are cleared even if it is still running.
				_monitorContext.EndThread();
				try
				{
					_monitorThread.Join( 5000 );
				}
				catch
				{
				}

				_monitorContext = null;
				_monitorThread = null;
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ElvoLixForm));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.beyondTVKeyTextBox = new System.Windows.Forms.TextBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.statusTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.beyondTVPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.beyondTVPollingIntervalTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.lastUpdateTextBox = new System.Windows.Forms.TextBox();
			this.hideButton = new System.Windows.Forms.Button();
			this.metaDataExtensionTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.showMetadataCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenu = this.contextMenu1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "accessDTV BeyondTV Record Monitor";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem1,
																						 this.menuItem2});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "Open";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "Exit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "BeyondTV Registration Key";
			// 
			// beyondTVKeyTextBox
			// 
			this.beyondTVKeyTextBox.Location = new System.Drawing.Point(8, 32);
			this.beyondTVKeyTextBox.Name = "beyondTVKeyTextBox";
			this.beyondTVKeyTextBox.Size = new System.Drawing.Size(312, 20);
			this.beyondTVKeyTextBox.TabIndex = 1;
			this.beyondTVKeyTextBox.Text = "textBox1";
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(240, 152);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(96, 23);
			this.saveButton.TabIndex = 2;
			this.saveButton.Text = "Save Settings";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// statusTextBox
			// 
			this.statusTextBox.Location = new System.Drawing.Point(8, 208);
			this.statusTextBox.Multiline = true;
			this.statusTextBox.Name = "statusTextBox";
			this.statusTextBox.ReadOnly = true;
			this.statusTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.statusTextBox.Size = new System.Drawing.Size(440, 176);
			this.statusTextBox.TabIndex = 3;
			this.statusTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "BeyondTV Password";
			// 
			// beyondTVPasswordTextBox
			// 
			this.beyondTVPasswordTextBox.Location = new System.Drawing.Point(8, 88);
			this.beyondTVPasswordTextBox.Name = "beyondTVPasswordTextBox";
			this.beyondTVPasswordTextBox.PasswordChar = '*';
			this.beyondTVPasswordTextBox.Size = new System.Drawing.Size(200, 20);
			this.beyondTVPasswordTextBox.TabIndex = 5;
			this.beyondTVPasswordTextBox.Text = "textBox1";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 184);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "Activity Log:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(336, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(144, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Polling Interval (ms)";
			// 
			// beyondTVPollingIntervalTextBox
			// 
			this.beyondTVPollingIntervalTextBox.Location = new System.Drawing.Point(336, 32);
			this.beyondTVPollingIntervalTextBox.Name = "beyondTVPollingIntervalTextBox";
			this.beyondTVPollingIntervalTextBox.Size = new System.Drawing.Size(112, 20);
			this.beyondTVPollingIntervalTextBox.TabIndex = 8;
			this.beyondTVPollingIntervalTextBox.Text = "textBox1";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 128);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(144, 16);
			this.label5.TabIndex = 9;
			this.label5.Text = "Last Update";
			// 
			// lastUpdateTextBox
			// 
			this.lastUpdateTextBox.Location = new System.Drawing.Point(8, 152);
			this.lastUpdateTextBox.Name = "lastUpdateTextBox";
			this.lastUpdateTextBox.ReadOnly = true;
			this.lastUpdateTextBox.Size = new System.Drawing.Size(200, 20);
			this.lastUpdateTextBox.TabIndex = 10;
			this.lastUpdateTextBox.Text = "textBox1";
			// 
			// hideButton
			// 
			this.hideButton.Location = new System.Drawing.Point(352, 152);
			this.hideButton.Name = "hideButton";
			this.hideButton.Size = new System.Drawing.Size(96, 23);
			this.hideButton.TabIndex = 11;
			this.hideButton.Text = "Close";
			this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
			// 
			// metaDataExtensionTextBox
			// 
			this.metaDataExtensionTextBox.Location = new System.Drawing.Point(216, 88);
			this.metaDataExtensionTextBox.Name = "metaDataExtensionTextBox";
			this.metaDataExtensionTextBox.Size = new System.Drawing.Size(104, 20);
			this.metaDataExtensionTextBox.TabIndex = 13;
			this.metaDataExtensionTextBox.Text = "textBox1";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(216, 64);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(144, 16);
			this.label6.TabIndex = 12;
			this.label6.Text = "Metadata Extension";
			// 
			// showMetadataCheckBox
			// 
			this.showMetadataCheckBox.Location = new System.Drawing.Point(216, 112);
			this.showMetadataCheckBox.Name = "showMetadataCheckBox";
			this.showMetadataCheckBox.Size = new System.Drawing.Size(208, 24);
			this.showMetadataCheckBox.TabIndex = 14;
			this.showMetadataCheckBox.Text = "Show Metadata Detail in Activity Log";
			// 
			// ElvoLixForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(456, 389);
			this.Controls.Add(this.showMetadataCheckBox);
			this.Controls.Add(this.metaDataExtensionTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.hideButton);
			this.Controls.Add(this.lastUpdateTextBox);
			this.Controls.Add(this.beyondTVPollingIntervalTextBox);
			this.Controls.Add(this.beyondTVPasswordTextBox);
			this.Controls.Add(this.statusTextBox);
			this.Controls.Add(this.beyondTVKeyTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ElvoLixForm";
			this.Text = "accessDTV BeyondTV Record Monitor";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Resize += new System.EventHandler(this.ElvoLixForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ElvoLixForm_Closing);
			this.Load += new System.EventHandler(this.ElvoLixForm_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The message loop runs until this form closes.
			Application.Run(new ElvoLixForm());
		}

		private void ElvoLixForm_Resize(object sender, System.EventArgs e)
		{
			// Minimizing hides the window so that only the tray icon remains.
			if( FormWindowState.Minimized == this.WindowState )
			{
				this.Hide();
			}
			else
			{
				ResizeTextBox();
			}
		}

		private void ResizeTextBox()
		{
			// Uses the outer size: with Height 420, Width 464 and the box at (8, 208), the box
			// becomes 182 high and 440 wide; results of zero or less fall back to 10.
			int height = this.Height - statusTextBox.Top - 30;
			int width = this.Width - 3 * statusTextBox.Left;

			statusTextBox.Height = height > 0 ? height : 10;
			statusTextBox.Width = width > 0 ? width : 10;
		}

		private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
		{
			this.Show();
			this.WindowState = FormWindowState.Normal;				
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			this.Show();
			this.WindowState = FormWindowState.Normal;	
		}

		private void saveButton_Click(object sender, System.EventArgs e)
		{
			// Each assignment saves the configuration file on its own.
			Settings.Instance["BeyondTVKey"] = beyondTVKeyTextBox.Text;
			Settings.Instance["BeyondTVPassword"] = beyondTVPasswordTextBox.Text;
			Settings.Instance["PollingIntervalMS"] = beyondTVPollingIntervalTextBox.Text;
			Settings.Instance["MetaDataExtension"] = metaDataExtensionTextBox.Text;
			// Stored as "True" or "False", which Convert.ToBoolean reads back on Load.
			Settings.Instance["ShowMetadata"] = showMetadataCheckBox.Checked.ToString();
		}

		private void ElvoLixForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The icon leaves the tray before the wait of up to five seconds for the monitor
			// thread.
			notifyIcon1.Visible = false;
			StopBeyondTVMonitor();
		}

		private void ElvoLixForm_Load(object sender, System.EventArgs e)
		{
			statusTextBox.Text = "";
			beyondTVKeyTextBox.Text = BeyondTVKey;
			beyondTVPasswordTextBox.Text = BeyondTVPassword;
			beyondTVPollingIntervalTextBox.Text = BeyondTVPollingInterval;
			metaDataExtensionTextBox.Text = MetaDataExtension;
			// A missing ShowMetadata key gives null, which converts to false.
			showMetadataCheckBox.Checked = Convert.ToBoolean( Settings.Instance["ShowMetadata"] );
			ResizeTextBox();
			// The window starts minimized and hidden, and the monitor starts only after every
			// field is filled.
			this.WindowState = FormWindowState.Minimized;
			this.Hide();

			StartBeyondTVMonitor();
		}

		private void hideButton_Click(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
			this.Hide();
		}
	}
}
