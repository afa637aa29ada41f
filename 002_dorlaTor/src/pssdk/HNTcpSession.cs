/*
 * Reads the properties of one native TCP session from pssdk.dll by its handle. The handle comes in
 * through the Handle setter, for example the hTcpSession passed to HNTcpManager's event handlers.
 * The class neither creates nor frees it. Every member other than IsValid and Handle passes the
 * handle straight to a native export without checking it.
 */
using System;
using System.Runtime.InteropServices;

namespace pssdk
{
	public class HNTcpSession
	{
		/// <summary>
		/// Zero until Handle is set. Setting Handle points this wrapper at another session without
		/// any native call, so one instance can be reused for many sessions.
		/// </summary>
		private IntPtr hTcpSes = IntPtr.Zero;

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetState")]
		private static extern int TcpSesGetState(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetCloseReason")]
		private static extern int TcpSesGetCloseReason(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetCreateTime")]
		private static extern int TcpSesGetCreateTime(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetLastPacketTime")]
		private static extern int TcpSesGetLastPacketTime(IntPtr hTcpSes);

		/// <summary>
		/// The IP getters return the native int as is, so an address with its top bit set reads as
		/// a negative number.
		/// </summary>
		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetClientIP")]
		private static extern int TcpSesGetClientIP(IntPtr hTcpSes);

		/// <summary>
		/// Ports are marshalled as a signed short, so any port above 32767 comes back negative. For
		/// example, port 50000 reads as -15536, and casting to ushort recovers 50000.
		/// </summary>
		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetClientPort")]
		private static extern short TcpSesGetClientPort(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetServerIP")]
		private static extern int TcpSesGetServerIP(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetServerPort")]
		private static extern short TcpSesGetServerPort(IntPtr hTcpSes);

		/// <summary>
		/// Each count import returns an int and also takes the caller's HiValue by reference.
		/// Whatever the native side writes into HiValue is visible to the caller after the call.
		/// </summary>
		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetClientPacketsCount")]
		private static extern int TcpSesGetClientPacketsCount(IntPtr hTcpSes, ref int HiValue);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetServerPacketsCount")]
		private static extern int TcpSesGetServerPacketsCount(IntPtr hTcpSes, ref int HiValue);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetClientDataSize")]
		private static extern int TcpSesGetClientDataSize(IntPtr hTcpSes, ref int HiValue);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetServerDataSize")]
		private static extern int TcpSesGetServerDataSize(IntPtr hTcpSes, ref int HiValue);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesGetUserData")]
		private static extern IntPtr TcpSesGetUserData(IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpSesSetUserData")]
		private static extern IntPtr TcpSesSetUserData(IntPtr hTcpSes, IntPtr UserData);

		public bool IsValid
		{
			get
			{
				return hTcpSes != IntPtr.Zero;
			}
		}

		public IntPtr Handle
		{
			get
			{
				return hTcpSes;
			}
			set
			{
				hTcpSes = value;
			}
		}

		public int State
		{
			get
			{
				return TcpSesGetState(hTcpSes);
			}
		}

		public int CloseReason
		{
			get
			{
				return TcpSesGetCloseReason(hTcpSes);
			}
		}

		public int CreateTime
		{
			get
			{
				return TcpSesGetCreateTime(hTcpSes);
			}
		}

		public int LastPacketTime
		{
			get
			{
				return TcpSesGetLastPacketTime(hTcpSes);
			}
		}

		public int ClientIP
		{
			get
			{
				return TcpSesGetClientIP(hTcpSes);
			}
		}

		public short ClientPort
		{
			get
			{
				return TcpSesGetClientPort(hTcpSes);
			}
		}

		public int ServerIP
		{
			get
			{
				return TcpSesGetServerIP(hTcpSes);
			}
		}

		public short ServerPort
		{
			get
			{
				return TcpSesGetServerPort(hTcpSes);
			}
		}

		/// <summary>
		/// UserData stores an IntPtr alongside the native session. This wrapper does not own or
		/// track what that pointer refers to.
		/// </summary>
		public IntPtr UserData
		{
			get
			{
				return TcpSesGetUserData(hTcpSes);
			}
			// The previous value returned by TcpSesSetUserData is discarded.
			set
			{
				TcpSesSetUserData(hTcpSes, value);
			}
		}

		/// <summary>
		/// Pass in a variable to receive HiValue. Because the parameter is ref, its current value
		/// is also passed in to the native function.
		/// </summary>
		public int Get_ClientPacketsCount(ref int HiValue)
		{
			return TcpSesGetClientPacketsCount(hTcpSes, ref HiValue);
		}

		public int Get_ServerPacketsCount(ref int HiValue)
		{
			return TcpSesGetServerPacketsCount(hTcpSes, ref HiValue);
		}

		public int Get_ClientDataSize(ref int HiValue)
		{
			return TcpSesGetClientDataSize(hTcpSes, ref HiValue);
		}

		public int Get_ServerDataSize(ref int HiValue)
		{
			return TcpSesGetServerDataSize(hTcpSes, ref HiValue);
		}
	}
}
