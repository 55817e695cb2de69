/*
 * Reads and writes the appSettings entries of the running application's configuration file, held
 * in memory as an XmlDocument. The single instance loads the file the first time Instance is read,
 * then a FileSystemWatcher reloads it whenever the file changes on disk. The indexer finds an add
 * element by its key attribute with an XPath query. A write updates or appends that element, then
 * saves the whole document back to the same path, which can itself trigger the watcher's reload.
 * The indexer accessors and the reload are marked Synchronized, so they lock this instance in
 * turn.
 */
using System;
using System.Xml;
using System.IO;
using System.Runtime.CompilerServices;

namespace Custom
{
	public class Settings
	{
		static private Settings privateInstance = null;
		private XmlDocument configSource;
		private string xpathTemplate;
		FileSystemWatcher configWatcher;
		string configpath;

		private Settings()
		{
			configSource = null;

			// {0} is replaced by the key, so "PollingIntervalMS" gives
			// //configuration/appSettings/add[@key='PollingIntervalMS'].
			xpathTemplate = "//configuration/appSettings/add[@key='{0}']";

			configpath = string.Empty;

			// This must run before the watcher is built, because it sets configpath, which
			// supplies the watcher's directory and file filter.
			LoadconfigSource();

			configWatcher = new FileSystemWatcher( Path.GetDirectoryName(configpath), Path.GetFileName(configpath) );
			configWatcher.Changed += new FileSystemEventHandler( watcher_Changed );
			// Outside edits are read again on the watcher's thread; the reload and the indexer take
			// turns on this instance.
			configWatcher.EnableRaisingEvents = true;
		}

		public string this[string key]
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			get
			{
				XmlNodeList nodes;
				string xpath;

				xpath = string.Format( xpathTemplate, key );
				nodes = configSource.SelectNodes( xpath );

				// A missing key gives null, which callers treat as an unset value.
				if(nodes.Count <= 0)
				{
					// Setting not found
					return null;
				}

				if(nodes.Count > 1)
				{
					throw new Exception( "Ambiguous key in config file" );
				}

				// Reads the value attribute of the one matching element.
				return nodes[0].Attributes["value"].InnerText;
			}

			[MethodImpl( MethodImplOptions.Synchronized )]
			set
			{
				XmlNodeList nodes;
				string xpath;

				xpath = string.Format( xpathTemplate, key );
				nodes = configSource.SelectNodes( xpath );

				// Ambiguity is checked before anything is changed, so nothing is written when the
				// key occurs twice.
				if( nodes.Count > 1 )
				{
					throw new Exception( "Ambiguous key in config file" );
				}

				if( nodes.Count <= 0 )
				{
					// Create new XML element for setting item
					XmlAttribute keyAttribute = configSource.CreateAttribute( "key" );
					keyAttribute.InnerText = key;
					XmlAttribute valueAttribute = configSource.CreateAttribute( "value" );
					valueAttribute.InnerText = value;
					XmlNode parentNode = configSource.CreateElement( "add" );
					parentNode.Attributes.Append( keyAttribute );
					parentNode.Attributes.Append( valueAttribute );
					// A new element goes under the first appSettings element in document order,
					// wherever it sits.
					XmlNodeList appSettingsNode = configSource.GetElementsByTagName( "appSettings" );
					XmlNode actualSettingsNode = appSettingsNode[0];
					actualSettingsNode.AppendChild( parentNode );
				}
				else
				{
					// Override existing setting in XML
					nodes[0].Attributes["value"].InnerText = value;
				}
				// Every set saves the whole file, so five assignments in a row mean five writes.
				configSource.Save( configpath );
			}
		}
		private void LoadconfigSource()
		{
			Stream stream = null;

			configpath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

			// A fresh document replaces the old one before loading, so a failed load leaves an
			// empty document in configSource.
			configSource = new XmlDocument();
			// With no resolver, no external resources are fetched while parsing.
			configSource.XmlResolver = null;

			try
			{
				stream = File.OpenRead( configpath );
				configSource.Load( stream );
			}
			catch(FileNotFoundException fnfe)
			{
				throw fnfe;
			}
			catch(FileLoadException fle)
			{
				throw fle;
			}
			catch(XmlException xmle)
			{
				throw xmle;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				// The stream is closed whether or not Load throws; any exception still reaches the
				// caller.
				if( stream != null )
				{
					stream.Close();
				}
			}
		}

		[MethodImpl( MethodImplOptions.Synchronized )]
		private void watcher_Changed(Object sender, FileSystemEventArgs e)
		{
			LoadconfigSource();
		}

		static public Settings Instance
		{
			get
			{
				// Created lazily on first access; every later call returns the same object.
				if( privateInstance == null )
				{
					privateInstance = new Settings();
				}

				return privateInstance;
			}
		}
	}
}
