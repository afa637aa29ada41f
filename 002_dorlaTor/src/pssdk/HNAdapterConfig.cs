using System;
using System.Runtime.InteropServices;

namespace pssdk
{
    /// <summary>
    /// HNAdapter configuration.
    /// </summary>
    public class HNAdapterConfig
    {
        /// <summary>
        /// Native configuration handle; it is never created or freed here, only assigned through
        /// Handle, usually from HNAdapter.ConfigHandle.
        /// </summary>
        private IntPtr hCfg = IntPtr.Zero;
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetAdapterName(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpCfgGetAccessibleState(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetAdapterDescription(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetAdapterType(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetMaxPacketSize(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetMACAddrSize(IntPtr hCfg);
        /// <summary>
        /// The managed array is pinned and passed as a buffer; BufferSize should be at least
        /// MACAddrSize, for example 6 bytes on Ethernet.
        /// </summary>
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetMACAddress(IntPtr hCfg, Byte[] MacAddress, Int32 BufferSize);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetMACHeaderSize(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpCfgGetZeroBroadcastState(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern System.Boolean AdpCfgGetDhcpState(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetIpCount(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetIp(IntPtr hCfg, Int32 Index);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetSubnetMask(IntPtr hCfg, Int32 Index);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetIpDhcpCount(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetIpDhcp(IntPtr hCfg, Int32 Index);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetIpGatewayCount(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetIpGateway(IntPtr hCfg, Int32 Index);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgGetIpDnsCount(IntPtr hCfg);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr AdpCfgGetIpDns(IntPtr hCfg, Int32 Index);
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
        static extern Int32 AdpCfgUpdate(IntPtr hCfg, Int32 ChangeType);





        /// <summary>
        /// False until a non-zero handle is assigned through Handle; the other members call
        /// pssdk.dll without checking it.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (hCfg != IntPtr.Zero);
            }
        }
        /// <summary>
        /// Assigning replaces the handle without releasing the old one, since this class does not
        /// own it.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return hCfg;
            }
            set
            {
                hCfg = value;
            }
        }
        /// <summary>
        /// Returns the network adapter name.
        /// </summary>
        public String AdapterName
        {
            // PtrToStringAnsi copies the native ANSI string into a managed string and returns null
            // when the native call returns a zero pointer.
            get
            {
                return Marshal.PtrToStringAnsi(AdpCfgGetAdapterName(hCfg));
            }
        }
        /// <summary>
        /// Returns the device access state of the network adapter (Exclusive Control).
        /// </summary>
        public Boolean AccessibleState
        {
            get
            {
                return AdpCfgGetAccessibleState(hCfg);
            }
        }
        /// <summary>
        /// Returns a description of the Network Adapter.
        /// </summary>
        public String AdapterDescription
        {
            get
            {
                return Marshal.PtrToStringAnsi(AdpCfgGetAdapterDescription(hCfg));
            }
        }
        /// <summary>
        /// Returns types of network adapters.
        /// </summary>
        public Int32 AdapterType
        {
            get
            {
                return AdpCfgGetAdapterType(hCfg);
            }
        }
        /// <summary>
        /// Returns the maximum size of packet which network adapter can transmit. (For example the Ethernet is 1500 bytes).
        /// </summary>
        public Int32 MaxPacketSize
        {
            get
            {
                return AdpCfgGetMaxPacketSize(hCfg);
            }
        }
        /// <summary>
        /// Returns the MAC address size of the network adapter. (Ethernet is 6 bytes).
        /// </summary>
        public Int32 MACAddrSize
        {
            get
            {
                return AdpCfgGetMACAddrSize(hCfg);
            }
        }
        /// <summary>
        /// Returns the MAC address of the network adapter.
        /// </summary>
        public Int32 Get_MACAddress(Byte[] MACAddr, Int32 BuffSize)
        {
            return AdpCfgGetMACAddress(hCfg, MACAddr, BuffSize);
        }
        /// <summary>
        /// Returns the MAC header size of the network adapter.
        /// </summary>
        public Int32 MACHeaderSize
        {
            get
            {
                return AdpCfgGetMACHeaderSize(hCfg);
            }
        }
        /// <summary>
        /// Returns the Zero Broadcast state of the adapter.
        /// </summary>
        public Boolean ZeroBroadcastState
        {
            get
            {
                return AdpCfgGetZeroBroadcastState(hCfg);
            }
        }
        /// <summary>
        /// Returns the DHCP state of the adapter.
        /// </summary>
        public Boolean DhcpState
        {
            get
            {
                return AdpCfgGetDhcpState(hCfg);
            }
        }
        /// <summary>
        /// Returns the number of Ip of the adapter.
        /// </summary>
        public Int32 IpCount
        {
            get
            {
                return AdpCfgGetIpCount(hCfg);
            }
        }
        /// <summary>
        /// Returns the Ip Address of the assigned adapter.
        /// </summary>
        public String Get_Ip(Int32 Index)
        {
            return Marshal.PtrToStringAnsi(AdpCfgGetIp(hCfg, Index));
        }
        /// <summary>
        /// Returns the Ip Address of the subnet mask of the assigned adapter.
        /// </summary>
        public String Get_SubnetMask(Int32 Index)
        {
            return Marshal.PtrToStringAnsi(AdpCfgGetSubnetMask(hCfg, Index));
        }
        /// <summary>
        /// Returns the number of the DHCP server of the assigned adapter.
        /// </summary>
        public Int32 IpDhcpCount
        {
            get
            {
                return AdpCfgGetIpDhcpCount(hCfg);
            }
        }
        /// <summary>
        /// Returns the DHCP server Ip Address of the assigned adapter.
        /// </summary>
        public String Get_IpDhcp(Int32 Index)
        {
            return Marshal.PtrToStringAnsi(AdpCfgGetIpDhcp(hCfg, Index));
        }
        /// <summary>
        /// Returns the number of the Gateway computer of the assigned adapter.
        /// </summary>
        public Int32 IpGatewayCount
        {
            get
            {
                return AdpCfgGetIpGatewayCount(hCfg);
            }
        }
        /// <summary>
        /// Returns the Gateway computer Ip Address of the assigned adapter.
        /// </summary>
        public String Get_IpGateway(Int32 Index)
        {
            return Marshal.PtrToStringAnsi(AdpCfgGetIpGateway(hCfg, Index));
        }
        /// <summary>
        /// Returns the number of the DNS servers of the assigned adapter.
        /// </summary>
        public Int32 IpDnsCount
        {
            get
            {
                return AdpCfgGetIpDnsCount(hCfg);
            }
        }
        /// <summary>
        /// Returns the DNS server Ip Address of the assigned adapter.
        /// </summary>
        public String Get_IpDns(Int32 Index)
        {
            return Marshal.PtrToStringAnsi(AdpCfgGetIpDns(hCfg, Index));
        }
        /// <summary>
        /// ChangeType is passed unchanged to the native update call, and its result code is
        /// returned as is.
        /// </summary>
        public Int32 Update(Int32 ChangeType)
        {
            return AdpCfgUpdate(hCfg, ChangeType);
        }
    }
}
