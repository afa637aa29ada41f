using System;
using System.Runtime.InteropServices;
using System.Threading;
using dorlaTor.PSSDK;

// Lists this machine's network adapters through the library, then opens the first one with a user
// filter that lets ARP frames through, sends an ARP and an IPv4 frame on it and prints what arrives.
class Program
{
	static int Main()
	{
		HNPSManager Manager = new HNPSManager();
		PSSDKRES Res = Manager.Initialize();
		if (Res != PSSDKRES.HNERR_OK) {
			Console.WriteLine("Initialize: " + Res);
			return 1;
		}
		Console.WriteLine("pssdk " + Manager.Version + ", build " + Manager.Build + ": " + Manager.AdaptersCfgCount + " adapters");

		HNAdapterConfig Cfg = new HNAdapterConfig();
		for (IntPtr h = Manager.Get_FirstAdapter(); h != IntPtr.Zero; h = Manager.Get_NextAdapterCfg(h)) {
			Cfg.Handle = h;
			Console.Write(Cfg.AdapterName + " (" + Cfg.AdapterType + "):");
			for (int i = 0; i < Cfg.IpCount; i++)
				Console.Write(" " + Cfg.Get_Ip(i) + "/" + Cfg.Get_SubnetMask(i));
			Console.WriteLine();
		}

		HNUserFilter Filter = new HNUserFilter();
		// The filter loads the EtherType at byte 12. ARP (0x806) frames keep up to 0xffff bytes,
		// and any other frame returns 0 and is dropped. A compile error leaves Res failed, so the
		// adapter is never opened and the error code is printed with the OpenAdapter message.
		Res = Filter.CompileBPFAsmFromStr("\tldh [12]\n\tjeq #0x806, keep, drop\nkeep:\tret #0xffff\ndrop:\tret #0\n");
		HNAdapter Adapter = new HNAdapter();
		ManualResetEventSlim Received = new ManualResetEventSlim();
		Adapter.OnPacketReceive += (Sender, ThParam, hPacket, pData, Size) => {
			// The EtherType is big-endian at bytes 12 and 13, so bytes 0x08, 0x06 read as 0x0806.
			Console.WriteLine("received " + Size + " bytes, EtherType 0x" + (Marshal.ReadByte(pData, 12) << 8 | Marshal.ReadByte(pData, 13)).ToString("x4"));
			Received.Set();
		};
		// The listing loop left Cfg on the last adapter, so it is pointed back at the first one.
		Cfg.Handle = Manager.Get_FirstAdapter();
		Adapter.ConfigHandle = Cfg;
		Adapter.UserFilter = Filter;
		Adapter.UserFilterActive = true;
		if (Res == PSSDKRES.HNERR_OK) Res = Adapter.OpenAdapter();
		if (Res != PSSDKRES.HNERR_OK) {
			Console.WriteLine("OpenAdapter " + Cfg.AdapterName + ": " + Res);
			return 1;
		}
		foreach (int EtherType in new[] { 0x0800, 0x0806 }) {
			byte[] Frame = new byte[60];
			// A 60-byte frame: bytes 0–5 are 0xFF (broadcast destination), bytes 6–11 hold the
			// values 6 to 11, and the rest stay zero.
			for (int i = 0; i < 12; i++) Frame[i] = (byte)(i < 6 ? 0xFF : i);
			Frame[12] = (byte)(EtherType >> 8);
			Frame[13] = (byte)EtherType;
			// The frame is pinned so its address cannot move during SyncSend, and it is freed once
			// the send returns.
			GCHandle Pin = GCHandle.Alloc(Frame, GCHandleType.Pinned);
			Console.WriteLine("sent " + Frame.Length + " bytes, EtherType 0x" + EtherType.ToString("x4") + ": " + Adapter.SyncSend(Pin.AddrOfPinnedObject(), (uint)Frame.Length));
			Pin.Free();
		}
		Received.Wait(5000);
		Adapter.UpdateUserStatistics();
		Console.WriteLine("on " + Cfg.AdapterName + ": " + Adapter.AcceptCount64 + " accepted, " + Adapter.RejectCount64 + " rejected");
		Adapter.CloseAdapter();
		// Keeps Filter reachable until after the adapter is closed.
		GC.KeepAlive(Filter);
		return 0;
	}
}
