using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class ConnectionTests
	{
		private static void WaitForForms( int count ) // the boxes open and close on the connection's own threads
		{
			for ( int i = 0; i < 100 && Application.OpenForms.Count != count; i++ )
				Thread.Sleep( 100 );

			Thread.Sleep( 300 ); // and draw there: Mono's text drawing is not safe on two threads at once
		}

		[Test]
		public void ConnectLogsInThenAResetDuringASendOffersToRetry()
		{
			using ( MainForm form = new MainForm() )
			{
				form.Show();

				Connection connection = (Connection)StartTests.Field( form, "m_Connection" );
				// Port 0 lets the system pick a free port, read back from LocalEndpoint.
				TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
				listener.Start();
				connection.Connect( "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port );

				Socket server = listener.AcceptSocket();
				// Only the one connection is expected, so stop listening once it is accepted.
				listener.Stop();

				byte[] received = new byte[68];
				// A stalled connection then throws instead of hanging the test.
				server.ReceiveTimeout = 5000;

				// Receive may return fewer bytes than asked, so loop until all 68 arrived.
				for ( int read = 0; read < received.Length; )
					read += server.Receive( received, read, received.Length - read, SocketFlags.None );

				byte[] expected = new byte[68]; // the 4-byte hello, then the login
				new LoginPacket( "", "" ).Compile().CopyTo( expected, 4 );
				Assert.AreEqual( expected, received );

				connection.Send( new byte[8 << 20] ); // more than the socket buffers hold, so the send is still going
				server.Shutdown( SocketShutdown.Send );
				WaitForForms( 2 ); // the receive's box

				// A zero linger makes Close reset the connection instead of shutting it down
				// cleanly.
				server.LingerState = new LingerOption( true, 0 );
				server.Close();
				WaitForForms( 3 ); // the send's box
				Assert.AreEqual( 3, Application.OpenForms.Count );

				// Index 0 is the main form, so each pass cancels the box at 1 and waits for the
				// count to drop.
				for ( int left = 2; left >= 1; left-- )
				{
					Form box = Application.OpenForms[1];
					Assert.AreEqual( "Connection Closed", box.Text );
					box.Invoke( (MethodInvoker)delegate{ box.DialogResult = DialogResult.Cancel; } );
					WaitForForms( left );
				}
			}
		}
	}
}
