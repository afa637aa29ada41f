/*
 * Wraps a native adapter configuration handle in a Component and exposes its settings by passing
 * that handle to the Module1 AdpCfg* functions. The handle is assigned from outside through
 * Handle, and IsValid only reports whether it is nonzero. None of the getters check the handle
 * first. Wide-string results are copied into managed strings with Marshal.PtrToStringUni. The
 * count properties pair with the indexed Get_* methods. Dispose releases the internal container
 * before the base component.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
    public class HNAdapterConfig : Component
    {
        /// <summary>
        /// The only native state: zero means no configuration is attached, and every getter passes
        /// the value through unchanged.
        /// </summary>
        private IntPtr hCfg;

        /// <summary>
        /// Created by InitializeComponent and released by DisposeComponents; it stays null if
        /// initialisation throws before assignment.
        /// </summary>
        private Container components;

        /// <summary>
        /// If adding to the container or initialising throws, success stays false. The finally
        /// block then disposes the half-built component before the exception propagates.
        /// </summary>
        public HNAdapterConfig(IContainer container)
        {
            bool success = false;
            try
            {
                container.Add(this);
                InitializeComponent();
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Same guarded pattern as the container constructor, but the component is not registered
        /// with any container.
        /// </summary>
        public HNAdapterConfig()
        {
            bool success = false;
            try
            {
                InitializeComponent();
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Called only from Dispose(true). The null check covers a constructor that failed before
        /// the container was created.
        /// </summary>
        private void DisposeComponents()
        {
            Container container = this.components;
            if (container != null)
            {
                container.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }

        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                int result;
                // Only the handle's value is tested, so any nonzero IntPtr reports valid; the
                // int-to-byte step just turns nonzero into true.
                if (this.hCfg != (IntPtr)0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                return (byte)result != 0;
            }
        }

        [Browsable(false)]
        public IntPtr Handle
        {
            get
            {
                return this.hCfg;
            }
            set
            {
                this.hCfg = value;
            }
        }

        [Browsable(false)]
        public unsafe string AdapterName
        {
            get
            {
                // PtrToStringUni reads UTF-16 characters up to the terminating null; a zero
                // pointer yields null rather than an empty string.
                return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetAdapterNameW((void*)this.hCfg));
            }
        }

        [Browsable(false)]
        public unsafe bool AccessibleState
        {
            get
            {
                int result;
                // Any nonzero native result maps to true, so 1 and 2 both give true and only 0
                // gives false.
                if (Module1.AdpCfgGetAccessibleState((void*)this.hCfg) != 0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                return (byte)result != 0;
            }
        }

        [Browsable(false)]
        public unsafe string AdapterDescription
        {
            get
            {
                return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetAdapterDescriptionW((void*)this.hCfg));
            }
        }

        [Browsable(false)]
        public unsafe HNNetAdapterType AdapterType
        {
            get
            {
                // The cast is unchecked, so a native value with no matching enum member still
                // comes through as an unnamed HNNetAdapterType.
                return (HNNetAdapterType)Module1.AdpCfgGetAdapterType((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe uint MaxPacketSize
        {
            get
            {
                return Module1.AdpCfgGetMaxPacketSize((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe uint MACAddrSize
        {
            get
            {
                return Module1.AdpCfgGetMACAddrSize((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe bool IsWireless
        {
            get
            {
                int result;
                if (Module1.AdpCfgIsWireless((void*)this.hCfg) != 0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                return (byte)result != 0;
            }
        }

        [Browsable(false)]
        public unsafe uint MACHeaderSize
        {
            get
            {
                return Module1.AdpCfgGetMACHeaderSize((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe bool ZeroBroadcastState
        {
            get
            {
                int result;
                if (Module1.AdpCfgGetZeroBroadcastState((void*)this.hCfg) != 0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                return (byte)result != 0;
            }
        }

        [Browsable(false)]
        public unsafe bool DhcpState
        {
            get
            {
                int result;
                if (Module1.AdpCfgGetDhcpState((void*)this.hCfg) != 0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                return (byte)result != 0;
            }
        }

        [Browsable(false)]
        public unsafe int IpCount
        {
            get
            {
                // This count and the other Ip*Count properties are the only bound callers get for
                // the Index of the matching Get_* method.
                return (int)Module1.AdpCfgGetIpCount((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe int IpDhcpCount
        {
            get
            {
                return (int)Module1.AdpCfgGetIpDhcpCount((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe int IpGatewayCount
        {
            get
            {
                return (int)Module1.AdpCfgGetIpGatewayCount((void*)this.hCfg);
            }
        }

        [Browsable(false)]
        public unsafe int IpDnsCount
        {
            get
            {
                return (int)Module1.AdpCfgGetIpDnsCount((void*)this.hCfg);
            }
        }

        public unsafe string Get_Ip(int Index)
        {
            // Index goes straight to the native call; nothing on the managed side checks it
            // against IpCount.
            return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetIpW((void*)this.hCfg, Index));
        }

        public unsafe string Get_SubnetMask(int Index)
        {
            return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetSubnetMaskW((void*)this.hCfg, Index));
        }

        public unsafe string Get_IpDhcp(int Index)
        {
            return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetIpDhcpW((void*)this.hCfg, Index));
        }

        public unsafe string Get_IpGateway(int Index)
        {
            return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetIpGatewayW((void*)this.hCfg, Index));
        }

        public unsafe string Get_IpDns(int Index)
        {
            return Marshal.PtrToStringUni((IntPtr)(void*)Module1.AdpCfgGetIpDnsW((void*)this.hCfg, Index));
        }

        public unsafe PSSDKRES Update(HNAdapterConfigChange ChangeType)
        {
            // ChangeType is passed as its underlying number, and the native result code is cast to
            // PSSDKRES, which HNUtils.HNGetErrorBox can turn into text.
            return (PSSDKRES)Module1.AdpCfgUpdate((void*)this.hCfg, (uint)ChangeType);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The try/finally makes sure base.Dispose(true) still runs if disposing the
                // container throws.
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // On the finaliser path the managed container is not touched, only the base class
                // is told.
                base.Dispose(false);
            }
        }
    }
}
