using System;
using System.IO;
using System.Linq;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class AdapterConfigTests
	{
		/// <summary>
		/// Two lowercase hex digits per byte, joined by colons as sysfs writes them: { 0x02, 0, 0,
		/// 0, 0, 1 } gives "02:00:00:00:00:01".
		/// </summary>
		static string Mac(byte[] Addr)
		{
			return string.Join(":", Addr.Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// Answers the first listed handle named Wanted, or IntPtr.Zero if there is none. Name may
		/// repoint a shared config as a side effect.
		/// </summary>
		static IntPtr Find(Func<IntPtr> First, Func<IntPtr, IntPtr> Next, Func<IntPtr, string> Name, string Wanted)
		{
			for (IntPtr h = First(); h != IntPtr.Zero; h = Next(h))
				if (Name(h) == Wanted) return h;
			return IntPtr.Zero;
		}

		[Fact]
		public void Config_ReadsEachInterfacesValues()
		{
			HNPSManager Mgr = new HNPSManager();
			HNAdapterConfig Cfg = new HNAdapterConfig();
			Mgr.Initialize();
			Mgr.RefreshAdapterList();
			int Checked = 0;
			for (IntPtr h = Mgr.Get_FirstAdapter(); h != IntPtr.Zero; h = Mgr.Get_NextAdapterCfg(h), Checked++) {
				Cfg.Handle = h;
				string Name = Cfg.AdapterName;
				// Both the sysfs type taken as loopback and type "1" are expected to read as
				// Ethernet, with a 14-byte header.
				bool Loopback = Machine.Sys(Name, "type") == "772";
				if (Loopback || Machine.Sys(Name, "type") == "1") {
					Assert.Equal(HNNetAdapterType.atEthernet, Cfg.AdapterType);
					Assert.Equal(14u, Cfg.MACHeaderSize);
				}
				Assert.False(string.IsNullOrEmpty(Cfg.AdapterDescription));
				// The lowest bit of the hex sysfs flags must agree with AccessibleState.
				Assert.Equal((Convert.ToInt32(Machine.Sys(Name, "flags"), 16) & 1) != 0, Cfg.AccessibleState);
				Assert.Equal(uint.Parse(Machine.Sys(Name, "mtu")), Cfg.MaxPacketSize);

				byte[] Addr = new byte[Cfg.MACAddrSize];
				Assert.Equal(PSSDKRES.HNERR_OK, Cfg.Get_MACAddress(Addr, (uint)Addr.Length));
				Assert.Equal(Machine.Sys(Name, "address"), Mac(Addr));

				Assert.Equal(Machine.Ipv4(Name), Enumerable.Range(0, Cfg.IpCount).Select(i => Cfg.Get_Ip(i) + "/" + Cfg.Get_SubnetMask(i)));
				Assert.Equal(Machine.Gateways(Name), Enumerable.Range(0, Cfg.IpGatewayCount).Select(Cfg.Get_IpGateway));
				Assert.Equal(Loopback ? new string[0] : Machine.DnsServers(), Enumerable.Range(0, Cfg.IpDnsCount).Select(Cfg.Get_IpDns));
				Assert.False(Cfg.DhcpState);
				Assert.Equal(0, Cfg.IpDhcpCount);
				Assert.False(Cfg.ZeroBroadcastState);
				Assert.Equal(Directory.Exists("/sys/class/net/" + Name + "/wireless"), Cfg.IsWireless);
				// An index equal to IpCount is out of range and answers null.
				Assert.Null(Cfg.Get_Ip(Cfg.IpCount));
			}
			// Checked counts every listed adapter, so the list must hold exactly the machine's
			// interfaces.
			Assert.Equal(Machine.Interfaces().Length, Checked);
		}

		[Fact]
		public void PssdkConfig_ReadsEachInterfacesValues()
		{
			P.HNPSManager Mgr = new P.HNPSManager();
			P.HNAdapterConfig Cfg = new P.HNAdapterConfig();
			Mgr.Initialize();
			Mgr.RefreshAdapterList();
			foreach (string Name in Machine.Interfaces()) {
				// The lookup lambda leaves Cfg on the last handle it probed, so Cfg.Handle is set
				// again from the result. A missing name gives Zero and fails IsValid.
				Cfg.Handle = Find(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }, Name);
				Assert.True(Cfg.IsValid);
				Assert.Equal(int.Parse(Machine.Sys(Name, "mtu")), Cfg.MaxPacketSize);
				byte[] Addr = new byte[Cfg.MACAddrSize];
				Assert.Equal(0, Cfg.Get_MACAddress(Addr, Addr.Length));
				Assert.Equal(Machine.Sys(Name, "address"), Mac(Addr));
				Assert.Equal(Machine.Ipv4(Name), Enumerable.Range(0, Cfg.IpCount).Select(i => Cfg.Get_Ip(i) + "/" + Cfg.Get_SubnetMask(i)));
				Assert.Equal(Machine.Gateways(Name), Enumerable.Range(0, Cfg.IpGatewayCount).Select(Cfg.Get_IpGateway));
				Assert.Equal(Machine.Sys(Name, "type") == "772" ? new string[0] : Machine.DnsServers(), Enumerable.Range(0, Cfg.IpDnsCount).Select(Cfg.Get_IpDns));
			}
		}

		[Fact]
		public void Config_UpdateRereadsWhatItsBitsName()
		{
			HNPSManager Mgr = new HNPSManager();
			HNAdapterConfig Cfg = new HNAdapterConfig();
			Mgr.Initialize();
			using (new Machine.Veth()) {
				Mgr.RefreshAdapterList();
				Cfg.Handle = Find(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }, Machine.Veth.Name);
				Assert.Equal(0, Cfg.IpCount);
				Machine.Sh("ip link set dev pstest0 mtu 1400 alias 'test link' && ip addr add 198.51.100.1/24 dev pstest0");

				// acIpGatewayChange rereads the MTU and alias but not the addresses, so IpCount
				// stays 0 until acIpChange.
				Assert.Equal(PSSDKRES.HNERR_OK, Cfg.Update((int)HNAdapterConfigChange.acIpGatewayChange));
				Assert.Equal(1400u, Cfg.MaxPacketSize);
				Assert.Equal("test link", Cfg.AdapterDescription);
				Assert.Equal(0, Cfg.IpCount);

				Assert.Equal(PSSDKRES.HNERR_OK, Cfg.Update((int)HNAdapterConfigChange.acIpChange));
				Assert.Equal(1, Cfg.IpCount);
				Assert.Equal("198.51.100.1", Cfg.Get_Ip(0));
				Assert.Equal("255.255.255.0", Cfg.Get_SubnetMask(0));
			}
			// Once the interface is gone, Update answers CONFIG_NOT_DEFINED.
			Assert.Equal(PSSDKRES.HNERR_CONFIG_NOT_DEFINED, Cfg.Update((int)HNAdapterConfigChange.acCreate));
			Mgr.RefreshAdapterList();
		}

		[Fact]
		public void Config_MacAddressWantsABufferOfItsSize()
		{
			HNPSManager Mgr = new HNPSManager();
			Mgr.Initialize();
			HNAdapterConfig Cfg = new HNAdapterConfig { Handle = Mgr.Get_FirstAdapter() };
			// A buffer one byte shorter than MACAddrSize is refused. The int-based library answers
			// the same code as an int.
			Assert.Equal(PSSDKRES.HNERR_SIZE_ERR, Cfg.Get_MACAddress(new byte[Cfg.MACAddrSize - 1], Cfg.MACAddrSize - 1));

			P.HNAdapterConfig PCfg = new P.HNAdapterConfig { Handle = Cfg.Handle };
			Assert.Equal((int)PSSDKRES.HNERR_SIZE_ERR, PCfg.Get_MACAddress(new byte[2], 2));
		}
	}
}
