using System;
using dorlaTor.PSSDK;

// Lists this machine's network adapters through the library.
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
		return 0;
	}
}
