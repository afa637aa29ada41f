/*
 * Wraps a native adapter-configuration handle and reports SDK result codes to the user. HNUtils
 * maps a PSSDKRES value to a fixed English message and shows it in a Windows Forms message box.
 * The box's caption is the enum member name for known codes and "Warning" for any other value.
 * HNAdapterConfig holds a raw unmanaged pointer that callers assign through Handle, and its other
 * getters and Update pass that pointer to Module1 functions, turning wide-character string results
 * into managed strings with Marshal.PtrToStringUni. Handle has to be set before the rest of the
 * members are used; until then hCfg stays null and IsValid reports false.
 */
#pragma warning disable 1591

namespace dorlaTor.PSSDK
{
    /// <summary>
    /// Stateless helper whose single static method turns a result code into a modal message box.
    /// </summary>
    public class HNUtils
    {
        // Methods
        public static void HNGetErrorBox(PSSDKRES Err)
        {
            string caption = string.Empty;
            string text;

            // Each case sets only the message text. The cases fall into blocks of general driver
            // and adapter errors, filter-program errors, BPF compiler errors and CAP file errors.
            // For example, HNERR_EOF gives the text "End of file reached" and the caption
            // "HNERR_EOF".
            switch (Err)
            {
                case PSSDKRES.HNERR_OK: text = "No errors"; break;
                case PSSDKRES.HNERR_WRONG_OS: text = "Non supported OS version"; break;
                case PSSDKRES.HNERR_CONFIG_NOT_DEFINED: text = "Adapter config were not defined"; break;
                case PSSDKRES.HNERR_REG_OPEN_ERROR: text = "Registry key open error"; break;
                case PSSDKRES.HNERR_ADDR_ERR: text = "Address access error"; break;
                case PSSDKRES.HNERR_SIZE_ERR: text = "Bad buffer size"; break;
                case PSSDKRES.HNERR_COUNT_ERR: text = "Bad packets count"; break;
                case PSSDKRES.HNERR_DRIVER_NOT_LOADED: text = "Driver not loaded"; break;
                case PSSDKRES.HNERR_CONTROL_NOT_OPENED: text = "Conrtrol device not opened"; break;
                case PSSDKRES.HNERR_ADAPTER_NOT_OPENED: text = "No currently opened adapter"; break;
                case PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED: text = "Adapter was opened already"; break;
                case PSSDKRES.HNERR_ADAPTER_OPEN_ERR: text = "Error opening adapter"; break;
                case PSSDKRES.HNERR_ADAPTER_REQ_ERR: text = "Internal adapter request error"; break;
                case PSSDKRES.HNERR_ADAPTER_LIST_ERR: text = "Internal adapter list error"; break;
                case PSSDKRES.HNERR_ADAPTER_STATE_ERR: text = "Internal adapter state error"; break;
                case PSSDKRES.HNERR_ADAPTER_THREAD_ERR: text = "Internal adapter thread error"; break;
                case PSSDKRES.HNERR_ADAPTER_THREAD_COUNT: text = "Amount of threads of  adapter must less or equal MaxThreadCount"; break;
                case PSSDKRES.HNERR_MEM_ALLOC_ERROR: text = "Memory allocation error"; break;
                case PSSDKRES.HNERR_INVALID_HANDLE: text = "Invalid handle"; break;
                case PSSDKRES.HNERR_MEM_FREE_ERROR: text = "Memory free error"; break;
                case PSSDKRES.HNERR_CREATE_SYNCOBJ_ERR: text = "Error of creating of the system synchronize object"; break;
                case PSSDKRES.HNERR_THREAD_ERR: text = "Internal thread error"; break;
                case PSSDKRES.HNERR_INCOMPATIBLE_VER: text = "Incompatible version"; break;
                case PSSDKRES.HNERR_INSTALL_DRIVER: text = "Can't install driver"; break;
                case PSSDKRES.HNERR_UNINSTALL_DRIVER: text = "Can't uninstall driver"; break;
                case PSSDKRES.HNERR_DRIVER_WAS_INSTALLATED: text = "Driver was installated"; break;
                case PSSDKRES.HNERR_UNLOAD_DRIVER: text = "Can't unload driver"; break;
                case PSSDKRES.HNERR_TOO_BIG_PACKETS_POOL: text = "Packets pool size set in the PacketPool property is too big for this system"; break;

                case PSSDKRES.HNERR_FLT_BAD_LEN: text = "Bad instructions count in filter programm"; break;
                case PSSDKRES.HNERR_NO_RET: text = "No return instruction at the end of filter"; break;
                case PSSDKRES.HNERR_WORK_MEM: text = "Wrong index of work memory cell"; break;
                case PSSDKRES.HNERR_JMP_TO_LONG: text = "Jump too long"; break;
                case PSSDKRES.HNERR_WRONG_INSTRUCTION: text = "Wrong instruction code"; break;
                case PSSDKRES.HNERR_WRONG_PARAMETER: text = "Wrong instruction parameter"; break;
                case PSSDKRES.HNERR_NO_PROGRAMM: text = "No progamm in filter"; break;
                case PSSDKRES.HNERR_LOAD_FILE_ERROR: text = "No file, bad file (zero len)"; break;
                case PSSDKRES.HNERR_SAVE_FILE_ERROR: text = "Can't write to file"; break;
                case PSSDKRES.HNERR_BUFFER_TOO_SMALL: text = "Memory Buffer too small"; break;
                case PSSDKRES.HNERR_BUFFER_ERROR: text = "Some error with buffer"; break;
                case PSSDKRES.HNERR_DIVIDE_BY_ZERO: text = "Divide by zero"; break;
                case PSSDKRES.HNERR_DASM_MODE_ERROR: text = "Error disassm mode"; break;

                // HNERR_BPF_ERROR and HNERR_BPF_SYNTAX_ERR below share the text "Syntax error", so
                // only the caption built from the enum name tells them apart.
                case PSSDKRES.HNERR_BPF_ERROR: text = "Syntax error"; break;
                case PSSDKRES.HNERR_BPF_BAD_SYMBOL: text = "Illegal character"; break;
                case PSSDKRES.HNERR_BPF_UNTERM_COMMENT: text = "Unclosed comment"; break;
                case PSSDKRES.HNERR_BPF_UNTERM_STRING: text = "Incomplete line"; break;
                case PSSDKRES.HNERR_BPF_CANT_OPEN_FILE: text = "File opening error"; break;
                case PSSDKRES.HNERR_BPF_DUP_LABEL: text = "Duplicated label"; break;
                case PSSDKRES.HNERR_BPF_CONST_REDEFINE: text = "Redefined constant"; break;
                case PSSDKRES.HNERR_BPF_DEVIDE_BY_ZERO: text = "Division by zero"; break;
                case PSSDKRES.HNERR_BPF_BAD_MEM: text = "Wrong number of an internal memory cell"; break;
                case PSSDKRES.HNERR_BPF_BAD_CMD_FMT: text = "Wrong instruction format"; break;
                case PSSDKRES.HNERR_BPF_BAD_ID_LEN: text = "Identifier is too long"; break;
                case PSSDKRES.HNERR_BPF_BAD_REG: text = "Wrong register name"; break;
                case PSSDKRES.HNERR_BPF_BAD_SIZE: text = "Wrong operand size"; break;
                case PSSDKRES.HNERR_BPF_UNK_LABEL: text = "Unknown label"; break;
                case PSSDKRES.HNERR_BPF_BACK_LABEL: text = "Label points back"; break;
                case PSSDKRES.HNERR_BPF_LONG_LABEL: text = "JMP is too long"; break;
                case PSSDKRES.HNERR_BPF_STR_TOO_LONG: text = "String is too long"; break;
                case PSSDKRES.HNERR_BPF_UNKNOWN_ID: text = "Unknown identyfier"; break;
                case PSSDKRES.HNERR_BPF_COMPILE_ERR: text = "Compile error"; break;
                case PSSDKRES.HNERR_BPF_BAD_FILE_SIZE: text = "Bad file size"; break;
                case PSSDKRES.HNERR_BPF_BAD_STRING: text = "Bad string"; break;
                case PSSDKRES.HNERR_BPF_SYNTAX_ERR: text = "Syntax error"; break;
                case PSSDKRES.HNERR_BPF_JITCOMPILE_ERR: text = "BPF jit compilation error"; break;

                case PSSDKRES.HNERR_OPEN_FILE: text = "File open error"; break;
                case PSSDKRES.HNERR_READ_FILE: text = "File read error"; break;
                case PSSDKRES.HNERR_WRITE_FILE: text = "File write error"; break;
                case PSSDKRES.HNERR_BAD_FILE_FORMAT: text = "CAP file format is not recognized completely"; break;
                case PSSDKRES.HNERR_FORMAT_VER: text = "CAP file format version is not supported"; break;
                case PSSDKRES.HNERR_BAD_MEDIUM_TYPE: text = "Wrong device type"; break;
                case PSSDKRES.HNERR_BAD_PACKET_LEN: text = "Packet size is greater than the buffer"; break;
                case PSSDKRES.HNERR_EOF: text = "End of file reached"; break;
                case PSSDKRES.HNERR_UNKNOWN_FILE_FORMAT: text = "Unknown CAP file format"; break;
                case PSSDKRES.HNERR_INCOMPATIBLE_MODE: text = "Incompatible mode"; break;
                case PSSDKRES.HNERR_FILE_SIZE_LIMIT: text = "File size limit is reached"; break;
                case PSSDKRES.HNERR_NO_HANDLER: text = "Event handler is not set"; break;

                // Reached by any value not listed above, including integers cast to PSSDKRES that
                // have no member. Setting the caption here keeps the check below from replacing it
                // with a bare number.
                default:
                    text = "Unknown Error !!!";
                    caption = "Warning";
                    break;
            }

            // Only true when a named case matched, because every such case leaves caption empty.
            if (caption.Length == 0)
            {
                // Enum.ToString yields the member name, so the caption shows the code's
                // identifier, such as HNERR_EOF.
                caption = Err.ToString();
            }

            // Always OK-only with the Asterisk icon, even for HNERR_OK and unknown codes. The call
            // is modal and returns only after the user closes the box.
            System.Windows.Forms.MessageBox.Show(text, caption,
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Asterisk);
        }
    }
    
