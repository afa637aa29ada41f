/*
 * Wraps a native host-entry handle from pssdk.dll and exposes its address type, local and remote
 * IPv4 addresses and ports as read-only properties. A caller assigns Handle, and each getter then
 * passes that handle to the matching LbHst export at read time, with no caching and no validity
 * check. The class never frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNLBHosts.
	/// </summary>
	public class HNLBHosts : System.ComponentModel.Component
	{
		#region dll import

		[DllImport("pssdk.dll", EntryPoint = "LbHstGetAddrType") ]
		private static extern int LbHstGetAddrType(IntPtr hLbHst);

		/// <summary>
		/// The IPv4 address arrives as a raw uint and is returned exactly as the native side packs
		/// it, with no byte-order conversion in this wrapper.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "LbHstGetLocalIPv4") ]
		private static extern uint LbHstGetLocalIPv4(IntPtr hLbHst);

		[DllImport("pssdk.dll", EntryPoint = "LbHstGetRemoteIPv4") ]
		private static extern uint LbHstGetRemoteIPv4(IntPtr hLbHst);

		[DllImport("pssdk.dll", EntryPoint = "LbHstGetLocalPort") ]
		private static extern ushort LbHstGetLocalPort(IntPtr hLbHst);

		[DllImport("pssdk.dll", EntryPoint = "LbHstGetRemotePort") ]
		private static extern ushort LbHstGetRemotePort(IntPtr hLbHst);


		#endregion


		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Zero until Handle is set; Dispose leaves it untouched.
		/// </summary>
		private IntPtr hLbHst = IntPtr.Zero;

		public HNLBHosts()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		[Browsable( false )]
		public bool IsValid
		{
			get
			{
				return ( hLbHst != IntPtr.Zero );
			}
		}

		[Browsable( false )]
		public IntPtr Handle
		{
			get
			{
				return hLbHst;
			}
			set
			{
				hLbHst = value;
			}
		}

		[Browsable( false )]
		public HNLBAddrType AddrType
		{
			get
			{
				// Cast without a range check, so unlisted native values still pass through typed
				// as HNLBAddrType.
				return (HNLBAddrType)LbHstGetAddrType( hLbHst );
			}
		}
		[Browsable( false )]
		public uint LocalIPv4
		{
			get
			{
				return LbHstGetLocalIPv4( hLbHst );
			}
		}
		[Browsable( false )]
		public uint RemoteIPv4
		{
			get
			{
				return LbHstGetRemoteIPv4( hLbHst );
			}
		}
		[Browsable( false )]
		public ushort LocalPort
		{
			get
			{
				return LbHstGetLocalPort( hLbHst );
			}
		}
		[Browsable( false )]
		public ushort RemotePort
		{
			get
			{
				return LbHstGetRemotePort( hLbHst );
			}
		}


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
