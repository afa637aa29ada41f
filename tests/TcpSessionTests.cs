using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class TcpSessionTests
	{
		/// <summary>
		/// TCP header flag bits, combined with | as in Syn | Ack.
		/// </summary>
		const int Fin = 1, Syn = 2, Rst = 4, Ack = 16;

		/// <summary>A segment from the client 10.0.0.1 (port 40000 unless given) to the server 10.0.0.2:80.</summary>
		static byte[] C(int Flags, int Seq, int AckNo, string Data = "", ushort Port = 40000)
		{
			return Frames.Build(6, "10.0.0.1", Port, "10.0.0.2", 80, Encoding.ASCII.GetBytes(Data), Seq, AckNo, Flags);
		}

		/// <summary>A segment from the server back to the client.</summary>
		static byte[] S(int Flags, int Seq, int AckNo, string Data = "", ushort Port = 40000)
		{
			return Frames.Build(6, "10.0.0.2", 80, "10.0.0.1", Port, Encoding.ASCII.GetBytes(Data), Seq, AckNo, Flags);
		}

		/// <summary>The three-way handshake: the client's sequence numbers start at 100, the server's at 500.</summary>
		static readonly byte[][] Handshake = { C(Syn, 100, 0), S(Syn | Ack, 500, 101), C(Ack, 101, 501) };

		/// <summary>The frame's TCP segment carried by IPv6 instead, between 2001:db8:: plus its IPv4 addresses, its checksum set.</summary>
		static byte[] V6(byte[] Frame)
		{
			// Len is the TCP segment: the frame minus its Ethernet and IPv4 headers. L4 is where
			// the segment starts, behind the 40-byte IPv6 header.
			int Len = Frame.Length - Frames.Eth - Frames.Ip, L4 = Frames.Eth + 40;
			byte[] F = new byte[L4 + Len];
			// Keeps both MAC addresses. The fixed offsets below assume a 14-byte Ethernet header.
			Array.Copy(Frame, F, 12);
			// EtherType 0x86DD, version 6, payload length big-endian, next header 6 (TCP), hop
			// limit 64.
			F[12] = 0x86; F[13] = 0xDD; F[14] = 0x60; F[18] = (byte)(Len >> 8); F[19] = (byte)Len; F[20] = 6; F[21] = 64;
			for (int i = 0; i < 2; i++) {
				F[22 + 16 * i] = 0x20; F[23 + 16 * i] = 0x01; F[24 + 16 * i] = 0x0D; F[25 + 16 * i] = 0xB8;
				Array.Copy(Frame, Frames.Eth + 12 + 4 * i, F, 34 + 16 * i, 4);
			}
			Array.Copy(Frame, Frames.Eth + Frames.Ip, F, L4, Len);
			// The checksum field, 16 bytes into the TCP header, must be zero while summing.
			F[L4 + 16] = F[L4 + 17] = 0;
			// The pseudo-header is both addresses (32 bytes from offset 8 of the IPv6 header),
			// with the segment length plus next-header value 6 as the starting sum.
			int Sum = 0xFFFF & ~Frames.OnesSum(F, L4, Len, Frames.OnesSum(F, Frames.Eth + 8, 32, Len + 6));
			F[L4 + 16] = (byte)(Sum >> 8); F[L4 + 17] = (byte)Sum;
			return F;
		}

		/// <summary>A copy of the frame with the byte at Offset turned over.</summary>
		static byte[] Spoil(byte[] Frame, int Offset)
		{
			byte[] F = (byte[])Frame.Clone();
			F[Offset] ^= 0xFF;
			return F;
		}

		/// <summary>Hands each frame to Process in a packet of its own, freed once processed.</summary>
		static void Feed(Action<IntPtr> Process, params byte[][] Segments)
		{
			HNPacket Pkt = new HNPacket();
			foreach (byte[] Frame in Segments) {
				// Each frame gets a fresh allocation, which is freed as soon as Process returns.
				Pkt.Handle = Pkt.AllocatePacket(Frame.Length);
				Marshal.Copy(Frame, 0, Pkt.PacketData, Frame.Length);
				// Both sizes are the frame length, since the whole frame was captured.
				Pkt.IncPacketSize = Pkt.PacketSize = (uint)Frame.Length;
				Process(Pkt.Handle);
				Pkt.FreePacket(Pkt.Handle);
			}
		}

		[Fact]
		public void Tcp_SessionHandsOnTheConversationInOrderUntilBothFins()
		{
			HNTCPManager Mgr = new HNTCPManager();
			HNTCPSession Ses = new HNTCPSession();
			List<string> Log = new List<string>();
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Log.Add("create");
			Mgr.OnSessionConnect += (s, h) => Log.Add("connect");
			Mgr.OnClientData += (s, h, Pkt, Data, Size) => Log.Add("client " + Marshal.PtrToStringAnsi(Data, (int)Size));
			Mgr.OnServerData += (s, h, Pkt, Data, Size) => Log.Add("server " + Marshal.PtrToStringAnsi(Data, (int)Size));
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => { Ses.Handle = h; Log.Add("close " + Ses.CloseReason); };
			Mgr.OnSessionDelete += (s, h) => Log.Add("delete");
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Log.Add("return " + Reason);

			Feed(Mgr.ProcessPacket, Handshake);
			Assert.Equal(1, Mgr.SessionsCount);
			// "world" starts at 107, six bytes past 101, so until "hello " arrives it is held
			// pending.
			Feed(Mgr.ProcessPacket, C(Ack, 107, 501, "world"));
			Assert.Equal(1u, Mgr.PendingPacketsCount);
			// Filling the gap releases both segments in order and empties the queue.
			Feed(Mgr.ProcessPacket, C(Ack, 101, 501, "hello "));
			Assert.Equal(0u, Mgr.PendingPacketsCount);
			// 112 is 107 plus 5. Each FIN takes one number, so the acks are 113 and 506. The last
			// ACK finds the session gone and comes back as rrNormal, last in the log.
			Feed(Mgr.ProcessPacket, S(Ack, 501, 112, "HTTP"), C(Fin | Ack, 112, 505), S(Fin | Ack, 505, 113), C(Ack, 113, 506));

			Assert.Equal(new[] { "create", "connect", "client hello ", "client world", "server HTTP", "close crNormal", "delete", "return rrNormal" }, Log);
			Assert.Equal(0, Mgr.SessionsCount);
			// Keeps the manager, and with it the handlers, reachable until the last assertion.
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void PssdkTcp_SessionHandsOnTheConversationUntilARst()
		{
			P.HNTcpManager Mgr = new P.HNTcpManager();
			P.HNTcpSession Ses = new P.HNTcpSession();
			List<string> Log = new List<string>();
			bool Want = false;
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => { Need = Want; Log.Add("create"); };
			Mgr.OnSessionConnect += (s, h) => { Ses.Handle = h; Log.Add("connect " + (P.HNTcpState)Ses.State); };
			Mgr.OnClientData += (s, h, Data, Size) => Log.Add("client " + Marshal.PtrToStringAnsi(Data, Size));
			Mgr.OnServerData += (s, h, Data, Size) => Log.Add("server " + Marshal.PtrToStringAnsi(Data, Size));
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => Log.Add("close " + (P.HNTcpCloseReason)Ses.CloseReason);
			Mgr.OnSessionDelete += (s, h) => Log.Add("delete");
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Log.Add("return " + (P.HNTcpReturnReason)Reason);

			// With Need false the SYN opens no session and comes back through OnPacketReturn.
			Feed(Mgr.ProcessPacket, C(Syn, 100, 0));
			Assert.Equal(0, Mgr.SessionsCount);
			Want = true;
			Feed(Mgr.ProcessPacket, Handshake);
			// "220 ready" is nine bytes, so the client acks 510. "QUIT" is four, so the RST acks
			// 105.
			Feed(Mgr.ProcessPacket, S(Ack, 501, 101, "220 ready"), C(Ack, 101, 510, "QUIT"), S(Rst | Ack, 510, 105));

			Assert.Equal(new[] { "create", "return rrNormal", "create", "connect tsEstablished", "server 220 ready", "client QUIT", "close crRecvRst", "delete" }, Log);
			Assert.Equal(0, Mgr.SessionsCount);
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void Tcp_SessionTellsItsEndsCountsAndTimesAndSwapsThem()
		{
			HNTCPManager Mgr = new HNTCPManager { CheckTcpSum = true };
			HNTCPSession Ses = new HNTCPSession();
			List<string> Server = new List<string>();
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Ses.Handle = h;
			Mgr.OnServerData += (s, h, Pkt, Data, Size) => Server.Add(Marshal.PtrToStringAnsi(Data, (int)Size));
			// CheckTcpSum is on, so the checksums V6 writes must be right or the segments are
			// refused.
			Feed(Mgr.ProcessPacket, Handshake.Select(V6).ToArray());
			// The 60 ms sleep leaves margin for a coarse clock above the lower bound of 50 checked
			// below.
			Thread.Sleep(60);
			Feed(Mgr.ProcessPacket, V6(C(Ack, 101, 501, "hello")), V6(S(Ack, 501, 106, "hi")));

			byte[] Client = IPAddress.Parse("2001:db8::a00:1").GetAddressBytes(), Ip = new byte[16];
			Assert.Equal(HNTcpState.tsEstablished, Ses.State);
			Assert.Equal(HNTcpSessionType.stIpv6, Ses.SessionType);
			Assert.InRange(Ses.LastPacketTime - Ses.CreateTime, 50u, 10000u);
			Assert.Equal(PSSDKRES.HNERR_OK, Ses.GetClientIPv6(Ip, 16));
			Assert.Equal(Client, Ip);
			// An IPv6 session has no IPv4 client address and reports 0.
			Assert.Equal(0u, Ses.ClientIP);
			// Client: SYN, ACK and "hello" (5 bytes). Server: SYN-ACK and "hi" (2 bytes).
			Assert.Equal(new object[] { (ushort)40000, (ushort)80, 3ul, 2ul, 5ul, 2ul },
				new object[] { Ses.ClientPort, Ses.ServerPort, Ses.ClientPacketsCount, Ses.ServerPacketsCount, Ses.ClientDataSize, Ses.ServerDataSize });
			Ses.UserData = (IntPtr)42;
			// UserData belongs to the session, not the wrapper: a fresh wrapper on the same handle
			// reads it back.
			Assert.Equal((IntPtr)42, new HNTCPSession { Handle = Ses.Handle }.UserData);

			Ses.SwapClientServer();
			Assert.Equal(PSSDKRES.HNERR_OK, Ses.GetServerIPv6(Ip, 16));
			Assert.Equal(Client, Ip);
			Assert.Equal(new object[] { (ushort)80, 2ul, 2ul }, new object[] { Ses.ClientPort, Ses.ClientPacketsCount, Ses.ClientDataSize });
			// 503 is 501 plus the two bytes of "hi".
			Feed(Mgr.ProcessPacket, V6(C(Ack, 106, 503, "bye")));
			Assert.Equal(new[] { "hi", "bye" }, Server);
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void PssdkTcp_SessionTellsItsEndsAndCounts()
		{
			P.HNTcpManager Mgr = new P.HNTcpManager();
			P.HNTcpSession Ses = new P.HNTcpSession();
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Ses.Handle = h;
			Feed(Mgr.ProcessPacket, Handshake);
			Feed(Mgr.ProcessPacket, C(Ack, 101, 501, "GET /"), S(Ack, 501, 106, "200 OK"), S(Ack, 507, 106, "!"));

			int Hi = -1;
			Assert.Equal((int)P.HNTcpState.tsEstablished, Ses.State);
			Assert.Equal(new[] { Frames.Addr("10.0.0.1"), Frames.Addr("10.0.0.2") }, new[] { Ses.ClientIP, Ses.ServerIP });
			// 40000 does not fit a short, so the port reads back negative.
			Assert.Equal(new short[] { unchecked((short)40000), 80 }, new[] { Ses.ClientPort, Ses.ServerPort });
			// Each counter returns its low part and sets Hi to its high part. The server's 7 bytes
			// are "200 OK" plus "!", sent at 507 = 501 + 6.
			Assert.Equal(new[] { 3, 0, 3, 0, 5, 0, 7, 0 }, new[] {
				Ses.Get_ClientPacketsCount(ref Hi), Hi, Ses.Get_ServerPacketsCount(ref Hi), Hi,
				Ses.Get_ClientDataSize(ref Hi), Hi, Ses.Get_ServerDataSize(ref Hi), Hi });
			Assert.InRange(Ses.LastPacketTime - Ses.CreateTime, 0, 10000);
			Ses.UserData = (IntPtr)7;
			Assert.Equal((IntPtr)7, Ses.UserData);
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void Tcp_ManagerLimitsClosesDeletesAndTimesOutSessions()
		{
			HNTCPManager Mgr = new HNTCPManager { MaxSessionsCount = 2 };
			HNTCPSession Ses = new HNTCPSession();
			List<string> Log = new List<string>();
			List<IntPtr> Made = new List<IntPtr>();
			bool Keep = false;
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Made.Add(h);
			Mgr.OnSessionConnect += (s, h) => { Ses.Handle = h; Log.Add(Ses.ClientPort + " connect"); };
			Mgr.OnClientData += (s, h, Pkt, Data, Size) => Log.Add(Marshal.PtrToStringAnsi(Data, (int)Size));
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => { Ses.Handle = h; Log.Add(Ses.ClientPort + " close " + Ses.CloseReason); Need = !Keep; };
			Mgr.OnSessionDelete += (s, h) => { Ses.Handle = h; Log.Add(Ses.ClientPort + " delete"); };
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Log.Add("return " + Reason);

			// With a limit of 2, the SYN from 1003 gets no session and is returned.
			Feed(Mgr.ProcessPacket, C(Syn, 100, 0, "", 1001), C(Syn, 100, 0, "", 1002), C(Syn, 100, 0, "", 1003));
			Assert.Equal(new object[] { 2, 2u }, new object[] { Mgr.SessionsCount, Mgr.MaxSessionsCount });
			Thread.Sleep(300);
			// Only 1002 has a recent packet, so a 150 timeout after the 300 sleep removes 1001
			// alone.
			Feed(Mgr.ProcessPacket, S(Syn | Ack, 500, 101, "", 1002));
			Mgr.ResetOnTimeOut(150);
			Assert.Equal(1, Mgr.SessionsCount);

			// With Keep set, the close handler answers Need false. The session then stays, closed,
			// until DeleteSession.
			Keep = true;
			Mgr.CloseSession(Made[1]);
			Ses.Handle = Made[1];
			Assert.Equal(new object[] { 1, HNTcpState.tsClosed }, new object[] { Mgr.SessionsCount, Ses.State });
			Mgr.DeleteSession(Made[1]);
			Assert.Equal(0, Mgr.SessionsCount);

			// These modes let a mid-stream segment with no handshake open a session, as 1004's
			// does.
			Mgr.InvaderMode = Mgr.VirtualMode = true;
			Assert.True(Mgr.InvaderMode && Mgr.VirtualMode);
			Feed(Mgr.ProcessPacket, C(Ack, 7000, 9000, "mid", 1004));
			Mgr.ResetSessions();
			Assert.Equal(0, Mgr.SessionsCount);
			Assert.Equal(new[] { "return rrNormal", "1001 close crTimeOut", "1001 delete", "1002 close crManual", "1002 delete",
				"1004 connect", "mid", "1004 close crManual", "1004 delete" }, Log);
			Mgr.Dispose();
			Assert.False(Mgr.IsValid);
		}

		[Fact]
		public void Tcp_HandlersMayCloseAndDeleteTheirOwnSession()
		{
			HNTCPManager Mgr = new HNTCPManager();
			HNTCPSession Ses = new HNTCPSession();
			List<string> Log = new List<string>();
			Func<IntPtr, string> Port = h => { Ses.Handle = h; return Ses.ClientPort + " "; };
			Mgr.OnSessionConnect += (s, h) => { Log.Add(Port(h) + "connect"); if (Ses.ClientPort == 1002) Mgr.DeleteSession(h); };
			Mgr.OnClientData += (s, h, Pkt, Data, Size) => { Log.Add(Port(h) + Marshal.PtrToStringAnsi(Data, (int)Size)); if (Ses.ClientPort == 1003) Mgr.CloseSession(h); };
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => { Log.Add(Port(h) + "close " + Ses.CloseReason); if (Ses.ClientPort == 1001) { Need = false; Mgr.DeleteSession(h); } };
			Mgr.OnSessionDelete += (s, h) => Log.Add(Port(h) + "delete");
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Log.Add("return " + Reason);
			foreach (ushort P in new ushort[] { 1001, 1003, 1004 })
				Feed(Mgr.ProcessPacket, C(Syn, 100, 0, "", P), S(Syn | Ack, 500, 101, "", P), C(Ack, 101, 501, "", P));
			// The setup events of the three connections are not part of the expectation.
			Log.Clear();

			// 1001 deletes itself in its close handler, and its late data is returned. 1002
			// deletes itself on connect, so none of its data reaches OnClientData. 1003 closes
			// after "bye". 1004 goes on.
			Feed(Mgr.ProcessPacket, S(Rst | Ack, 501, 101, "", 1001), C(Ack, 101, 501, "late", 1001),
				C(Syn, 100, 0, "", 1002), S(Syn | Ack, 500, 101, "", 1002), C(Ack, 101, 501, "early", 1002), C(Ack, 106, 501, "late", 1002),
				S(Fin | Ack, 501, 101, "", 1003), C(Fin | Ack, 101, 502, "bye", 1003), C(Ack, 105, 502, "late", 1003), C(Ack, 101, 501, "on", 1004));
			Assert.Equal(new[] { "1001 close crRecvRst", "1001 delete", "return rrNormal", "1002 connect", "1002 close crManual", "1002 delete", "return rrNormal",
				"1003 bye", "1003 close crManual", "1003 delete", "return rrNormal", "1004 on" }, Log);
			Assert.Equal(1, Mgr.SessionsCount);
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void PssdkTcp_ManagerLimitsClosesAndTimesOutSessions()
		{
			// At most one session. The modes let mid-stream segments open one, so 1002's segment
			// is returned.
			P.HNTcpManager Mgr = new P.HNTcpManager { MaxSessionsCount = 1, InvaderMode = true, VirtualMode = true };
			P.HNTcpSession Ses = new P.HNTcpSession();
			List<string> Log = new List<string>();
			IntPtr Made = IntPtr.Zero;
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Made = h;
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => { Ses.Handle = h; Log.Add(Ses.ClientPort + " close " + (P.HNTcpCloseReason)Ses.CloseReason); };
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Log.Add("return " + (P.HNTcpReturnReason)Reason);
			Assert.True(Mgr.InvaderMode && Mgr.VirtualMode);

			Feed(Mgr.ProcessPacket, C(Ack, 7000, 9000, "mid", 1001), C(Ack, 7000, 9000, "", 1002));
			Assert.Equal(new[] { 1, 1 }, new[] { Mgr.SessionsCount, Mgr.MaxSessionsCount });
			Thread.Sleep(300);
			Mgr.ResetOnTimeOut(150);
			Feed(Mgr.ProcessPacket, C(Syn, 100, 0, "", 1003));
			// Made holds the handle of 1003, the last session created.
			Mgr.CloseSession(Made);
			Feed(Mgr.ProcessPacket, C(Syn, 100, 0, "", 1004));
			Mgr.ResetSessions();
			Assert.Equal(0, Mgr.SessionsCount);
			Assert.Equal(new[] { "return rrNormal", "1001 close crTimeOut", "1003 close crManual", "1004 close crManual" }, Log);
			GC.KeepAlive(Mgr);
		}

		[Fact]
		public void Tcp_ReturnsWhatNoSessionTakesWithItsReason()
		{
			HNTCPManager Mgr = new HNTCPManager { CheckIpSum = true, CheckTcpSum = true };
			HNTCPSession Ses = new HNTCPSession();
			List<HNTcpReturnReason> Back = new List<HNTcpReturnReason>();
			Mgr.OnSessionCreate += (object s, IntPtr h, ref bool Need) => Ses.Handle = h;
			// Need false keeps closed sessions, so Ses stays readable after the close.
			Mgr.OnSessionClose += (object s, IntPtr h, ref bool Need) => Need = false;
			Mgr.OnPacketReturn += (s, Pkt, Reason) => Back.Add(Reason);

			// In order: UDP gives rrUnkType. 40 bytes cannot hold the Ethernet, IPv4 and TCP
			// headers. Eth+10 spoils the IPv4 checksum and Eth+36 the TCP checksum. A lone ACK
			// with no session is rrNormal.
			Feed(Mgr.ProcessPacket, Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 53, new byte[4]), C(Syn, 100, 0).Take(40).ToArray(),
				Spoil(C(Syn, 100, 0), Frames.Eth + 10), Spoil(C(Syn, 100, 0), Frames.Eth + 36), C(Ack, 101, 501));
			Assert.Equal(0, Mgr.SessionsCount);
			Feed(Mgr.ProcessPacket, Handshake);
			// The repeated SYN and "abc" are retransmissions. "later" at 110 leaves a gap after
			// 104 and waits, and its copy is another retransmission.
			Feed(Mgr.ProcessPacket, C(Ack, 101, 501, "abc"), C(Syn, 100, 0), C(Ack, 101, 501, "abc"), C(Ack, 110, 501, "later"), C(Ack, 110, 501, "later"));
			Assert.Equal(1u, Mgr.PendingPacketsCount);
			// Acking 115 (110 + 5) passes bytes 104 to 110 that never arrived. The session closes
			// with crDataLost and returns the pending segment as rrCloseSession.
			Feed(Mgr.ProcessPacket, S(Ack, 501, 115));
			Assert.Equal(new[] { HNTcpReturnReason.rrUnkType, HNTcpReturnReason.rrIncPacket, HNTcpReturnReason.rrIncIpSum, HNTcpReturnReason.rrIncTcpSum,
				HNTcpReturnReason.rrNormal, HNTcpReturnReason.rrDataRetrans, HNTcpReturnReason.rrDataRetrans, HNTcpReturnReason.rrDataRetrans,
				HNTcpReturnReason.rrCloseSession }, Back.ToArray());
			Assert.Equal(new object[] { HNTcpState.tsClosed, HNTcpCloseReason.crDataLost, 0u }, new object[] { Ses.State, Ses.CloseReason, Mgr.PendingPacketsCount });
			// An IPv6 address needs 16 bytes.
			Assert.Equal(PSSDKRES.HNERR_BUFFER_TOO_SMALL, Ses.GetClientIPv6(new byte[8], 8));

			Mgr.CheckIpSum = Mgr.CheckTcpSum = false;
			// With the checks off, the spoiled frames open a second session and nothing is
			// returned. With no final ACK it stays tsCreated, and the kept closed one still
			// counts.
			Feed(Mgr.ProcessPacket, Spoil(C(Syn, 100, 0), Frames.Eth + 10), Spoil(S(Syn | Ack, 500, 101), Frames.Eth + 36));
			Assert.Equal(new object[] { 2, 9, HNTcpState.tsCreated }, new object[] { Mgr.SessionsCount, Back.Count, Ses.State });
			GC.KeepAlive(Mgr);
		}
	}
}
