/*
 * Wraps a native adapter object from the M_PSSDK layer as a designer component. hAdp holds the
 * native pointer, and nearly every property and method passes it to a matching Adp* call, then
 * casts the result to a managed enum, bool or PSSDKRES. The private callback delegate types match
 * the private Do* methods. Those methods turn raw native codes into enums and forward them to the
 * raise_* methods, which invoke whatever handlers the public events hold. Queue, config and
 * user-filter wrappers are cached in fields and returned only while the native side still reports
 * an attachment. Dispose(true) unhooks the callbacks and destroys the native object.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using dorlaTor.PSSDK.NDIS;

namespace dorlaTor.PSSDK
{
  /// <summary>
  /// ThParam is by ref, so a handler can replace it, and DoOnThreadBegin passes the new value back
  /// to its own caller through its ref parameter.
  /// </summary>
  public delegate void OnThreadBeginEventHandler(object sender, ref IntPtr ThParam);
  public delegate void OnThreadEndEventHandler(object sender, IntPtr ThParam);
  public delegate void OnPacketReceiveEventHandler(object sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
  public delegate void OnAsyncSendEventHandler(object sender, IntPtr Key, uint Count);
  /// <summary>
  /// State arrives from native code as an int and is cast to this enum in DoOnStateChange without
  /// any range check.
  /// </summary>
  public delegate void OnStateChangeEventHandler(object sender, HNNetAdapterStateChange State);
  public delegate void OnAsyncRequestEventHandler(object sender, IntPtr Key, dorlaTor.PSSDK.NDIS.NDIS_REQUEST_TYPE RequestType, uint Oid, IntPtr pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, dorlaTor.PSSDK.NDIS.NDIS_STATUS NdisStatus);
  /// <summary>
  /// pValue is by ref, so a handler can change the 64-bit value that its caller sees once the event
  /// returns.
  /// </summary>
  public delegate void OnStatisticsEventHandler(object sender, HNStatisticsType StatisticsType, ref Int64 pValue);
  
  public class HNAdapter : System.ComponentModel.Component
  {
    public HNAdapter()
    {
      InitializeComponent();
    }
    
    #region ========================= Fields =========================
    
    /// <summary>
    /// Zero means no native object. IsValid reports false and FreeResources skips the native
    /// teardown while it stays zero.
    /// </summary>
    private unsafe void* hAdp = (void*)0; // Don't use handle:Pointer because GC causes app termination   
    /// <summary>
    /// These hold the managed wrappers last given to the matching setters. Each getter returns its
    /// cached wrapper only while the native getter reports a non-null attachment, and clears the
    /// field otherwise.
    /// </summary>
    private HNAdapterConfig configHandle = null;
    private HNUserFilter userFilter = null;
    private HNQueue receiveQueue = null;
    private HNQueue sendQueue = null;
    #endregion
    
    #region ======================= Callbacks ========================

    private event OnThreadBeginEventHandler evThreadBegin;
    /// <summary>
    /// Each private delegate type mirrors a native callback signature, with enums carried as int or
    /// uint. Each pf field holds one of these types, with the same signature as a Do* method below.
    /// </summary>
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
      // With no subscribers the event is null, the call does nothing and ThParam keeps its
      // incoming value. With several subscribers, each handler sees the value the previous one
      // left, because the ref argument is shared across the invocation list.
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
    
    private event OnAsyncSendEventHandler evAsyncSend;
    private unsafe delegate void CallBackOnAsyncSend(IntPtr Param, IntPtr Key, uint Count);
    private CallBackOnAsyncSend pfOnAsyncSend  = null; // to prevent deletion out memory by GC
    public event OnAsyncSendEventHandler OnAsyncSend 
    {
      add { evAsyncSend += value; }
      remove { evAsyncSend -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnAsyncSend(object sender, IntPtr Key, uint Count)
    {
      evAsyncSend?.Invoke(sender, Key, Count);
    }

    private event OnStateChangeEventHandler evStateChange;
    private unsafe delegate void CallBackOnStateChange(IntPtr Param, int State);
    private CallBackOnStateChange pfOnStateChange  = null; // to prevent deletion out memory by GC
    public event OnStateChangeEventHandler OnStateChange 
    {
      add { evStateChange += value; }
      remove { evStateChange -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnStateChange(object sender, HNNetAdapterStateChange State)
    {
      evStateChange?.Invoke(sender, State); 
    }

    private event OnStatisticsEventHandler evStatistics;
    private unsafe delegate void CallBackOnStatistics(IntPtr Param, int StatisticsType, ref Int64 pValue);
    private CallBackOnStatistics pfOnStatistics  = null; // to prevent deletion out memory by GC
    public event OnStatisticsEventHandler OnStatistics 
    {
      add { evStatistics += value; }
      remove { evStatistics -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnStatistics(object sender, HNStatisticsType StatisticsType, ref Int64 pValue)
    {
      // With no handlers pValue is returned unchanged. Otherwise the last value any handler writes
      // is what the caller reads back.
      evStatistics?.Invoke(sender, StatisticsType, ref pValue);
    }

    private event OnAsyncRequestEventHandler evAsyncRequest;
    private unsafe delegate void CallBackOnAsyncRequest(IntPtr Param, IntPtr Key, int RequestType, uint Oid, IntPtr pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, uint NdisStatus);
    private CallBackOnAsyncRequest pfOnAsyncRequest  = null; // to prevent deletion out memory by GC
    public event OnAsyncRequestEventHandler OnAsyncRequest 
    {
      add { evAsyncRequest += value; }
      remove { evAsyncRequest -= value; }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public unsafe void raise_OnAsyncRequest(object sender, IntPtr Key, NDIS_REQUEST_TYPE RequestType, uint Oid, IntPtr pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, NDIS_STATUS NdisStatus)
    {
      // RequestType and NdisStatus arrive already cast to enums by DoOnAsyncRequest, so they may
      // hold values that have no named member.
      evAsyncRequest?.Invoke(sender, Key, RequestType, Oid, pBuffer, BufferSize, BytesUsed, BytesNeeded, NdisStatus);
    }
    #endregion
    
    #region ==================== Initialize/Finalize ====================
    
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Called only from Dispose(true), so it does not run unless Dispose(true) is called.
    /// </summary>
    private unsafe void FreeResources()
    {
      // The designer container is disposed first, so its components are released even when no
      // native object was ever attached.
      if (components != null) 
        components.Dispose();
      if (hAdp != null)
      {
        // Each hook is set to zero for both the callback and its parameter before AdpDestroy, so
        // the native object has no registered callback left when it is destroyed.
        M_PSSDK.AdpSetOnThreadBegin(hAdp, 0, 0);
        M_PSSDK.AdpSetOnThreadEnd(hAdp, 0, 0);
        M_PSSDK.AdpSetOnPacketRecv(hAdp, 0, 0);
        M_PSSDK.AdpSetOnAsyncSend(hAdp, 0, 0);
        M_PSSDK.AdpSetOnStateChange(hAdp, 0, 0);
        M_PSSDK.AdpSetOnStatistics(hAdp, 0, 0);
        M_PSSDK.AdpSetOnAsyncRequest(hAdp, 0, 0);
        M_PSSDK.AdpDestroy(hAdp);
        // Resetting to null makes a repeat Dispose skip the native calls and makes IsValid return
        // false.
        hAdp = null;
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
    public unsafe bool IsValid
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return (hAdp != null); }
    }

    public unsafe HNQueue ReceiveQueue
    {
      get
      {
        // If native code no longer reports a queue, the cached wrapper is dropped. For example,
        // after ReceiveQueue = null, the field still holds the old wrapper until this getter runs
        // and clears it.
        if (M_PSSDK.AdpGetReceiveQueue(hAdp) != null)
          return receiveQueue;
        else
        {
          receiveQueue = null;
          return receiveQueue;
        }
      }
      set
      {
        // The wrapper is cached before its Handle is handed to native code. A null value detaches
        // only on the native side and leaves the field for the getter to clear.
        if (value != null)
        {
          receiveQueue = value;
          IntPtr hndl = receiveQueue.Handle;
          M_PSSDK.AdpSetReceiveQueue(hAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.AdpSetReceiveQueue(hAdp, null);
      }
    }

    public unsafe HNQueue SendQueue
    {
      get
      {
        // Same cache-and-check rule as ReceiveQueue, applied to the send queue.
        if (M_PSSDK.AdpGetSendQueue(hAdp) != null)
          return sendQueue;
        else
        {
          sendQueue = null;
          return sendQueue;
        }
      }
      set
      {
        if (value != null)
        {
          sendQueue = value;
          IntPtr hndl = sendQueue.Handle;
          M_PSSDK.AdpSetSendQueue(hAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.AdpSetSendQueue(hAdp, null);
      }
    }

    [Browsable(false)]
    public unsafe HNAdapterConfig ConfigHandle 
    {
      get
      {
        // Same cache-and-check rule as ReceiveQueue. A config is attached or detached through its
        // Handle, or through null.
        if (M_PSSDK.AdpGetConfig(hAdp) != null)
          return configHandle;
        else
        {
          configHandle = null;
          return configHandle;
        }
      }
      set
      {
        if (value != null)
        {
          configHandle = value;
          IntPtr hndl = configHandle.Handle;
          M_PSSDK.AdpSetConfig(hAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.AdpSetConfig(hAdp, null);
      }
    }

    public unsafe HNMacFilter MacFilter
    {
      // The filter travels as a uint both ways, so flag combinations or unnamed values pass
      // through unchanged.
      get { return (HNMacFilter)M_PSSDK.AdpGetMacFilter(hAdp); }
      set { M_PSSDK.AdpSetMacFilter(hAdp, (uint)value); }
    }

    [Browsable(false)]
    public unsafe HNUserFilter UserFilter
    {
      get
      {
        // Same cache-and-check rule as ReceiveQueue, applied to the user filter wrapper.
        if (M_PSSDK.AdpGetUserFilter(hAdp) != null)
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
          M_PSSDK.AdpSetUserFilter(hAdp, hndl.ToPointer());
        }
        else
          M_PSSDK.AdpSetUserFilter(hAdp, null);
      }
    }

    /// <summary>
    /// Native flags are integers: any nonzero value reads as true, and the setter always writes
    /// exactly 1 or 0. The boolean properties below follow the same rule.
    /// </summary>
    public unsafe bool UserFilterActive
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpGetUserFilterActive(hAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.AdpSetUserFilterActive(hAdp, value ? 1 : 0); }
    }
    
    public unsafe bool UseFastUserFilter
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpGetUseFastUserFilter(hAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.AdpSetUseFastUserFilter(hAdp, value ? 1 : 0); }
    }

    public unsafe bool UseHighPrecisionTime
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpGetUseHighPrecisionTime(hAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.AdpSetUseHighPrecisionTime(hAdp, value ? 1 : 0); }
    }

    public unsafe bool UseDontLoopBack
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpGetUseDontLoopBack(hAdp) != 0; }
      [param: MarshalAs(UnmanagedType.U1)]
      set { M_PSSDK.AdpSetUseDontLoopBack(hAdp, value ? 1 : 0); }
    }

    [Browsable(false)]
    public unsafe uint LinkSpeed
    {
      get { return M_PSSDK.AdpGetLinkSpeed(hAdp); }
    }

    [Browsable(false)]
    public unsafe bool ConnectStatus
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpGetConnectStatus(hAdp) != 0; }
    }

    /// <summary>
    /// Read-only here. ThreadCount below is passed to native code with no managed comparison
    /// against this value.
    /// </summary>
    public unsafe uint MaxThreadCount
    {
      get { return M_PSSDK.AdpGetMaxThreadCount(hAdp); }
    }
    public unsafe uint ThreadCount
    {
      get { return M_PSSDK.AdpGetThreadCount(hAdp); }
      set { M_PSSDK.AdpSetThreadCount(hAdp, value); }
    }
    
    [Browsable(false)]
    public unsafe bool IsOpened
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get { return M_PSSDK.AdpIsOpened(hAdp) != 0; }
    }

    /// <summary>
    /// Each *32 counter returns the uint from its native getter, which is called with 0 as the
    /// second argument. The value is read directly on every access and never cached.
    /// </summary>
    [Browsable(false)]
    public unsafe uint RecvCount32
    {
      get { return M_PSSDK.AdpGetRecvCount(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint AcceptCount32
    {
      get { return M_PSSDK.AdpGetAcceptCount(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint RejectCount32
    {
      get { return M_PSSDK.AdpGetRejectCount(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint ProcessCount32
    {
      get { return M_PSSDK.AdpGetProcessCount(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint LostCount32
    {
      get { return M_PSSDK.AdpGetLostCount(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint TranWithoutErr32
    {
      get { return M_PSSDK.AdpGetTranWithoutErr(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint RecvWithoutErr32
    {
      get { return M_PSSDK.AdpGetRecvWithoutErr(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint TranWithErr32
    {
      get { return M_PSSDK.AdpGetTranWithErr(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint RecvWithErr32
    {
      get { return M_PSSDK.AdpGetRecvWithErr(hAdp, 0); }
    }

    [Browsable(false)]
    public unsafe uint Missed32
    {
      get { return M_PSSDK.AdpGetMissed(hAdp, 0); }
    }

    public unsafe uint PacketPool
    {
      get { return M_PSSDK.AdpGetPacketPool(hAdp); }
      set { M_PSSDK.AdpSetPacketPool(hAdp, value); }
    }

    
    /// <summary>
    /// The native result is cast to PSSDKRES unchecked, so a code with no named member still comes
    /// back as its raw number.
    /// </summary>
    public unsafe PSSDKRES OpenAdapter()
    {
      return (PSSDKRES)M_PSSDK.AdpOpenAdapter(hAdp);
    }

    public unsafe PSSDKRES CloseAdapter()
    {
      return (PSSDKRES)M_PSSDK.AdpCloseAdapter(hAdp);
    }

    /// <summary>
    /// pPacket is handed on as a raw pointer with no managed check, so IntPtr.Zero reaches native
    /// code as a null pointer.
    /// </summary>
    public unsafe PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
    {
      return (PSSDKRES)M_PSSDK.AdpSyncSend(hAdp, pPacket.ToPointer(), PacketSize);
    }

    /// <summary>
    /// Key is converted to a pointer and passed through with the packet. OnAsyncSend handlers also
    /// receive a Key and a Count.
    /// </summary>
    public unsafe PSSDKRES AsyncSend(IntPtr pPacket, uint PacketSize, uint Count, IntPtr Key)
    {
      return (PSSDKRES)M_PSSDK.AdpAsyncSend(hAdp, pPacket.ToPointer(), PacketSize, Count, Key.ToPointer());
    }

    public unsafe PSSDKRES UpdateUserStatistics()
    {
      return (PSSDKRES)M_PSSDK.AdpUpdateUserStatistics(hAdp);
    }
    
    public unsafe PSSDKRES UpdateAdapterStatistics()
    {
      return (PSSDKRES)M_PSSDK.AdpUpdateAdapterStatistics(hAdp);
    }

    /// <summary>
    /// The enum is widened to uint for the call. The result is reported as PSSDKRES.
    /// </summary>
    public unsafe PSSDKRES GetAsyncStatistics(HNStatisticsType statisticsType)
    {
      return (PSSDKRES)M_PSSDK.AdpGetAsyncStatistics(hAdp, (uint)statisticsType);
    }

    /// <summary>
    /// RequestType is cast from int to uint without a check, so -1 becomes 4294967295 on the native
    /// side.
    /// </summary>
    public unsafe PSSDKRES AsyncRequest(uint Oid, int RequestType, IntPtr pBuffer, uint BufferSize, IntPtr Key)
    {
      return (PSSDKRES)M_PSSDK.AdpAsyncRequest(hAdp, Oid, (uint)RequestType, pBuffer.ToPointer(), BufferSize, Key.ToPointer());
    }
    #endregion
        
    #endregion
    
    #region ======================== Protected ==========================
    
    #region ===============  Proccessing events ==============  
    /// <summary>
    /// The Do* methods drop Param and always raise their events with this as the sender. Casts to
    /// enums here are unchecked; for example, a State of 99 reaches handlers as
    /// (HNNetAdapterStateChange)99.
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
    unsafe private void DoOnAsyncSend(IntPtr Param, IntPtr Key, uint Count)
    {
      this.raise_OnAsyncSend(this, Key, Count);
    }
    unsafe private void DoOnStateChange(IntPtr Param, int State)
    {
      this.raise_OnStateChange(this, (HNNetAdapterStateChange)State);
    }
    unsafe private void DoOnStatistics(IntPtr Param, int StatisticsType, ref Int64 pValue)
    {
      this.raise_OnStatistics(this, (HNStatisticsType)StatisticsType, ref pValue);
    }
    unsafe private void DoOnAsyncRequest(IntPtr Param, IntPtr Key, int RequestType, uint Oid, IntPtr pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, uint NdisStatus)
    {
      this.raise_OnAsyncRequest(this, Key, (NDIS_REQUEST_TYPE)RequestType, Oid, pBuffer, BufferSize, BytesUsed, BytesNeeded, (NDIS_STATUS)NdisStatus);
    }
    
    #region - - - - - - - - - - - - - - -  Dispose - - - - - - - - - - - - - - -  
    /// <summary>
    /// With disposing false only the base runs, so the native object is not destroyed on that path.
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
