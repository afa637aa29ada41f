/*
 * Wraps a session handle that is set from outside through Handle. Its process id, direction, hosts
 * handle and a user-data pointer are exposed through Module1 calls. Like the hosts wrapper, it
 * never creates or destroys the native session, and Dispose releases only the designer container.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	public class HNLBSession : Component
	{

		unsafe void* hLbSes;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HNLBSession(System.ComponentModel.IContainer container)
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

/// <summary>
/// Uses the same guarded construction as the container overload, but without registering: if
/// InitializeComponent fails, the partial instance is disposed before the exception propagates.
/// </summary>
public HNLBSession()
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
				return this.hLbSes != null;
			}
		}

		[Browsable(false)]
		unsafe public System.IntPtr Handle
		{
			get
			{
				return (System.IntPtr)this.hLbSes;
			}
			set
			{
				this.hLbSes = value.ToPointer();
			}
		}

		[Browsable(false)]
		unsafe public int ProcessId
		{
			get
			{
				return (int)dorlaTor.PSSDK.Module1.LbSesGetProcessId(this.hLbSes);
			}
		}

		[Browsable(false)]
		unsafe public HNLBDirection Direction
		{
			get
			{
				return (HNLBDirection)dorlaTor.PSSDK.Module1.LbSesGetDirection(this.hLbSes);
			}
		}

		[Browsable(false)]
		unsafe public System.IntPtr Hosts
		{
			get
			{
				// This returns a raw pointer, not an HNLBHosts object. Its type matches
				// HNLBHosts.Handle, so it can be wrapped by assigning it there.
				return (System.IntPtr)dorlaTor.PSSDK.Module1.LbSesGetHosts(this.hLbSes);
			}
		}

		[Browsable(false)]
		unsafe public System.IntPtr UserData
		{
			get
			{
				// Both reading and writing go through Module1 with this session's handle, and
				// nothing is cached in this object.
				return (System.IntPtr)dorlaTor.PSSDK.Module1.LbSesGetUserData(this.hLbSes);
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbSesSetUserData(this.hLbSes, value.ToPointer());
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
