using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// View over a TCP-session handle owned by native code. This class never creates or
	/// destroys the handle; it only stores it and passes it to each pssdk.dll call.
	/// </summary>
	public class HNTCPSession : System.ComponentModel.Component
	{
		#region API
		#region TCP-session functions from pssdk.dll
		[DllImport("pssdk.dll")]
		private static extern int   TcpSesGetState( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern int   TcpSesGetCloseReason( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern uint  TcpSesGetCreateTime( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern uint  TcpSesGetLastPacketTime( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern uint  TcpSesGetClientIP( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern ushort TcpSesGetClientPort( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern uint  TcpSesGetServerIP( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern ushort TcpSesGetServerPort( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern uint TcpSesGetClientPacketsCount( IntPtr hTcpSes, ref uint HiValue );

		[DllImport("pssdk.dll")]
		private static extern uint TcpSesGetServerPacketsCount( IntPtr hTcpSes, ref uint HiValue );

		[DllImport("pssdk.dll")]
		private static extern uint TcpSesGetClientDataSize( IntPtr hTcpSes, ref uint HiValue );

		[DllImport("pssdk.dll")]
		private static extern uint TcpSesGetServerDataSize( IntPtr hTcpSes, ref uint HiValue );

		[DllImport("pssdk.dll")]
		private static extern IntPtr TcpSesGetUserData( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern IntPtr TcpSesSetUserData( IntPtr hTcpSes, IntPtr UserData );

		[DllImport("pssdk.dll")]
		private static extern void TcpSesSwapClientServer( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern int TcpSesGetType( IntPtr hTcpSes );

		[DllImport("pssdk.dll")]
		private static extern int TcpSesGetClientIPv6( IntPtr hTcpSes, byte[] IpAddr, uint BufferSize );

		[DllImport("pssdk.dll")]
		private static extern int TcpSesGetServerIPv6( IntPtr hTcpSes, byte[] IpAddr, uint BufferSize );
		#endregion
		#endregion

		#region Member data
		/// <summary>
		/// Zero until Handle is assigned. Every property and method passes this value to native
		/// code unchanged, so assign a handle before reading anything.
		/// </summary>
		private IntPtr					hTcpSes = IntPtr.Zero;      // TCP-session handle
		#endregion

		#region Constructors
		public HNTCPSession()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}
		#endregion

		#region System.ComponentModel.Component
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion

		#region Properties
		//
		//	Valid handle
		//
		[Browsable(false)]
		public bool IsValid { get { return hTcpSes != IntPtr.Zero; } }

		//
		//	Handle
		//
		[Browsable(false)]
		public IntPtr Handle
		{
            get { return hTcpSes; }
            // Assigning a new handle re-targets every later read at a different session. Nothing
            // here releases the previous one.
            set { hTcpSes = value; }
		}

		//
		//	Current state of the TCP session
		//
		[Browsable(false)]
		public HNTcpState State { get { return (HNTcpState)HNTCPSession.TcpSesGetState( hTcpSes ); } }

		//
		//	TCP session close reason
		//
		[Browsable(false)]
		public HNTcpCloseReason CloseReason { get { return (HNTcpCloseReason)HNTCPSession.TcpSesGetCloseReason( hTcpSes ); } }

		//
		//	TCP session create time (in milliseconds)
		//
		[Browsable(false)]
		public uint CreateTime { get { return HNTCPSession.TcpSesGetCreateTime( hTcpSes ); } }
		//
		//	Last packet time for TCP session (in milliseconds)
		//
		[Browsable(false)]
		public uint LastPacketTime { get { return HNTCPSession.TcpSesGetLastPacketTime( hTcpSes ); } }

		//
		//	Client IP
		//
		[Browsable(false)]
		public uint ClientIP { get { return HNTCPSession.TcpSesGetClientIP( hTcpSes ); } }

		//
		//	Client port
		//
		[Browsable(false)]
		public ushort ClientPort { get { return HNTCPSession.TcpSesGetClientPort( hTcpSes ); } }

		//
		//	Server IP
		//
		[Browsable(false)]
		public uint ServerIP { get { return HNTCPSession.TcpSesGetServerIP( hTcpSes ); } }

		//
		//	Server port
		//
		[Browsable(false)]
		public ushort ServerPort { get { return HNTCPSession.TcpSesGetServerPort( hTcpSes ); } }

		//
		//	Custom User Data
		//
		[Browsable(false)]
		public IntPtr UserData
		{
			get
			{
				// The pointer is opaque to this wrapper. Whatever was stored with the setter comes
				// back unchanged, and nothing here interprets it or frees it.
				return HNTCPSession.TcpSesGetUserData( hTcpSes );
			}

			set
			{
				// The stored pointer is attached to the session, not to this wrapper, so another
				// wrapper on the same handle sees it too.
				HNTCPSession.TcpSesSetUserData( hTcpSes, value );
			}
		}

		//
		//	Number of packets, received from client
		//
		[Browsable(false)]
		public ulong ClientPacketsCount
		{
			get
			{
				// Native code returns the 64-bit count in two halves: the low 32 bits as the
				// return value and the high 32 bits through the ref argument.
				ulong k;
				uint LoValue, HiValue;

				// HiValue must be definitely assigned before it can be passed by ref.
				HiValue = 0;
				LoValue = HNTCPSession.TcpSesGetClientPacketsCount( hTcpSes, ref HiValue );
				// Widen to ulong before shifting. Shifting a uint by 32 would leave its value
				// unchanged, because C# masks uint shift counts to five bits.
				k  = HiValue;
				k  = k << 32;
				// For example, HiValue 1 and LoValue 5 give (1 << 32) + 5 = 4294967301. LoValue
				// fills the low bits that the shift left as zero, so the addition never carries.
				k += LoValue;
				return k;
			}
		}

		//
		//	Number of packets, received from server
		//
		[Browsable(false)]
		public ulong ServerPacketsCount
		{
			get
			{
				ulong k;
				uint LoValue, HiValue;

				HiValue = 0;
				// Same split as ClientPacketsCount: the low half is returned and the high half
				// comes back by ref.
				LoValue = HNTCPSession.TcpSesGetServerPacketsCount( hTcpSes, ref HiValue );
				k  = HiValue;
				k  = k << 32;
				k += LoValue;
				return k;
			}
		}

		//
		//	Total number of bytes, received from client
		//
		[Browsable(false)]
		public ulong ClientDataSize
		{
			get
			{
				ulong k;
				uint LoValue, HiValue;

				HiValue = 0;
				// Byte count assembled from two 32-bit halves. For example, HiValue 2 and LoValue
				// 0 give 8589934592.
				LoValue = HNTCPSession.TcpSesGetClientDataSize( hTcpSes, ref HiValue );
				k  = HiValue;
				k  = k << 32;
				k += LoValue;
				return k;
			}
		}

		//
		//	Total number of bytes, received from server
		//
		[Browsable(false)]
		public ulong ServerDataSize
		{
			get
			{
				ulong k;
				uint LoValue, HiValue;

				HiValue = 0;
				// Same hi/lo composition as ClientDataSize, applied to the server direction.
				LoValue = HNTCPSession.TcpSesGetServerDataSize( hTcpSes, ref HiValue );
				k  = HiValue;
				k  = k << 32;
				k += LoValue;
				return k;
			}
		}

		//
		//	TCP session type
		//
		public HNTcpSessionType SessionType { get { return (HNTcpSessionType)HNTCPSession.TcpSesGetType( hTcpSes ); } }
		#endregion

		#region Public methods
		//
		//	Swap Server and Client roles in TCP session
		//
		public void SwapClientServer()
		{
			// Roles swap inside the native session, so Client* and Server* reads afterwards return
			// the opposite end-point.
			HNTCPSession.TcpSesSwapClientServer( hTcpSes );
		}

		//
		//	Retrieves the IP address of the client end-point in a dual-socket TCP connection.
		//
		public PSSDKRES GetClientIPv6( byte[] IpAddr, uint BufferSize )
		{
		  // The caller supplies the buffer, and BufferSize should not exceed IpAddr.Length. The
		  // raw native result is cast straight to PSSDKRES.
		  return (PSSDKRES)HNTCPSession.TcpSesGetClientIPv6( hTcpSes, IpAddr, BufferSize );
		}

		//
		//	Retrieves the IP address of the server end-point in a dual-socket TCP connection.
		//
		public PSSDKRES GetServerIPv6( byte[] IpAddr, uint BufferSize )
		{
		  // Same buffer contract as GetClientIPv6.
		  return (PSSDKRES)HNTCPSession.TcpSesGetServerIPv6( hTcpSes, IpAddr, BufferSize );
		}
		#endregion
	};
};
