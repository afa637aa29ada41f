/*
 * Declares the managed side of a native packet library. It has delegate signatures and enums for
 * values that cross into pssdk.dll, event interfaces that group callbacks, and HNUserFilter, which
 * wraps one native filter handle. The HNUserFilter constructor creates the handle and registers a
 * private callback. Assembler errors reported by the native code then flow through DoOnBPFAsmError
 * to the OnBPFAsmError subscribers. Most public members forward the stored handle and their
 * arguments to one pssdk.dll export and return its Int32 result unchanged. The handle is released
 * only by the finalizer.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pssdk {
#region definition of extern delegates from Dll
/// <summary>
/// pData and DataSize describe the buffer only as a raw pointer and a length, so a handler reads it
/// through Marshal.Copy or unsafe code.
/// </summary>
public delegate void OnServerDataEventHandler(object sender, System.IntPtr hTcpSession, System.IntPtr pData, System.Int32 DataSize);
/// <summary>
/// Need is passed by ref, so a handler can write a value back to the code that raises the event.
/// </summary>
public delegate void OnSessionCloseEventHandler(object sender, System.IntPtr hTcpSession, ref System.Boolean Need);
public delegate void OnPacketReturnEventHandler(object sender, System.IntPtr hPacket, System.Int32 Reason);
public delegate void OnClientDataEventHandler(object sender, System.IntPtr hTcpSession, System.IntPtr pData, System.Int32 DataSize);
public delegate void OnSessionConnectEventHandler(object sender, System.IntPtr hTcpSession);
public delegate void OnSessionCreateEventHandler(object sender, System.IntPtr hTcpSession, ref System.Boolean Need);
public delegate void OnUdpPktReceiveEventHandler(object sender, System.Int32 ThParam, System.IntPtr hLBHosts, System.Int32 Direction, System.Int32 Pid, System.IntPtr hPacket, System.IntPtr pData, System.Int32 DataLength);
public delegate void OnSessionDeleteEventHandler(object sender, System.IntPtr hTcpSession);
public delegate void OnConfigChangeEventHandler(object sender, System.IntPtr hConfig, System.Int32 ChangeType);
public delegate void OnAsyncSendEventHandler(object sender, System.Int32 Key, System.Int32 Count);
public delegate void OnTcpPktReceiveEventHandler(object sender, System.Int32 ThParam, System.IntPtr hLBSession, System.Int32 Direction, System.Int32 Pid, System.IntPtr hPacket, System.IntPtr pData, System.Int32 DataLength);
public delegate void OnConnectEventHandler(object sender, System.Int32 ThParam, System.IntPtr hLBSession, System.IntPtr hLBHosts, System.Int32 Direction);
public delegate void OnStateChangeEventHandler(object sender, System.Int32 State);
/// <summary>
/// ThParam is passed by ref, so a handler may replace the value it receives.
/// </summary>
public delegate void OnThreadBeginEventHandler(object sender, ref System.Int32 ThParam);
public delegate void OnDisconnectEventHandler(object sender, System.Int32 ThParam, System.IntPtr hLBSession, System.Int32 Direction);
public delegate void OnThreadEndEventHandler(object sender, System.Int32 ThParam);
public delegate void OnPacketReceiveEventHandler(object sender, System.Int32 ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, System.Int32 IncPacketSize);
public delegate void OnDeleteItemsEventHandler(object sender);
/// <summary>
/// pValue is a ref Int64, so a handler can read the counter and also overwrite it.
/// </summary>
public delegate void OnStatisticsEventHandler(object sender, System.Int32 StatisticsType, ref System.Int64 pValue);
/// <summary>
/// This is the only handler type here with a return value. When a multicast delegate of this type
/// is invoked, the caller gets the result of the last subscriber only.
/// </summary>
public delegate System.Boolean OnBPFAsmErrorEventHandler(object sender, System.Int32 ErrType, System.Int32 Err, System.Int32 Line, System.Int32 Pos);

public enum HNTcpCloseReason {
    crNormal = 0,
    crTimeOut = 1,
    crDataLost = 2,
    crRecvRst = 3,
    crManual = 4
};
/// <summary>
/// Each member is a distinct single bit, so OR-ing several keeps each one testable. The enum has no
/// [Flags] attribute, so ToString on a combined value prints a plain number.
/// </summary>
public enum HNMacFilter {
    mfBroadcast = 0x01,
    mfOwnerRecv = 0x02,
    mfOwnerAll = 0x04,
    mfAll = 0x08
};
/// <summary>
/// Fields follow the classic BPF instruction layout: a 16-bit opcode, two 8-bit jump offsets and a
/// 32-bit constant. A struct gets sequential layout by default, and with these sizes k sits at
/// offset 4, for 8 bytes in total.
/// </summary>
public struct HNBPF_INSTRUCTION {
    public System.Int16 Code;
    public Byte jt;
    public Byte jf;
    public System.Int32 k;
};
public enum HNNetAdapterStateChange {
    scConnect = 0,
    scDisconnect = 1,
    scInterfaceDown = 2
};
public enum HNStatisticsType {
    stNdisTranWithoutErr = 0,
    stNdisRecvWithoutErr = 1,
    stNdisTranWithErr = 2,
    stNdisRecvWithErr = 3,
    stNdisMissed = 4,
    stBpfReceive = 5,
    stBpfAccept = 6,
    stBpfReject = 7,
    stBpfProcess = 8
};
public enum HNLBAddrType {
    latUnknown = -1,
    latIPv4 = 0,
    latIPv6 = 1
};
public enum HNLBDirection {
    ldUnknown = -1,
    ldL2R = 0,
    ldR2L = 1
};
public enum HNNetAdapterType {
    atEthernet = 0,
    atTokenRing = 1,
    atFDDI = 2,
    atWAN = 3,
    atLBTcp = 4,
    atLBUdp = 5,
    atUnknown = -1
};
public enum HNTcpReturnReason {
    rrNormal = 0,
    rrUnkType = 1,
    rrIncPacket = 2,
    rrIncIpSum = 3,
    rrIncTcpSum = 4,
    rrDataRetrans = 5,
    rrCloseSession = 6
};
/// <summary>
/// acDelete is zero and acIpChange through acDhcpState are separate bits. acCreate sets all of the
/// low twelve bits, so it contains every one of them. A test such as (t &amp; acIpChange) != 0 is
/// therefore also true when t is acCreate.
/// </summary>
public enum HNAdapterConfigChange {
    acDelete = 0,
    acIpChange = 1,
    acIpDhcpChange = 2,
    acIpGatewayChange = 4,
    acIpDnsChange = 8,
    acZeroBroadcastState = 0x10,
    acDhcpState = 0x20,
    acCreate = 0x0FFF
};
/// <summary>
/// Names share values because they label fields of a classic BPF opcode: class in mask 0x07, size
/// in 0x18, addressing mode in 0xE0, ALU or jump operation in 0xF0, and operand source in 0x08. An
/// opcode is built by OR, e.g. BPF_LD | BPF_H | BPF_ABS = 0x00 | 0x08 | 0x20 = 0x28. Because values
/// repeat, Enum.ToString can return a different member name than the one written.
/// </summary>
public enum HNBpfInst {
    BPF_LD = 0x00,
    BPF_LDX = 0x01,
    BPF_ST = 0x02,
    BPF_STX = 0x03,
    BPF_ALU = 0x04,
    BPF_JMP = 0x05,
    BPF_RET = 0x06,
    BPF_MISC = 0x07,
    BPF_W = 0x00,
    BPF_H = 0x08,
    BPF_B = 0x10,
    BPF_IMM = 0x00,
    BPF_ABS = 0x20,
    BPF_IND = 0x40,
    BPF_MEM = 0x60,
    BPF_LEN = 0x80,
    BPF_MSH = 0xa0,
    BPF_ADD = 0x00,
    BPF_SUB = 0x10,
    BPF_MUL = 0x20,
    BPF_DIV = 0x30,
    BPF_OR = 0x40,
    BPF_AND = 0x50,
    BPF_LSH = 0x60,
    BPF_RSH = 0x70,
    BPF_NEG = 0x80,
    BPF_JA = 0x00,
    BPF_JEQ = 0x10,
    BPF_JGT = 0x20,
    BPF_JGE = 0x30,
    BPF_JSET = 0x40,
    BPF_X = 0x08,
    BPF_K = 0x00,
    BPF_A = 0x10,
    BPF_TAX = 0x00,
    BPF_TXA = 0x80
};
public enum HNTcpState {
    tsCreated = 0,
    tsEstablished = 1,
    tsClosed = 2
};
/// <summary>
/// HNERR_FLT_ERR and HNERR_FLT_BAD_LEN are both 100, and HNERR_BPF_ERR and HNERR_BPF_ERROR are both
/// 200. Converting either number to text may yield either name, so compare codes by value. Codes
/// fall into three bands: 0–22, 100–110 and 200–218.
/// </summary>
public enum Errors {
    HNERR_OK = 0,
    HNERR_WRONG_OS = 1,
    HNERR_CONFIG_NOT_DEFINED = 2,
    HNERR_REG_OPEN_ERROR = 3,
    HNERR_ADDR_ERR = 4,
    HNERR_SIZE_ERR = 5,
    HNERR_COUNT_ERR = 6,
    HNERR_DRIVER_NOT_LOADED = 7,
    HNERR_CONTROL_NOT_OPENED = 8,
    HNERR_ADAPTER_NOT_OPENED = 9,
    HNERR_ADAPTER_ALREADY_OPENED = 10,
    HNERR_ADAPTER_OPEN_ERR = 11,
    HNERR_ADAPTER_REQ_ERR = 12,
    HNERR_ADAPTER_LIST_ERR = 13,
    HNERR_ADAPTER_STATE_ERR = 14,
    HNERR_ADAPTER_THREAD_ERR = 15,
    HNERR_ADAPTER_THREAD_COUNT = 16,
    HNERR_MEM_ALLOC_ERROR = 17,
    HNERR_INVALID_HANDLE = 18,
    HNERR_MEM_FREE_ERROR = 19,
    HNERR_CREATE_SYNCOBJ_ERR = 20,
    HNERR_THREAD_ERR = 21,
    HNERR_INCOMPATIBLE_VER = 22,
    HNERR_FLT_ERR = 100,
    HNERR_FLT_BAD_LEN = 100,
    HNERR_NO_RET = 101,
    HNERR_WORK_MEM = 102,
    HNERR_JMP_TO_LONG = 103,
    HNERR_WRONG_INSTRUCTION = 104,
    HNERR_WRONG_PARAMETER = 105,
    HNERR_NO_PROGRAMM = 106,
    HNERR_LOAD_FILE_ERROR = 107,
    HNERR_SAVE_FILE_ERROR = 108,
    HNERR_BUFFER_TOO_SMALL = 109,
    HNERR_BUFFER_ERROR = 110,
    HNERR_BPF_ERR = 200,
    HNERR_BPF_ERROR = 200,
    HNERR_BPF_BAD_SYMBOL = 201,
    HNERR_BPF_UNTERM_COMMENT = 202,
    HNERR_BPF_UNTERM_STRING = 203,
    HNERR_BPF_CANT_OPEN_FILE = 204,
    HNERR_BPF_DUP_LABEL = 205,
    HNERR_BPF_CONST_REDEFINE = 206,
    HNERR_BPF_DEVIDE_BY_ZERO = 207,
    HNERR_BPF_BAD_MEM = 208,
    HNERR_BPF_BAD_CMD_FMT = 209,
    HNERR_BPF_BAD_ID_LEN = 210,
    HNERR_BPF_BAD_REG = 211,
    HNERR_BPF_BAD_SIZE = 212,
    HNERR_BPF_UNK_LABEL = 213,
    HNERR_BPF_BACK_LABEL = 214,
    HNERR_BPF_LONG_LABEL = 215,
    HNERR_BPF_STR_TOO_LONG = 216,
    HNERR_BPF_UNKNOWN_ID = 217,
    HNERR_BPF_COMPILE_ERR = 218
};
public enum HNBpfErrorType {
    betBpfWarning = 0,
    betBpfError = 1
};
#endregion definition of extern delegates from Dll

#region events of classes from sdk
/// <summary>
/// Several interfaces repeat OnThreadBegin and OnThreadEnd with the same delegate types, so one
/// handler method can subscribe to thread events on any of them.
/// </summary>
public interface IEventsHNTcpManager {
    event OnSessionCreateEventHandler OnSessionCreate;
    event OnSessionConnectEventHandler OnSessionConnect;
    event OnClientDataEventHandler OnClientData;
    event OnServerDataEventHandler OnServerData;
    event OnSessionCloseEventHandler OnSessionClose;
    event OnSessionDeleteEventHandler OnSessionDelete;
    event OnPacketReturnEventHandler OnPacketReturn;
};
public interface IEventsHNPSManager {
    event OnConfigChangeEventHandler OnConfigChange;
};
public interface IEventsHNAdapter {
    event OnThreadBeginEventHandler OnThreadBegin;
    event OnThreadEndEventHandler OnThreadEnd;
    event OnPacketReceiveEventHandler OnPacketReceive;
    event OnAsyncSendEventHandler OnAsyncSend;
    event OnStateChangeEventHandler OnStateChange;
};
public interface IEventsHNLBAdapter {
    event OnThreadBeginEventHandler OnThreadBegin;
    event OnThreadEndEventHandler OnThreadEnd;
    event OnConnectEventHandler OnConnect;
    event OnDisconnectEventHandler OnDisconnect;
    event OnTcpPktReceiveEventHandler OnTcpPktReceive;
    event OnUdpPktReceiveEventHandler OnUdpPktReceive;
};
public interface IEventsHNQueue {
    event OnThreadBeginEventHandler OnThreadBegin;
    event OnThreadEndEventHandler OnThreadEnd;
    event OnPacketReceiveEventHandler OnPacketReceive;
    event OnDeleteItemsEventHandler OnDeleteItems;
};
public interface IEventsHNUserFilter {
    event OnBPFAsmErrorEventHandler OnBPFAsmError;
};
#endregion events of classes from sdk

#region Class HNUserFilter
    /// <summary>
    /// No method tests hFtr before forwarding it, so after a failed BpfCreate every call passes
    /// IntPtr.Zero to the export. Check IsValid right after construction.
    /// </summary>
    public class HNUserFilter : IEventsHNUserFilter {
    #region private members of the class HNUserFilter
        /* private fields */
        private IntPtr hFtr = IntPtr.Zero;
    #endregion

    #region extern callbacks
        /// <summary>
        /// Signature handed to native code as a function pointer. A marshaled delegate uses the
        /// default Winapi calling convention, and its bool return is marshaled as a 4-byte Win32
        /// BOOL.
        /// </summary>
        private delegate bool CallBackOnBPFAsmError(
            Int32 Param,
            Int32 ErrType,
            Int32 Err,
            Int32 Line,
            Int32 Pos);
    #endregion

    #region Import methods and callbacks from dll
        /* System.IntPtr HNFTRCALL DLLEXP BpfCreate();*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCreate",
        CharSet = CharSet.Ansi)]
        private static extern IntPtr BpfCreate();

        /* int HNFTRCALL DLLEXP BpfDestroy(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfDestroy",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfDestroy(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfGetInstructionsCount(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfGetInstructionsCount",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfGetInstructionsCount(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfClear(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfClear",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfClear(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfAddCmd(System.IntPtr hFtr, System.Int16 Code, System.Int32 k);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfAddCmd",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfAddCmd(IntPtr hFtr, System.Int16 Code, Int32 k);

        /* int HNFTRCALL DLLEXP BpfAddJmp(System.IntPtr hFtr, System.Int16 Code, System.Int32 k, System.Int16 TrueOffset, System.Int16 FalseOffset);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfAddJmp",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfAddJmp(IntPtr hFtr, System.Int16 Code, Int32 k, System.Int16 TrueOffset, System.Int16 FalseOffset);

        /* int HNFTRCALL DLLEXP BpfCheckFilter(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCheckFilter",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCheckFilter(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfGetErrInstruction(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfGetErrInstruction",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfGetErrInstruction(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfCheckPacket(System.IntPtr hFtr, System.IntPtr pPacket,System.Int32 PacketSize);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCheckPacket",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCheckPacket(IntPtr hFtr, IntPtr pPacket, Int32 PacketSize);

        /* int HNFTRCALL DLLEXP BpfLoadFromFile(System.IntPtr hFtr, String FileName);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfLoadFromFile",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfLoadFromFile(IntPtr hFtr, String FileName);

        /* int HNFTRCALL DLLEXP BpfSaveToFile(System.IntPtr hFtr, String FileName);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfSaveToFile",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfSaveToFile(IntPtr hFtr, String FileName);

        /* int HNFTRCALL DLLEXP BpfLoadFromMemory(System.IntPtr hFtr, System.Byte[] pProgramm, System.Int32 Size);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfLoadFromMemory",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfLoadFromMemory(IntPtr hFtr, Byte[] pProgramm, Int32 Size);

        /* int HNFTRCALL DLLEXP BpfSaveToMemory(System.IntPtr hFtr, System.Byte[] pProgramm, System.Int32 Size);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfSaveToMemory",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfSaveToMemory(IntPtr hFtr, Byte[] pProgramm, Int32 Size);

        /* int HNFTRCALL DLLEXP BpfGetProgrammSize(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfGetProgrammSize",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfGetProgrammSize(IntPtr hFtr);

        /* System.Boolean HNFTRCALL DLLEXP BpfGetUseFastBPF(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfGetUseFastBPF",
        CharSet = CharSet.Ansi)]
        private static extern Boolean BpfGetUseFastBPF(IntPtr hFtr);

        /* System.Boolean HNFTRCALL DLLEXP BpfSetUseFastBPF(System.IntPtr hFtr, System.Boolean bUseFastBpf);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfSetUseFastBPF",
        CharSet = CharSet.Ansi)]
        private static extern Boolean BpfSetUseFastBPF(IntPtr hFtr, Boolean bUseFastBpf);

        /* int HNFTRCALL DLLEXP BpfCompileToFastBPF(System.IntPtr hFtr);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCompileToFastBPF",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCompileToFastBPF(IntPtr hFtr);

        /* int HNFTRCALL DLLEXP BpfCompileBPFDefinesFromFile(System.IntPtr hFtr, String FileName);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCompileBPFDefinesFromFile",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCompileBPFDefinesFromFile(IntPtr hFtr, String FileName);

        /* int HNFTRCALL DLLEXP BpfCompileBPFDefinesFromStr(System.IntPtr hFtr, String Str);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCompileBPFDefinesFromStr",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCompileBPFDefinesFromStr(IntPtr hFtr, String Str);

        /* int HNFTRCALL DLLEXP BpfCompileBPFAsmFromFile(System.IntPtr hFtr, String FileName);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCompileBPFAsmFromFile",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCompileBPFAsmFromFile(IntPtr hFtr, String FileName);

        /* int HNFTRCALL DLLEXP BpfCompileBPFAsmFromStr(System.IntPtr hFtr, String Str);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfCompileBPFAsmFromStr",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfCompileBPFAsmFromStr(IntPtr hFtr, String Str);

        /* int HNFTRCALL DLLEXP BpfDecompileBPFAsmToFile(System.IntPtr hFtr, String FileName, System.Boolean StrLabels);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfDecompileBPFAsmToFile",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfDecompileBPFAsmToFile(IntPtr hFtr, String FileName, Boolean StrLabels);

        /* int HNFTRCALL DLLEXP BpfDecompileBPFAsmToStr(System.IntPtr hFtr, System.Text.StringBuilder Str, ref System.Int32 Size, System.Boolean StrLabels);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfDecompileBPFAsmToStr",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfDecompileBPFAsmToStr(IntPtr hFtr, StringBuilder Str, ref Int32 Size, Boolean StrLabels);

        /* int HNFTRCALL DLLEXP BpfSetOnBPFAsmError(System.IntPtr hFtr, CallBackOnBPFAsmError pfOnBPFAsmError, System.Int32 Param);*/
        [DllImport("pssdk.dll",
        EntryPoint = "BpfSetOnBPFAsmError",
        CharSet = CharSet.Ansi)]
        private static extern Int32 BpfSetOnBPFAsmError(IntPtr hFtr, CallBackOnBPFAsmError pfOnBPFAsmError, Int32 Param);
        #endregion

        /// <summary>
        /// Keeps the delegate given to BpfSetOnBPFAsmError alive as long as this object. The
        /// garbage collector does not track the function pointer held by native code, so a
        /// collected delegate would leave that pointer dangling.
        /// </summary>
        private CallBackOnBPFAsmError pfOnBPFAsmError = null;

        /// <summary>
        /// If BpfCreate returns IntPtr.Zero, no callback is registered and IsValid stays false. The
        /// callback is registered with Param 0, which DoOnBPFAsmError ignores. The result of
        /// BpfSetOnBPFAsmError is not checked.
        /// </summary>
        public HNUserFilter() {
            this.hFtr = BpfCreate();
            if (hFtr!=IntPtr.Zero) {
                pfOnBPFAsmError = new CallBackOnBPFAsmError(DoOnBPFAsmError);
                BpfSetOnBPFAsmError(this.hFtr, pfOnBPFAsmError, 0);
            }
        }

        /// <summary>
        /// This is the only place the native filter is released, so it lives until the garbage
        /// collector finalizes the object. A zero handle is skipped, and hFtr is not reset
        /// afterwards.
        /// </summary>
        ~HNUserFilter() {
            if (this.hFtr != IntPtr.Zero) {
                BpfDestroy(this.hFtr);
            }
        }

        /* public properties */
        public bool IsValid { get { return (this.hFtr != IntPtr.Zero); } }
        /// <summary>
        /// The raw handle stays usable only while this object is reachable, because the finalizer
        /// destroys it.
        /// </summary>
        public IntPtr Handle { get { return this.hFtr; } }
        /// <summary>
        /// Queried from the export on every read, not cached.
        /// </summary>
        public Int32 InstructionsCount { get { return BpfGetInstructionsCount(this.hFtr); } }

        /* public methods */
        public Int32 Clear() {
            return BpfClear(this.hFtr);
        }

        /// <summary>
        /// Code takes an opcode built by OR-ing HNBpfInst fields, such as 0x28, and k is its
        /// constant. The Int16 type matches the Code field of HNBPF_INSTRUCTION.
        /// </summary>
        public Int32 AddCmd(Int16 Code, Int32 k) {
            return BpfAddCmd(hFtr, Code, k);
        }
        /// <summary>
        /// TrueOffset and FalseOffset are Int16 here, while HNBPF_INSTRUCTION stores jt and jf as
        /// single bytes. The export alone decides how wider values are treated.
        /// </summary>
        public Int32 AddJmp(Int16 Code, Int32 k, Int16 TrueOffset, Int16 FalseOffset) {
            return BpfAddJmp(hFtr, Code, k, TrueOffset, FalseOffset);
        }
        public Int32 CheckFilter() {
            return BpfCheckFilter(hFtr);
        }
        public Int32 ErrInstruction {
            get { return BpfGetErrInstruction(hFtr); }
        }

        /// <summary>
        /// pPacket must point at PacketSize readable bytes for the whole call. Neither value is
        /// checked before forwarding.
        /// </summary>
        public Int32 CheckPacket(IntPtr pPacket, Int32 PacketSize) {
            return BpfCheckPacket(hFtr, pPacket, PacketSize);
        }

        /// <summary>
        /// CharSet.Ansi marshals FileName to the system ANSI code page, so characters missing from
        /// it are altered before the export sees the path. The same applies to every string
        /// parameter in this class.
        /// </summary>
        public Int32 LoadFromFile(String FileName) {
            return BpfLoadFromFile(hFtr, FileName);
        }
        public Int32 SaveToFile(String FileName) {
            return BpfSaveToFile(hFtr, FileName);
        }

        /// <summary>
        /// A byte array is pinned and passed as a pointer to its first element, so the export
        /// learns its length only from Size. Keep Size no larger than pProgramm.Length.
        /// </summary>
        public Int32 LoadFromMemory(Byte[] pProgramm, Int32 Size) {
            return BpfLoadFromMemory(hFtr, pProgramm, Size);
        }
        /// <summary>
        /// Same length rule as LoadFromMemory. A blittable byte[] is pinned rather than copied, so
        /// bytes the export writes appear in pProgramm after the call.
        /// </summary>
        public Int32 SaveToMemory(Byte[] pProgramm, Int32 Size) {
            return BpfSaveToMemory(hFtr, pProgramm, Size);
        }
        public Int32 ProgrammSize { get { return BpfGetProgrammSize(hFtr); } }

        public Boolean UseFastUserFilter {
            get { return BpfGetUseFastBPF(hFtr); }
            // The Boolean result of BpfSetUseFastBPF is discarded, so the setter cannot report
            // failure. Read the property back to confirm the change.
            set { BpfSetUseFastBPF(hFtr,value); }
        }

        public Int32 CompileToFastBPF() {
            return BpfCompileToFastBPF(hFtr);
        }

        public Int32 CompileBPFDefinesFromFile(String FileName) {
            return BpfCompileBPFDefinesFromFile(hFtr, FileName);
        }
        public Int32 CompileBPFDefinesFromStr(String Str) {
            return BpfCompileBPFDefinesFromStr(hFtr, Str);
        }
        public Int32 CompileBPFAsmFromFile(String FileName) {
            return BpfCompileBPFAsmFromFile(hFtr, FileName);
        }
        public Int32 CompileBPFAsmFromStr(String Str) {
            return BpfCompileBPFAsmFromStr(hFtr, Str);
        }

        public Int32 DecompileBPFAsmToFile(String FileName, Boolean StrLabels) {
            return BpfDecompileBPFAsmToFile(hFtr, FileName, StrLabels);
        }
        /// <summary>
        /// Uses two calls, one to learn the length and one to fill a buffer. Str is assigned only
        /// when the reported length is nonzero.
        /// </summary>
        public Int32 DecompileBPFAsmToStr(ref string Str, Boolean StrLabels) {
            // The first call passes a null StringBuilder, which marshals as a null pointer. The
            // export can therefore only report the needed length through ref Size.
            Int32 Size = 0;
            Int32 Err = BpfDecompileBPFAsmToStr(this.hFtr, null, ref Size, StrLabels);
            // A zero Size skips the second call, leaving Str as the caller passed it.
            if (Size != 0) {
                // Adds one character before allocating, so a reported 42 becomes a builder
                // capacity of 43, leaving room for a terminating null.
                Size++;
                StringBuilder sb = new StringBuilder(Size);
                // This call overwrites both Err and Size. Its code, not the first call's, becomes
                // the result.
                Err = BpfDecompileBPFAsmToStr(this.hFtr, sb, ref Size, StrLabels);
                Str = sb.ToString();
            }
            // Returns the first call's code when Size was zero, otherwise the second call's.
            return Err;
        }

        /* events dispatchers */
        private OnBPFAsmErrorEventHandler bpfAsmErrorHandlers;
        /// <summary>
        /// Subscribers are kept in bpfAsmErrorHandlers. MethodImplOptions.Synchronized makes add
        /// and remove lock on this instance, so concurrent subscriptions do not lose updates.
        /// </summary>
        public event OnBPFAsmErrorEventHandler OnBPFAsmError {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.bpfAsmErrorHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.bpfAsmErrorHandlers -= value;
            }
        }

        /* events entry points */
        private Boolean DoOnBPFAsmError(
            Int32 Param,
            Int32 ErrType,
            Int32 Err,
            Int32 Line,
            Int32 Pos) {

            // Entry point that native code reaches through pfOnBPFAsmError. Param is dropped, and
            // this object is passed as sender. With several subscribers, all run in order and only
            // the last one's Boolean is returned to native code.
            if (bpfAsmErrorHandlers != null)
                return bpfAsmErrorHandlers(this, ErrType, Err, Line, Pos);

            // With no subscribers, native code receives false.
            return false;
        }
    };
#endregion
}
