/*
 * Wraps one native adapter-configuration handle from pssdk.dll as a designer component and reads
 * that adapter's properties on demand. The handle arrives through the Handle setter, for example a
 * value returned by HNPSManager.Get_FirstAdapter or Get_NextAdapterCfg. Every property and Get_
 * method passes that same hCfg to a matching pssdk.dll export at the moment it is read. Nothing is
 * cached, so each read asks the native side again. Addresses come in count/index pairs, such as
 * IpCount with Get_Ip, and string results are copied out of native UTF-16 pointers into managed
 * strings.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNAdapterConfig.
	/// </summary>
	public class HNAdapterConfig : System.ComponentModel.Component
	{
		#region DLL import.
		/// <summary>
		/// The W exports declared with CharSet.Unicode return a pointer to a wide string. The
		/// getters below copy it into a managed string with Marshal.PtrToStringUni, and this class
		/// never frees that native memory.
		/// </summary>
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetAdapterNameW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetAdapterName( IntPtr hCfg );
		/// <summary>
		/// Default bool marshaling reads a 4-byte Win32 BOOL, so any nonzero native result becomes
		/// true.
		/// </summary>
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetAccessibleState" ) ]
		private static extern bool AdpCfgGetAccessibleState( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetAdapterDescriptionW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetAdapterDescription( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetAdapterType" ) ]
		private static extern int AdpCfgGetAdapterType( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetMaxPacketSize" ) ]
		private static extern uint AdpCfgGetMaxPacketSize( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetMACAddrSize" ) ]
		private static extern uint AdpCfgGetMACAddrSize( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetMACAddress" ) ]
		private static extern int AdpCfgGetMACAddress( IntPtr hCfg, byte[] MacAddress, uint BufferSize );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetMACHeaderSize" ) ]
		private static extern uint AdpCfgGetMACHeaderSize( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetZeroBroadcastState" ) ]
		private static extern bool AdpCfgGetZeroBroadcastState( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetDhcpState" ) ]
		private static extern bool AdpCfgGetDhcpState( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpCount" ) ]
		private static extern int AdpCfgGetIpCount( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetIp( IntPtr hCfg, int Index );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetSubnetMaskW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetSubnetMask( IntPtr hCfg, int Index );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpDhcpCount" ) ]
		private static extern int AdpCfgGetIpDhcpCount( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpDhcpW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetIpDhcp( IntPtr hCfg, int Index );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpGatewayCount" ) ]
		private static extern int AdpCfgGetIpGatewayCount( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpGatewayW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetIpGateway( IntPtr hCfg, int Index );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpDnsCount" ) ]
		private static extern int AdpCfgGetIpDnsCount( IntPtr hCfg );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgGetIpDnsW", CharSet=CharSet.Unicode ) ]
		private static extern IntPtr AdpCfgGetIpDns( IntPtr hCfg, int Index );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgUpdate" ) ]
		private static extern int AdpCfgUpdate( IntPtr hCfg, int ChangeType );
		[DllImport( "pssdk.dll", EntryPoint = "AdpCfgIsWireless" ) ]
		private static extern bool AdpCfgIsWireless( IntPtr hCfg );
		#endregion

		/// <summary>
		/// Native configuration handle, zero until a caller assigns Handle. This class neither
		/// creates nor destroys it, so its lifetime is owned elsewhere, and Dispose leaves it
		/// untouched.
		/// </summary>
		private IntPtr hCfg = IntPtr.Zero;
		private System.ComponentModel.IContainer components;

		public HNAdapterConfig()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Only tests for a nonzero handle. It does not ask the native side whether the handle
		/// still refers to a live adapter.
		/// </summary>
		[Browsable( false )]
		public bool IsValid
		{
			get
			{
				return ( hCfg != IntPtr.Zero );
			}
		}

		[Browsable( false )]
		public IntPtr Handle
		{
			get
			{
				return hCfg;
			}
			// Assigning a new handle retargets every later property read. Nothing is released or
			// reset for the previous handle.
			set
			{
				hCfg = value;
			}
		}

		[Browsable( false )]
		public string AdapterName
		{
			get
			{
				// PtrToStringUni returns null for a zero pointer, so a null name can surface here
				// instead of an exception.
				return Marshal.PtrToStringUni( AdpCfgGetAdapterName( hCfg ) );
			}
		}

		[Browsable( false )]
		public bool AccessibleState
		{
			get
			{
				return AdpCfgGetAccessibleState( hCfg );
			}
		}

		[Browsable( false )]
		public string AdapterDescription
		{
			get
			{
				return Marshal.PtrToStringUni( AdpCfgGetAdapterDescription( hCfg ) );
			}
		}

		[Browsable( false )]
		public HNNetAdapterType AdapterType
		{
			get
			{
				// The native int is cast without a range check, so a value with no matching
				// HNNetAdapterType member still comes back typed as that enum.
				return (HNNetAdapterType)AdpCfgGetAdapterType( hCfg );
			}
		}

		[Browsable( false )]
		public uint MaxPacketSize
		{
			get
			{
				return AdpCfgGetMaxPacketSize( hCfg );
			}
		}

		[Browsable( false )]
		public uint MACAddrSize
		{
			get
			{
				return AdpCfgGetMACAddrSize( hCfg );
			}
		}

		/// <summary>
		/// The caller owns the buffer and should size it from MACAddrSize, e.g. new
		/// byte[MACAddrSize] with BuffSize set to that same length. The native result code is
		/// returned as PSSDKRES instead of being thrown.
		/// </summary>
		public PSSDKRES Get_MACAddress( byte[] MACAddr, uint BuffSize )
		{
			return (PSSDKRES)AdpCfgGetMACAddress( hCfg, MACAddr, BuffSize );
		}

		[Browsable( false )]
		public uint MACHeaderSize
		{
			get
			{
				return AdpCfgGetMACHeaderSize( hCfg );
			}
		}

		[Browsable( false )]
		public bool ZeroBroadcastState
		{
			get
			{
				return AdpCfgGetZeroBroadcastState( hCfg );
			}
		}
		[Browsable( false )]
		public bool DhcpState
		{
			get
			{
				return AdpCfgGetDhcpState( hCfg );
			}
		}
		/// <summary>
		/// IpCount is read fresh from native on every access, and it is the count that pairs with
		/// the index taken by Get_Ip.
		/// </summary>
		[Browsable( false )]
		public int IpCount
		{
			get
			{
				return AdpCfgGetIpCount( hCfg );
			}
		}
		[Browsable( false )]
		public int IpDhcpCount
		{
			get
			{
				return AdpCfgGetIpDhcpCount( hCfg );
			}
		}
		[Browsable( false )]
		public int IpGatewayCount
		{
			get
			{
				return AdpCfgGetIpGatewayCount( hCfg );
			}
		}
		[Browsable( false )]
		public int IpDnsCount
		{
			get
			{
				return AdpCfgGetIpDnsCount( hCfg );
			}
		}
		[Browsable( false )]
		public bool IsWireless
		{
			get
			{
				return AdpCfgIsWireless( hCfg );
			}
		}

		/// <summary>
		/// Index goes to native without any range check here. A zero pointer coming back becomes
		/// null rather than an exception.
		/// </summary>
		public string Get_Ip( int Index )
		{
			return Marshal.PtrToStringUni( AdpCfgGetIp( hCfg, Index ) );
		}
		public string Get_SubnetMask( int Index )
		{
			return Marshal.PtrToStringUni( AdpCfgGetSubnetMask( hCfg, Index ) );
		}
		public string Get_IpDhcp( int Index )
		{
			return Marshal.PtrToStringUni( AdpCfgGetIpDhcp( hCfg, Index ) );
		}
		public string Get_IpGateway( int Index )
		{
			return Marshal.PtrToStringUni( AdpCfgGetIpGateway( hCfg, Index ) );
		}
		public string Get_IpDns( int Index )
		{
			return Marshal.PtrToStringUni( AdpCfgGetIpDns( hCfg, Index ) );
		}

		/// <summary>
		/// The result is the native code cast to PSSDKRES, so failure is reported through the
		/// return value, not as an exception.
		/// </summary>
		public PSSDKRES Update( int ChangeType )
		{
			return (PSSDKRES)AdpCfgUpdate( hCfg, ChangeType );
		}


		/// <summary>
		/// Only the designer container is disposed; hCfg is not destroyed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null)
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

	}
}
