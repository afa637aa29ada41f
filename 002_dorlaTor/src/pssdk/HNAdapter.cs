/*
 * Wraps one native adapter object from pssdk.dll in a managed class and turns the library's
 * callbacks into .NET events. The constructor obtains the native handle, then creates one delegate
 * per callback kind, stores it in a field and registers it with the library. Each registered
 * delegate forwards to its Do… method, which raises the matching public event with this adapter as
 * the sender. All properties and methods pass the shared hAdp handle straight to the export of the
 * same name and return its result unchanged, so status codes and counter values come from the
 * native side. The finalizer releases the handle once the object is collected.
 */
using System;
using System.Runtime.InteropServices;

namespace pssdk
{
    /// <summary>
    /// HNNetworkAdapter.
    /// </summary>
    public class HNAdapter : IEventsHNAdapter
    {
        /// <summary>
        /// These private delegate types mirror the native callback signatures. In each one, Param
        /// receives the value given as the last argument of the matching AdpSetOn… call, which the
        /// constructor always sets to 0.
        /// </summary>
        private delegate void CallBackOnThreadBegin(Int32 Param, ref Int32 ThParam);
        private delegate void CallBackOnThreadEnd(Int32 Param, Int32 ThParam);
        /// <summary>
        /// hPacket and pPacketData are unmanaged pointers handed to subscribers as they are;
        /// nothing here copies the packet bytes, so they are only usable while the native side
        /// keeps them.
        /// </summary>
        private delegate void CallBackOnPacketReceive(Int32 Param, Int32 ThParam, IntPtr hPacket, IntPtr pPacketData, Int32 IncPacketSize);
        private delegate void CallBackOnAsyncSend(Int32 Param, Int32 Key, Int32 Count);
        private delegate void CallBackOnStateChange(Int32 Param, Int32 State);
        /// <summary>
        /// pValue is passed by reference, so the native caller and the managed handler share one
        /// 64-bit location.
        /// </summary>
        private delegate void CallBackOnStatistics(Int32 Param, Int32 StatisticsType, ref System.Int64 pValue);

        /// <summary>
        /// Keeping each delegate in an instance field keeps it reachable while the native library
        /// holds its function pointer; if only a local referenced it, the garbage collector could
        /// reclaim it and the next native callback would call into freed memory.
        /// </summary>
        private CallBackOnThreadBegin pfOnThreadBegin = null;
        private CallBackOnThreadEnd pfOnThreadEnd = null;
        private CallBackOnPacketReceive pfOnPacketReceive = null;
        private CallBackOnAsyncSend pfOnAsyncSend = null;
        private CallBackOnStateChange pfOnStateChange = null;
        private CallBackOnStatistics pfOnStatistics = null;

