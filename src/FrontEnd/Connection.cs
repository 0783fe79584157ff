/*
 * Wraps one asynchronous TCP client socket to the server. Connect resolves the address and starts
 * a connect; OnConnect clears the send queue, sends a four-byte hello, tells MainForm and starts
 * the receive loop. Each receive passes the filled part of the buffer to PacketHandlers.Handle and
 * rearms only when that returns true. Sends go through m_SendQueue so that only its head is in
 * flight at a time. Failures ask the user whether to retry, then Reconnect to the saved endpoint
 * or Dispose, which nulls m_Socket so later receive and send callbacks return early.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Windows.Forms;

namespace FrontEnd
{
	public class Connection : IDisposable
	{
		private Socket m_Socket;
		private AsyncCallback m_OnRecv, m_OnSend, m_OnConnect;
		/// <summary>
		/// Sized 0x10000, so one receive hands Handle at most 65536 bytes.
		/// </summary>
		private byte[] m_RecvBuffer;
		/// <summary>
		/// Kept so Reconnect and a retry reuse the resolved endpoint without resolving again.
		/// </summary>
		private IPEndPoint m_IPEndPoint;
		/// <summary>
		/// Holds byte arrays; the head is the one being sent, and the lock guards it because send
		/// callbacks can run on other threads.
		/// </summary>
		private Queue m_SendQueue;

		public bool Connected
		{
			get{ return (m_Socket != null && m_Socket.Connected); }
		}

		public string RemoteIP
		{
			// Valid only while m_Socket is set, between Connect and Dispose.
			get{ return m_Socket.RemoteEndPoint.ToString(); }
		}

		public Connection()
		{
			m_SendQueue = new Queue();

			m_OnSend = new AsyncCallback( OnSend );
			m_OnRecv = new AsyncCallback( OnReceive );
			m_OnConnect = new AsyncCallback( OnConnect );

			m_RecvBuffer = new byte[0x10000];
		}

		public void Connect( string addr, int port )
		{
			IPAddress ip;

			// Resolving before Dispose leaves the current connection open when the address is bad.
			if ( !Resolve( addr, out ip ) )
				throw new ArgumentException( "The server address could not be resolved.", addr );

			Dispose();

			m_Socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
			m_IPEndPoint = new IPEndPoint( ip, port );

			m_Socket.BeginConnect( m_IPEndPoint, m_OnConnect, null );
		}

		public void Reconnect()
		{
			// Needs Connect to have run first, since it reuses m_IPEndPoint; errors from closing
			// the old socket are ignored.
			try{ m_Socket.Shutdown( SocketShutdown.Both ); }catch{}
			try{ m_Socket.Close(); }catch{}

			m_Socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
			m_Socket.BeginConnect( m_IPEndPoint, m_OnConnect, null );
		}

		private void OnConnect( IAsyncResult result )
		{
			try
			{
				m_Socket.EndConnect( result );

				lock ( m_SendQueue )
					m_SendQueue.Clear(); // drops a send that the last connection left unfinished

				// Four zero bytes; Send accepts them because the socket is connected once
				// EndConnect succeeds.
				byte[] buffer = new byte[4];
				Send( buffer ); // Initial hello packet to "sync" the stream

				MainForm.Instance.Connected();

				BeginRecv();
			}
			catch( Exception e )
			{
				if ( MessageBox.Show( MainForm.Instance, String.Format( "A connection to the server could not be established.\n{0}\n\nWould you like to retry the connection?", e.Message ),
										"Unable to Connect", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question ) == DialogResult.Retry )
				{
					m_Socket.BeginConnect( m_IPEndPoint, m_OnConnect, null );
				}
				else
				{
					Dispose();
				}
			}
		}

		private void BeginRecv()
		{
			m_Socket.BeginReceive( m_RecvBuffer, 0, m_RecvBuffer.Length, SocketFlags.None, m_OnRecv, null );
		}

		private void OnReceive( IAsyncResult result )
		{
			if ( m_Socket == null )
				return;

			int readBytes = 0;

			try
			{
				// A throwing EndReceive leaves readBytes at 0, so it is handled like a closed
				// connection.
				readBytes = m_Socket.EndReceive( result );
			}
			catch
			{
			}

			if ( readBytes <= 0 )
			{
				if ( MessageBox.Show( "The connection with the server was closed unexpectedly.\n\nWould you like to retry the connection?", "Connection Closed",
										MessageBoxButtons.RetryCancel, MessageBoxIcon.Question ) == DialogResult.Retry )
				{
					try
					{
						Reconnect();
					}
					catch
					{
						Dispose();
					}
				}
				else
				{
					Dispose();
				}

				return;
			}

			// When Handle returns false no further receive is started; InvalidPacket reconnects or
			// disposes.
			if ( PacketHandlers.Handle( m_RecvBuffer, readBytes ) )
				BeginRecv();
			else
				InvalidPacket();
		}

		private void InvalidPacket()
		{
			if ( MessageBox.Show( MainForm.Instance, "Received packet with invalid length from server, disconnecting.\n\nWould you like to retry the connection?", "Invalid Packet", 
									MessageBoxButtons.RetryCancel, MessageBoxIcon.Question ) == DialogResult.Retry )
				Reconnect();
			else
				Dispose();
		}

		public void Send( byte[] buff )
		{
			if ( !Connected )
				return;

			lock ( m_SendQueue )
			{
				m_SendQueue.Enqueue( buff );

				// A count of 1 means the queue was empty, so nothing is in flight and this send
				// starts now; otherwise OnSend starts it later. Three quick Sends start only the
				// first; OnSend then dequeues it and peeks the second.
				if ( m_SendQueue.Count == 1 )
					m_Socket.BeginSend( buff, 0, buff.Length, SocketFlags.None, m_OnSend, null );
			}
		}

		public void Send( Packet p )
		{
			Send( p.Compile() );
		}

		private void OnSend( IAsyncResult result )
		{
			if ( m_Socket == null )
				return;

			int bytes = 0;

			try
			{
				bytes = m_Socket.EndSend( result );
			}
			catch
			{
			}

			if ( bytes <= 0 )
			{
				if ( MessageBox.Show( "The connection with the server was closed unexpectedly.\n\nWould you like to retry the connection?", "Connection Closed",
										MessageBoxButtons.RetryCancel, MessageBoxIcon.Question ) == DialogResult.Retry )
				{
					try
					{
						Reconnect();
					}
					catch
					{
						Dispose();
					}
				}
				else
				{
					Dispose();
				}

				return;
			}

			lock ( m_SendQueue )
			{
				// Removes the buffer that just finished, still the head because Send only appends.
				m_SendQueue.Dequeue();

				if ( m_SendQueue.Count > 0 )
				{
					byte[] buff = (byte[])m_SendQueue.Peek();
					m_Socket.BeginSend( buff, 0, buff.Length, SocketFlags.None, m_OnSend, null );
				}
			}
		}

		public void Dispose()
		{
			if ( m_Socket == null )
				return;

			// The field is cleared before closing so callbacks that fire during Close see null and
			// stop.
			Socket s = m_Socket;
			m_Socket = null;

			try{ s.Shutdown( SocketShutdown.Both ); }catch{}
			try{ s.Close(); }catch{}
		}

		public static bool Resolve( string addr, out IPAddress outValue )
		{
			IPHostEntry iphe;

			try
			{
				outValue = IPAddress.Parse( addr );
				return true;
			}
			catch
			{
				try
				{
					iphe = Dns.Resolve( addr );

					if ( iphe.AddressList.Length > 0 )
					{
						// When DNS returns several addresses, the last one is used.
						outValue = iphe.AddressList[iphe.AddressList.Length - 1];
						return true;
					}
				}
				catch
				{
				}
			}

			outValue = IPAddress.None;
			return false;
		}
	}
}
