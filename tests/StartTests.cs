/*
 * Supplies Field, the reflection helper the other fixtures use to reach a form's private controls,
 * and tests start-up. MainForm must register itself as MainForm.Instance and build its tabs and
 * images. Saving settings must write the password to the registry not in plain text, and loading
 * must give it back.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class StartTests
	{
		public static object Field( object obj, string name )
		{
			// Searches only the object's own runtime type, so an inherited private field or a
			// misspelled name makes GetField return null and this line throw
			// NullReferenceException.
			return obj.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( obj );
		}

		[Test]
		public void MainFormBuildsFromItsResources()
		{
			using ( MainForm form = new MainForm() )
			{
				Assert.AreSame( form, MainForm.Instance );
				Assert.AreEqual( 4, ((TabControl)Field( form, "tab" )).TabPages.Count );
				Assert.AreEqual( 2, ((ImageList)Field( form, "TabImages" )).Images.Count );
			}
		}

		[Test]
		public void SavedPasswordIsNotPlainText()
		{
			using ( MainForm form = new MainForm() )
			{
				TextBox password = (TextBox)Field( form, "password" );
				password.Text = "secret";
				form.SaveSettings();

				try
				{
					using ( RegistryKey key = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\RunUO\\FrontEnd" ) )
						StringAssert.DoesNotContain( "secret", Encoding.UTF8.GetString( (byte[])key.GetValue( "Password" ) ) );

					password.Text = "";
					Assert.IsTrue( form.LoadSettings() );
					Assert.AreEqual( "secret", password.Text );
				}
				finally
				{
					Registry.LocalMachine.DeleteSubKeyTree( "SOFTWARE\\RunUO\\FrontEnd" ); // else the next form to start connects
				}
			}
		}
	}
}
