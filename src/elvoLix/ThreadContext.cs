/*
 * Runs a polling loop on a worker thread that logs on to the BeyondTV server, reads its active
 * recordings each cycle and reports progress through the form's UpdateStatus. ThreadFunc drives
 * the loop, BeyondTVLogon sets _loggedIn, and CheckBeyondTVActivity runs only while it is set;
 * most failures clear it so the next cycle logs on again. Recordings are tracked by GUID across
 * cycles, while the set of active ones is rebuilt every pass. EndThread clears the continue flag,
 * which the loop and checks read between steps to stop work and silence status messages.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;

namespace elvoLix
{
	public class ThreadContext
	{
		ElvoLixForm _elvoLixForm;
		/// <summary>
		/// Set true only when ThreadFunc starts and cleared by EndThread, so status updates stop
		/// once shutdown is requested.
		/// </summary>
		bool _threadContinue = false;
		bool _loggedIn = false;

		/// <summary>
		/// GUIDs seen in the current poll only; emptied at the start of each check.
		/// </summary>
		Hashtable activeRecordings = new Hashtable();
		/// <summary>
		/// GUID to ActiveRecordingInfo, kept between polls until the recording stops appearing.
		/// </summary>
		Hashtable knownRecordings = new Hashtable();
		
		public ThreadContext(ElvoLixForm elvoLixForm)
		{
			this._elvoLixForm = elvoLixForm;
			this._threadContinue = false;
		}

		public int PollingIntervalMS
		{
			get
			{
				// Falls back to 5000 ms when the setting is missing or empty; a non-numeric value
				// makes Convert.ToInt32 throw, which ends ThreadFunc through its catch.
				int polling_interval = 5000;
				string polling_interval_string = Custom.Settings.Instance["PollingIntervalMS"];
				if (polling_interval_string != null && polling_interval_string != string.Empty) 
				{
					polling_interval = Convert.ToInt32(polling_interval_string);
				}
				return polling_interval;
			}
		}

		public string BeyondTVKey
		{
			get
			{
				string key = Custom.Settings.Instance["BeyondTVKey"];
				if (key == null) key = "";
				return key;
			}
		}

		public string BeyondTVPassword
		{
			get
			{
				string password = Custom.Settings.Instance["BeyondTVPassword"];
				return password;
			}
		}

		public void EndThread() 
		{
			this._threadContinue = false;
		}

		public void ThreadFunc() 
		{
			try
			{
				this._threadContinue = true;

				_elvoLixForm.UpdateStatus("Monitor Starting");
				Thread.Sleep(5000);

				while (this._threadContinue)
				{
					this.BeyondTVLogon();
					if (this._loggedIn)
					{
						this.CheckBeyondTVActivity();
					}
					// Skips the sleep when a stop was requested during the check, so the thread
					// exits promptly.
					if (this._threadContinue) Thread.Sleep(this.PollingIntervalMS);
				}
			}
			catch (Exception ex)
			{
				this._loggedIn = false;
				if (this._threadContinue)
				{
					this._elvoLixForm.UpdateStatus("Fatal error in BeyondTV monitor thread, exiting: " + ex.Message);
				}
			}
		}

		public void BeyondTVLogon() 
		{
			try
			{
				// Logs on once and reuses the session until some failure clears _loggedIn.
				if (!_loggedIn)
				{
					BTVServer.BTVLicenseManager manager = new elvoLix.BTVServer.BTVLicenseManager();
					manager.Logon(this.BeyondTVKey, this.BeyondTVPassword);
					_loggedIn = true;
				}
			}
			catch (Exception ex)
			{
				this._loggedIn = false;
				// Connection-refused and 403 errors are expected while the server is unavailable,
				// so they are retried quietly on the next cycle instead of being reported.
				if (this._threadContinue && !ex.Message.StartsWith("The underlying connection was closed: Unable to connect to the remote server.") && !ex.Message.StartsWith("The request failed with HTTP status 403: Forbidden."))
				{
					this._elvoLixForm.UpdateStatus("Error logging into BeyondTV: " + ex.Message);
				}
			}
		}

		public void CheckBeyondTVActivity()
		{
			try
			{
				if (this._threadContinue) this._elvoLixForm.UpdateStatus(null);
				this.activeRecordings.Clear();

				BTVServer.BTVDispatcher dispatcher = new elvoLix.BTVServer.BTVDispatcher();
				if (dispatcher != null) 
				{
					BTVServer.PVSPropertyBag[] bags = dispatcher.GetActiveRecordings();
					if (bags != null) 
					{
						foreach (BTVServer.PVSPropertyBag bag in bags)
						{
							// Get a unique ID for the active recording
							string guid = null;
							foreach (BTVServer.PVSProperty property in bag.Properties)
							{
								if (property.Name == "GUID") 
								{
									guid = property.Value;
									break;
								}
							}

							// Bags without a GUID property are ignored; a GUID repeated in one
							// poll makes Hashtable.Add throw, ending this check through the catch.
							if (guid != null) 
							{
								// Remember that the recording is active
								this.activeRecordings.Add(guid, true);

								// If we don't fully know about the recording, get more information
								if (!this.knownRecordings.ContainsKey(guid))
								{
									// Add the recording to the list
									ActiveRecordingInfo recording = new ActiveRecordingInfo();
									foreach (BTVServer.PVSProperty property in bag.Properties)
									{
										recording.SetProperty(property.Name, property.Value);
									}
									this.knownRecordings.Add(recording.GetProperty("GUID"), recording);
									if (this._threadContinue)
									{
										string info = string.Format("New recording found: {0}", recording.GetProperty("DisplayTitle"));
										this._elvoLixForm.UpdateStatus(info);
									}
								}
								if (!this._threadContinue) break;
							}
						}
					} 
					else 
					{
						// A null result is treated as a lost session, forcing a fresh logon next
						// cycle.
						this._loggedIn = false;
						this._elvoLixForm.UpdateStatus("Unable to get active recordings.");
					}

				} 
				else 
				{
					this._loggedIn = false;
					this._elvoLixForm.UpdateStatus("Unable to get dispatcher.");
				}			

				object nfo;
				// Iterates a copy of the keys because entries are removed inside the loop; for
				// example, a known GUID absent from this poll reads back null from
				// activeRecordings and is dropped.
				if (this._threadContinue)
				{
					// Remove old recordings and generate meta-data for new ones
					foreach (object video in new ArrayList(this.knownRecordings.Keys))
					{
						// If we have information that isn't just a message, generate meta-data
						nfo = this.knownRecordings[video];
						// Meta-data generation is attempted on every poll while MetaDataGenerated
						// is still false.
						if (nfo != null && nfo is ActiveRecordingInfo && !((ActiveRecordingInfo)nfo).MetaDataGenerated)
						{
							((ActiveRecordingInfo)nfo).GenerateMetaDataFile(this._elvoLixForm);
						}

						// If the recording is no longer active, remove it from the known recordings
						if (this.activeRecordings[video] == null)
						{
							this.knownRecordings.Remove(video);
						}

						if (!this._threadContinue) break;
					}
				}
			}
			catch (Exception ex)
			{
				if (this._threadContinue)
				{
					this._loggedIn = false;
					// These two errors are not shown, but _loggedIn is still cleared, so the next
					// cycle logs on again.
					if (!ex.Message.StartsWith("The request failed with HTTP status 404: Not Found.") && !ex.Message.StartsWith("Collection was modified; enumeration operation may not execute.")) 
					{
						this._elvoLixForm.UpdateStatus("Problem checking BeyondTV: " + ex.Message);
					}
				}
			}
		}
	}
}
