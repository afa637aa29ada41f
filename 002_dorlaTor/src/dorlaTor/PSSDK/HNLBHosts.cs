using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	/// <summary> 
	/// 	The HNLBHosts class represents the user host machine.
	/// </summary>
	public class HNLBHosts : System.ComponentModel.Component
	{
		/// <summary>
		/// Adding to the container means disposing the container disposes this object too.
		/// </summary>
		public HNLBHosts(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public HNLBHosts()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		private unsafe void CleanUp()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
        
		#endregion

		// pointer to HNLBHosts structure
		private unsafe void* hLbHst = null;

		#region Properties

		/// <summary>
		/// Check whether HNLBHosts object is valid.
		/// </summary>
		[Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				// This only tests the pointer for non-null.
				return (hLbHst != null)? true : false;
			}
		}

		/// <summary>
		/// Gets or sets the HNLBHosts handle value.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)hLbHst;
			}
			set
			{
				// The handle is stored as given, for example one received in OnConnect or
				// OnUdpPktReceive. Dispose does not release it, because CleanUp only disposes
				// designer components.
				hLbHst = value.ToPointer();
			}
		}

		/// <summary>
		/// Gets The address type identifier of user host machine.
		/// </summary>
		[Browsable(false)]
		public unsafe HNLBAddrType AddrType
		{
			get
			{
				// The cast does not validate, so an address type the enum does not define passes
				// through as a raw value.
				return (HNLBAddrType)Module1.LbHstGetAddrType(hLbHst);
			}
		}

		/// <summary>
		/// Gets the Load Balancer session local IPv4 address.
		/// </summary>
		[Browsable(false)]
		public unsafe uint LocalIPv4
		{
			get
			{
				return	Module1.LbHstGetLocalIPv4(hLbHst);
			}
		}

		/// <summary>
		/// Gets the Load Balancer session remote IPv4 address.
		/// </summary>
		[Browsable(false)]
		public unsafe uint RemoteIPv4
		{
			get
			{
				return	Module1.LbHstGetRemoteIPv4(hLbHst);
			}
		}

		/// <summary>
		/// Gets the Load Balancer session local port.
		/// </summary>
		[Browsable(false)]
		public unsafe ushort LocalPort
		{
			get
			{
				return	Module1.LbHstGetLocalPort(hLbHst);
			}
		}

		/// <summary>
		/// Gets the Load Balancer session remote port.
		/// </summary>
		[Browsable(false)]
		public unsafe ushort RemotePort
		{
			get
			{
				return	Module1.LbHstGetRemotePort(hLbHst);
			}
		}
		#endregion

		// destructor
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]// .NET 4.0 for 2.0 environment
		protected override void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing) 
			{
				try 
				{
					//
					// Clear itself
					//
					CleanUp();
				}
				finally 
				{
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}
	}
}
