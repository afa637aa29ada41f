/*
 * Exposes a native session handle from pssdk.dll as a component whose properties each forward the
 * stored handle to one native call. The handle is set from outside through Handle, and nothing
 * here creates or releases it. The time and size properties join a 32-bit low part, which the
 * native call returns, with a 32-bit high part written to a ref argument.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public partial class HNLBSession : System.ComponentModel.Component
	{
	#region Lib DLL

		[DllImport("pssdk.dll")]
		private static extern uint LbSesGetCreateTime(System.IntPtr hLbSes, ref int HiValue);

		[DllImport("pssdk.dll")]
		private static extern uint LbSesGetCloseTime(System.IntPtr hLbSes, ref int HiValue);

		[DllImport("pssdk.dll")]
		private static extern int LbSesGetProcessId(System.IntPtr hLbSes);

		[DllImport("pssdk.dll")]
		private static extern int LbSesGetDirection(System.IntPtr hLbSes);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr LbSesGetHosts(System.IntPtr hLbSes);

		[DllImport("pssdk.dll")]
		private static extern uint LbSesGetLocalDataSize(System.IntPtr hLbSes, ref uint HiValue);

		[DllImport("pssdk.dll")]
		private static extern uint LbSesGetRemoteDataSize(System.IntPtr hLbSes, ref uint HiValue);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr LbSesGetUserData(System.IntPtr hLbSes);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr LbSesSetUserData(System.IntPtr hLbSes, System.IntPtr UserData);

	#endregion

	#region Private Declarations

		/// <summary>
		/// Zero means no session is attached, and the native-backed properties below pass it on
		/// without checking IsValid.
		/// </summary>
		System.IntPtr hLbSes = System.IntPtr.Zero;

	#endregion

		public HNLBSession() : base()
		{
			InitializeComponent();
		}

		[Browsable(false)]
		public bool IsValid
		{
			get { return this.hLbSes != System.IntPtr.Zero; }
		}

		[Browsable(false)]
		public System.IntPtr Handle
		{
			get { return this.hLbSes; }
			// Any value is stored as is, including IntPtr.Zero to detach the session.
			set { this.hLbSes = value; }
		}

		[Browsable(false)]
		public int ProcessId
		{
			get	{ return LbSesGetProcessId(this.hLbSes); }
		}

		[Browsable(false)]
		public HNLBDirection Direction
		{
			// The native int is cast with no range check.
			get { return (HNLBDirection)LbSesGetDirection(this.hLbSes); }
		}

		[Browsable(false)]
		public System.IntPtr Hosts
		{
			get { return LbSesGetHosts(this.hLbSes); }
		}

		[Browsable(false)]
		public System.IntPtr	UserData
		{
			get{ return LbSesGetUserData(this.hLbSes); }
			// The return value of LbSesSetUserData is discarded.
			set{ LbSesSetUserData(this.hLbSes, value); }
		}

		[Browsable(false)]
		public long CreateTime
		{
			get
			{
				int		valueHi = 0;
				uint valueLo = LbSesGetCreateTime(this.hLbSes, ref valueHi);

				// The uint low part is not sign-extended, so valueHi = 1 and valueLo = 5 give
				// 4294967301, while a negative valueHi gives a negative result.
				return ((long)valueHi << 32) + valueLo;
			}
		}

		[Browsable(false)]
		public long CloseTime
		{
			get
			{
				int		valueHi = 0;
				uint valueLo = LbSesGetCloseTime(this.hLbSes, ref valueHi);

				return ((long)valueHi << 32) + valueLo;
			}
		}

		[Browsable(false)]
		public ulong LocalDataSize
		{
			get
			{
				uint valueHi = 0;
				uint valueLo = LbSesGetLocalDataSize(this.hLbSes, ref valueHi);

				// Both halves are unsigned here, so valueHi = 2 and valueLo = 0 give 8589934592.
				return ((ulong)valueHi << 32) + valueLo;
			}
		}

		[Browsable(false)]
		public ulong RemoteDataSize
		{
			get
			{
				uint valueHi = 0;
				uint valueLo = LbSesGetRemoteDataSize(this.hLbSes, ref valueHi);

				return ((ulong)valueHi << 32) + valueLo;
			}
		}
	}
}
