// A stand-in for the RunUO server's remote administration, so that the front end can be run on a machine
// without a shard. It speaks the protocol of ../shared/PROTOCOL.md on 127.0.0.1, keeps its accounts in memory
// and has no world: no mobiles, items or scripts.
//
// Usage: mono RunUOServer.exe [port] [admin username] [admin password]
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RunUOStandIn
{
	public class ServerAccount
	{
		public string Username, Password;
		public int AccessLevel;
		public bool Banned;
		public DateTime LastLogin;
		public ArrayList LoginIPs = new ArrayList();
		public ArrayList AccessList = new ArrayList();
	}

	public class Reply
	{
		private MemoryStream m_Stream = new MemoryStream();

		public Reply( byte id )
		{
			m_Stream.WriteByte( id );
			m_Stream.WriteByte( 0 );
			m_Stream.WriteByte( 0 );
		}

		public void Write( byte value )
		{
			m_Stream.WriteByte( value );
		}

		public void Write( ushort value )
		{
			Write( (byte)( value >> 8 ) );
			Write( (byte)value );
		}

		public void Write( uint value )
		{
			Write( (ushort)( value >> 16 ) );
			Write( (ushort)value );
		}

		public void Write( string value )
		{
			byte[] buffer = Encoding.ASCII.GetBytes( value );
			m_Stream.Write( buffer, 0, buffer.Length );
			m_Stream.WriteByte( 0 );
		}

		public void Write( byte[] buffer )
		{
			m_Stream.Write( buffer, 0, buffer.Length );
		}

		private byte[] ToArray()
		{
			byte[] data = m_Stream.ToArray();

			data[1] = (byte)( data.Length >> 8 );
			data[2] = (byte)data.Length;

			return data;
		}

		public byte[] Compile()
		{
			byte[] data = ToArray();

			if ( data.Length <= 100 )
				return data;

			MemoryStream deflated = new MemoryStream();

			using ( DeflateStream stream = new DeflateStream( deflated, CompressionMode.Compress, true ) )
				stream.Write( data, 0, data.Length );

			uint a = 1, b = 0; // Adler-32

			foreach ( byte v in data )
			{
				a = ( a + v ) % 65521;
				b = ( b + a ) % 65521;
			}

			Reply compressed = new Reply( 0x01 );

			compressed.Write( (ushort)data.Length );
			compressed.Write( new byte[]{ 0x78, 0x9C } );
			compressed.Write( deflated.ToArray() );
			compressed.Write( ( b << 16 ) | a );

			return compressed.ToArray();
		}
	}

	public class Server
	{
		private static object m_Lock = new object();
		private static Hashtable m_Accounts = new Hashtable( StringComparer.OrdinalIgnoreCase );
		private static ArrayList m_Clients = new ArrayList();
		private static StringBuilder m_Console = new StringBuilder();
		private static DateTime m_Started = DateTime.Now;

		private Socket m_Socket;
		private ServerAccount m_Account;
		private string m_Address;

		public static void Main( string[] args )
		{
			int port = ( args.Length > 0 ? Convert.ToInt32( args[0] ) : 2593 );

			ServerAccount admin = new ServerAccount();
			admin.Username = ( args.Length > 1 ? args[1] : "admin" );
			admin.Password = ( args.Length > 2 ? args[2] : "admin" );
			admin.AccessLevel = 4;
			m_Accounts[admin.Username] = admin;

			TcpListener listener = new TcpListener( IPAddress.Loopback, port );
			listener.Start();

			Log( String.Format( "RunUO stand-in: remote administration on 127.0.0.1:{0}, administrator '{1}'", port, admin.Username ) );

			while ( true )
			{
				Server client = new Server();
				client.m_Socket = listener.AcceptSocket();
				client.m_Address = ((IPEndPoint)client.m_Socket.RemoteEndPoint).Address.ToString();

				lock ( m_Lock )
					m_Clients.Add( client );

				new Thread( new ThreadStart( client.Run ) ).Start();
			}
		}

		private static void Log( string line )
		{
			lock ( m_Lock )
			{
				Console.WriteLine( line );
				m_Console.Append( line + "\r\n" );

				foreach ( Server client in m_Clients )
				{
					if ( client.m_Account != null )
						client.SendConsole( line + "\r\n" );
				}
			}
		}

		private void Send( byte[] data )
		{
			try{ m_Socket.Send( data ); }catch{}
		}

		private void Send( Reply reply )
		{
			Send( reply.Compile() );
		}

		private void SendConsole( string text )
		{
			Reply reply = new Reply( 0x03 );
			reply.Write( (byte)2 );
			reply.Write( text );
			Send( reply );
		}

		private void MessageBox( string text, string caption )
		{
			Reply reply = new Reply( 0x08 );
			reply.Write( text );
			reply.Write( caption );
			Send( reply );
		}

		private byte[] Receive( int length )
		{
			byte[] buffer = new byte[length];

			for ( int read = 0, count; read < length; read += count )
			{
				count = m_Socket.Receive( buffer, read, length - read, SocketFlags.None );

				if ( count <= 0 )
					return null;
			}

			return buffer;
		}

		private void Run()
		{
			try
			{
				Receive( 4 ); // seed

				while ( true )
				{
					byte[] header = Receive( 3 );

					if ( header == null || header[0] != 0xF1 )
						break;

					byte[] data = Receive( ( ( header[1] << 8 ) | header[2] ) - 3 );

					if ( data == null || ( data[0] != 0x02 && m_Account == null ) )
						break;

					lock ( m_Lock )
					{
						if ( !OnPacket( data[0], new Reader( data ) ) )
							break;
					}
				}
			}
			catch
			{
			}

			lock ( m_Lock )
				m_Clients.Remove( this );

			m_Socket.Close();
		}

		private bool OnPacket( int command, Reader reader )
		{
			switch ( command )
			{
				case 0x02: return OnLogin( reader.ReadFixed( 30 ), reader.ReadFixed( 30 ) );
				case 0x04: OnServerInfo(); break;
				case 0x05: OnSearch( reader.ReadByte(), reader.ReadString() ); break;
				case 0x06: OnRemove( reader.ReadString() ); break;
				case 0x07: OnUpdate( reader ); break;
			}

			return true;
		}

		private bool OnLogin( string username, string password )
		{
			ServerAccount a = m_Accounts[username] as ServerAccount;
			int reply = 4;

			if ( a == null )
				reply = 0;
			else if ( a.AccessList.Count > 0 && !Matches( a.AccessList, new string[]{ m_Address } ) )
				reply = 1;
			else if ( a.Password != password )
				reply = 2;
			else if ( a.AccessLevel < 4 || a.Banned )
				reply = 3;

			Send( new byte[]{ 0x02, (byte)reply } );

			if ( reply != 4 )
			{
				Log( String.Format( "Remote admin login refused for '{0}' from {1} (reply {2})", username, m_Address, reply ) );
				return false;
			}

			a.LastLogin = DateTime.Now;

			if ( !a.LoginIPs.Contains( m_Address ) )
				a.LoginIPs.Add( m_Address );

			SendConsole( m_Console.ToString() );
			m_Account = a;

			Log( String.Format( "Remote admin '{0}' logged in from {1}", a.Username, m_Address ) );
			return true;
		}

		private void OnServerInfo()
		{
			int banned = 0;

			foreach ( ServerAccount a in m_Accounts.Values )
			{
				if ( a.Banned )
					banned++;
			}

			Reply reply = new Reply( 0x04 );

			reply.Write( (uint)( m_Accounts.Count - banned ) );
			reply.Write( (uint)banned );
			reply.Write( (uint)0 ); // firewall entries
			reply.Write( (uint)m_Clients.Count );

			for ( int i = 0; i < 4; i++ )
				reply.Write( (uint)0 ); // mobiles, mobile scripts, items, item scripts

			reply.Write( (uint)( DateTime.Now - m_Started ).TotalSeconds );
			reply.Write( (uint)GC.GetTotalMemory( false ) );
			reply.Write( Environment.Version.ToString() );
			reply.Write( Environment.OSVersion.ToString() );

			Send( reply );
		}

		private void OnSearch( int type, string term )
		{
			if ( type == 1 && !IsValidMask( term ) )
			{
				MessageBox( "That is not a valid IP mask.", "Invalid Search" );
				return;
			}

			ArrayList results = new ArrayList();

			foreach ( ServerAccount a in m_Accounts.Values )
			{
				if ( type == 1 ? Matches( new string[]{ term }, a.LoginIPs ) : a.Username.ToLower().IndexOf( term.ToLower() ) >= 0 )
					results.Add( a );
			}

			if ( results.Count == 0 )
			{
				MessageBox( "No accounts matched your search.", "No Results" );
				return;
			}
			else if ( results.Count > 25 )
			{
				MessageBox( String.Format( "{0} accounts matched your search; please narrow it.", results.Count ), "Too Many Results" );
				return;
			}

			Reply reply = new Reply( 0x05 );
			reply.Write( (byte)results.Count );

			foreach ( ServerAccount a in results )
			{
				reply.Write( a.Username );
				reply.Write( a.Password );
				reply.Write( (byte)a.AccessLevel );
				reply.Write( (byte)( a.Banned ? 1 : 0 ) );
				reply.Write( (uint)a.LastLogin.Ticks );

				foreach ( ArrayList list in new ArrayList[]{ a.LoginIPs, a.AccessList } )
				{
					reply.Write( (ushort)list.Count );

					foreach ( string s in list )
						reply.Write( s );
				}
			}

			Send( reply );
		}

		private void OnRemove( string username )
		{
			ServerAccount a = m_Accounts[username] as ServerAccount;

			if ( a == null )
			{
				MessageBox( String.Format( "There is no account named '{0}'.", username ), "Not Deleted" );
			}
			else if ( a == m_Account )
			{
				MessageBox( "You cannot delete your own account.", "Not Deleted" );
			}
			else
			{
				m_Accounts.Remove( username );
				Log( String.Format( "Remote admin '{0}' deleted account '{1}'", m_Account.Username, a.Username ) );
				MessageBox( String.Format( "The account '{0}' has been deleted.", a.Username ), "Account Deleted" );
			}
		}

		private void OnUpdate( Reader reader )
		{
			string username = reader.ReadString(), password = reader.ReadString();
			int accessLevel = reader.ReadByte();
			bool banned = ( reader.ReadByte() != 0 );

			ServerAccount a = m_Accounts[username] as ServerAccount;
			bool created = ( a == null );

			if ( created )
			{
				a = new ServerAccount();
				a.Username = username;
				m_Accounts[username] = a;
			}

			if ( password != "(hidden)" )
				a.Password = password;

			if ( a == m_Account )
			{
				MessageBox( "The access level and status of your own account were left as they are.", "Own Account" );
			}
			else
			{
				a.AccessLevel = accessLevel;
				a.Banned = banned;
			}

			a.AccessList.Clear();

			for ( int n = reader.ReadUInt16(); n > 0; n-- )
			{
				string mask = reader.ReadString();

				if ( IsValidMask( mask ) )
					a.AccessList.Add( mask );
				else
					MessageBox( String.Format( "'{0}' is not a valid IP mask and was dropped.", mask ), "Invalid IP Mask" );
			}

			Log( String.Format( "Remote admin '{0}' {1} account '{2}'", m_Account.Username, created ? "created" : "updated", a.Username ) );
			MessageBox( String.Format( "The account '{0}' has been {1}.", a.Username, created ? "created" : "updated" ), "Account Saved" );
		}

		private static int ParsePart( string part )
		{
			return ( part.StartsWith( "0x" ) ? Convert.ToInt32( part.Substring( 2 ), 16 ) : Convert.ToInt32( part ) );
		}

		private static bool IsValidMask( string mask )
		{
			string[] parts = mask.Split( '.' );

			if ( parts.Length > 4 )
				return false;

			foreach ( string part in parts )
			{
				try
				{
					if ( part != "*" && ( ParsePart( part ) < 0 || ParsePart( part ) > 255 ) )
						return false;
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		private static bool Matches( ICollection masks, ICollection addresses )
		{
			foreach ( string mask in masks )
			{
				foreach ( string address in addresses )
				{
					string[] split = mask.Split( '.' ), parts = address.Split( '.' );
					bool match = true;

					for ( int i = 0; match && i < split.Length; i++ )
						match = ( split[i] == "*" || ParsePart( split[i] ) == Convert.ToInt32( parts[i] ) );

					if ( match )
						return true;
				}
			}

			return false;
		}
	}

	public class Reader
	{
		private byte[] m_Data;
		private int m_Index = 1;

		public Reader( byte[] data )
		{
			m_Data = data;
		}

		public int ReadByte()
		{
			return m_Data[m_Index++];
		}

		public int ReadUInt16()
		{
			return ( ReadByte() << 8 ) | ReadByte();
		}

		public string ReadString()
		{
			int start = m_Index;

			while ( m_Data[m_Index] != 0 )
				m_Index++;

			return Encoding.ASCII.GetString( m_Data, start, m_Index++ - start );
		}

		public string ReadFixed( int size )
		{
			string value = Encoding.ASCII.GetString( m_Data, m_Index, size );
			m_Index += size;

			int end = value.IndexOf( '\0' );
			return ( end >= 0 ? value.Substring( 0, end ) : value );
		}
	}
}