        /// <summary>
        /// Stays IntPtr.Zero when AdpCreate fails; no member checks it, so every call then passes a
        /// zero handle to the library, and callers should test IsValid first.
        /// </summary>
        private IntPtr hAdp = IntPtr.Zero;
        /// <summary>
        /// CharSet has no effect on these imports because none takes a string parameter; strings
        /// come back as IntPtr and, in HNAdapterConfig, are converted with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCreate();
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpDestroy(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpOpenAdapter(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCloseAdapter(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetOpenTime(IntPtr hAdp, ref Int32 HiValue);
        /// <summary>
        /// A System.Boolean return without a MarshalAs attribute is marshaled as a four-byte Win32
        /// BOOL, where any nonzero value becomes true; the same applies to every Boolean import
        /// here.
        /// </summary>
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpIsOpened(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpGetConfig(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpSetConfig(IntPtr hAdp, IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetMacFilter(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetMacFilter(IntPtr hAdp, Int32 MacFilter);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpGetUserFilter(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpSetUserFilter(IntPtr hAdp, IntPtr hUserFilter);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpGetUserFilterActive(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpSetUserFilterActive(IntPtr hAdp, System.Boolean bActiveBpf);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpGetUseFastUserFilter(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpSetUseFastUserFilter(IntPtr hAdp, System.Boolean bUseFastBpf);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetLinkSpeed(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpGetConnectStatus(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetMaxThreadCount(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetThreadCount(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetThreadCount(IntPtr hAdp, Int32 ThreadCount);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetRecvCount(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetAcceptCount(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetRejectCount(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetProcessCount(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetTranWithoutErr(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetRecvWithoutErr(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetTranWithErr(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetRecvWithErr(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetMissed(IntPtr hAdp, ref Int32 HiValue);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSyncSend(IntPtr hAdp, IntPtr pPacket, Int32 PacketSize);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpAsyncSend(IntPtr hAdp, IntPtr pPacket, Int32 PacketSize, Int32 Count, Int32 Key);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpUpdateUserStatistics(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpUpdateAdapterStatistics(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpGetAsyncStatistics(IntPtr hAdp, Int32 StatisticsType);

        /// <summary>
        /// Each AdpSetOn… export takes the delegate directly; the marshaler hands the library an
        /// unmanaged function pointer that stays callable only while the delegate object is alive.
        /// </summary>
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnPacketRecv(IntPtr hAdp, CallBackOnPacketReceive pfOnPacketReceive, Int32 Param);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnAsyncSend(IntPtr hAdp, CallBackOnAsyncSend pfOnAsyncSend, Int32 Param);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnStateChange(IntPtr hAdp, CallBackOnStateChange pfOnStateChange, Int32 Param);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnStatistics(IntPtr hAdp, CallBackOnStatistics pfOnStatistics, Int32 Param);

        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSyncSendEx(IntPtr hAdp, IntPtr hPkt);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpAsyncSendEx(IntPtr hAdp, IntPtr hPkt, Int32 Count, Int32 Key);

        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpGetReceiveQueue(IntPtr hAdp);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetReceiveQueue(IntPtr hAdp, IntPtr hQue);

        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnThreadBegin(IntPtr hAdp, CallBackOnThreadBegin pfOnThreadBegin, Int32 Param);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpSetOnThreadEnd(IntPtr hAdp, CallBackOnThreadEnd pfOnThreadEnd, Int32 Param);

        /// <summary>
        /// Occurs when a thread begin to execute.
        /// </summary>
        public event OnThreadBeginEventHandler OnThreadBegin;
        /// <summary>
        /// Occurs when a thread end.
        /// </summary>
        public event OnThreadEndEventHandler OnThreadEnd;
        /// <summary>
        /// Occurs when packet was received.
        /// </summary>
        public event OnPacketReceiveEventHandler OnPacketReceive;
        /// <summary>
        /// Occurs when async packet was sent.
        /// </summary>
        public event OnAsyncSendEventHandler OnAsyncSend;
        /// <summary>
        /// Occurs when adapter state is changed.
        /// </summary>
        public event OnStateChangeEventHandler OnStateChange;
        /// <summary>
        /// Occurs when statistics are reported.
        /// </summary>
        public event OnStatisticsEventHandler OnStatistics;


        public HNAdapter()
        {
            // Creation is the only step that can leave the object unusable; the result decides
            // whether any callbacks are wired up.
            hAdp = AdpCreate();
            // Callbacks are registered only for a nonzero handle, so after a failed create all six
            // delegate fields stay null and no event can ever fire.
            if (hAdp != IntPtr.Zero)
            {
                // Each pair creates the delegate, stores it in its field and only then registers
                // it. The status codes returned by the registration calls are ignored, so a failed
                // registration goes unnoticed here.
                pfOnThreadBegin = new CallBackOnThreadBegin(this.DoOnThreadBegin);
                AdpSetOnThreadBegin(hAdp, pfOnThreadBegin, 0);
                pfOnThreadEnd = new CallBackOnThreadEnd(this.DoOnThreadEnd);
                AdpSetOnThreadEnd(hAdp, pfOnThreadEnd, 0);

                pfOnPacketReceive = new CallBackOnPacketReceive(this.DoOnPacketReceive);
                AdpSetOnPacketRecv(hAdp, pfOnPacketReceive, 0);
                pfOnAsyncSend = new CallBackOnAsyncSend(this.DoOnAsyncSend);
                AdpSetOnAsyncSend(hAdp, pfOnAsyncSend, 0);
                pfOnStateChange = new CallBackOnStateChange(this.DoOnStateChange);
                AdpSetOnStateChange(hAdp, pfOnStateChange, 0);
                pfOnStatistics = new CallBackOnStatistics(this.DoOnStatistics);
                AdpSetOnStatistics(hAdp, pfOnStatistics, 0);
            }
        }
        /// <summary>
        /// AdpDestroy is reached only through this finalizer, which the runtime runs on its
        /// finalizer thread at an unspecified time after the object becomes unreachable. The class
        /// has no Dispose, so the native object lives until then.
        /// </summary>
        ~HNAdapter()
        {
            if (hAdp != IntPtr.Zero)
            {
                // The status returned by AdpDestroy is ignored, since a finalizer has nobody to
                // report it to.
                AdpDestroy(hAdp);
            }
        }

        /// <summary>
        /// Only tells whether AdpCreate produced a handle; whether the adapter is currently open is
        /// a separate question answered by IsOpened.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (hAdp != IntPtr.Zero);
            }
        }
        /// <summary>
        /// Open processing on the adapter.
        /// </summary>
        public Int32 OpenAdapter()
        {
            // Returns the native status code unchanged; nothing on the managed side tracks the
            // open state.
            return AdpOpenAdapter(hAdp);
        }
        /// <summary>
        /// Close processing on network adapter.
        /// </summary>
        public Int32 CloseAdapter()
        {
            return AdpCloseAdapter(hAdp);
        }
        /// <summary>
        /// Returns elapsed time from the network adapter open to current (sec.).
        /// </summary>
        public Int32 Get_OpenTime(ref Int32 HiValue)
        {
            // The native function returns one Int32 and writes a second Int32 into HiValue. Every
            // Get_… counter below follows the same two-part pattern, so callers must read both
            // parts.
            return AdpGetOpenTime(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns the adapter is already opened (is within a OpenAdapter and CloseAdapter).
        /// </summary>
        public System.Boolean IsOpened()
        {
            return AdpIsOpened(hAdp);
        }
        /// <summary>
        /// The packet received queue.
        /// </summary>
        public IntPtr ReceiveQueue
        {
            get
            {
                // Returns the raw queue handle; nothing in this class frees it or keeps its own
                // copy.
                return AdpGetReceiveQueue(hAdp);
            }
            set
            {
                // The status returned by AdpSetReceiveQueue is discarded, so a rejected queue is
                // not reported to the caller.
                AdpSetReceiveQueue(hAdp, value);
            }
        }
        /// <summary>
        /// The adapter configuration handle.
        /// </summary>
        public IntPtr ConfigHandle
        {
            get
            {
                // The returned handle can be assigned to HNAdapterConfig.Handle to read this
                // adapter's name, MAC and IP data.
                return AdpGetConfig(hAdp);
            }
            set
            {
                // AdpSetConfig returns an IntPtr that this setter throws away.
                AdpSetConfig(hAdp, value);
            }
        }
        /// <summary>
        /// Specify the type of the packet that you wish to receive or the packet that you do not wish to receive. (MF_xxx constants).
        /// </summary>
        public Int32 MacFilter
        {
            get
            {
                return AdpGetMacFilter(hAdp);
            }
            set
            {
                // The setter drops the native status, so reading MacFilter back is the only way to
                // see what the library accepted.
                AdpSetMacFilter(hAdp, value);
            }
        }
        /// <summary>
        /// Specify a complicated filter BPF. The old object is not cleared automatically.
        /// </summary>
        public IntPtr UserFilter
        {
            get
            {
                return AdpGetUserFilter(hAdp);
            }
            set
            {
                // AdpSetUserFilter returns an IntPtr that is discarded here, so the caller keeps
                // responsibility for whatever handle was set before.
                AdpSetUserFilter(hAdp, value);
            }
        }
        public System.Boolean UserFilterActive
        {
            get
            {
                return AdpGetUserFilterActive(hAdp);
            }
            set
            {
                // The Boolean result of AdpSetUserFilterActive is discarded; read the property
                // back to see the state the library holds.
                AdpSetUserFilterActive(hAdp, value);
            }
        }
        public System.Boolean UseFastUserFilter
        {
            get
            {
                return AdpGetUseFastUserFilter(hAdp);
            }
            set
            {
                // As with UserFilterActive, the native result of the set call is not passed on.
                AdpSetUseFastUserFilter(hAdp, value);
            }
        }
        public Int32 LinkSpeed
        {
            get
            {
                // Read-only values such as this one are fetched from the library on every access,
                // with no caching.
                return AdpGetLinkSpeed(hAdp);
            }
        }
        public System.Boolean ConnectStatus
        {
            get
            {
                return AdpGetConnectStatus(hAdp);
            }
        }
        public Int32 MaxThreadCount
        {
            get
            {
                return AdpGetMaxThreadCount(hAdp);
            }
        }
        public Int32 ThreadCount
        {
            get
            {
                return AdpGetThreadCount(hAdp);
            }
            set
            {
                // Any status from AdpSetThreadCount is discarded. To see the count the library
                // actually applied, read ThreadCount back and compare it with MaxThreadCount.
                AdpSetThreadCount(hAdp, value);
            }
        }
        /// <summary>
        /// Returns the total of received packets (bytes).
        /// </summary>
        public Int32 Get_RecvCount(ref Int32 HiValue)
        {
            // Same two-part result as Get_OpenTime: the return value plus the Int32 written into
            // HiValue.
            return AdpGetRecvCount(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns the total of the packets received by the filter (bytes).
        /// </summary>
        public Int32 Get_AcceptCount(ref Int32 HiValue)
        {
            return AdpGetAcceptCount(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns the total of the packets rejected by the filter (bytes).
        /// </summary>
        public Int32 Get_RejectCount(ref Int32 HiValue)
        {
            return AdpGetRejectCount(hAdp, ref HiValue);
        }
        public Int32 Get_ProcessCount(ref Int32 HiValue)
        {
            return AdpGetProcessCount(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns total of packets sent at one time (bytes).
        /// </summary>
        public Int32 Get_TranWithoutErr(ref Int32 HiValue)
        {
            return AdpGetTranWithoutErr(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns total of packets received at one time (bytes).
        /// </summary>
        public Int32 Get_RecvWithoutErr(ref Int32 HiValue)
        {
            return AdpGetRecvWithoutErr(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns total of attempted send packets (bytes).
        /// </summary>
        public Int32 Get_TranWithErr(ref Int32 HiValue)
        {
            return AdpGetTranWithErr(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns total of attempted receive packets (bytes).
        /// </summary>
        public Int32 Get_RecvWithErr(ref Int32 HiValue)
        {
            return AdpGetRecvWithErr(hAdp, ref HiValue);
        }
        /// <summary>
        /// Returns a total count of dropped packets(bytes).
        /// </summary>
        public Int32 Get_Missed(ref Int32 HiValue)
        {
            return AdpGetMissed(hAdp, ref HiValue);
        }
        /// <summary>
        /// Sends a packet in synchronous way.
        /// </summary>
        public Int32 SyncSend(IntPtr pPacket, Int32 PacketSize)
        {
            // pPacket must point to at least PacketSize bytes of unmanaged memory for the duration
            // of the call; the result is the native status.
            return AdpSyncSend(hAdp, pPacket, PacketSize);
        }
        /// <summary>
        /// Sends a packet in another threads.
        /// </summary>
        public Int32 AsyncSend(IntPtr pPacket, Int32 PacketSize, Int32 Count, Int32 Key)
        {
            // Count and Key go to the library unchanged; the OnAsyncSend callback later reports a
            // Key and a Count through DoOnAsyncSend.
            return AdpAsyncSend(hAdp, pPacket, PacketSize, Count, Key);
        }
        /// <summary>
        /// Returns all user statistics.
        /// </summary>
        public Int32 UpdateUserStatistics()
        {
            // Returns only the native status code; the counters themselves are read through the
            // Get_… methods.
            return AdpUpdateUserStatistics(hAdp);
        }
        /// <summary>
        /// Returns all adapter statistics.
        /// </summary>
        public Int32 UpdateAdapterStatistics()
        {
            return AdpUpdateAdapterStatistics(hAdp);
        }
        /// <summary>
        /// Returns one statistics information from list of the statistics accessed through the OnStatistics.
        /// </summary>
        public Int32 Get_AsyncStatistics(Int32 StatisticsType)
        {
            // Returns one Int32 for the given statistics type, passing the type straight to the
            // library without checking it.
            return AdpGetAsyncStatistics(hAdp, StatisticsType);
        }


        /// <summary>
        /// ThParam is passed by reference, so any value a handler assigns is written back to the
        /// native caller. Param is dropped because it is always the 0 set at registration.
        /// </summary>
        private void DoOnThreadBegin(Int32 Param, ref Int32 ThParam)
        {
            // Without a subscriber the native callback returns immediately.
            OnThreadBegin?.Invoke(this, ref ThParam);
        }
        /// <summary>
        /// Handlers run synchronously on the thread the library calls back on, and the native
        /// callback does not return until they finish; this holds for every Do… method here.
        /// </summary>
        private void DoOnThreadEnd(Int32 Param, Int32 ThParam)
        {
            OnThreadEnd?.Invoke(this, ThParam);
        }
        /// <summary>
        /// Param is dropped; the thread value and both packet pointers are passed on unchanged.
        /// </summary>
        private void DoOnPacketReceive(Int32 Param, Int32 ThParam, IntPtr hPacket, IntPtr pPacketData, Int32 IncPacketSize)
        {
            OnPacketReceive?.Invoke(this, ThParam, hPacket, pPacketData, IncPacketSize);
        }
        /// <summary>
        /// Native argument order is Key then Count, matching the event's order, so the values are
        /// forwarded without reordering.
        /// </summary>
        private void DoOnAsyncSend(Int32 Param, Int32 Key, Int32 Count)
        {
            OnAsyncSend?.Invoke(this, Key, Count);
        }
        private void DoOnStateChange(Int32 Param, Int32 State)
        {
            OnStateChange?.Invoke(this, State);
        }
        /// <summary>
        /// If no handler is attached, pValue keeps whatever the native side put there; otherwise a
        /// handler's assignment reaches the library through the shared reference.
        /// </summary>
        private void DoOnStatistics(Int32 Param, Int32 StatisticsType, ref System.Int64 pValue)
        {
            OnStatistics?.Invoke(this, StatisticsType, ref pValue);
        }
    }
}
