using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class PacketTests
	{
		static byte[] Data(IntPtr Mem, int Length)
		{
			byte[] Bytes = new byte[Length];
			Marshal.Copy(Mem, Bytes, 0, Length);
			return Bytes;
		}

		[Fact]
		public void Packet_HoldsItsDataAndCopiesIntoAnother()
		{
			HNPacket Pkt = new HNPacket(), Copy = new HNPacket();
			// 64 bytes hold the 47-byte frame: 14 + 20 + 8 + 5.
			Pkt.Handle = Pkt.AllocatePacket(64);
			Copy.Handle = Copy.AllocatePacket(64);
			byte[] Frame = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 53, Encoding.ASCII.GetBytes("query"));
			Marshal.Copy(Frame, 0, Pkt.PacketData, Frame.Length);
			// PacketSize may exceed the 64-byte buffer; IncPacketSize is what the buffer holds.
			Pkt.PacketSize = 1500;
			Pkt.IncPacketSize = (uint)Frame.Length;
			// 2^32 + 5 and -2^32 set both 32-bit halves and the sign.
			Pkt.Id = 4294967301;
			Pkt.TimeStamp = -4294967296;
			Pkt.Mark = 7;
			Pkt.MediumType = HNNetAdapterType.atWAN;
			Pkt.UserData = (IntPtr)1234;

			Assert.Equal(0, Pkt.CopyToPacket(Copy.Handle));
			foreach (HNPacket p in new[] { Pkt, Copy }) {
				Assert.Equal(64u, p.MaxPacketSize);
				Assert.Equal(1500u, p.PacketSize);
				Assert.Equal((uint)Frame.Length, p.IncPacketSize);
				Assert.Equal(Frame, Data(p.PacketData, Frame.Length));
				Assert.Equal(4294967301ul, p.Id);
				Assert.Equal(-4294967296, p.TimeStamp);
				Assert.Equal(7u, p.Mark);
				Assert.Equal(HNNetAdapterType.atWAN, p.MediumType);
			}
			// UserData is checked on Pkt only.
			Assert.Equal((IntPtr)1234, Pkt.UserData);
			Assert.Equal(PSSDKRES.HNERR_OK, Pkt.FreePacket(Pkt.Handle));
			Assert.Equal(PSSDKRES.HNERR_OK, Copy.FreePacket(Copy.Handle));
		}

		[Fact]
		public void Packet_GeneratesHeadersThatParseAndVerify()
		{
			byte[] Frame = Frames.Build(6, "192.168.0.1", 40000, "192.168.0.199", 80, Encoding.ASCII.GetBytes("hello"), Seq: 0x01020304, Ack: 0x0A0B0C0D);
			Assert.Equal(Frames.Eth + 45, Frame.Length);
			byte[] Ip = Frame.Skip(Frames.Eth).Take(20).ToArray(), Tcp = Frame.Skip(Frames.Eth + 20).Take(20).ToArray();
			// 0x45: version 4 and a header of 5 words; total length 45.
			Assert.Equal(new byte[] { 0x45, 0, 0, 45 }, Ip.Take(4));
			Assert.Equal(6, Ip[9]);
			Assert.Equal(new byte[] { 192, 168, 0, 1, 192, 168, 0, 199 }, Ip.Skip(12));
			// 0x9C40 is 40000; 0x50 gives a 20-byte TCP header.
			Assert.Equal(new byte[] { 0x9C, 0x40, 0, 80, 1, 2, 3, 4, 10, 11, 12, 13, 0x50 }, Tcp.Take(13));
			// A window of 8192 is 0x2000.
			Assert.Equal(new byte[] { 0x20, 0 }, Tcp.Skip(14).Take(2));
			Assert.True(Frames.ChecksumsVerify(Frame));

			// The header of RFC 1071's usual example: its checksum is b861, and 0 once it is in place.
			byte[] Header = { 0x45, 0, 0, 0x73, 0, 0, 0x40, 0, 0x40, 0x11, 0, 0, 0xC0, 0xA8, 0, 1, 0xC0, 0xA8, 0, 0xC7 };
			IntPtr Mem = Marshal.AllocHGlobal(20);
			Marshal.Copy(Header, 0, Mem, 20);
			HNPacket Pkt = new HNPacket();
			short Sum = Pkt.InetCheckSum(Mem, 20);
			// The result is written as it comes back and reads B8 61 in memory.
			Marshal.WriteInt16(Mem, 10, Sum);
			Assert.Equal(new byte[] { 0xB8, 0x61 }, Data(Mem, 20).Skip(10).Take(2));
			Assert.Equal(0, Pkt.InetCheckSum(Mem, 20));
			Marshal.FreeHGlobal(Mem);
		}

		[Fact]
		public void PssdkPacket_HoldsItsDataAndGeneratesHeaders()
		{
			P.HNPacket Pkt = new P.HNPacket(), Copy = new P.HNPacket();
			Pkt.Handle = Pkt.AllocatePacket(128);
			Copy.Handle = Copy.AllocatePacket(128);
			IntPtr Ip = Pkt.PacketData;
			// IP total length 31 = 20 + 8 + 3.
			Assert.Equal(0, Pkt.IPGenerate(Ip, 20 + 8 + 3, 17, Frames.Addr("10.1.2.3"), Frames.Addr("10.3.2.1")));
			// 50000 is above short.MaxValue; the unchecked cast keeps its 16 bits.
			Assert.Equal(0, Pkt.UDPGenerate(Ip + 20, 8 + 3, 5353, unchecked((short)50000)));
			// The payload goes in before the checksum over it.
			Marshal.Copy(new byte[] { 1, 2, 3 }, 0, Ip + 28, 3);
			Marshal.WriteInt16(Ip + 20, 6, Pkt.TransportCheckSum(Ip + 20, 11, 17, Frames.Addr("10.1.2.3"), Frames.Addr("10.3.2.1")));
			Pkt.IncPacketSize = Pkt.PacketSize = 31;
			// Low word, then high word, read back through Hi.
			Pkt.Set_Id(5, 1);
			Pkt.Set_TimeStamp(-1, 2);

			Assert.Equal(0, Copy.CopyFromPacket(Pkt.Handle));
			int Hi = 0;
			Assert.Equal(5, Copy.Get_Id(ref Hi));
			Assert.Equal(1, Hi);
			Assert.Equal(-1, Copy.Get_TimeStamp(ref Hi));
			Assert.Equal(2, Hi);
			Assert.Equal(31, Copy.IncPacketSize);
			// 14 zero bytes are put in front so that ChecksumsVerify's offsets apply.
			byte[] Frame = new byte[Frames.Eth].Concat(Data(Copy.PacketData, 31)).ToArray();
			// 0x14E9 is 5353, 0xC350 is 50000, then a UDP length of 11.
			Assert.Equal(new byte[] { 0x14, 0xE9, 0xC3, 0x50, 0, 11 }, Frame.Skip(Frames.Eth + 20).Take(6));
			Assert.True(Frames.ChecksumsVerify(Frame));
			Assert.Equal(0, Pkt.FreePacket(Pkt.Handle));
		}

		[Fact]
		public void Packet_RefusesWhatDoesNotFit()
		{
			HNPacket Pkt = new HNPacket(), Small = new HNPacket();
			// A zero size gives no packet.
			Assert.Equal(IntPtr.Zero, Pkt.AllocatePacket(0));
			Pkt.Handle = Pkt.AllocatePacket(100);
			Small.Handle = Small.AllocatePacket(10);
			Pkt.IncPacketSize = 500;
			// IncPacketSize is capped at the 100-byte buffer.
			Assert.Equal(100u, Pkt.IncPacketSize);
			// 100 bytes do not fit a 10-byte packet; 10 do.
			Assert.Equal((int)PSSDKRES.HNERR_BUFFER_TOO_SMALL, Pkt.CopyToPacket(Small.Handle));
			Pkt.IncPacketSize = 10;
			Assert.Equal(0, Pkt.CopyToPacket(Small.Handle));

			// 19 is short of an IPv4 header, 7 of a UDP header.
			Assert.Equal((int)PSSDKRES.HNERR_SIZE_ERR, Pkt.IPGenerate(Pkt.PacketData, 19, 6, 1, 2));
			Assert.Equal((int)PSSDKRES.HNERR_SIZE_ERR, Pkt.UDPGenerate(Pkt.PacketData, 7, 1, 2));
			Assert.Equal((int)PSSDKRES.HNERR_ADDR_ERR, Pkt.TCPGenerate(IntPtr.Zero, 1, 2, 3, 4, 5));
			Assert.Equal(PSSDKRES.HNERR_OK, Pkt.FreePacket(Pkt.Handle));
			Assert.Equal(PSSDKRES.HNERR_INVALID_HANDLE, Pkt.FreePacket(IntPtr.Zero));
		}
	}
}
