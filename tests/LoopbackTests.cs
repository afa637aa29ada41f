using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using static dorlaTor.PSSDK.Tests.AdapterTests;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	/// <summary>The loopback adapter watches the TCP and UDP traffic that each test makes on 127.0.0.1, on ports of its own.</summary>
	public class LoopbackTests
	{
		static readonly int Pid = Process.GetCurrentProcess().Id, Lo = Frames.Addr("127.0.0.1");
		static readonly byte[] Ask = Encoding.ASCII.GetBytes("ask"), Answer = Encoding.ASCII.GetBytes("answer!");

		/// <summary>This process's name, as ps tells it, and its executable file.</summary>
		static readonly string Own = Machine.Sh("ps -o comm= -p " + Pid).Trim() + " " + Process.GetCurrentProcess().MainModule.FileName;

		static ushort PortOf(EndPoint End) { return (ushort)((IPEndPoint)End).Port; }

		static TcpListener Listen()
		{
			// Port 0 lets the system pick a free port, so each test filters on a port of its own.
			TcpListener L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			return L;
		}

		static UdpClient Udp() { return new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); }

		static void Send(UdpClient From, UdpClient To, string Text)
		{
			From.Send(Encoding.ASCII.GetBytes(Text), Text.Length, (IPEndPoint)To.Client.LocalEndPoint);
		}

		/// <summary>A client connects to L and sends Ask, the server reads it and answers; each is taken from Data once the
		/// adapter reports it, while the sockets are open for their owners to be found. The server closes first. The
		/// client's port and the two that Data took.</summary>
		static Tuple<ushort, string, string> Talk(TcpListener L, BlockingCollection<string> Data)
		{
			// One Read is expected to take each message whole; 16 bytes hold "answer!".
			byte[] Buf = new byte[16];
			using (TcpClient C = new TcpClient())
			{
				C.Connect(IPAddress.Loopback, PortOf(L.LocalEndpoint));
				// Nested usings dispose S before C, so the server closes first and the disconnect
				// is reported ldR2L.
				using (TcpClient S = L.AcceptTcpClient())
				{
					C.GetStream().Write(Ask, 0, Ask.Length);
					S.GetStream().Read(Buf, 0, Buf.Length);
					// The report of Ask is taken before the answer is written, so the two reports
					// cannot swap.
					string First = Next(Data);
					S.GetStream().Write(Answer, 0, Answer.Length);
					C.GetStream().Read(Buf, 0, Buf.Length);
					return Tuple.Create(PortOf(C.Client.LocalEndPoint), First, Next(Data));
				}
			}
		}

		[Fact]
		public void LbAdapter_ReportsATcpConnectionItsDataItsEndAndItsPackets()
		{
			TcpListener L = Listen();
			ushort Port = PortOf(L.LocalEndpoint);
			HNLBAdapter A = new HNLBAdapter();
			HNLBSession S = new HNLBSession();
			HNLBHosts H = new HNLBHosts();
			var Events = new BlockingCollection<string>();
			var Data = new BlockingCollection<string>();
			var Got = new BlockingCollection<byte[]>();
			var Ended = new BlockingCollection<IntPtr>();
			long Before = NowUs();
			A.CaptureUdp = false;
			A.UseTcpPortFilters = true;
			// Only the connection whose remote port is the listener's is reported: the client's
			// side, with the client port local.
			A.AddFilterTcpPort(Port, HNLBPortFilter.lpfRemote);
			// The frame and checksum checks on Got rely on both.
			A.EthEmulation = A.CalcCheckSum = true;
			// Every thread must end on close: one end event is taken per thread below.
			A.ThreadCount = A.MaxThreadCount;
			// The value set here reaches each handler as p; the 7 in every expected string comes
			// from it.
			A.OnThreadBegin += (object s, ref IntPtr p) => p = (IntPtr)7;
			A.OnThreadEnd += (s, p) => Ended.Add(p);
			A.OnConnect += (s, p, hS, hH, d) => {
				S.Handle = hS; H.Handle = hH;
				// Read back at disconnect as the 9.
				S.UserData = (IntPtr)9;
				Events.Add($"{p} {d} {S.ProcessId} {S.Direction} {S.Hosts == hH} {H.AddrType} {H.LocalIPv4 == (uint)Lo && H.RemoteIPv4 == (uint)Lo} " +
					$"{H.LocalPort} {H.RemotePort} {S.CreateTime >= Before}");
			};
			A.OnTcpPktReceive += (s, p, hS, d, Id, hP, pData, n) => Data.Add($"{p} {d} {Id} {Encoding.ASCII.GetString(Copy(pData, n))}");
			A.OnDisconnect += (s, p, hS, d) => {
				S.Handle = hS;
				// 3 and 7 are the lengths of "ask" and "answer!".
				Events.Add($"{p} {d} {S.UserData} {S.LocalDataSize} {S.RemoteDataSize} {S.CloseTime >= S.CreateTime}");
			};
			A.OnPacketReceive += (s, p, h, pData, n) => Got.Add(Copy(pData, n));
			Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());

			var Talked = Talk(L, Data);
			Assert.Equal($"7 ldL2R {Pid} ldL2R True latIPv4 True {Talked.Item1} {Port} True", Next(Events));
			Assert.Equal($"7 ldL2R {Pid} ask", Talked.Item2);
			Assert.Equal($"7 ldR2L {Pid} answer!", Talked.Item3);
			Assert.Equal("7 ldR2L 9 3 7 True", Next(Events));

			// Each packet whole, in an Ethernet frame, its checksums set; the counters count them.
			Assert.InRange(Got.Count, 7, 20);
			// Byte 12 is the high byte of EtherType 0x0800.
			Assert.All(Got, F => Assert.True(F[12] == 8 && Frames.ChecksumsVerify(F)));
			// The payload ends the frame: no padding follows it.
			Assert.Contains(Got, F => Encoding.ASCII.GetString(F, F.Length - 3, 3) == "ask");
			// The counters are read only after this call refreshes them.
			Assert.Equal(PSSDKRES.HNERR_OK, A.UpdateUserStatistics());
			// Every packet received was processed and handed to the handler; none was rejected or
			// lost.
			Assert.Equal(new ulong[] { (ulong)Got.Count, (ulong)Got.Count, 0, 0 }, new[] { A.RecvCount64, A.ProcessCount64, A.RejectCount64, A.LostCount64 });
			Assert.Equal(PSSDKRES.HNERR_OK, A.CloseAdapter());
			// After CloseAdapter each thread has ended with the value its begin set.
			for (int i = 0; i < A.ThreadCount; i++) Assert.Equal((IntPtr)7, Next(Ended));
			L.Stop();
			// Keeps A and its handlers reachable while native threads may still call them.
			GC.KeepAlive(A);
		}

		[Fact]
		public void LbAdapter_ReportsUdpDatagramsAndQueuesWhatItsUserFilterTakes()
		{
			using (UdpClient Tx = Udp(), Rx = Udp())
			{
				ushort From = PortOf(Tx.Client.LocalEndPoint), To = PortOf(Rx.Client.LocalEndPoint);
				HNLBAdapter A = new HNLBAdapter();
				HNUserFilter Filter = new HNUserFilter();
				HNQueue Queue = new HNQueue();
				HNPacket Pkt = new HNPacket();
				var Got = new BlockingCollection<string>();
				A.CaptureTcp = false;
				A.UseUdpPortFilters = true;
				// Both datagrams are reported from Tx's side, remote port To, so "ok" comes as
				// ldR2L.
				A.AddFilterUdpPort(To, HNLBPortFilter.lpfRemote);
				A.OnUdpPktReceive += (s, p, hH, d, Id, hP, pData, n) => {
					HNLBHosts H = new HNLBHosts { Handle = hH };
					Got.Add($"{Encoding.ASCII.GetString(Copy(pData, n))} {d} {Id} {H.LocalPort} {H.RemotePort}");
				};
				// Past 20 bytes of IPv4 and 8 of UDP, the filter takes the datagrams that start with 'a', 30 bytes of each.
				Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromStr("\tldb [28]\n\tjeq #0x61, keep, drop\nkeep:\tret #30\ndrop:\tret #0\n"));
				A.UserFilter = Filter;
				A.UserFilterActive = true;
				// One queue item: of the two accepted datagrams, "abc" is queued and "az" is lost,
				// as the counters show.
				Queue.ItemsCount = 1;
				Queue.AllocItems();
				A.ReceiveQueue = Queue;
				Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
				foreach (string Text in new[] { "abc", "xyz", "az" }) Send(Tx, Rx, Text);
				Send(Rx, Tx, "ok");
				foreach (string Text in new[] { "abc ldL2R", "xyz ldL2R", "az ldL2R", "ok ldR2L" })
					Assert.Equal($"{Text} {Pid} {From} {To}", Next(Got));

				// The counters settle after the handlers run; polling waits up to 5 s for all four
				// datagrams to be accounted for.
				Assert.True(SpinWait.SpinUntil(() => { A.UpdateUserStatistics(); return A.RejectCount64 + A.ProcessCount64 + A.LostCount64 == 4; }, 5000));
				// "xyz" and "ok" fail the filter; "abc" and "az" pass it.
				Assert.Equal(new ulong[] { 4, 2, 2, 1, 1 }, new[] { A.RecvCount64, A.AcceptCount64, A.RejectCount64, A.ProcessCount64, A.LostCount64 });
				Pkt.Handle = Queue.Get_FullItem(5000);
				byte[] Item = Copy(Pkt.PacketData, Pkt.IncPacketSize);
				// PacketSize is the datagram's full 31 bytes (20 + 8 + 3); the queued item holds
				// 30, as the filter's ret #30 allows.
				Assert.Equal(31u, Pkt.PacketSize);
				// 0x45 at byte 0: the queued packet starts at IPv4, with no Ethernet header.
				Assert.Equal(new byte[] { 0x45, 0x61, 0x62 }, new[] { Item[0], Item[28], Item[29] });
				Assert.Equal(30, Item.Length);
				Assert.Equal(PSSDKRES.HNERR_OK, A.CloseAdapter());
				GC.KeepAlive(A);
				// A holds the filter, so it must stay reachable as well.
				GC.KeepAlive(Filter);
			}
		}

		[Fact]
		public void LbAdapter_PortFiltersChooseWhatIsReported()
		{
			TcpListener L1 = Listen(), L2 = Listen();
			using (UdpClient Tx = Udp(), Rx = Udp(), Fence = Udp())
			{
				ushort T = PortOf(Tx.Client.LocalEndPoint), R = PortOf(Rx.Client.LocalEndPoint);
				HNLBAdapter A = new HNLBAdapter();
				var Got = new BlockingCollection<string>();
				A.UseUdpPortFilters = A.UseTcpPortFilters = true;
				A.OnUdpPktReceive += (s, p, hH, d, Id, hP, pData, n) => Got.Add(Encoding.ASCII.GetString(Copy(pData, n)));
				A.OnConnect += (s, p, hS, hH, d) => Got.Add(new HNLBHosts { Handle = hH }.RemotePort.ToString());
				A.AddFilterTcpPort(PortOf(L1.LocalEndpoint), HNLBPortFilter.lpfRemote);
				Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
				// L2 is connected first; its connect must not be reported, so the first item is
				// L1's port.
				using (new TcpClient("127.0.0.1", PortOf(L2.LocalEndpoint)))
				using (new TcpClient("127.0.0.1", PortOf(L1.LocalEndpoint)))
					Assert.Equal(PortOf(L1.LocalEndpoint).ToString(), Next(Got));

				// Tx (local) sends to Rx (remote); the fence, always let through, marks the end of each case.
				Func<bool> Reported = () => {
					// Reports come in send order: a fence first means the case was dropped.
					Send(Tx, Rx, "case");
					Send(Tx, Fence, "fence");
					if (Next(Got) == "fence") return false;
					Assert.Equal("fence", Next(Got));
					return true;
				};
				// A local filter matches only Tx's port, a remote one only Rx's; lpfAny matches
				// either.
				foreach (var Case in new[] {
					Tuple.Create(R, HNLBPortFilter.lpfLocal, false), Tuple.Create(T, HNLBPortFilter.lpfLocal, true),
					Tuple.Create(R, HNLBPortFilter.lpfRemote, true), Tuple.Create(T, HNLBPortFilter.lpfRemote, false),
					Tuple.Create(R, HNLBPortFilter.lpfAny, true), Tuple.Create(T, HNLBPortFilter.lpfAny, true) })
				{
					// Each case starts from no filter but the fence.
					A.RemoveAllUdpPortFilters();
					A.AddFilterUdpPort(PortOf(Fence.Client.LocalEndPoint), HNLBPortFilter.lpfRemote);
					A.AddFilterUdpPort(Case.Item1, Case.Item2);
					Assert.Equal(Case.Item3, Reported());
				}
				// Removes T whatever side it was added for, leaving only the fence.
				A.RemoveFilterUdpPort(T);
				Assert.False(Reported());
				A.CloseAdapter();
				GC.KeepAlive(A);
			}
			L1.Stop();
			L2.Stop();
		}

		[Fact]
		public void LbAdapter_NamesProcessesAndRefusesWhatItCannotDo()
		{
			HNLBAdapter A = new HNLBAdapter();
			HNPSManager Mgr = new HNPSManager();
			string Name = null, File = null;
			Assert.Equal(PSSDKRES.HNERR_OK, A.Get_ProcessNameByID(Pid, ref Name));
			Assert.Equal(PSSDKRES.HNERR_OK, A.Get_ProcessFileByID(Pid, ref File));
			Assert.Equal(Own, Name + " " + File);
			// No process has this id; Linux pids stay far below it.
			Assert.Equal(PSSDKRES.HNERR_WRONG_PARAMETER, A.Get_ProcessNameByID(int.MaxValue, ref Name));
			Assert.Equal(PSSDKRES.HNERR_WRONG_PARAMETER, A.Get_ProcessFileByID(int.MaxValue, ref File));

			// The finally reinstalls the driver even if the assertion fails, so later tests still
			// find it.
			Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UninstallLoopBack("test"));
			try { Assert.Equal(PSSDKRES.HNERR_DRIVER_NOT_LOADED, A.OpenAdapter()); }
			finally { Mgr.InstallLoopBack("test"); }
			Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED, A.OpenAdapter());
			Assert.Equal(PSSDKRES.HNERR_OK, A.CloseAdapter());

			// Dispose closes an opened adapter: its sockets on lo go.
			Func<int> Sockets = () => System.IO.File.ReadAllLines("/proc/net/packet").Length;
			// Counted with the adapter closed; /proc/net/packet has a line per packet socket.
			int Before = Sockets();
			Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
			Assert.True(Sockets() > Before);
			// Disposed while open, with no CloseAdapter.
			A.Dispose();
			Assert.Equal(Before, Sockets());
		}

		[Fact]
		public void PssdkLbAdapter_ReportsATcpConnectionWithItsSessionAndHosts()
		{
			TcpListener L = Listen();
			ushort Port = PortOf(L.LocalEndpoint);
			P.HNLBAdapter A = new P.HNLBAdapter();
			P.HNLBSession S = new P.HNLBSession();
			P.HNLBHosts H = new P.HNLBHosts();
			var Events = new BlockingCollection<string>();
			var Data = new BlockingCollection<string>();
			// Takes the high 32 bits of each 64-bit size.
			int Hi = 0;
			// It reports every connection on lo: the handlers keep to the test's own.
			Func<IntPtr, bool> Ours = hS => { S.Handle = hS; H.Handle = S.Hosts; return (ushort)H.RemotePort == Port; };
			// This API passes the thread value as an int.
			A.OnThreadBegin += (object s, ref int p) => p = 7;
			A.OnConnect += (s, p, hS, hH, d) => {
				// Raw numbers are cast to the enums so the text matches the other API's.
				if (Ours(hS)) Events.Add($"{p} {(HNLBDirection)d} {S.ProcessId} {(HNLBDirection)S.Direction} {S.Hosts == hH} " +
					$"{(HNLBAddrType)H.AddrType} {H.LocalIPv4 == Lo && H.RemoteIPv4 == Lo} {(ushort)H.LocalPort}");
			};
			A.OnTcpPktReceive += (s, p, hS, d, Id, hP, pData, n) => {
				if (Ours(hS)) Data.Add($"{p} {(HNLBDirection)d} {Id} {Encoding.ASCII.GetString(Copy(pData, n))}");
			};
			A.OnDisconnect += (s, p, hS, d) => {
				// The low halves come back as results: 3 and 7 bytes.
				if (Ours(hS)) Events.Add($"{p} {(HNLBDirection)d} {S.Get_LocalDataSize(ref Hi)} {S.Get_RemoteDataSize(ref Hi)}");
			};
			// 0 here is HNERR_OK.
			Assert.Equal(0, A.OpenAdapter());

			var Talked = Talk(L, Data);
			// The remote port is left out: Ours already required it to be Port.
			Assert.Equal($"7 ldL2R {Pid} ldL2R True latIPv4 True {Talked.Item1}", Next(Events));
			Assert.Equal($"7 ldL2R {Pid} ask", Talked.Item2);
			Assert.Equal($"7 ldR2L {Pid} answer!", Talked.Item3);
			Assert.Equal("7 ldR2L 3 7", Next(Events));
			Assert.Equal(0, A.CloseAdapter());
			L.Stop();
			GC.KeepAlive(A);
		}

		[Fact]
		public void PssdkLbAdapter_ReportsUdpDatagramsWithTheirHosts()
		{
			P.HNLBAdapter A = new P.HNLBAdapter();
			P.HNLBHosts H = new P.HNLBHosts();
			var Got = new BlockingCollection<string>();
			using (UdpClient Tx = Udp(), Rx = Udp())
			{
				ushort From = PortOf(Tx.Client.LocalEndPoint), To = PortOf(Rx.Client.LocalEndPoint);
				A.OnUdpPktReceive += (s, p, hH, d, Id, hP, pData, n) => {
					H.Handle = hH;
					// With no port filter, the handler keeps what has Rx's port as remote; the
					// answer, too, comes with Rx as the remote side.
					if ((ushort)H.RemotePort == To)
						Got.Add($"{Encoding.ASCII.GetString(Copy(pData, n))} {(HNLBDirection)d} {Id} {(ushort)H.LocalPort} {H.LocalIPv4 == Lo && H.RemoteIPv4 == Lo}");
				};
				Assert.Equal(0, A.OpenAdapter());
				Send(Tx, Rx, "ask");
				Send(Rx, Tx, "answer");
				Assert.Equal($"ask ldL2R {Pid} {From} True", Next(Got));
				Assert.Equal($"answer ldR2L {Pid} {From} True", Next(Got));
				Assert.Equal(0, A.CloseAdapter());
				GC.KeepAlive(A);
			}
		}

		[Fact]
		public void PssdkLbAdapter_NamesProcessesAndOpensOnce()
		{
			P.HNLBAdapter A = new P.HNLBAdapter();
			string Name = null, File = null;
			Assert.Equal(0, A.Get_ProcessNameByID(Pid, ref Name));
			Assert.Equal(0, A.Get_ProcessFileByID(Pid, ref File));
			Assert.Equal(Own, Name + " " + File);
			Assert.Equal((int)PSSDKRES.HNERR_WRONG_PARAMETER, A.Get_ProcessNameByID(int.MaxValue, ref Name));
			Assert.Equal(0, A.OpenAdapter());
			Assert.Equal((int)PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED, A.OpenAdapter());
			Assert.Equal(0, A.CloseAdapter());
		}
	}
}
