/*
 * Owns the pssdk.dll manager object. The constructor creates it with MgrCreate and registers a
 * callback; Dispose, or failing that the finalizer, destroys it. Other members forward to Mgr
 * exports with that handle and return native result codes cast to PSSDKRES rather than throwing.
 * Adapter configurations are walked by Get_FirstAdapter, then Get_NextAdapterCfg on each previous
 * handle, and the raw handles can be assigned to HNAdapterConfig.Handle. Native
 * configuration-change notifications enter through DoOnConfigChange and are re-raised as
 * OnConfigChange.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNPSManager.
	/// </summary>
	public class HNPSManager : System.ComponentModel.Component
	{
		#region DLL import.

		/// <summary>
		/// The constructor treats a zero result as failure and registers no callback in that case.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "MgrCreate")]
		private static extern IntPtr MgrCreate();
		[DllImport("pssdk.dll", EntryPoint = "MgrDestroy")]
		private static extern int MgrDestroy( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrAbout")]
		private static extern void MgrAbout( IntPtr hMgr );
		[DllImport( "pssdk.dll", EntryPoint = "MgrGetVersionW", CharSet=CharSet.Unicode )]
		private static extern IntPtr MgrGetVersion( IntPtr hMgr );
		[DllImport( "pssdk.dll", EntryPoint = "MgrGetBuildW", CharSet=CharSet.Unicode )]
		private static extern IntPtr MgrGetBuild( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrGetWanMonitorState")]
		private static extern bool MgrGetWanMonitorState( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrSetWanMonitorState")]
		private static extern bool MgrSetWanMonitorState( IntPtr hMgr, bool bEnable );
		[DllImport("pssdk.dll", EntryPoint = "MgrInitialize")]
		private static extern int MgrInitialize( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrGetAdaptersCfgCount")]
		private static extern int MgrGetAdaptersCfgCount( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrGetFirstAdapterCfg")]
		private static extern IntPtr MgrGetFirstAdapterCfg( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrGetNextAdapterCfg")]
		private static extern IntPtr MgrGetNextAdapterCfg( IntPtr hMgr, IntPtr hCfg );
		[DllImport("pssdk.dll", EntryPoint = "MgrRefreshAdapterList")]
		private static extern int MgrRefreshAdapterList( IntPtr hMgr );

		/// <summary>
		/// The native side is handed a function pointer for the delegate, so the managed delegate
		/// has to stay reachable as long as the manager lives. The constructor ignores the returned
		/// IntPtr.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "MgrSetOnConfigChange")]
		private static extern IntPtr MgrSetOnConfigChange(
			IntPtr hMgr, 
			HNPSManager.CallBackOnConfigChange pfOnConfigChange, 
			IntPtr Param );
		
		[DllImport("pssdk.dll", EntryPoint = "MgrIsInitialized")]
		private static extern bool MgrIsInitialized( IntPtr hMgr );


		[DllImport("pssdk.dll", EntryPoint = "MgrIsProtocolInstalled")]
		private static extern bool MgrIsProtocolInstalled( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrInstallProtocolW", CharSet=CharSet.Unicode)]
		private static extern uint MgrInstallProtocol( IntPtr hMgr, String UniqueInstallID );
		[DllImport("pssdk.dll", EntryPoint = "MgrUninstallProtocolW", CharSet=CharSet.Unicode)]
		private static extern uint MgrUninstallProtocol( IntPtr hMgr, String UniqueInstallID );

		[DllImport("pssdk.dll", EntryPoint = "MgrIsLoopBackInstalled")]
		private static extern bool MgrIsLoopBackInstalled( IntPtr hMgr );
		[DllImport("pssdk.dll", EntryPoint = "MgrInstallLoopBackW", CharSet=CharSet.Unicode)]
		private static extern uint MgrInstallLoopBack( IntPtr hMgr, String UniqueInstallID );
		[DllImport("pssdk.dll", EntryPoint = "MgrUninstallLoopBackW", CharSet=CharSet.Unicode)]
		private static extern uint MgrUninstallLoopBack( IntPtr hMgr, String UniqueInstallID );


		/// <summary>
		/// This is the one export called without hMgr, so its wrapper does not depend on the
		/// manager handle being valid.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "MgrUnloadProtocolNtDriver", CharSet=CharSet.Unicode)]
		private static extern uint MgrUnloadProtocolNtDriver();


		#endregion

		/// <summary>
		/// Signature of the native callback. The constructor registers IntPtr.Zero as Param, and
		/// DoOnConfigChange ignores the Param it receives.
		/// </summary>
		private delegate void CallBackOnConfigChange(	
			IntPtr Param, 
			IntPtr hConfig,
			int ChangeType);
		/// <summary>
		/// Held in a field so the garbage collector cannot reclaim the delegate while pssdk.dll
		/// still holds a pointer to it. A local variable in the constructor would leave the
		/// callback pointing at a collected delegate.
		/// </summary>
		private CallBackOnConfigChange pfOnConfigChange;


		#region property and events

		/// <summary>
		/// Raised from DoOnConfigChange on whatever thread the native library invokes the callback
		/// from, so UI handlers may need to marshal back to their own thread.
		/// </summary>
		public event OnConfigChangeEventHandler OnConfigChange;

		#endregion



		/// <summary>
		/// Zero when MgrCreate failed or after Dispose(true); IsValid reports this state.
		/// </summary>
		private IntPtr hMgr = IntPtr.Zero;
		private System.ComponentModel.IContainer components;

		public HNPSManager()
		{
			InitializeComponent();

			// On failure hMgr stays zero and no callback is registered. The instance is then left
			// with IsValid false, and no exception is thrown.
			hMgr = MgrCreate();
			if ( IntPtr.Zero != hMgr ) {
				pfOnConfigChange = new CallBackOnConfigChange( DoOnConfigChange );
				MgrSetOnConfigChange( hMgr, pfOnConfigChange, IntPtr.Zero );
			}

		}

		/// <summary>
		/// Dispose calls MgrDestroy; the finalizer does it for a manager never disposed.
		/// </summary>
		~HNPSManager()
		{
			// Dispose(true) zeroes hMgr, so if the finalizer still runs afterward this check skips
			// a second MgrDestroy.
			if ( IntPtr.Zero != hMgr ) {
				MgrDestroy( hMgr );
			}
		}

		[Browsable( false )]
		public bool IsValid
		{
			get
			{
				return ( hMgr != IntPtr.Zero );
			}
		}

		public void About()
		{
			MgrAbout( hMgr );
		}

		public string Version
		{
			get
			{
				return Marshal.PtrToStringUni( MgrGetVersion( hMgr ) );
			}
		}

		public string Build
		{
			get
			{
				return Marshal.PtrToStringUni( MgrGetBuild( hMgr ) );
			}
		}

		[Browsable( false )]
		public int AdaptersCfgCount
		{
			get
			{
				return MgrGetAdaptersCfgCount( hMgr );
			}
		}

		public bool WanMonitorState
		{
			get
			{
				return MgrGetWanMonitorState( hMgr );
			}
			set
			{
				// The native bool result is discarded, so a failed change is only visible by
				// reading the property back.
				MgrSetWanMonitorState( hMgr, value );
			}
		}

		public bool IsInitialized
		{
			get
			{
				return MgrIsInitialized( hMgr );
			}
		}

		public bool IsProtocolInstalled
		{
			get
			{
				return MgrIsProtocolInstalled( hMgr );
			}
		}

		public bool IsLoopBackInstalled
		{
			get
			{
				return MgrIsLoopBackInstalled( hMgr );
			}
		}

		public PSSDKRES Initialize()
		{
			return (PSSDKRES)MgrInitialize( hMgr );
		}

		/// <summary>
		/// Starts the enumeration: pass each returned handle to Get_NextAdapterCfg to get the one
		/// after it.
		/// </summary>
		public IntPtr Get_FirstAdapter()
		{
			return MgrGetFirstAdapterCfg( hMgr );
		}

		public IntPtr Get_NextAdapterCfg( IntPtr hPrevCfg )
		{
			return MgrGetNextAdapterCfg( hMgr, hPrevCfg );
		}

		public PSSDKRES RefreshAdapterList()
		{
			return (PSSDKRES)MgrRefreshAdapterList( hMgr );
		}

		public PSSDKRES InstallProtocol( string UniqueInstallID )
		{
			return (PSSDKRES)MgrInstallProtocol( hMgr, UniqueInstallID );
		}

		public PSSDKRES UninstallProtocol( string UniqueInstallID )
		{
			return (PSSDKRES)MgrUninstallProtocol( hMgr, UniqueInstallID );
		}

		public PSSDKRES InstallLoopBack( string UniqueInstallID )
		{
			return (PSSDKRES)MgrInstallLoopBack( hMgr, UniqueInstallID );
		}

		public PSSDKRES UninstallLoopBack( string UniqueInstallID )
		{
			return (PSSDKRES)MgrUninstallLoopBack( hMgr, UniqueInstallID );
		}

		public PSSDKRES UnloadProtocolNtDriver()
		{
			return (PSSDKRES)MgrUnloadProtocolNtDriver();
		}

		private void DoOnConfigChange(	
			IntPtr Param, 
			IntPtr hConfig,
			int ChangeType)
		{
			// The null-conditional call skips raising when no handler is subscribed. The int
			// change type is cast to HNAdapterConfigChange without a range check, and Param is
			// dropped.
			OnConfigChange?.Invoke( this, hConfig, (HNAdapterConfigChange)ChangeType );
		}



		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
				// Destroys the manager inside the disposing branch, then zeroes the handle so the
				// finalizer and any later IsValid check see it as gone.
				if ( IntPtr.Zero != hMgr ) {
					MgrDestroy( hMgr );
					hMgr = IntPtr.Zero;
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
