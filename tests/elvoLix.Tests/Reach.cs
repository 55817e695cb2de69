using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the program's one config file and the stand-in's port.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace elvoLix.Tests
{
	/// <summary>
	/// Reaches the program's private fields, and waits while the form's thread runs its messages.
	/// </summary>
	static class Reach
	{
		public static object Field( object owner, string name )
		{
			return owner.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( owner );
		}

		public static string Text( ElvoLixForm form, string control )
		{
			return ( (Control)Field( form, control ) ).Text;
		}

		public static string Log( ElvoLixForm form )
		{
			return Text( form, "statusTextBox" );
		}

		public static void WaitFor( Func<bool> condition )
		{
			DateTime end = DateTime.Now.AddSeconds( 30 );
			while ( !condition() && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep( 100 );
			}
			Assert.True( condition() );
		}
	}
}
