using System;
using System.Net;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK.Tests
{
	/// <summary>Ethernet frames built with the library's own header generation, and an independent checksum.</summary>
	static class Frames
	{
		public const int Eth = 14, Ip = 20;

		/// <summary>An IPv4 address as it stands in the packet, read as a 32-bit value.</summary>
		public static int Addr(string Text)
		{
			return BitConverter.ToInt32(IPAddress.Parse(Text).GetAddressBytes(), 0);
		}

		/// <summary>An Ethernet frame carrying IPv4 and a UDP (17) or TCP (6) segment (with its flags) with the payload, its checksums set.</summary>
		public static byte[] Build(int Proto, string Src, ushort SrcPort, string Dst, ushort DstPort, byte[] Payload, int Seq = 0, int Ack = 0, int Flags = 0)
		{
			HNPacket Pkt = new HNPacket();
			int Hdr = Proto == 6 ? 20 : 8, Len = Ip + Hdr + Payload.Length;
			IntPtr Mem = Marshal.AllocHGlobal(Eth + Len);
			try {
				byte[] Frame = new byte[Eth + Len];
				for (int i = 0; i < 12; i++) Frame[i] = (byte)(i < 6 ? 0xFF : i);
				Frame[12] = 8;
				Payload.CopyTo(Frame, Eth + Ip + Hdr);
				Marshal.Copy(Frame, 0, Mem, Frame.Length);
				IntPtr L3 = Mem + Eth, L4 = L3 + Ip;
				Pkt.IPGenerate(L3, (uint)Len, (uint)Proto, (uint)Addr(Src), (uint)Addr(Dst));
				if (Proto == 6) Pkt.TCPGenerate(L4, unchecked((short)SrcPort), unchecked((short)DstPort), Seq, Ack, 8192);
				else Pkt.UDPGenerate(L4, Hdr + Payload.Length, unchecked((short)SrcPort), unchecked((short)DstPort));
				if (Flags != 0) Marshal.WriteByte(L4, 13, (byte)Flags);
				Marshal.WriteInt16(L4, Proto == 6 ? 16 : 6, Pkt.TransportCheckSum(L4, Len - Ip, Proto, Addr(Src), Addr(Dst)));
				Marshal.Copy(Mem, Frame, 0, Frame.Length);
				return Frame;
			} finally {
				Marshal.FreeHGlobal(Mem);
			}
		}

		/// <summary>The one's complement sum of the bytes as big-endian words: 0xFFFF where a checksum over them verifies.</summary>
		public static int OnesSum(byte[] Data, int Offset, int Length, int Sum = 0)
		{
			for (int i = 0; i < Length; i += 2)
				Sum += Data[Offset + i] << 8 | (i + 1 < Length ? Data[Offset + i + 1] : 0);
			while (Sum >> 16 != 0) Sum = (Sum & 0xFFFF) + (Sum >> 16);
			return Sum;
		}

		/// <summary>Whether the IPv4 header and the TCP or UDP checksum (with its pseudo-header) of the frame verify.</summary>
		public static bool ChecksumsVerify(byte[] Frame)
		{
			int Len = Frame.Length - Eth - Ip, Proto = Frame[Eth + 9];
			int Pseudo = OnesSum(Frame, Eth + 12, 8, Proto + Len);
			return OnesSum(Frame, Eth, Ip) == 0xFFFF && OnesSum(Frame, Eth + Ip, Len, Pseudo) == 0xFFFF;
		}
	}
}
