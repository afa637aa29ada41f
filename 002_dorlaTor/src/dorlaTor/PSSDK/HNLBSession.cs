using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	/// <summary> 
	/// 	The HNLBSession class represents the user session data.
	/// </summary>
	public class HNLBSession : System.ComponentModel.Component
	{
		/// <summary>
		/// Adding to the container means disposing the container disposes this object too.
		/// </summary>
		public HNLBSession(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public HNLBSession()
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

		// pointer to HNLBSession structure
		private	unsafe void*    hLbSes = null;

		#region Properties

		/// <summary>
		/// Check whether HNLBSession object is valid.
		/// </summary>
		[Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				return (hLbSes != null)? true : false;
			}
		}

		/// <summary>
		/// Gets or sets the HNLBSession handle value.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)hLbSes;
			}
			set
			{
				// The wrapper only stores the pointer it is given, such as the hLBSession from a
				// callback. Disposing it leaves the native session untouched.
				hLbSes = value.ToPointer();
			}
		}

		/// <summary>
		/// Gets the process identifier associated with this session.
		/// </summary>
		[Browsable(false)]
		public unsafe int ProcessId
		{
			get
			{
				// The native process id is cast to int.
				return (int)Module1.LbSesGetProcessId(hLbSes);
			}
		}

		/// <summary>
		/// Gets the dorection of the first session packet.
		/// </summary>
		[Browsable(false)]
		public unsafe HNLBDirection Direction
		{
			get
			{
				return (HNLBDirection)Module1.LbSesGetDirection(hLbSes);
			}
		}

		/// <summary>
		/// Gets the hosts object associated with this session.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr Hosts
		{
			get
			{
				// The result is a raw hosts pointer. Assign it to HNLBHosts.Handle to read its
				// addresses and ports.
				return (IntPtr)Module1.LbSesGetHosts(hLbSes);
			}
		}

		/// <summary>
		/// Gets or sets the session user defined data.
		/// </summary>
		[Browsable(false)]
		public unsafe IntPtr UserData
		{
			get
			{
				return (IntPtr)Module1.LbSesGetUserData(hLbSes);
			}
			set
			{
				// The value is stored on the native session, not in this wrapper, so it stays
				// readable through any wrapper holding the same handle.
				Module1.LbSesSetUserData(hLbSes, value.ToPointer());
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
