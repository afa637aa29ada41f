/*
 * Wraps a native packet-capture manager handle for use as a designer component. Both constructors
 * create the handle through CreateResources. That step also registers a callback, so native
 * configuration-change notifications reach DoOnConfigChange and then subscribers of
 * OnConfigChange. Every other member forwards to a pssdknetlib call: the instance members pass the
 * stored handle, and IsProtocolInstalled, IsLoopBackInstalled and UnloadProtocolNtDriver pass no
 * handle. Dispose, whether called directly or from the finalizer, unregisters the callback before
 * destroying the handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.Diagnostics;

namespace dorlaTor.PSSDK
{
	public class HNPSManager : System.ComponentModel.Component
	{
		/// <summary>
		/// Native manager handle. It stays null when MgrCreate returns null, and it is reset to
		/// null after FreeResources destroys it.
		/// </summary>
		unsafe private void* hMgr = null;
		private OnConfigChangeEventHandler evConfigChange = null;
		private delegate void CallBackOnConfigChange(IntPtr Param, IntPtr hConfig, int ChangeType);
		/// <summary>
		/// Holds the delegate whose function pointer is given to native code, keeping it reachable
		/// for as long as the native side may call it.
		/// </summary>
		private CallBackOnConfigChange pfOnConfigChange = null;

		public event OnConfigChangeEventHandler OnConfigChange
		{
			add
			{
				evConfigChange += value;
			}
			remove
			{
				evConfigChange -= value;
			}
		}

		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		public void raise_OnConfigChange(object sender, IntPtr hConfig, HNAdapterConfigChange ChangeType)
		{
			evConfigChange?.Invoke(sender, hConfig, ChangeType);
		}

		public HNPSManager(System.ComponentModel.IContainer container)
		{
			// If any step below throws, the finally block disposes the Component base directly, so
			// the half-built instance is not left in the container.
			bool success = false;
			try
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				container.Add(this);
				InitializeComponent();
				CreateResources();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		public HNPSManager()
		{
			bool success = false;
			try 
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				InitializeComponent();
				CreateResources();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		/// <summary>
		/// Creates the native manager and registers the config-change callback that FreeResources
		/// clears.
		/// </summary>
		unsafe private void CreateResources()
		{
			// A null result skips callback registration, and IsValid then reports false.
			hMgr = pssdknetlib.MgrCreate();
			if (hMgr != null)
			{
				pfOnConfigChange = new CallBackOnConfigChange(DoOnConfigChange);
				// The delegate is stored in a field before its pointer is taken, so it is not
				// collected while registered. DoOnConfigChange ignores the Param value that comes
				// back.
				pssdknetlib.MgrSetOnConfigChange(hMgr, Marshal.GetFunctionPointerForDelegate(pfOnConfigChange).ToPointer(), 0x0);
			}
		}

		/// <summary>
		/// Clears the native callback before destroying the handle, so native code cannot call into
		/// the delegate after teardown. Nulling hMgr makes a second call skip the native steps.
		/// </summary>
		unsafe private void FreeResources()
		{
			if (components !=  null)
				components.Dispose();

			if (hMgr != null)
			{
				pssdknetlib.MgrSetOnConfigChange(hMgr, null, 0x0);
				pssdknetlib.MgrDestroy(hMgr);
				hMgr = null;
			}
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
				return hMgr != null;
			}
		}

		public void About()
		{
			StringBuilder sb;
			FileVersionInfo fvi;
			Assembly oAsmblOwn = null;
			fvi = null;
			sb = null;

			oAsmblOwn = Assembly.GetAssembly(this.GetType());
			fvi = FileVersionInfo.GetVersionInfo(oAsmblOwn.Location);

			sb = new StringBuilder();
			
			sb.AppendLine(fvi.FileDescription);
			sb.AppendLine(fvi.LegalCopyright);

			MessageBox.Show(sb.ToString(), "About...", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}	

		unsafe public string Version
		{
			get
			{
				// Copies the native UTF-16 string into a managed string; a zero pointer yields
				// null.
				return Marshal.PtrToStringUni((IntPtr)pssdknetlib.MgrGetVersionW(hMgr));
			}
		}

		unsafe public string Build
		{
			get
			{
				return Marshal.PtrToStringUni((IntPtr)pssdknetlib.MgrGetBuildW(hMgr));
			}
		}

		[Browsable(false)]
		unsafe public uint AdaptersCfgCount
		{
			get
			{
				return pssdknetlib.MgrGetAdaptersCfgCount(hMgr);
			}
		}

		unsafe public bool WanMonitorState
		{
			get
			{
				// Any nonzero native value reads as true; the setter writes only 1 or 0.
				return pssdknetlib.MgrGetWanMonitorState(hMgr) != 0;
			}
			set
			{
				pssdknetlib.MgrSetWanMonitorState(hMgr, value ? 1 : 0);
			}
		}

		unsafe public bool IsInitialized
		{
			[return : MarshalAs(UnmanagedType.U1)]
			get
			{
				return pssdknetlib.MgrIsInitialized(hMgr) != 0;
			}
		}

		unsafe public bool IsProtocolInstalled
		{
			[return : MarshalAs(UnmanagedType.U1)]
			get
			{
				return pssdknetlib.MgrIsProtocolInstalled() != 0;
			}
		}

		unsafe public bool IsLoopBackInstalled
		{
			[return : MarshalAs(UnmanagedType.U1)]
			get
			{
				return pssdknetlib.MgrIsLoopBackInstalled() != 0;
			}
		}

		unsafe public PSSDKRES Initialize()
		{
			return (PSSDKRES)pssdknetlib.MgrInitialize(hMgr);
		}

		/// <summary>
		/// Walks adapter configurations together with Get_NextAdapterCfg: start here, then pass
		/// each returned handle back as hPrevCfg.
		/// </summary>
		unsafe public IntPtr Get_FirstAdapter()
		{
			return (IntPtr)pssdknetlib.MgrGetFirstAdapterCfg(hMgr);
		}

		unsafe public IntPtr Get_NextAdapterCfg(IntPtr hPrevCfg)
		{
			return (IntPtr)pssdknetlib.MgrGetNextAdapterCfg(hMgr, hPrevCfg.ToPointer());
		}

		unsafe public PSSDKRES RefreshAdapterList()
		{
			return (PSSDKRES)pssdknetlib.MgrRefreshAdapterList(hMgr);
		}

		public PSSDKRES UnloadProtocolNtDriver()
		{
			return (PSSDKRES)pssdknetlib.MgrUnloadProtocolNtDriver();
		}

		/// <summary>
		/// The int from native code is cast unchecked, so values outside the named
		/// HNAdapterConfigChange members still reach handlers.
		/// </summary>
		private void DoOnConfigChange(IntPtr Param, IntPtr hConfig, int ChangeType)
		{
			raise_OnConfigChange(this, hConfig, (HNAdapterConfigChange)ChangeType);
		}

		/// <summary>
		/// On explicit disposal the try/finally makes base disposal run even if freeing throws. The
		/// finalizer path still frees the native handle, because no managed object is touched there
		/// other than components.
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
			{
				FreeResources();
				base.Dispose(false);
			}
		}
	}
}
