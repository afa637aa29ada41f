/*
 * Wraps one native manager handle from pssdk.dll: the constructor creates it and registers a
 * config-change callback, each member passes the handle to the matching native call, and the
 * finalizer destroys it. Adapter configurations are walked by calling Get_FirstAdapter, then
 * Get_NextAdapterCfg with the handle last returned. Native config-change notifications arrive in
 * DoOnConfigChange and are raised again as the OnConfigChange event.
 */
namespace pssdk
{
using System;
using System.Runtime.InteropServices;

    //HNPSManager object
    public class HNPSManager : IEventsHNPSManager
    {
      // callbacks
      private CallBackOnConfigChange    pfOnConfigChange;

      // call events' dispatchers
      public event OnConfigChangeEventHandler OnConfigChange;

      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern IntPtr MgrCreate();
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern int MgrDestroy(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern void MgrAbout(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern IntPtr MgrGetVersion(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern IntPtr MgrGetBuild(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern bool MgrGetWanMonitorState(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern bool MgrSetWanMonitorState(IntPtr hMgr, bool bEnable);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern int MgrInitialize(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern int MgrGetAdaptersCfgCount(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern IntPtr MgrGetFirstAdapterCfg(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern IntPtr MgrGetNextAdapterCfg(IntPtr hMgr, IntPtr hCfg);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern int MgrRefreshAdapterList(IntPtr hMgr);
      [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
      private static extern int MgrSetOnConfigChange(IntPtr hMgr, CallBackOnConfigChange pfOnConfigChange, int Param);

      // pload
      private IntPtr hMgr = System.IntPtr.Zero;

      public HNPSManager()
      {
        hMgr = MgrCreate();
        // When MgrCreate returns zero, no callback is registered and IsValid is false, yet the
        // other members still forward the zero handle.
        if (hMgr != System.IntPtr.Zero)
        {
          // The delegate is kept in a field so it stays reachable while native code holds its
          // function pointer; a delegate referenced only by native code can be garbage collected.
          pfOnConfigChange = new CallBackOnConfigChange(DoOnConfigChange);

          MgrSetOnConfigChange(hMgr, pfOnConfigChange, 0);
        };
      }

      /// <summary>
      /// The finalizer is the class's only release path, so the native manager lives until garbage
      /// collection finalizes this object.
      /// </summary>
      ~HNPSManager()
      {
        if(hMgr != System.IntPtr.Zero) MgrDestroy(hMgr);
      }

      public bool IsValid { get { return (hMgr != System.IntPtr.Zero); } }

      public void About()
      {
        MgrAbout(hMgr);
      }

      public string Version 
      { 
        get 
        {
          // The native call returns a pointer to an ANSI string, which is copied into a new
          // managed string.
          return Marshal.PtrToStringAnsi(MgrGetVersion(hMgr));
        } 
      }
      public string Build
      {
        get
        {
          return Marshal.PtrToStringAnsi(MgrGetBuild(hMgr));
        }
      }
      public bool WanMonitorState
      {
        get
        {
         return MgrGetWanMonitorState(hMgr);
        }
        set
        {
          MgrSetWanMonitorState(hMgr, value);
        }
      }


      public int Initialize()
      {
        return MgrInitialize(hMgr);
      }

      public int AdaptersCfgCount
      { 
        get 
        {
          return MgrGetAdaptersCfgCount(hMgr);
        }
      }
      public IntPtr Get_FirstAdapter()
      { 
          return MgrGetFirstAdapterCfg(hMgr);
      }
      public IntPtr Get_NextAdapterCfg(IntPtr hPrevCfg)
      {
          return MgrGetNextAdapterCfg(hMgr, hPrevCfg);
      }

      public int RefreshAdapterList()
      {
        return MgrRefreshAdapterList(hMgr);
      }

      /// <summary>
      /// Native code passes back the Param given at registration, always 0 here; it is dropped, and
      /// handlers receive this manager, the config handle and the change type.
      /// </summary>
      private void DoOnConfigChange(int Param, IntPtr hConfig, int ChangeType)
      {
        OnConfigChange?.Invoke(this, hConfig, ChangeType);
      }

      private delegate void CallBackOnConfigChange(int Param, IntPtr hConfig, int ChangeType);

    }
}