    /// <summary>
    /// Component wrapper around one native configuration pointer, so it can sit in a designer
    /// container and follow the component disposal pattern.
    /// </summary>
    public class HNAdapterConfig : System.ComponentModel.Component
    {
        // Fields
        private unsafe void* hCfg;
        /// <summary>
        /// Created by InitializeComponent and disposed in ReleaseComponents; the code shown adds
        /// nothing to it.
        /// </summary>
        private System.ComponentModel.Container components;

        // Methods
        public HNAdapterConfig(System.ComponentModel.IContainer container)
        {
            // Adding to the container before InitializeComponent means that disposing the
            // container also disposes this component.
            container.Add(this);
            InitializeComponent();
        }

        public HNAdapterConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The null check covers a components field that was never created, since Dispose can run
        /// on any instance.
        /// </summary>
        private void ReleaseComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Index goes to the native call without any check; IpCount reports how many addresses
        /// exist. PtrToStringUni returns null when the native side returns a zero pointer.
        /// </summary>
        public unsafe string Get_Ip(int Index)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetIpW(hCfg, Index)));
        }

        /// <summary>
        /// Same pattern as Get_Ip, with the index counted against the same IpCount.
        /// </summary>
        public unsafe string Get_SubnetMask(int Index)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetSubnetMaskW(hCfg, Index)));
        }

        /// <summary>
        /// Indexes the DHCP address list, whose length IpDhcpCount reports.
        /// </summary>
        public unsafe string Get_IpDhcp(int Index)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetIpDhcpW(hCfg, Index)));
        }

        /// <summary>
        /// Indexes the gateway list, whose length IpGatewayCount reports.
        /// </summary>
        public unsafe string Get_IpGateway(int Index)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetIpGatewayW(hCfg, Index)));
        }

        /// <summary>
        /// Indexes the DNS server list, whose length IpDnsCount reports.
        /// </summary>
        public unsafe string Get_IpDns(int Index)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetIpDnsW(hCfg, Index)));
        }

        /// <summary>
        /// The change kind is passed to native code as a uint, and the raw result is cast back to
        /// PSSDKRES so callers can compare it or pass it to HNUtils.HNGetErrorBox.
        /// </summary>
        public unsafe PSSDKRES Update(HNAdapterConfigChange ChangeType)
        {
            return (PSSDKRES)Module1.AdpCfgUpdate(hCfg, (uint)ChangeType);
        }

        /// <summary>
        /// On explicit disposal the managed container is released first. base.Dispose(true) sits in
        /// finally so it still runs if that release throws. The finalizer path (false) leaves
        /// managed objects alone. hCfg is not touched on either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseComponents();
                }
                finally
                {
                    // Passing true keeps the base class on the explicit-disposal path that was
                    // taken here.
                    base.Dispose(true);
                }
            }
            else
            {
                // Forwards the finalizer path unchanged.
                base.Dispose(false);
            }
        }
        
        // Properties
        [System.ComponentModel.Browsable(false)]
        public unsafe bool IsValid
        {
            // Marshals the bool return as a single byte for unmanaged callers. The value is just a
            // null test of the stored pointer and does not ask the native side whether the handle
            // is live.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return hCfg != null; }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe System.IntPtr Handle
        {
            // Wraps the stored pointer in an IntPtr, so reading Handle returns the same address
            // that was stored.
            get { return new System.IntPtr(hCfg); }
            // Replaces the pointer without releasing the previous one, and every later call uses
            // the new handle.
            set { hCfg = value.ToPointer(); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe string AdapterName
        {
            // The native wide-string pointer is read up to its terminating null into a new managed
            // string on each access.
            get { return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetAdapterNameW(hCfg))); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe bool AccessibleState
        {
            // Any nonzero native result becomes true; the same conversion is used for IsWireless,
            // ZeroBroadcastState and DhcpState.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return Module1.AdpCfgGetAccessibleState(hCfg) != 0; }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe string AdapterDescription
        {
            // Converted the same way as AdapterName, each time the property is read.
            get { return System.Runtime.InteropServices.Marshal.PtrToStringUni(new System.IntPtr(Module1.AdpCfgGetAdapterDescriptionW(hCfg))); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe HNNetAdapterType AdapterType
        {
            // The native value is cast without validation, so an unknown code gives an unnamed
            // HNNetAdapterType value rather than an exception.
            get { return (HNNetAdapterType)Module1.AdpCfgGetAdapterType(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe uint MaxPacketSize
        {
            // Returned as the raw uint from the native call, with no conversion.
            get { return Module1.AdpCfgGetMaxPacketSize(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe uint MACAddrSize
        {
            // Raw native value, passed through unchanged like MaxPacketSize.
            get { return Module1.AdpCfgGetMACAddrSize(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe bool IsWireless
        {
            // One-byte bool marshaling as in IsValid; nonzero means true.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return Module1.AdpCfgIsWireless(hCfg) != 0; }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe uint MACHeaderSize
        {
            // Raw native value, returned unchanged.
            get { return Module1.AdpCfgGetMACHeaderSize(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe bool ZeroBroadcastState
        {
            // Nonzero native result maps to true.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return Module1.AdpCfgGetZeroBroadcastState(hCfg) != 0; }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe bool DhcpState
        {
            // Nonzero native result maps to true.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return Module1.AdpCfgGetDhcpState(hCfg) != 0; }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe int IpCount
        {
            // The native count is cast to int. In the default unchecked context, a value above
            // int.MaxValue would come out negative.
            get { return (int)Module1.AdpCfgGetIpCount(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe int IpDhcpCount
        {
            // Same uint-to-int cast as IpCount; this count bounds Get_IpDhcp.
            get { return (int)Module1.AdpCfgGetIpDhcpCount(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe int IpGatewayCount
        {
            // Same cast; this count bounds Get_IpGateway.
            get { return (int)Module1.AdpCfgGetIpGatewayCount(hCfg); }
        }

        [System.ComponentModel.Browsable(false)]
        public unsafe int IpDnsCount
        {
            // Same cast; this count bounds Get_IpDns.
            get { return (int)Module1.AdpCfgGetIpDnsCount(hCfg); }
        }
    }
}
