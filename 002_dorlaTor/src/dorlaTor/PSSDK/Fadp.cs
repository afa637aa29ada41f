/*
 * Wraps a native file-adapter object from M_PSSDK in the same way HNAdapter wraps an adapter.
 * hFAdp holds the native pointer, and each property or method forwards it to a matching FAdp*
 * call, casting results to enums, bools or PSSDKRES. Alongside GetNextPacket, RewindFile,
 * CloseFile and the send calls, it exposes settings such as MediumType, CapFormat, SizeLimit and
 * AutoMode. The event plumbing matches HNAdapter, with OnFileClose in place of the adapter-only
 * events. Dispose(true) unhooks the four callbacks before destroying the native object.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
  /// <summary>
  /// Result is delivered as a raw uint and is not cast to PSSDKRES.
  /// </summary>
  public delegate void OnFileCloseEventHandler(object sender, IntPtr ThParam, uint Result);

  public class HNFileAdapter : System.ComponentModel.Component
  {
    public HNFileAdapter()
    {
      //
      // Required for Windows.Forms Class Composition Designer support
      //
      InitializeComponent();
    }

    #region ========================= Fields =========================
    
    /// <summary>
    /// Zero means no native object, and FreeResources then skips the native teardown. This class
    /// has no IsValid check.
    /// </summary>
    private unsafe void* hFAdp = (void*)0; // Don't use handle:Pointer because GC causes app termination   
    /// <summary>
    /// Cached wrappers follow the HNAdapter rule: each getter returns its field only while native
    /// code reports an attachment.
    /// </summary>
    private HNUserFilter userFilter = null;
    private HNQueue packetsQueue = null;
    #endregion
    
    #region ======================= Callbacks ========================

    private event OnThreadBeginEventHandler evThreadBegin;
    private unsafe delegate void CallBackOnThreadBegin(IntPtr Param, ref IntPtr ThParam);
    private CallBackOnThreadBegin pfOnThreadBegin = null; // to prevent deletion out memory by GC
    public event OnThreadBeginEventHandler OnThreadBegin 
    {
      add { evThreadBegin += value; }
      remove { evThreadBegin -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnThreadBegin(object sender, ref IntPtr ThParam)
    {
      // With no subscribers nothing runs and ThParam keeps its value. With several, each handler
      // sees the value the previous one wrote.
      evThreadBegin?.Invoke(sender, ref ThParam);
    }

    private event OnThreadEndEventHandler evThreadEnd;
    private unsafe delegate void CallBackOnThreadEnd(IntPtr Param, IntPtr ThParam);
    private CallBackOnThreadEnd pfOnThreadEnd = null; // to prevent deletion out memory by GC
    public event OnThreadEndEventHandler OnThreadEnd 
    {
      add { evThreadEnd += value; }
      remove { evThreadEnd -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnThreadEnd(object sender, IntPtr ThParam)
    {
      evThreadEnd?.Invoke(sender, ThParam);
    }

    private event OnPacketReceiveEventHandler evPacketReceive;
    private unsafe delegate void CallBackOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
    private CallBackOnPacketReceive pfOnPacketReceive  = null; // to prevent deletion out memory by GC
    public event OnPacketReceiveEventHandler OnPacketReceive 
    {
      add { evPacketReceive += value; }
      remove { evPacketReceive -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnPacketReceive(object sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize)
    {
      evPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
    }
    
    private event OnFileCloseEventHandler evFileClose;
    private unsafe delegate void CallBackOnFileClose(IntPtr Param, IntPtr ThParam, uint Result);
    private CallBackOnFileClose pfOnFileClose  = null; // to prevent deletion out memory by GC
    public event OnFileCloseEventHandler OnFileClose 
    {
      add { evFileClose += value; }
      remove { evFileClose -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnFileClose(object sender, IntPtr ThParam, uint Result)
    {
      evFileClose?.Invoke(sender, ThParam, Result);
    }
    #endregion
    
    #region ==================== Initialize/Finalize ====================
    
    private System.ComponentModel.Container components = null;
    private unsafe void FreeResources()
    {
      if (components != null) 
        components.Dispose();
      // All four hooks are zeroed before FAdpDestroy, so no callback stays registered on the
      // object being destroyed.
      if (hFAdp != null)
      {
        M_PSSDK.FAdpSetOnThreadBegin(hFAdp, 0, 0);
        M_PSSDK.FAdpSetOnThreadEnd(hFAdp, 0, 0);
        M_PSSDK.FAdpSetOnPacketRecv(hFAdp, 0, 0);
        M_PSSDK.FAdpSetOnFileClose(hFAdp, 0, 0);
        M_PSSDK.FAdpDestroy(hFAdp);
        // Nulling the pointer makes a second Dispose skip the native calls.
        hFAdp = null;
      }
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    #endregion
    
    #region ========================== Public ===========================
    
    #region ==================== Key Properies & Methods ====================
    [Browsable(false)]
    public unsafe bool IsOpened
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.FAdpIsOpened(hFAdp) != 0; }
    }

    [Browsable(false)]
    public unsafe HNUserFilter UserFilter
    {
      get
      {
        // If native code reports no filter, the cached wrapper is dropped. Setting null detaches
        // only natively, and this getter clears the field on its next read.
        if (M_PSSDK.FAdpGetUserFilter(hFAdp) != null)
          return userFilter;
        else
        {
          userFilter = null;
          return userFilter;
        }
      }
      set
      {
        if (value != null)
        {
          userFilter = value;
          IntPtr hndl = userFilter.Handle;
          M_PSSDK.FAdpSetUserFilter(hFAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.FAdpSetUserFilter(hFAdp, null);
      }
    }

    /// <summary>
    /// Any nonzero native value reads as true, and the setters always write 1 or 0.
    /// </summary>
    public unsafe bool UserFilterActive
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.FAdpGetUserFilterActive(hFAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.FAdpSetUserFilterActive(hFAdp, value ? 1 : 0); }
    }
    
    public unsafe bool UseFastUserFilter
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.FAdpGetUseFastUserFilter(hFAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.FAdpSetUseFastUserFilter(hFAdp, value ? 1 : 0); }
    }

    
    /// <summary>
    /// Sizes are passed to native code as given, with no managed range check.
    /// </summary>
    public unsafe uint MaxPacketSize
    {
      get { return M_PSSDK.FAdpGetMaxPacketSize(hFAdp); }
      set { M_PSSDK.FAdpSetMaxPacketSize(hFAdp, value); }
    }
    public unsafe bool AutoMode
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.FAdpGetAutoMode(hFAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.FAdpSetAutoMode(hFAdp, value ? 1 : 0); }
    }
    public unsafe uint SizeLimit
    {
      get { return M_PSSDK.FAdpGetSizeLimit(hFAdp); }
      set { M_PSSDK.FAdpSetSizeLimit(hFAdp, value); }
    }
    /// <summary>
    /// Both enums cross as uint, so unnamed values round-trip unchanged.
    /// </summary>
    public unsafe HNNetAdapterType MediumType
    {
      get { return (HNNetAdapterType)M_PSSDK.FAdpGetMediumType(hFAdp); }
      set { M_PSSDK.FAdpSetMediumType(hFAdp, (uint)value); }
    }
    public unsafe HNCapFormat CapFormat
    {
      get { return (HNCapFormat)M_PSSDK.FAdpGetCapFormat(hFAdp); }
      set { M_PSSDK.FAdpSetCapFormat(hFAdp, (uint)value); }
    }
    public unsafe HNQueue PacketsQueue
    {
      get
      {
        // Same cache-and-check rule as UserFilter, applied to the packet queue.
        if (M_PSSDK.FAdpGetQueue(hFAdp) != null)
          return packetsQueue;
        else
        {
          packetsQueue = null;
          return packetsQueue;
        }
      }
      set
      {
        if (value != null)
        {
          packetsQueue = value;
          IntPtr hndl = packetsQueue.Handle;
          M_PSSDK.FAdpSetQueue(hFAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.FAdpSetQueue(hFAdp, null);
      }
    }
    /// <summary>
    /// The counters pass 0 as the second argument and return the native uint on every read.
    /// </summary>
    [Browsable(false)]
    public unsafe uint RecvCount32
    {
      get { return M_PSSDK.FAdpGetRecvCount(hFAdp, 0); }
    }
    [Browsable(false)]
    public unsafe uint AcceptCount32
    {
      get { return M_PSSDK.FAdpGetAcceptCount(hFAdp, 0); }
    }
    [Browsable(false)]
    public unsafe uint RejectCount32
    {
      get { return M_PSSDK.FAdpGetRejectCount(hFAdp, 0); }
    }
    [Browsable(false)]
    public unsafe uint ProcessCount32
    {
      get { return M_PSSDK.FAdpGetProcessCount(hFAdp, 0); }
    }

    /// <summary>
    /// The native result is cast to PSSDKRES unchecked.
    /// </summary>
    public unsafe PSSDKRES CloseFile()
    {
      return (PSSDKRES)M_PSSDK.FAdpCloseFile(hFAdp);
    }

    public unsafe PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
    {
      return (PSSDKRES)M_PSSDK.FAdpSyncSend(hFAdp, pPacket.ToPointer(), PacketSize);
    }
    
    /// <summary>
    /// Unlike SyncSend, which takes a data pointer and a size, this takes a single packet handle.
    /// </summary>
    public unsafe PSSDKRES SyncSendEx(IntPtr hPkt)
    {
      return (PSSDKRES)M_PSSDK.FAdpSyncSendEx(hFAdp, hPkt.ToPointer());
    }
    
    /// <summary>
    /// hPkt is converted to a pointer with no check, so IntPtr.Zero reaches native code as null.
    /// </summary>
    public unsafe PSSDKRES GetNextPacket(IntPtr hPkt)
    {
      return (PSSDKRES)M_PSSDK.FAdpGetNextPacket(hFAdp, hPkt.ToPointer());
    }
    
    public unsafe PSSDKRES RewindFile()
    {
      return (PSSDKRES)M_PSSDK.FAdpRewindFile(hFAdp);
    }
    #endregion

    #endregion
    
    #region ======================== Protected ==========================
    
    #region ===============  Proccessing events ==============  
    /// <summary>
    /// Param is dropped and this becomes the sender for every event raised here.
    /// </summary>
    unsafe private void DoOnThreadBegin(IntPtr Param, ref IntPtr ThParam)
    {
      this.raise_OnThreadBegin(this, ref ThParam);
    }
    unsafe private void DoOnThreadEnd(IntPtr Param, IntPtr ThParam)
    {
      this.raise_OnThreadEnd(this, ThParam);
    }
    unsafe private void DoOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize)
    {
      this.raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
    }
    unsafe private void DoOnFileClose(IntPtr Param, IntPtr ThParam, uint Result)
    {
      // Result is forwarded unchanged as a uint.
      this.raise_OnFileClose(this, ThParam, Result);
    }
    #region - - - - - - - - - - - - - - -  Dispose - - - - - - - - - - - - - - -  
    /// <summary>
    /// Only the disposing path frees the native object. With false, only the base runs.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try
        {
          FreeResources();
        }
        finally
        {
          // Being in finally, the base disposal runs even if FreeResources throws.
          base.Dispose(true);
        }
      else
        base.Dispose(false);
    }
    #endregion
    #endregion
    #endregion
  }
}
