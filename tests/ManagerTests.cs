using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class ManagerTests
	{
		static string[] Names(Func<IntPtr> First, Func<IntPtr, IntPtr> Next, Func<IntPtr, string> Name)
		{
			List<string> Result = new List<string>();
			for (IntPtr h = First(); h != IntPtr.Zero; h = Next(h)) Result.Add(Name(h));
			// Sorted, so the library's order does not matter.
			return Result.OrderBy(n => n).ToArray();
		}

		[Fact]
		public void Manager_ListsThisMachinesInterfaces()
		{
			HNPSManager Mgr = new HNPSManager();
			HNAdapterConfig Cfg = new HNAdapterConfig();
			Assert.True(Mgr.IsValid);
			Assert.False(Mgr.IsInitialized);
			// Nothing is listed before this call; see Manager_BeforeInitializeListsNothing.
			Assert.Equal(PSSDKRES.HNERR_OK, Mgr.Initialize());
			Assert.True(Mgr.IsInitialized);
			Assert.False(string.IsNullOrEmpty(Mgr.Version));
			Assert.False(string.IsNullOrEmpty(Mgr.Build));
			Mgr.About();

			// One config per entry under /sys/class/net, lo included.
			Assert.Equal(Machine.Interfaces().Length, Mgr.AdaptersCfgCount);
			Assert.Equal(Machine.Interfaces(), Names(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }));

			Mgr.WanMonitorState = true;
			Assert.True(Mgr.WanMonitorState);
			Mgr.WanMonitorState = false;
			Assert.False(Mgr.WanMonitorState);
			// After Dispose the manager is no longer valid.
			Mgr.Dispose();
			Assert.False(Mgr.IsValid);
		}

		[Fact]
		public void PssdkManager_ListsThisMachinesInterfaces()
		{
			P.HNPSManager Mgr = new P.HNPSManager();
			P.HNAdapterConfig Cfg = new P.HNAdapterConfig();
			Assert.True(Mgr.IsValid);
			Assert.Equal(0, Mgr.Initialize());
			// Both APIs report the same library version.
			Assert.Equal(new HNPSManager().Version, Mgr.Version);
			Assert.False(string.IsNullOrEmpty(Mgr.Build));

			Assert.Equal(Machine.Interfaces().Length, Mgr.AdaptersCfgCount);
			Assert.Equal(Machine.Interfaces(), Names(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }));

			Mgr.WanMonitorState = true;
			Assert.True(Mgr.WanMonitorState);
		}

		[Fact]
		public void Manager_RefreshReportsInterfacesThatAppearChangeAndVanish()
		{
			HNPSManager Mgr = new HNPSManager();
			HNAdapterConfig Cfg = new HNAdapterConfig();
			List<string> Seen = new List<string>();
			Mgr.OnConfigChange += (s, h, Change) => { Cfg.Handle = h; Seen.Add(Cfg.AdapterName + " " + Change); };
			Mgr.Initialize();
			// A refresh right after Initialize finds nothing changed and raises no event.
			Assert.Equal(PSSDKRES.HNERR_OK, Mgr.RefreshAdapterList());
			Assert.Empty(Seen);

			using (new Machine.Veth()) {
				Mgr.RefreshAdapterList();
				// The events for the two ends come in no fixed order, hence the sort.
				Assert.Equal(new[] { "pstest0 acCreate", "pstest1 acCreate" }, Seen.OrderBy(x => x));
				Assert.Equal(Machine.Interfaces().Length, Mgr.AdaptersCfgCount);

				Seen.Clear();
				Machine.Sh("ip addr add 127.0.0.77/8 dev lo");
				// The address is removed right after the refresh, even if it throws, so lo is left
				// as it was.
				try {
					Mgr.RefreshAdapterList();
				} finally {
					Machine.Sh("ip addr del 127.0.0.77/8 dev lo");
				}
				Assert.Equal(new[] { "lo acIpChange" }, Seen);
			}
			Seen.Clear();
			Mgr.RefreshAdapterList();
			// lo changes again: the extra address the manager last saw is gone.
			Assert.Equal(new[] { "lo acIpChange", "pstest0 acDelete", "pstest1 acDelete" }, Seen.OrderBy(x => x));
			Assert.Equal(Machine.Interfaces(), Names(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }));
		}

		[Fact]
		public void PssdkManager_RefreshReportsInterfacesThatAppearAndVanish()
		{
			P.HNPSManager Mgr = new P.HNPSManager();
			P.HNAdapterConfig Cfg = new P.HNAdapterConfig();
			List<string> Seen = new List<string>();
			Mgr.OnConfigChange += (s, h, Change) => { Cfg.Handle = h; Seen.Add(Cfg.AdapterName + " " + Change); };
			Mgr.Initialize();
			using (new Machine.Veth())
				Assert.Equal(0, Mgr.RefreshAdapterList());
			Mgr.RefreshAdapterList();
			// This API gives the change as a raw number; there is no lo entry, since no address
			// changed here.
			Assert.Equal(new[] { "pstest0 0", "pstest0 4095", "pstest1 0", "pstest1 4095" }, Seen.OrderBy(x => x));
		}

		[Fact]
		public void Manager_BeforeInitializeListsNothing()
		{
			HNPSManager Mgr = new HNPSManager();
			Assert.Equal(0, Mgr.AdaptersCfgCount);
			Assert.Equal(IntPtr.Zero, Mgr.Get_FirstAdapter());
			// Refresh needs Initialize first.
			Assert.Equal(PSSDKRES.HNERR_CONTROL_NOT_OPENED, Mgr.RefreshAdapterList());
		}

		[Fact]
		public void Drivers_InstallAndUninstallFlipTheirState()
		{
			HNPSManager Mgr = new HNPSManager();
			// The drivers are installed on the test machine, so installing again says so.
			Assert.True(Mgr.IsProtocolInstalled);
			Assert.True(Mgr.IsLoopBackInstalled);
			Assert.Equal(PSSDKRES.HNERR_DRIVER_WAS_INSTALLATED, Mgr.InstallProtocol("test"));
			Assert.Equal(PSSDKRES.HNERR_DRIVER_WAS_INSTALLATED, Mgr.InstallLoopBack("test"));
			// Unloaded before the uninstall; a second unload or uninstall then fails.
			Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UnloadProtocolNtDriver());
			try {
				Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UninstallProtocol("test"));
				Assert.False(Mgr.IsProtocolInstalled);
				Assert.True(Mgr.IsLoopBackInstalled);
				Assert.Equal(PSSDKRES.HNERR_UNINSTALL_DRIVER, Mgr.UninstallProtocol("test"));
				Assert.Equal(PSSDKRES.HNERR_UNLOAD_DRIVER, Mgr.UnloadProtocolNtDriver());

				Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UninstallLoopBack("test"));
				Assert.False(Mgr.IsLoopBackInstalled);
				Assert.Equal(PSSDKRES.HNERR_UNINSTALL_DRIVER, Mgr.UninstallLoopBack("test"));
			} finally {
				// Reinstalled even on failure, so the other tests find both drivers.
				Assert.Equal(PSSDKRES.HNERR_OK, Mgr.InstallProtocol("test"));
				Assert.Equal(PSSDKRES.HNERR_OK, Mgr.InstallLoopBack("test"));
			}
			// A new manager sees it too: the state is the machine's, not the object's.
			Assert.True(new HNPSManager().IsProtocolInstalled);
			Assert.True(Mgr.IsLoopBackInstalled);
		}
	}
}
