/*
 * Wraps a native TCP session manager exported by pssdk.dll. The constructor creates a native
 * manager handle and registers seven callbacks. Each callback points to a private DoOn* method,
 * which raises the matching public event with this object as sender. The properties and methods
 * pass that handle straight to the matching native export. Callers feed packets in with
 * ProcessPacket and close or delete sessions by their handle, while session events come back
 * through the registered callbacks. The finalizer destroys the native handle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pssdk
{
	public class HNTcpManager : IEventsHNTcpManager
	{
		/// <summary>
		/// Each CallBack* field holds the delegate handed to native code in the constructor. Native
		/// code keeps only a function pointer, so the field is what keeps the delegate reachable
		/// for the object's lifetime. Without it, the garbage collector could collect the delegate
		/// while the library can still call it.
		/// </summary>
		private CallBackOnSessionCreate pfOnSessionCreate;
		private CallBackOnSessionConnect pfOnSessionConnect;
		private CallBackOnClientData pfOnClientData;
		private CallBackOnServerData pfOnServerData;
		private CallBackOnSessionClose pfOnSessionClose;
		private CallBackOnSessionDelete pfOnSessionDelete;
		private CallBackOnPacketReturn pfOnPacketReturn;
		/// <summary>
		/// These handler fields sit behind the public events. Each is null until a handler is
		/// added, and the DoOn* methods test for that with ?. before invoking.
		/// </summary>
		private OnSessionCreateEventHandler sessionCreateHandler;
		private OnSessionConnectEventHandler sessionConnectHandler;
		private OnClientDataEventHandler clientDataHandler;
		private OnServerDataEventHandler serverDataHandler;
		private OnSessionCloseEventHandler sessionCloseHandler;
		private OnSessionDeleteEventHandler sessionDeleteHandler;
		private OnPacketReturnEventHandler packetReturnHandler;

		public event OnSessionCreateEventHandler OnSessionCreate
		{
			// Synchronized locks on this instance for the read-combine-write of Delegate.Combine,
			// so concurrent add and remove calls cannot lose a subscription. The other six events
			// repeat the same pattern.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sessionCreateHandler = (OnSessionCreateEventHandler)Delegate.Combine(sessionCreateHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sessionCreateHandler = (OnSessionCreateEventHandler)Delegate.Remove(sessionCreateHandler, value);
			}
		}

		public event OnSessionConnectEventHandler OnSessionConnect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sessionConnectHandler = (OnSessionConnectEventHandler)Delegate.Combine(sessionConnectHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sessionConnectHandler = (OnSessionConnectEventHandler)Delegate.Remove(sessionConnectHandler, value);
			}
		}

		public event OnClientDataEventHandler OnClientData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				clientDataHandler = (OnClientDataEventHandler)Delegate.Combine(clientDataHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				clientDataHandler = (OnClientDataEventHandler)Delegate.Remove(clientDataHandler, value);
			}
		}

		public event OnServerDataEventHandler OnServerData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				serverDataHandler = (OnServerDataEventHandler)Delegate.Combine(serverDataHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				serverDataHandler = (OnServerDataEventHandler)Delegate.Remove(serverDataHandler, value);
			}
		}

		public event OnSessionCloseEventHandler OnSessionClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sessionCloseHandler = (OnSessionCloseEventHandler)Delegate.Combine(sessionCloseHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sessionCloseHandler = (OnSessionCloseEventHandler)Delegate.Remove(sessionCloseHandler, value);
			}
		}

		public event OnSessionDeleteEventHandler OnSessionDelete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sessionDeleteHandler = (OnSessionDeleteEventHandler)Delegate.Combine(sessionDeleteHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sessionDeleteHandler = (OnSessionDeleteEventHandler)Delegate.Remove(sessionDeleteHandler, value);
			}
		}

		public event OnPacketReturnEventHandler OnPacketReturn
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				packetReturnHandler = (OnPacketReturnEventHandler)Delegate.Combine(packetReturnHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				packetReturnHandler = (OnPacketReturnEventHandler)Delegate.Remove(packetReturnHandler, value);
			}
		}

		/// <summary>
		/// Native manager handle, which is IntPtr.Zero when TcpMgrCreate failed. The members below
		/// pass it on without checking it, so IsValid is how a caller tells whether there is a
		/// manager behind them.
		/// </summary>
		private IntPtr hTcpMgr = IntPtr.Zero;

		/// <summary>
		/// All imports bind by entry point name. The bool arguments and returns use default interop
		/// marshalling as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrCreate")]
		private static extern IntPtr TcpMgrCreate();

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrDestroy")]
		private static extern int TcpMgrDestroy(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetCheckTcpSum")]
		private static extern bool TcpMgrGetCheckTcpSum(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetCheckTcpSum")]
		private static extern bool TcpMgrSetCheckTcpSum(IntPtr hTcpMgr, bool CheckTcpSum);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetInvaderMode")]
		private static extern bool TcpMgrGetInvaderMode(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetInvaderMode")]
		private static extern bool TcpMgrSetInvaderMode(IntPtr hTcpMgr, bool InvaderMode);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetMaxSessionsCount")]
		private static extern int TcpMgrGetMaxSessionsCount(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetMaxSessionsCount")]
		private static extern int TcpMgrSetMaxSessionsCount(IntPtr hTcpMgr, int MaxSessionsCount);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetSessionsCount")]
		private static extern int TcpMgrGetSessionsCount(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetVirtualMode")]
		private static extern bool TcpMgrGetVirtualMode(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetVirtualMode")]
		private static extern bool TcpMgrSetVirtualMode(IntPtr hTcpMgr, bool VirtualMode);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrGetPendingPacketsCount")]
		private static extern int TcpMgrGetPendingPacketsCount(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrProcessPacket")]
		private static extern void TcpMgrProcessPacket(IntPtr hTcpMgr, IntPtr hPkt);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrResetSessions")]
		private static extern void TcpMgrResetSessions(IntPtr hTcpMgr);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrResetOnTimeOut")]
		private static extern void TcpMgrResetOnTimeOut(IntPtr hTcpMgr, int TimeOut);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrCloseSession")]
		private static extern void TcpMgrCloseSession(IntPtr hTcpMgr, IntPtr hTcpSes);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrDeleteSession")]
		private static extern void TcpMgrDeleteSession(IntPtr hTcpMgr, IntPtr hTcpSes);

		/// <summary>
		/// Each setter registers one callback together with an int Param. The constructor always
		/// passes 0, and the DoOn* methods ignore the Param they get back.
		/// </summary>
		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnCreate")]
		private static extern int TcpMgrSetOnCreate(IntPtr hTcpMgr, CallBackOnSessionCreate pfOnCreate, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnConnect")]
		private static extern int TcpMgrSetOnConnect(IntPtr hTcpMgr, CallBackOnSessionConnect pfOnConnect, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnClient")]
		private static extern int TcpMgrSetOnClient(IntPtr hTcpMgr, CallBackOnClientData pfOnClient, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnServer")]
		private static extern int TcpMgrSetOnServer(IntPtr hTcpMgr, CallBackOnServerData pfOnServer, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnClose")]
		private static extern int TcpMgrSetOnClose(IntPtr hTcpMgr, CallBackOnSessionClose pfOnClose, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnDelete")]
		private static extern int TcpMgrSetOnDelete(IntPtr hTcpMgr, CallBackOnSessionDelete pfOnDelete, int Param);

		[DllImport("pssdk.dll", CharSet = CharSet.Ansi, EntryPoint = "TcpMgrSetOnReturn")]
		private static extern int TcpMgrSetOnReturn(IntPtr hTcpMgr, CallBackOnPacketReturn pfOnReturn, int Param);

		public HNTcpManager()
		{
			// If creation fails, no callbacks are registered and IsValid reports false.
			hTcpMgr = TcpMgrCreate();
			if (hTcpMgr != IntPtr.Zero)
			{
				// Each delegate is stored in its field before registration, so the instance native
				// code holds is the same one the field keeps alive. The setters' return codes are
				// not checked.
				pfOnSessionCreate = DoOnSessionCreate;
				TcpMgrSetOnCreate(hTcpMgr, pfOnSessionCreate, 0);
				pfOnSessionConnect = DoOnSessionConnect;
				TcpMgrSetOnConnect(hTcpMgr, pfOnSessionConnect, 0);
				pfOnClientData = DoOnClientData;
				TcpMgrSetOnClient(hTcpMgr, pfOnClientData, 0);
				pfOnServerData = DoOnServerData;
				TcpMgrSetOnServer(hTcpMgr, pfOnServerData, 0);
				pfOnSessionClose = DoOnSessionClose;
				TcpMgrSetOnClose(hTcpMgr, pfOnSessionClose, 0);
				pfOnSessionDelete = DoOnSessionDelete;
				TcpMgrSetOnDelete(hTcpMgr, pfOnSessionDelete, 0);
				pfOnPacketReturn = DoOnPacketReturn;
				TcpMgrSetOnReturn(hTcpMgr, pfOnPacketReturn, 0);
			}
		}

		/// <summary>
		/// Runs on the finalizer thread when the object is collected. The class has no Dispose, so
		/// the native manager lives until then.
		/// </summary>
		~HNTcpManager()
		{
			if (hTcpMgr != IntPtr.Zero)
			{
				TcpMgrDestroy(hTcpMgr);
			}
		}

		public bool IsValid
		{
			get
			{
				return hTcpMgr != IntPtr.Zero;
			}
		}

		/// <summary>
		/// The setters here and below discard the native return value, so a rejected value is not
		/// reported; read the property back to confirm it.
		/// </summary>
		public bool CheckTcpSum
		{
			get
			{
				return TcpMgrGetCheckTcpSum(hTcpMgr);
			}
			set
			{
				TcpMgrSetCheckTcpSum(hTcpMgr, value);
			}
		}

		public bool InvaderMode
		{
			get
			{
				return TcpMgrGetInvaderMode(hTcpMgr);
			}
			set
			{
				TcpMgrSetInvaderMode(hTcpMgr, value);
			}
		}

		public int MaxSessionsCount
		{
			get
			{
				return TcpMgrGetMaxSessionsCount(hTcpMgr);
			}
			set
			{
				TcpMgrSetMaxSessionsCount(hTcpMgr, value);
			}
		}

		public int SessionsCount
		{
			get
			{
				return TcpMgrGetSessionsCount(hTcpMgr);
			}
		}

		public bool VirtualMode
		{
			get
			{
				return TcpMgrGetVirtualMode(hTcpMgr);
			}
			set
			{
				TcpMgrSetVirtualMode(hTcpMgr, value);
			}
		}

		public int PendingPacketsCount
		{
			get
			{
				return TcpMgrGetPendingPacketsCount(hTcpMgr);
			}
		}

		/// <summary>
		/// Hands one packet handle to the native manager. Any session events it leads to reach
		/// subscribers through the DoOn* forwarders below.
		/// </summary>
		public void ProcessPacket(IntPtr hPacket)
		{
			TcpMgrProcessPacket(hTcpMgr, hPacket);
		}

		public void ResetSessions()
		{
			TcpMgrResetSessions(hTcpMgr);
		}

		public void ResetOnTimeOut(int TimeOut)
		{
			TcpMgrResetOnTimeOut(hTcpMgr, TimeOut);
		}

		/// <summary>
		/// CloseSession and DeleteSession take a session handle, such as the hTcpSession passed to
		/// the session event handlers.
		/// </summary>
		public void CloseSession(IntPtr hTcpSes)
		{
			TcpMgrCloseSession(hTcpMgr, hTcpSes);
		}

		public void DeleteSession(IntPtr hTcpSes)
		{
			TcpMgrDeleteSession(hTcpMgr, hTcpSes);
		}

		/// <summary>
		/// Need is passed by reference through the whole chain, so a handler that changes it
		/// changes what the native caller sees once the callback returns. With several handlers,
		/// each sees the value left by the one before it. With no subscribers, Need stays as native
		/// code set it.
		/// </summary>
		private void DoOnSessionCreate(int Param, IntPtr hTcpSession, ref bool Need)
		{
			sessionCreateHandler?.Invoke(this, hTcpSession, ref Need);
		}

		private void DoOnSessionConnect(int Param, IntPtr hTcpSession)
		{
			sessionConnectHandler?.Invoke(this, hTcpSession);
		}

		/// <summary>
		/// The native packet handle is dropped here, and subscribers get only the session, the data
		/// pointer and DataSize. DoOnServerData does the same for the other direction.
		/// </summary>
		private void DoOnClientData(int Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, int DataSize)
		{
			clientDataHandler?.Invoke(this, hTcpSession, pData, DataSize);
		}

		private void DoOnServerData(int Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, int DataSize)
		{
			serverDataHandler?.Invoke(this, hTcpSession, pData, DataSize);
		}

		private void DoOnSessionClose(int Param, IntPtr hTcpSession, ref bool Need)
		{
			sessionCloseHandler?.Invoke(this, hTcpSession, ref Need);
		}

		private void DoOnSessionDelete(int Param, IntPtr hTcpSession)
		{
			sessionDeleteHandler?.Invoke(this, hTcpSession);
		}

		/// <summary>
		/// Reason is forwarded unchanged as a plain int, with no mapping to any enum.
		/// </summary>
		private void DoOnPacketReturn(int Param, IntPtr hPacket, int Reason)
		{
			packetReturnHandler?.Invoke(this, hPacket, Reason);
		}

		/// <summary>
		/// These are the signatures native code calls back through, and their parameter order must
		/// match the native callbacks. No calling-convention attribute is given, so the platform
		/// default (Winapi) applies.
		/// </summary>
		private delegate void CallBackOnClientData(int Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, int DataSize);

		private delegate void CallBackOnPacketReturn(int Param, IntPtr hPacket, int Reason);

		private delegate void CallBackOnServerData(int Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, int DataSize);

		private delegate void CallBackOnSessionClose(int Param, IntPtr hTcpSession, ref bool Need);

		private delegate void CallBackOnSessionConnect(int Param, IntPtr hTcpSession);

		private delegate void CallBackOnSessionCreate(int Param, IntPtr hTcpSession, ref bool Need);

		private delegate void CallBackOnSessionDelete(int Param, IntPtr hTcpSession);
	}
}
