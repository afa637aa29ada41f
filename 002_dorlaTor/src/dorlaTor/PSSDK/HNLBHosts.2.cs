/*
 * Wraps a host-pair handle that is supplied from outside through the Handle setter. Its address
 * type, IPv4 addresses and ports are read by passing that handle to Module1 getters. The class
 * never allocates or releases the native object: FreeResources only disposes the designer
 * container, so hLbHst stays owned by whoever provided it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	public class HNLBHosts : Component
	{

		unsafe void* hLbHst;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// If container.Add or InitializeComponent throws, success stays false and the finally
		/// block disposes the partly built component before the exception propagates. Registering
		/// with the container means disposing the container disposes this component as well.
		/// </summary>
		public HNLBHosts(System.ComponentModel.IContainer container)
		{
			bool success = false;
			try
			{
				container.Add(this);
				
				InitializeComponent();
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

public HNLBHosts()
		{
			bool success = false;
			try
			{
				InitializeComponent();
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		unsafe private void FreeResources()
		{
			if (!(components == null))
			{
				components.Dispose();
			}
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		[Browsable(false)]
		unsafe public bool IsValid
		{
			get
			{
				return this.hLbHst != null;
			}
		}

		[Browsable(false)]
		unsafe public System.IntPtr Handle
		{
			get
			{
				return (System.IntPtr)this.hLbHst;
			}
			set
			{
				// The pointer is stored without validation. IntPtr.Zero makes IsValid false, and
				// the getters forward whatever is stored.
				this.hLbHst = value.ToPointer();
			}
		}

		[Browsable(false)]
		unsafe public HNLBAddrType AddrType
		{
			get
			{
				return (HNLBAddrType)dorlaTor.PSSDK.Module1.LbHstGetAddrType(this.hLbHst);
			}
		}

		[Browsable(false)]
		unsafe public uint LocalIPv4
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbHstGetLocalIPv4(this.hLbHst);
			}
		}

		[Browsable(false)]
		unsafe public uint RemoteIPv4
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbHstGetRemoteIPv4(this.hLbHst);
			}
		}

		[Browsable(false)]
		unsafe public ushort LocalPort
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbHstGetLocalPort(this.hLbHst);
			}
		}

		[Browsable(false)]
		unsafe public ushort RemotePort
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbHstGetRemotePort(this.hLbHst);
			}
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					FreeResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
