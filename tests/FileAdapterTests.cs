using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static dorlaTor.PSSDK.Tests.AdapterTests;

namespace dorlaTor.PSSDK.Tests
{
	public class FileAdapterTests
	{
		static readonly byte[] Dns = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 53, Encoding.ASCII.GetBytes("query"));
		static readonly byte[] Web = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 80, Encoding.ASCII.GetBytes("get"));
		const long WebTime = 1700000000123456;

		static string Temp(string Name) { return Path.Combine(Path.GetTempPath(), "pstest-" + Name + ".pcap"); }

		/// <summary>32-bit words as a file holds them, in this machine's byte order or the other.</summary>
		static byte[] Words(bool Swap, params uint[] Values)
		{
			// BitConverter gives this machine's order, and Swap reverses each word into the other
			// order.
			return Values.SelectMany(v => Swap ? BitConverter.GetBytes(v).Reverse() : BitConverter.GetBytes(v)).ToArray();
		}

		/// <summary>
		/// The fields are magic, version, zone, sigfigs, snapshot length 65535 and link type.
		/// </summary>
		static byte[] Header(uint Version, uint LinkType) { return Words(false, 0xA1B2C3D4, Version, 0, 0, 65535, LinkType); }

		/// <summary>A capture written by an HNFileAdapter: Dns sent now, then Web as a packet of 1500 bytes stamped WebTime.</summary>
		static string Write(string Name, HNFileAdapter W = null)
		{
			string File = Temp(Name);
			HNPacket Pkt = new HNPacket();
			W = W ?? new HNFileAdapter();
			// MaxPacketSize at creation becomes the file's snapshot length of 2000.
			W.MaxPacketSize = 2000;
			Assert.Equal(PSSDKRES.HNERR_OK, W.CreateFile(File));
			Assert.Equal(PSSDKRES.HNERR_OK, Pinned(Dns, p => W.SyncSend(p, (uint)Dns.Length)));
			Pkt.Handle = Pkt.AllocatePacket(Web.Length);
			Marshal.Copy(Web, 0, Pkt.PacketData, Web.Length);
			Pkt.IncPacketSize = (uint)Web.Length;
			// The record claims an original length of 1500 while holding only Web's bytes.
			Pkt.PacketSize = 1500;
			Pkt.TimeStamp = WebTime;
			Assert.Equal(PSSDKRES.HNERR_OK, W.SyncSendEx(Pkt.Handle));
			return File;
		}

		[Fact]
		public void FileAdapter_WritesPacketsThatTcpdumpReads()
		{
			HNFileAdapter W = new HNFileAdapter();
			var Closed = new BlockingCollection<Tuple<IntPtr, uint>>();
			W.OnFileClose += (s, p, Result) => Closed.Add(Tuple.Create(p, Result));
			long Before = NowUs();
			string File = Write("write", W);
			Assert.True(W.IsOpened);
			// A 24-byte file header plus a 16-byte header for each record.
			ulong Size = (ulong)(24 + 16 + Dns.Length + 16 + Web.Length);
			Assert.Equal(Size, W.FileSize);

			// A record that would take the file past SizeLimit is not written.
			W.SizeLimit = (uint)Size + 16 + (uint)Dns.Length - 1;
			// The limit is one byte short of another DNS record, so the record is refused and the
			// size is unchanged.
			Assert.Equal(PSSDKRES.HNERR_FILE_SIZE_LIMIT, Pinned(Dns, p => W.SyncSend(p, (uint)Dns.Length)));
			Assert.Equal(Size, W.FileSize);
			Assert.Equal(PSSDKRES.HNERR_ADDR_ERR, W.SyncSend(IntPtr.Zero, 10));

			// A record is cut to the snapshot length in the file's header, whatever MaxPacketSize says now.
			W.SizeLimit = 0;
			W.MaxPacketSize = 3000;
			byte[] Long = Web.Concat(new byte[2500]).ToArray();
			Assert.Equal(PSSDKRES.HNERR_OK, Pinned(Long, p => W.SyncSend(p, (uint)Long.Length)));
			// The 2500-byte tail is cut to the 2000 bytes of the snapshot length.
			Assert.Equal(Size + 16 + 2000, W.FileSize);
			Assert.Equal(PSSDKRES.HNERR_OK, W.CloseFile());
			Assert.Equal(Tuple.Create(IntPtr.Zero, 0u), Next(Closed));
			Assert.False(W.IsOpened);

			string[] Lines = Machine.Sh("tcpdump -r " + File + " -tt -nn").Trim().Split('\n');
			// One "reading from file" line, then the DNS, Web and long records.
			Assert.Equal(4, Lines.Length);
			Assert.EndsWith("link-type EN10MB (Ethernet), snapshot length 2000", Lines[0]);
			// tcpdump -tt prints seconds.microseconds, so dropping the dot gives µs:
			// 1700000000.123456 becomes WebTime.
			Assert.InRange(long.Parse(Lines[1].Split(' ')[0].Replace(".", "")), Before, NowUs());
			Assert.Contains(" IP 10.0.0.1.1000 > 10.0.0.2.53: ", Lines[1]);
			Assert.Equal("1700000000.123456 IP 10.0.0.1.1000 > 10.0.0.2.80: UDP, length 3", Lines[2]);
			Assert.Contains("length 1500", Machine.Sh("tcpdump -r " + File + " -e -nn"));
			GC.KeepAlive(W);
		}

		[Fact]
		public void FileAdapter_ReadsBackPacketForPacketThroughItsFilter()
		{
			long Before = NowUs();
			string File = Write("read");
			HNFileAdapter R = new HNFileAdapter();
			HNPacket Pkt = new HNPacket(), Small = new HNPacket();
			HNUserFilter Filter = new HNUserFilter();
			Pkt.Handle = Pkt.AllocatePacket(2000);
			Small.Handle = Small.AllocatePacket(Dns.Length - 1);
			Assert.Equal(PSSDKRES.HNERR_OK, R.OpenFile(File));
			Assert.True(R.IsOpened);
			Assert.InRange(R.OpenTime, Before, NowUs());
			Assert.Equal(new FileInfo(File).Length, (long)R.FileSize);
			Assert.Equal(2000u, R.MaxPacketSize);
			Assert.Equal(HNNetAdapterType.atEthernet, R.MediumType);
			Assert.Equal(HNCapFormat.cfTcpdump, R.CapFormat);

			for (int Pass = 0; Pass < 2; Pass++) {
				Assert.Equal(PSSDKRES.HNERR_OK, R.GetNextPacket(Pkt.Handle));
				Assert.Equal(Dns, Copy(Pkt.PacketData, Pkt.IncPacketSize));
				// The DNS frame was stamped when written, before this open.
				Assert.InRange(Pkt.TimeStamp, Before, R.OpenTime);
				Assert.Equal(PSSDKRES.HNERR_OK, R.GetNextPacket(Pkt.Handle));
				Assert.Equal(Web, Copy(Pkt.PacketData, Pkt.IncPacketSize));
				// Ids keep counting across RewindFile: the Web frame is 2, then 4.
				Assert.Equal(new object[] { 1500u, WebTime, 2ul + 2ul * (ulong)Pass, HNNetAdapterType.atEthernet },
					new object[] { Pkt.PacketSize, Pkt.TimeStamp, Pkt.Id, Pkt.MediumType });
				Assert.Equal(PSSDKRES.HNERR_EOF, R.GetNextPacket(Pkt.Handle));
				Assert.Equal(PSSDKRES.HNERR_OK, R.RewindFile());
			}

			// A record longer than the packet stays to be read into a larger one.
			Assert.Equal(PSSDKRES.HNERR_BAD_PACKET_LEN, R.GetNextPacket(Small.Handle));
			Assert.Equal(PSSDKRES.HNERR_OK, R.GetNextPacket(Pkt.Handle));
			Assert.Equal(Dns, Copy(Pkt.PacketData, Pkt.IncPacketSize));

			// The user filter passes the packets it accepts, and the counters count.
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromStr(UserFilterTests.Defines + UserFilterTests.DnsAsm));
			R.UserFilter = Filter;
			R.UserFilterActive = true;
			R.RewindFile();
			Assert.Equal(PSSDKRES.HNERR_OK, R.GetNextPacket(Pkt.Handle));
			Assert.Equal(Dns, Copy(Pkt.PacketData, Pkt.IncPacketSize));
			Assert.Equal(PSSDKRES.HNERR_EOF, R.GetNextPacket(Pkt.Handle));
			// The two passes read four records, one more follows the small-packet refusal, and the
			// filtered pass reads two. Only its Web is rejected.
			Assert.Equal(new ulong[] { 7, 6, 1, 6 }, new[] { R.RecvCount64, R.AcceptCount64, R.RejectCount64, R.ProcessCount64 });

			// A reader does not write, a writer does not read.
			HNFileAdapter W = new HNFileAdapter();
			W.CreateFile(Temp("other"));
			Assert.Equal(PSSDKRES.HNERR_INCOMPATIBLE_MODE, Pinned(Dns, p => R.SyncSend(p, (uint)Dns.Length)));
			Assert.Equal(PSSDKRES.HNERR_INCOMPATIBLE_MODE, W.GetNextPacket(Pkt.Handle));
			Assert.Equal(PSSDKRES.HNERR_INCOMPATIBLE_MODE, W.RewindFile());
			R.CloseFile();

			// Dispose closes the file that the adapter holds.
			string Fds = "ls -l /proc/" + System.Diagnostics.Process.GetCurrentProcess().Id + "/fd";
			Assert.Contains(Temp("other"), Machine.Sh(Fds));
			W.Dispose();
			Assert.DoesNotContain(Temp("other"), Machine.Sh(Fds));
			GC.KeepAlive(Filter);
		}

		[Fact]
		public void FileAdapter_AutoModeDeliversEveryPacketOnItsThreadOrIntoItsQueue()
		{
			string File = Write("auto");
			HNFileAdapter R = new HNFileAdapter();
			HNQueue Queue = new HNQueue();
			var Log = new BlockingCollection<string>();
			R.OnThreadBegin += (object s, ref IntPtr p) => { p = (IntPtr)9; Log.Add("begin"); };
			R.OnPacketReceive += (s, p, h, d, n) => Log.Add(p + " packet " + n);
			R.OnThreadEnd += (s, p) => Log.Add(p + " end");
			R.OnFileClose += (s, p, Result) => Log.Add(p + " close " + (PSSDKRES)Result);
			// OpenFile starts a thread that reads to the end, then ends and closes the file with
			// HNERR_EOF.
			R.AutoMode = true;
			Assert.Equal(PSSDKRES.HNERR_OK, R.OpenFile(File));
			Assert.Equal(new[] { "begin", "9 packet " + Dns.Length, "9 packet " + Web.Length, "9 end", "9 close HNERR_EOF" },
				Enumerable.Range(0, 5).Select(i => Next(Log)));
			Assert.False(R.IsOpened);

			// With a queue the packets fill it instead.
			Queue.ItemsCount = 1;
			Queue.AllocItems();
			R.PacketsQueue = Queue;
			Assert.Equal(PSSDKRES.HNERR_OK, R.OpenFile(File));
			Assert.Equal("begin", Next(Log));
			HNPacket Item = new HNPacket();
			for (int i = 0; i < 2; i++) {
				Item.Handle = Queue.Get_FullItem(5000);
				Assert.Equal(i == 0 ? Dns : Web, Copy(Item.PacketData, Item.IncPacketSize));
				Queue.Return_FreeItem(Item.Handle);
			}
			Assert.Equal("9 end", Next(Log));
			Assert.Equal("9 close HNERR_EOF", Next(Log));
			Assert.Equal(2ul, R.ProcessCount64);
			// Keeps R reachable until its thread has finished.
			GC.KeepAlive(R);
		}

		[Fact]
		public void FileAdapter_OpenAndCloseAnswerWhatIsWrong()
		{
			HNFileAdapter R = new HNFileAdapter();
			string File = Temp("bad");
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_NOT_OPENED, R.CloseFile());
			Assert.Equal(PSSDKRES.HNERR_OPEN_FILE, R.OpenFile(Temp("missing")));
			foreach (var Case in new[] {
				Tuple.Create(Encoding.ASCII.GetBytes("no capture, only some text"), PSSDKRES.HNERR_BAD_FILE_FORMAT),
				Tuple.Create(new byte[] { 0xD4, 0xC3 }, PSSDKRES.HNERR_BAD_FILE_FORMAT),
				Tuple.Create(Header(3 | 4 << 16, 1), PSSDKRES.HNERR_FORMAT_VER),
				Tuple.Create(Header(2 | 4 << 16, 105), PSSDKRES.HNERR_BAD_MEDIUM_TYPE) })
			{
				System.IO.File.WriteAllBytes(File, Case.Item1);
				Assert.Equal(Case.Item2, R.OpenFile(File));
				Assert.False(R.IsOpened);
			}

			// A file of the other byte order, in nanoseconds, is read as well.
			HNPacket Pkt = new HNPacket();
			Pkt.Handle = Pkt.AllocatePacket(100);
			// Snapshot length 100 and link type 6 (Token Ring). The record is 5 s plus 7000 ns, 4
			// bytes included of 60.
			System.IO.File.WriteAllBytes(File, Words(true, 0xA1B23C4D, 2 << 16 | 4, 0, 0, 100, 6, 5, 7000, 4, 60, 0x01020304));
			Assert.Equal(PSSDKRES.HNERR_OK, R.OpenFile(File));
			Assert.Equal(PSSDKRES.HNERR_ADAPTER_ALREADY_OPENED, R.OpenFile(File));
			Assert.Equal(PSSDKRES.HNERR_OK, R.GetNextPacket(Pkt.Handle));
			// 5 s and 7000 ns give 5,000,007 µs. The snapshot length becomes MaxPacketSize.
			Assert.Equal(new object[] { 5000007L, 4u, 60u, HNNetAdapterType.atTokenRing, 100u },
				new object[] { Pkt.TimeStamp, Pkt.IncPacketSize, Pkt.PacketSize, R.MediumType, R.MaxPacketSize });
			// Once reversed, the data word is expected as bytes 1, 2, 3, 4.
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, Copy(Pkt.PacketData, 4));
			Assert.Equal(PSSDKRES.HNERR_EOF, R.GetNextPacket(Pkt.Handle));
			R.CloseFile();

			// Only the media with a tcpdump link type are taken.
			R.MediumType = HNNetAdapterType.atWAN;
			Assert.Equal(HNNetAdapterType.atTokenRing, R.MediumType);
		}
	}
}
