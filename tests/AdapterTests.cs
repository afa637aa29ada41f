using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using dorlaTor.PSSDK.NDIS;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class AdapterTests
	{
		/// <summary>
		/// The two frames differ only in destination port (53 or 80) and payload, which is what the
		/// DNS filter tells apart.
		/// </summary>
		static readonly byte[] Dns = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 53, Encoding.ASCII.GetBytes("query"));
		static readonly byte[] Web = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 80, Encoding.ASCII.GetBytes("get"));

		/// <summary>
		/// The pointer stays valid only while Use runs. The pin is freed even if Use throws.
		/// </summary>
		internal static T Pinned<T>(byte[] Bytes, Func<IntPtr, T> Use)
		{
			GCHandle Pin = GCHandle.Alloc(Bytes, GCHandleType.Pinned);
			try { return Use(Pin.AddrOfPinnedObject()); } finally { Pin.Free(); }
		}

		/// <summary>
		/// Size must fit in an int for Marshal.Copy.
		/// </summary>
		internal static byte[] Copy(IntPtr Data, long Size)
		{
			byte[] Bytes = new byte[Size];
			Marshal.Copy(Data, Bytes, 0, (int)Size);
			return Bytes;
		}

		internal static T Next<T>(BlockingCollection<T> Events)
		{
			T Event;
			// Waits up to 5 seconds, then fails with "no event came".
			Assert.True(Events.TryTake(out Event, 5000), "no event came");
			return Event;
		}

		/// <summary>
		/// Microseconds since the Unix epoch, since a tick is 100 ns: one second is 10,000,000
		/// ticks, or 1,000,000 µs. OpenTime and TimeStamp are compared in this unit.
		/// </summary>
		internal static long NowUs() { return (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10; }

		/// <summary>The configuration of interface Name, as the manager lists it.</summary>
		static IntPtr Find(Func<IntPtr> First, Func<IntPtr, IntPtr> Next, Func<IntPtr, string> NameOf, string Name)
		{
			for (IntPtr h = First(); h != IntPtr.Zero; h = Next(h))
				if (NameOf(h) == Name) return h;
			return IntPtr.Zero;
		}

		static HNAdapterConfig Config(string Name = "lo")
		{
			HNPSManager Mgr = new HNPSManager();
			HNAdapterConfig Cfg = new HNAdapterConfig();
			Mgr.Initialize();
			// Leaves Cfg.Handle at IntPtr.Zero if no interface has that name.
			Cfg.Handle = Find(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }, Name);
			return Cfg;
		}

		/// <summary>An opened adapter on Cfg whose received frames go to Got.</summary>
		static HNAdapter Open(HNAdapterConfig Cfg, BlockingCollection<byte[]> Got = null)
		{
			HNAdapter A = new HNAdapter();
			A.ConfigHandle = Cfg;
			// Each frame is copied out inside the handler.
			if (Got != null) A.OnPacketReceive += (s, p, h, d, n) => Got.Add(Copy(d, n));
			Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
			return A;
		}

		[Fact]
		public void Adapter_ReceivesOnItsThreadsWhatTheWireCarries()
		{
			HNAdapterConfig Cfg = Config();
			HNAdapter Tx = Open(Cfg), Rx = new HNAdapter();
			HNUserFilter Filter = new HNUserFilter();
			var Got = new BlockingCollection<Tuple<IntPtr, ulong, long, byte[]>>();
			var Ended = new BlockingCollection<IntPtr>();
			// Setting MaxThreadCount is accepted, but one thread is used afterwards so that
			// ThParam 77 begins and ends exactly once.
			Rx.ThreadCount = Rx.MaxThreadCount;
			Assert.Equal(Rx.MaxThreadCount, Rx.ThreadCount);
			Rx.ThreadCount = 1;
			// The value set here comes back as the thread parameter of every receive and of
			// OnThreadEnd on that thread.
			Rx.OnThreadBegin += (HNAdapter s, ref IntPtr ThParam) => ThParam = (IntPtr)77;
			Rx.OnPacketReceive += (s, p, h, d, n) => { HNPacket Pkt = new HNPacket(); Pkt.Handle = h; Got.Add(Tuple.Create(p, Pkt.Id, Pkt.TimeStamp, Copy(d, n))); };
			Rx.OnThreadEnd += (s, p) => Ended.Add(p);
			Rx.ConfigHandle = Cfg;
			Rx.UseHighPrecisionTime = true;
			Rx.PacketPool = 16;
			long Before = NowUs();
			Assert.Equal(PSSDKRES.HNERR_OK, Rx.OpenAdapter());
			Assert.True(Rx.IsOpened);
			Assert.True(Rx.UseHighPrecisionTime);
			Assert.Equal(16u, Rx.PacketPool);
			Assert.True(Rx.ConnectStatus);
			Assert.InRange(Rx.OpenTime, Before, NowUs());

			Assert.Equal(PSSDKRES.HNERR_OK, Pinned(Web, p => Tx.SyncSend(p, (uint)Web.Length)));
			var First = Next(Got);
			Assert.Equal((IntPtr)77, First.Item1);
			// Ids number every frame received. The later DNS frame gets 3 because the rejected Web
			// before it took 2.
			Assert.Equal(1ul, First.Item2);
			Assert.InRange(First.Item3, Rx.OpenTime, NowUs());
			Assert.Equal(Web, First.Item4);

			// The user filter lets DNS through, and its RET caps the bytes captured.
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromStr(UserFilterTests.Defines + UserFilterTests.DnsAsm.Replace("0xffff", "20")));
			Rx.UserFilter = Filter;
			Rx.UserFilterActive = true;
			Rx.UseFastUserFilter = true;
			Assert.True(Rx.UseFastUserFilter);
			Pinned(Web, p => Tx.SyncSend(p, (uint)Web.Length));
			Pinned(Dns, p => Tx.SyncSend(p, (uint)Dns.Length));
			var Last = Next(Got);
			Assert.Equal(3ul, Last.Item2);
			Assert.Equal(Dns.Take(20), Last.Item4);

			Assert.Equal(PSSDKRES.HNERR_OK, Rx.UpdateUserStatistics());
			Assert.Equal(PSSDKRES.HNERR_OK, Rx.UpdateAdapterStatistics());
			// Three frames arrived. The first Web was accepted before the filter was set, the
			// second Web was rejected, and the DNS frame was accepted, giving 2 processed and none
			// lost or missed.
			Assert.Equal(new ulong[] { 3, 2, 1, 2, 0, 3, 0 }, new[] { Rx.RecvCount64, Rx.AcceptCount64, Rx.RejectCount64,
				Rx.ProcessCount64, Rx.LostCount64, Rx.RecvWithoutErr64, Rx.Missed64 });
			Assert.Equal(PSSDKRES.HNERR_OK, Rx.CloseAdapter());
			Assert.Equal((IntPtr)77, Next(Ended));
			Assert.False(Rx.IsOpened);
			Tx.CloseAdapter();
			GC.KeepAlive(Filter);
		}

		[Fact]
		public void Adapter_MacFilterLoopBackAndPoolDecideWhatArrives()
		{
			HNAdapterConfig Cfg = Config();
			var Got = new BlockingCollection<byte[]>();
			var Own = new BlockingCollection<byte[]>();
			HNAdapter Tx = Open(Cfg, Own), Rx = Open(Cfg, Got);
			// ToOwn is addressed to the adapter's own MAC, and ToOther has a first byte of 2. The
			// frame Dns is expected under mfBroadcast.
			byte[] Mac = new byte[Cfg.MACAddrSize], ToOwn = (byte[])Dns.Clone(), ToOther = (byte[])Dns.Clone();
			Cfg.Get_MACAddress(Mac, Cfg.MACAddrSize);
			Array.Copy(Mac, ToOwn, 6);
			ToOther[0] = 2;
			Func<byte[], PSSDKRES> Send = F => Pinned(F, p => Tx.SyncSend(p, (uint)F.Length));
			Assert.Equal(HNMacFilter.mfAll, Rx.MacFilter);
			foreach (var Case in new[] {
				Tuple.Create(HNMacFilter.mfEmpty, new byte[][] { }),
				Tuple.Create(HNMacFilter.mfBroadcast, new[] { Dns }),
				Tuple.Create(HNMacFilter.mfOwnerRecv, new[] { ToOwn }),
				Tuple.Create(HNMacFilter.mfOwnerAll, new[] { ToOwn, Dns }),
				Tuple.Create(HNMacFilter.mfAll, new[] { ToOther, ToOwn, Dns }) })
			{
				// Each case sends three frames, then restores mfAll and sends Web as a marker.
				// Anything the case lets through must arrive before the marker.
				Rx.MacFilter = Case.Item1;
				Send(ToOther); Send(ToOwn); Send(Dns);
				Rx.MacFilter = HNMacFilter.mfAll;
				Send(Web);
				foreach (byte[] Expected in Case.Item2) Assert.Equal(Expected, Next(Got));
				Assert.Equal(Web, Next(Got));
			}

			// The sender hears itself unless UseDontLoopBack.
			Assert.True(SpinWait.SpinUntil(() => Own.Count == 20, 5000));
			Tx.UseDontLoopBack = true;
			Assert.True(Tx.UseDontLoopBack);
			Send(Web);
			Assert.Equal(Web, Next(Got));
			Tx.UpdateAdapterStatistics();
			Assert.Equal(20ul, Tx.RecvWithoutErr64);

			// Frames that find the pool full are missed.
			Rx.CloseAdapter();
			// PacketPool is changed while closed and applies on reopen. With a pool of 0, the next
			// frame is missed.
			Rx.PacketPool = 0;
			Rx.OpenAdapter();
			Send(Web);
			Rx.UpdateAdapterStatistics();
			Assert.Equal(1ul, Rx.Missed64);
			Rx.CloseAdapter();
			Tx.CloseAdapter();
		}

		[Fact]
		public void Adapter_SendsAsynchronouslyAndFromItsSendQueue()
		{
			HNAdapterConfig Cfg = Config();
			var Got = new BlockingCollection<byte[]>();
			var Sent = new BlockingCollection<Tuple<IntPtr, uint>>();
			HNAdapter Tx = Open(Cfg), Rx = Open(Cfg, Got);
			HNQueue Queue = new HNQueue();
			Tx.OnAsyncSend += (s, Key, Count) => Sent.Add(Tuple.Create(Key, Count));
			// The frame goes out 3 times, and key 5 comes back in OnAsyncSend together with the
			// count.
			Assert.Equal(PSSDKRES.HNERR_OK, Pinned(Dns, p => Tx.AsyncSend(p, (uint)Dns.Length, 3, (IntPtr)5)));
			Assert.Equal(Tuple.Create((IntPtr)5, 3u), Next(Sent));
			for (int i = 0; i < 3; i++) Assert.Equal(Dns, Next(Got));

			Queue.ItemsCount = 2;
			Queue.AllocItems();
			HNPacket Item = new HNPacket();
			Item.Handle = Queue.Get_FreeItem(0);
			Marshal.Copy(Web, 0, Item.PacketData, Web.Length);
			Item.IncPacketSize = (uint)Web.Length;
			Queue.Return_FullItem(Item.Handle);
			// Assigning the queue sends its full item. The item then returns to the free list, so
			// FreeCount goes back to 2.
			Tx.SendQueue = Queue;
			Assert.Same(Queue, Tx.SendQueue);
			Assert.Equal(Web, Next(Got));
			Assert.True(SpinWait.SpinUntil(() => Queue.FreeCount == 2, 5000));

			Tx.UpdateAdapterStatistics();
			// Three async copies plus one frame from the queue.
			Assert.Equal(4ul, Tx.TranWithoutErr64);

			// A disposed adapter is destroyed, closed with it: the wire no longer reaches it.
			Rx.Dispose();
			Assert.False(Rx.IsValid);
			Pinned(Dns, p => Tx.SyncSend(p, (uint)Dns.Length));
			// Showing that nothing arrives needs a wait.
			Thread.Sleep(200);
			Assert.Empty(Got);
			Tx.CloseAdapter();
		}

		[Fact]
		public void Adapter_RefusesWhatItCannotDo()
		{
			HNAdapterConfig Cfg = Config();
			HNPSManager Mgr = new HNPSManager();
			HNAdapter A = new HNAdapter();
			Func<byte[], int, PSSDKRES> Send = (F, Count) => Pinned(F, p => A.AsyncSend(p, (uint)F.Length, Count, IntPtr.Zero));
			Assert.Equal(PSSDKRES.HNERR_CONFIG_NOT_DEFINED, A.OpenAdapter());
			// A count above MaxThreadCount leaves ThreadCount at 1.
			A.ThreadCount = A.MaxThreadCount + 1;
			Assert.Equal(1, A.ThreadCount);
			A.ConfigHandle = Cfg;
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_NOT_OPENED, Send(Dns, 1));
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_NOT_OPENED, A.UpdateUserStatistics());
			Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UninstallProtocol("test"));
			// The protocol is reinstalled even if the assert fails, because the opens below need
			// it.
			try { Assert.Equal(PSSDKRES.HNERR_DRIVER_NOT_LOADED, A.OpenAdapter()); }
			finally { Mgr.InstallProtocol("test"); }

			Assert.Equal(PSSDKRES.HNERR_OK, A.OpenAdapter());
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED, A.OpenAdapter());
			Assert.Equal(PSSDKRES.HNERR_COUNT_ERR, Send(Dns, 0));
			// One byte over the largest frame, which is MaxPacketSize plus the MAC header.
			Assert.Equal(PSSDKRES.HNERR_SIZE_ERR, Send(new byte[Cfg.MaxPacketSize + Cfg.MACHeaderSize + 1], 1));
			A.UpdateAdapterStatistics();
			// Of the two refused sends, only one counts as a transmit error.
			Assert.Equal(1ul, A.TranWithErr64);
			Assert.Equal(0ul, A.TranWithoutErr64);
			Assert.Equal(PSSDKRES.HNERR_OK, A.CloseAdapter());
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_NOT_OPENED, A.CloseAdapter());
		}

		[Fact]
		public void Adapter_AnswersRequestsStatisticsAndStateChanges()
		{
			using (new Machine.Veth())
			{
				Machine.Sh("ip link set " + Machine.Veth.Name + " up");
				HNAdapterConfig Cfg = Config(Machine.Veth.Name);
				HNPSManager Mgr = new HNPSManager();
				HNAdapter A = Open(Cfg);
				var Answers = new BlockingCollection<Tuple<IntPtr, uint, uint, NDIS_STATUS>>();
				var Stats = new BlockingCollection<Tuple<HNStatisticsType, long>>();
				var States = new BlockingCollection<HNNetAdapterStateChange>();
				A.OnAsyncRequest += (s, Key, Type, Oid, Buf, Size, Used, Needed, Status) => Answers.Add(Tuple.Create(Key, Oid, Used, Status));
				A.OnStatistics += (HNAdapter s, HNStatisticsType Type, ref long Value) => Stats.Add(Tuple.Create(Type, Value));
				A.OnStateChange += (s, State) => States.Add(State);
				// sysfs gives Mb/s and LinkSpeed is in units of 100 bit/s, so 10000 Mb/s reads as
				// 100,000,000.
				Assert.Equal(uint.Parse(Machine.Sys(Machine.Veth.Name, "speed")) * 10000, A.LinkSpeed);
				// Only this end is up and the peer is still down, so there is no carrier.
				Assert.False(A.ConnectStatus);

				IntPtr Buf = Marshal.AllocHGlobal(8);
				uint Used = 0, Needed = 0, Status = 0;
				try {
					Assert.Equal(PSSDKRES.HNERR_OK, A.SyncRequest((uint)NDIS.OID.Required.OID_GEN_MAXIMUM_FRAME_SIZE, 0, Buf, 8, ref Used, ref Needed, ref Status));
					Assert.Equal(new uint[] { Cfg.MaxPacketSize, 4, 0 }, new[] { (uint)Marshal.ReadInt32(Buf), Used, Status });
					// A 4-byte buffer cannot hold the 6-byte address: nothing is used, Needed is
					// 6, and the status is BUFFER_TOO_SHORT.
					Assert.Equal(PSSDKRES.HNERR_ADAPTER_REQ_ERR, A.SyncRequest((uint)NDIS.OID.Ethernet.OID_802_3_CURRENT_ADDRESS, 0, Buf, 4, ref Used, ref Needed, ref Status));
					Assert.Equal(new uint[] { 0, 6, (uint)NDIS_STATUS.NDIS_STATUS_BUFFER_TOO_SHORT }, new[] { Used, Needed, Status });
					Assert.Equal(PSSDKRES.HNERR_OK, A.SyncRequest((uint)NDIS.OID.Ethernet.OID_802_3_CURRENT_ADDRESS, 0, Buf, 8, ref Used, ref Needed, ref Status));
					Assert.Equal(Machine.Sys(Machine.Veth.Name, "address"), string.Join(":", Copy(Buf, 6).Select(b => b.ToString("x2"))));
					// An OID the adapter does not support fails with NOT_SUPPORTED.
					Assert.Equal(PSSDKRES.HNERR_ADAPTER_REQ_ERR, A.SyncRequest(0x00010101, 0, Buf, 8, ref Used, ref Needed, ref Status));
					Assert.Equal((uint)NDIS_STATUS.NDIS_STATUS_NOT_SUPPORTED, Status);

					// The answer arrives through OnAsyncRequest with key 9 and fills Buf.
					Assert.Equal(PSSDKRES.HNERR_OK, A.AsyncRequest((uint)NDIS.OID.Required.OID_GEN_CURRENT_PACKET_FILTER, 0, Buf, 8, (IntPtr)9));
					Assert.Equal(Tuple.Create((IntPtr)9, (uint)NDIS.OID.Required.OID_GEN_CURRENT_PACKET_FILTER, 4u, NDIS_STATUS.NDIS_STATUS_SUCCESS), Next(Answers));
					Assert.Equal(0x20, Marshal.ReadInt32(Buf));
				} finally {
					Marshal.FreeHGlobal(Buf);
				}

				Pinned(Web, p => A.SyncSend(p, (uint)Web.Length));
				// The value arrives through OnStatistics and counts the one send just made.
				Assert.Equal(PSSDKRES.HNERR_OK, A.GetAsyncStatistics(HNStatisticsType.stNdisTranWithoutErr));
				Assert.Equal(Tuple.Create(HNStatisticsType.stNdisTranWithoutErr, 1L), Next(Stats));

				Assert.Equal(PSSDKRES.HNERR_OK, Mgr.UninstallProtocol("test"));
				try { Assert.Equal(HNNetAdapterStateChange.scInterfaceUnbind, Next(States)); }
				finally { Mgr.InstallProtocol("test"); }
				Assert.Equal(HNNetAdapterStateChange.scInterfaceBind, Next(States));

				// The cable: the peer's carrier going up and down reaches both faces, a closed adapter hears nothing.
				P.HNAdapter B = new P.HNAdapter();
				var Ints = new BlockingCollection<int>();
				B.OnStateChange += (s, State) => Ints.Add(State);
				B.ConfigHandle = Cfg.Handle;
				Assert.Equal(0, B.OpenAdapter());
				Machine.Sh("ip link set " + Machine.Veth.Peer + " up");
				Assert.Equal(HNNetAdapterStateChange.scConnect, Next(States));
				Assert.Equal((int)HNNetAdapterStateChange.scConnect, Next(Ints));
				B.CloseAdapter();
				Machine.Sh("ip link set " + Machine.Veth.Peer + " down");
				Assert.Equal(HNNetAdapterStateChange.scDisconnect, Next(States));
				A.CloseAdapter();
				Machine.Sh("ip link set " + Machine.Veth.Peer + " up");
				// Showing that no event arrives needs a wait.
				Thread.Sleep(300);
				Assert.Equal(0, States.Count + Ints.Count);
			}
		}

		[Fact]
		public void Queue_HandsOutItemsInOrderAndWaitsForThem()
		{
			HNQueue Queue = new HNQueue();
			HNPacket Pkt = new HNPacket();
			var Deleted = new BlockingCollection<object>();
			Queue.OnDeleteItems += s => Deleted.Add(s);
			Queue.ItemsCount = 3;
			Queue.MaxPacketSize = 100;
			Assert.Equal(PSSDKRES.HNERR_OK, Queue.AllocItems());
			// 3 items of 100 bytes. Raising MaxPacketSize afterwards does not resize what is
			// already allocated.
			Assert.Equal(300ul, Queue.AllocatedSize);
			Queue.MaxPacketSize = 200;
			Assert.Equal(300ul, Queue.AllocatedSize);
			IntPtr[] Items = { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, (IntPtr)1 };
			// Asking for 4 of 3 items fails, but the first three slots are filled and the fourth
			// is overwritten with Zero, which is why it starts at 1.
			Assert.Equal(PSSDKRES.HNERR_COUNT_ERR, Queue.GetFreeItems(0, Items, 4));
			Assert.Equal(IntPtr.Zero, Items[3]);
			// With no free item, the wait ends with Zero.
			Assert.Equal(IntPtr.Zero, Queue.Get_FreeItem(20));
			Assert.Equal(0u, Queue.FreeCount);

			Queue.OrderingById = true;
			Assert.True(Queue.OrderingById);
			// Pkt is repointed at each item, and ids go in reversed as 3, 2, 1. OrderingById hands
			// them out as 1, 2, 3.
			for (int i = 0; i < 3; i++) { Pkt.Handle = Items[i]; Pkt.Id = (ulong)(3 - i); }
			Queue.ReturnFullItems(Items, 3);
			Assert.Equal(3u, Queue.FullCount);
			for (ulong Id = 1; Id <= 3; Id++) { Pkt.Handle = Queue.Get_FullItem(0); Assert.Equal(Id, Pkt.Id); Queue.Return_FreeItem(Pkt.Handle); }

			// A wait without limit ends when it is unblocked.
			IntPtr Waited = (IntPtr)1;
			Thread Waiter = new Thread(() => Waited = Queue.Get_FullItem(-1));
			Waiter.Start();
			Thread.Sleep(100);
			Assert.True(Queue.UnblockWaitFull());
			Assert.True(Waiter.Join(5000));
			Assert.Equal(IntPtr.Zero, Waited);

			Assert.Equal(PSSDKRES.HNERR_OK, Queue.FreeItems());
			// OnDeleteItems passes the queue itself as sender.
			Assert.Same(Queue, Next(Deleted));
			Assert.Equal(0u, Queue.FreeCount);
			Queue.Dispose();
			Assert.False(Queue.IsValid);
		}

		[Fact]
		public void Queue_ThreadDeliversFullItemsOneOrManyAtOnce()
		{
			HNQueue Queue = new HNQueue();
			var One = new BlockingCollection<Tuple<IntPtr, uint>>();
			var Many = new BlockingCollection<Tuple<uint, int>>();
			var Ended = new BlockingCollection<IntPtr>();
			Queue.OnThreadBegin += (object s, ref IntPtr ThParam) => ThParam = (IntPtr)3;
			Queue.OnThreadEnd += (s, p) => Ended.Add(p);
			Queue.OnPacketReceive += (s, p, h, d, n) => One.Add(Tuple.Create(p, n));
			Queue.OnPacketsReceive += (s, p, h, n) => Many.Add(Tuple.Create(n, h.Length));
			Queue.ItemsCount = 4;
			Queue.AllocItems();
			Assert.Equal(PSSDKRES.HNERR_OK, Queue.Start());
			Assert.True(Queue.IsStarted());
			HNPacket Pkt = new HNPacket();
			Pkt.Handle = Queue.Get_FreeItem(0);
			// Only the size is set, and it reaches OnPacketReceive as 42. The item then goes back
			// to the free list.
			Pkt.IncPacketSize = 42;
			Queue.Return_FullItem(Pkt.Handle);
			Assert.Equal(Tuple.Create((IntPtr)3, 42u), Next(One));
			Assert.True(SpinWait.SpinUntil(() => Queue.FreeCount == 4, 5000));

			Queue.Stop();
			Assert.Equal((IntPtr)3, Next(Ended));
			// The mode is switched while stopped. The three items queued before Start come in one
			// OnPacketsReceive call.
			Queue.ReceiveManyAtOnce = true;
			IntPtr[] Items = new IntPtr[3];
			Assert.Equal(PSSDKRES.HNERR_OK, Queue.GetFreeItems(0, Items, 3));
			Queue.ReturnFullItems(Items, 3);
			Queue.Start();
			Assert.Equal(Tuple.Create(3u, 3), Next(Many));
			Queue.Stop();
			Assert.False(Queue.IsStarted());
		}

		[Fact]
		public void Adapter_ReceiveQueueTakesWhatArrives()
		{
			HNAdapterConfig Cfg = Config();
			HNAdapter Tx = Open(Cfg), Rx = new HNAdapter();
			HNQueue Queue = new HNQueue();
			HNPacket Pkt = new HNPacket();
			Queue.ItemsCount = 2;
			Queue.AllocItems();
			Rx.ConfigHandle = Cfg;
			Rx.ReceiveQueue = Queue;
			Rx.OpenAdapter();
			// The queue has only two items and none is returned, so the third frame is lost.
			foreach (byte[] F in new[] { Dns, Web, Dns }) Pinned(F, p => Tx.SyncSend(p, (uint)F.Length));
			foreach (byte[] F in new[] { Dns, Web }) {
				Pkt.Handle = Queue.Get_FullItem(5000);
				Assert.Equal(F, Copy(Pkt.PacketData, Pkt.IncPacketSize));
			}
			// The counters update asynchronously, so they are polled.
			Assert.True(SpinWait.SpinUntil(() => { Rx.UpdateUserStatistics(); return Rx.LostCount64 == 1; }, 5000));
			Assert.Equal(3ul, Rx.RecvCount64);
			Assert.Equal(2ul, Rx.ProcessCount64);
			Rx.CloseAdapter();
			Tx.CloseAdapter();
		}

		[Fact]
		public void PssdkAdapter_CapturesAndSendsOnTheWire()
		{
			P.HNPSManager Mgr = new P.HNPSManager();
			P.HNAdapterConfig Cfg = new P.HNAdapterConfig();
			Mgr.Initialize();
			IntPtr Lo = Find(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }, "lo");
			P.HNAdapter Tx = new P.HNAdapter(), Rx = new P.HNAdapter();
			P.HNUserFilter Filter = new P.HNUserFilter();
			var Got = new BlockingCollection<Tuple<int, byte[]>>();
			var Sent = new BlockingCollection<Tuple<int, int>>();
			var Stats = new BlockingCollection<long>();
			Rx.OnThreadBegin += (object s, ref int ThParam) => ThParam = 12;
			Rx.OnPacketReceive += (s, p, h, d, n) => Got.Add(Tuple.Create(p, Copy(d, n)));
			Rx.OnStatistics += (object s, int Type, ref long Value) => Stats.Add(Value);
			Tx.OnAsyncSend += (s, Key, Count) => Sent.Add(Tuple.Create(Key, Count));
			Tx.ConfigHandle = Rx.ConfigHandle = Lo;
			Assert.Equal(0, Filter.CompileBPFAsmFromStr(UserFilterTests.Defines + UserFilterTests.DnsAsm));
			Rx.UserFilter = Filter.Handle;
			Rx.UserFilterActive = true;
			Assert.Equal(0, Tx.OpenAdapter());
			Assert.Equal(0, Rx.OpenAdapter());
			Assert.True(Rx.IsOpened());

			Assert.Equal(0, Pinned(Web, p => Tx.SyncSend(p, Web.Length)));
			Assert.Equal(0, Pinned(Dns, p => Tx.AsyncSend(p, Dns.Length, 2, 7)));
			Assert.Equal(Tuple.Create(7, 2), Next(Sent));
			for (int i = 0; i < 2; i++) Assert.Equal(Tuple.Create(12, Dns), Next(Got));
			// The one Web frame is the only BPF reject.
			Assert.Equal(0, Rx.Get_AsyncStatistics((int)HNStatisticsType.stBpfReject));
			Assert.Equal(1, Next(Stats));
			Rx.UpdateUserStatistics();
			// Hi starts at -1 so that 0 shows it was written. The return value is the low part of
			// the count.
			int Hi = -1;
			Assert.Equal(3, Rx.Get_RecvCount(ref Hi));
			Assert.Equal(0, Hi);
			Assert.Equal(2, Rx.Get_AcceptCount(ref Hi));

			Assert.Equal((int)PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED, Rx.OpenAdapter());
			Assert.Equal((int)PSSDKRES.HNERR_COUNT_ERR, Pinned(Dns, p => Tx.AsyncSend(p, Dns.Length, 0, 7)));
			Rx.CloseAdapter();
			Tx.CloseAdapter();
			Assert.Equal((int)PSSDKRES.HNERR_ADAPTER_NOT_OPENED, Pinned(Dns, p => Tx.SyncSend(p, Dns.Length)));
			GC.KeepAlive(Filter);
		}

		[Fact]
		public void PssdkQueue_ReceivesForAnAdapterAndHandsItemsToItsThread()
		{
			P.HNPSManager Mgr = new P.HNPSManager();
			P.HNAdapterConfig Cfg = new P.HNAdapterConfig();
			Mgr.Initialize();
			IntPtr Lo = Find(Mgr.Get_FirstAdapter, Mgr.Get_NextAdapterCfg, h => { Cfg.Handle = h; return Cfg.AdapterName; }, "lo");
			P.HNAdapter A = new P.HNAdapter();
			P.HNQueue Queue = new P.HNQueue();
			var Got = new BlockingCollection<Tuple<int, byte[]>>();
			Queue.OnThreadBegin += (object s, ref int ThParam) => ThParam = 4;
			Queue.OnPacketReceive += (s, p, h, d, n) => Got.Add(Tuple.Create(p, Copy(d, n)));
			Queue.ItemsCount = 2;
			Queue.MaxPacketSize = 1514;
			Assert.Equal(0, Queue.AllocItems());
			Assert.Equal(2 * 1514, Queue.AllocatedSize);
			A.ConfigHandle = Lo;
			A.ReceiveQueue = Queue.Handle;
			Assert.Equal(Queue.Handle, A.ReceiveQueue);
			A.OpenAdapter();
			Pinned(Dns, p => A.SyncSend(p, Dns.Length));
			IntPtr Item = Queue.Get_FullItem(5000);
			Assert.NotEqual(IntPtr.Zero, Item);
			// One of the two items is taken.
			Assert.Equal(1, Queue.FreeCount);
			// Returned full before Start, so the queue thread delivers it with ThParam 4.
			Queue.Return_FullItem(Item);
			Assert.Equal(0, Queue.Start());
			Assert.Equal(Tuple.Create(4, Dns), Next(Got));
			Queue.Stop();
			A.CloseAdapter();
			Assert.Equal(0, Queue.FreeItems());
		}
	}
}
