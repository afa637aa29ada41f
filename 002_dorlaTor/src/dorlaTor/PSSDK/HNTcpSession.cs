/*
 * Gives read access to one native TCP session through a handle assigned by the caller, such as the
 * hTcpSession passed to HNTcpManager events. Each property forwards to a TcpSes call on that
 * handle. The class never creates or destroys the session, and disposal only releases the designer
 * container.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public class HNTcpSession : System.ComponentModel.Component
	{
		/// <summary>
		/// Borrowed session handle; assigning Handle replaces it without any native cleanup.
		/// </summary>
		unsafe private void* hTcpSes = null;
		public HNTcpSession(System.ComponentModel.IContainer container)
		{
			bool success = false;
			try
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				container.Add(this);
				InitializeComponent();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		public HNTcpSession()
		{
			bool success = false;
			try 
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				InitializeComponent();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		unsafe private void FreeResources()
		{
			if (components !=  null)
				components.Dispose();
		}

		/// <summary>
		///	Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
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
				return hTcpSes != null;
			}
		}

		[Browsable(false)]
		unsafe public IntPtr Handle
		{
			get
			{
				return (IntPtr)hTcpSes;
			}
			set
			{
				hTcpSes = value.ToPointer();
			}
		}

		[Browsable(false)]
		unsafe public HNTcpState State
		{
			get
			{
				// The native state value is cast unchecked into HNTcpState.
				return (HNTcpState)pssdknetlib.TcpSesGetState(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public HNTcpCloseReason CloseReason
		{
			get
			{
				return (HNTcpCloseReason)pssdknetlib.TcpSesGetCloseReason(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public uint CreateTime
		{
			get
			{
				return pssdknetlib.TcpSesGetCreateTime(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public uint LastPacketTime
		{
			get
			{
				return pssdknetlib.TcpSesGetLastPacketTime(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public uint ClientIP
		{
			get
			{
				return pssdknetlib.TcpSesGetClientIP(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public ushort ClientPort
		{
			get
			{
				return pssdknetlib.TcpSesGetClientPort(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public uint ServerIP
		{
			get
			{
				return pssdknetlib.TcpSesGetServerIP(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public ushort ServerPort
		{
			get
			{
				return pssdknetlib.TcpSesGetServerPort(hTcpSes);
			}
		}

		[Browsable(false)]
		unsafe public IntPtr UserData
		{
			get
			{
				// Per-session pointer slot stored natively; this class never interprets or frees
				// it.
				return (IntPtr)pssdknetlib.TcpSesGetUserData(hTcpSes);
			}
			set
			{
				pssdknetlib.TcpSesSetUserData(hTcpSes, value.ToPointer());
			}
		}

		unsafe public HNTcpSessionType SessionType
		{
			get
			{
				return (HNTcpSessionType)pssdknetlib.TcpSesGetType(hTcpSes);
			}
		}

		unsafe public void SwapClientServer()
		{
			// Acts on the native session, so later reads of the client and server addresses and
			// ports reflect whatever the native call changes.
			pssdknetlib.TcpSesSwapClientServer(hTcpSes);
		}

		/// <summary>
		/// Neither path touches the native session, because it belongs to the manager that reported
		/// it.
		/// </summary>
		unsafe protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
				base.Dispose(false);
		}
	}
}
