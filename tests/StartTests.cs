using System;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class StartTests
	{
		public static object Field( object obj, string name )
		{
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
	}
}
