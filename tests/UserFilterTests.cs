using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class UserFilterTests
	{
		static readonly byte[] Dns = Frames.Build(17, "10.0.0.1", 1000, "10.0.0.2", 53, Encoding.ASCII.GetBytes("query"));
		static readonly byte[] Web = Frames.Build(6, "10.0.0.1", 1000, "10.0.0.2", 80, Encoding.ASCII.GetBytes("GET /"));

		/// <summary>IPv4 UDP to port 53 (the IP header length read from the packet) answers 0xFFFF, the rest 0.</summary>
		static void AddDnsProgram(Action<int, int, int, int> Add)
		{
			// Jumps count from the next instruction: jf 6 at index 1 lands on index 8, ret #0.
			Add(0x28, 12, 0, 0);		// ldh [12]
			Add(0x15, 0x800, 0, 6);		// jeq #0x800, 0, 6
			Add(0x30, 23, 0, 0);		// ldb [23]
			Add(0x15, 17, 0, 4);		// jeq #17, 0, 4
			// X becomes the IPv4 header length, 20 without options, so x+16 reads the UDP
			// destination port at 14 + 20 + 2.
			Add(0xB1, 14, 0, 0);		// ldxb 4*([14]&0xf)
			Add(0x48, 16, 0, 0);		// ldh [x+16]
			Add(0x15, 53, 0, 1);		// jeq #53, 0, 1
			Add(0x06, 0xFFFF, 0, 0);	// ret #0xffff
			Add(0x06, 0, 0, 0);			// ret #0
		}

		internal const string Defines = "#define ETHERTYPE_IP 0x800\n#define PROTO_UDP 17 // udp\n#define DNS 53\n";
		internal const string DnsAsm = @"; DNS over IPv4 and UDP
	ldh [12]
	jeq #ETHERTYPE_IP, ip, drop
ip:	ldb [23]
	jeq #PROTO_UDP, 0, drop		/* an offset and a label */
	ldxb 4*([14]&0xf)
	ldh [x+16]
	jeq #DNS, keep, drop
keep:	ret #0xffff
drop:	ret #0
";

		/// <summary>
		/// Copies the frame to unmanaged memory for the call and frees it afterwards.
		/// </summary>
		static int Check(Func<IntPtr, int, int> CheckPacket, byte[] Frame)
		{
			IntPtr Mem = Marshal.AllocHGlobal(Frame.Length);
			Marshal.Copy(Frame, 0, Mem, Frame.Length);
			int Result = CheckPacket(Mem, Frame.Length);
			Marshal.FreeHGlobal(Mem);
			return Result;
		}

		static byte[] Program(HNUserFilter Filter)
		{
			byte[] Bytes = new byte[Filter.ProgrammSize];
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.SaveToMemory(Bytes, Bytes.Length));
			return Bytes;
		}

		[Fact]
		public void Filter_BuiltByHandChecksAndRunsOverPackets()
		{
			HNUserFilter Filter = new HNUserFilter();
			Filter.AddCmd(0x06, 1);
			// Clear drops the instruction added above, so the count below is the DNS program's
			// alone.
			Filter.Clear();
			AddDnsProgram((Code, k, jt, jf) => Assert.Equal(PSSDKRES.HNERR_OK, Filter.AddJmp((short)Code, k, (short)jt, (short)jf)));
			Assert.Equal(9, Filter.InstructionsCount);
			// A 4-byte count plus 8 bytes per instruction: 4 + 72 = 76.
			Assert.Equal(4 + 9 * 8, Filter.ProgrammSize);
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CheckFilter());
			Assert.Equal(0xFFFF, Check(Filter.CheckPacket, Dns));
			Assert.Equal(0, Check(Filter.CheckPacket, Web));
			// The 30 bytes end before the port at 36, so the load fails and the packet is
			// rejected.
			Assert.Equal(0, Check(Filter.CheckPacket, Dns.Take(30).ToArray()));

			Filter.UseFastUserFilter = true;
			Assert.True(Filter.UseFastUserFilter);
			// The fast form must give the same answers.
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileToFastBPF());
			Assert.Equal(0xFFFF, Check(Filter.CheckPacket, Dns));
			Assert.Equal(0, Check(Filter.CheckPacket, Web));
			Filter.Dispose();
			Assert.False(Filter.IsValid);
		}

		[Fact]
		public void Filter_MachineRunsEveryClass()
		{
			HNUserFilter Filter = new HNUserFilter();
			// A ends at 0x02160000. That has bit 0x20000 set, exceeds X = 0x220 and is not below
			// 0x2160000, so ret #1 is skipped. M[5] takes that value, X and M[6] the frame length.
			int[,] Prog = {
				{ 0x00, 10, 0, 0 },			// ld #10
				{ 0x02, 3, 0, 0 },			// st M[3]
				{ 0x01, 3, 0, 0 },			// ldx #3
				{ 0x2C, 0, 0, 0 },			// mul x			30
				{ 0x04, 5, 0, 0 },			// add #5			35
				{ 0x14, 1, 0, 0 },			// sub #1			34
				{ 0x34, 2, 0, 0 },			// div #2			17
				{ 0x44, 0x100, 0, 0 },		// or #0x100		0x111
				{ 0x54, 0xFF0, 0, 0 },		// and #0xff0		0x110
				{ 0x64, 4, 0, 0 },			// lsh #4			0x1100
				{ 0x7C, 0, 0, 0 },			// rsh x			0x220
				{ 0x07, 0, 0, 0 },			// tax
				{ 0x60, 3, 0, 0 },			// ld M[3]			10
				{ 0x84, 0, 0, 0 },			// neg				-10
				{ 0x0C, 0, 0, 0 },			// add x			0x216
				{ 0x27, 0, 0, 0 },			// htons			0x1602
				{ 0x17, 0, 0, 0 },			// htonl			0x02160000
				{ 0x100, 9, 0, 0 },			// mark #9
				{ 0x45, 0x20000, 0, 3 },	// jset #0x20000
				{ 0x2D, 0, 0, 2 },			// jgt x
				{ 0x35, 0x2160000, 1, 0 },	// jge #0x2160000
				{ 0x06, 1, 0, 0 },			// ret #1
				{ 0x02, 5, 0, 0 },			// st M[5]
				{ 0x81, 0, 0, 0 },			// ldx len
				{ 0x87, 0, 0, 0 },			// txa
				{ 0x03, 6, 0, 0 },			// stx M[6]
				{ 0x20, 0, 0, 0 },			// ld [0]
				{ 0x40, 2, 0, 0 },			// ld [x+2]: past the end, so the packet is rejected
				{ 0x06, 2, 0, 0 },			// ret #2
			};
			for (int i = 0; i < Prog.GetLength(0); i++)
				Filter.AddJmp((short)Prog[i, 0], Prog[i, 1], (short)Prog[i, 2], (short)Prog[i, 3]);
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CheckFilter());
			// The read past the end rejects the packet, so the result is 0 rather than 2.
			Assert.Equal(0, Check(Filter.CheckPacket, Dns));

			// Ends instead with A = M[5] + M[6] + the frame's first word, returned from A.
			Filter.Clear();
			// Drops the failing load and ret #2 but keeps ld [0].
			for (int i = 0; i < Prog.GetLength(0) - 2; i++)
				Filter.AddJmp((short)Prog[i, 0], Prog[i, 1], (short)Prog[i, 2], (short)Prog[i, 3]);
			// 0x61 is ldx M[k], 0x0C is add x and 0x16 is ret a.
			foreach (int[] c in new[] { new[] { 0x61, 5 }, new[] { 0x0C, 0 }, new[] { 0x61, 6 }, new[] { 0x0C, 0 }, new[] { 0x16, 0 } })
				Filter.AddCmd((short)c[0], c[1]);
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CheckFilter());
			// The first word reads as 0xFFFFFFFF, so adding it wraps the sum to 0x02160000 +
			// length - 1.
			Assert.Equal(0x02160000 + Dns.Length + unchecked((int)0xFFFFFFFF), Check(Filter.CheckPacket, Dns));
		}

		[Fact]
		public void Filter_CheckNamesTheFaultAndItsInstruction()
		{
			HNUserFilter Filter = new HNUserFilter();
			// -1 means no instruction is at fault.
			Assert.Equal(-1, Filter.ErrInstruction);
			Assert.Equal(PSSDKRES.HNERR_NO_PROGRAMM, Filter.CheckFilter());
			Assert.Equal(-1, Filter.ErrInstruction);
			// In order: a false branch past the end, a ja (0x05) past the end, an opcode 0x0F that
			// is no instruction, M[16] outside the 16 words, and a constant divisor of 0.
			var Cases = new[] {
				new { Prog = new[] { 0x00, 1, 0, 0 }, Err = PSSDKRES.HNERR_NO_RET, At = 0 },
				new { Prog = new[] { 0x15, 1, 0, 2, 0x06, 0, 0, 0 }, Err = PSSDKRES.HNERR_JMP_TO_LONG, At = 0 },
				new { Prog = new[] { 0x05, 1, 0, 0, 0x06, 0, 0, 0 }, Err = PSSDKRES.HNERR_JMP_TO_LONG, At = 0 },
				new { Prog = new[] { 0x00, 1, 0, 0, 0x0F, 0, 0, 0, 0x06, 0, 0, 0 }, Err = PSSDKRES.HNERR_WRONG_INSTRUCTION, At = 1 },
				new { Prog = new[] { 0x00, 1, 0, 0, 0x02, 16, 0, 0, 0x06, 0, 0, 0 }, Err = PSSDKRES.HNERR_WORK_MEM, At = 1 },
				new { Prog = new[] { 0x34, 0, 0, 0, 0x06, 0, 0, 0 }, Err = PSSDKRES.HNERR_DIVIDE_BY_ZERO, At = 0 },
			};
			foreach (var c in Cases) {
				Filter.Clear();
				for (int i = 0; i < c.Prog.Length; i += 4)
					Filter.AddJmp((short)c.Prog[i], c.Prog[i + 1], (short)c.Prog[i + 2], (short)c.Prog[i + 3]);
				Assert.Equal(c.Err, Filter.CheckFilter());
				Assert.Equal(c.At, Filter.ErrInstruction);
				// The fast compiler reports the same code.
				Assert.Equal(c.Err, Filter.CompileToFastBPF());
			}
			// jt must fit a byte. The rejected jump is not added, leaving the last case's two
			// instructions.
			Assert.Equal(PSSDKRES.HNERR_JMP_TO_LONG, Filter.AddJmp(0x15, 1, 300, 0));
			Assert.Equal(2, Filter.InstructionsCount);
		}

		[Fact]
		public void PssdkFilter_BuiltByHandChecksAndRunsOverPackets()
		{
			P.HNUserFilter Filter = new P.HNUserFilter();
			Assert.Equal(-1, Filter.ErrInstruction);
			Assert.Equal((int)P.Errors.HNERR_NO_PROGRAMM, Filter.CheckFilter());
			AddDnsProgram((Code, k, jt, jf) => Filter.AddJmp((short)Code, k, (short)jt, (short)jf));
			// ld #1 after the ret leaves index 9, the last instruction, without a return.
			Filter.AddCmd(0x00, 1);
			Assert.Equal((int)P.Errors.HNERR_NO_RET, Filter.CheckFilter());
			Assert.Equal(9, Filter.ErrInstruction);
			Filter.Clear();
			AddDnsProgram((Code, k, jt, jf) => Filter.AddJmp((short)Code, k, (short)jt, (short)jf));
			Assert.Equal(0, Filter.CheckFilter());
			Filter.UseFastUserFilter = true;
			Assert.Equal(0, Filter.CompileToFastBPF());
			Assert.Equal(0xFFFF, Check(Filter.CheckPacket, Dns));
			Assert.Equal(0, Check(Filter.CheckPacket, Web));
		}

		[Fact]
		public void Filter_CompilesAsmWithDefinesAndDecompilesItBack()
		{
			HNUserFilter Hand = new HNUserFilter(), Filter = new HNUserFilter();
			AddDnsProgram((Code, k, jt, jf) => Hand.AddJmp((short)Code, k, (short)jt, (short)jf));
			string Dir = Path.Combine(Path.GetTempPath(), "bpf-" + Guid.NewGuid());
			Directory.CreateDirectory(Dir);
			try {
				File.WriteAllText(Path.Combine(Dir, "dns.def"), Defines);
				File.WriteAllText(Path.Combine(Dir, "dns.asm"), DnsAsm);
				Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFDefinesFromFile(Path.Combine(Dir, "dns.def")));
				Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromFile(Path.Combine(Dir, "dns.asm")));
				// The assembly with the defines yields the hand-built program byte for byte.
				Assert.Equal(Program(Hand), Program(Filter));
				Assert.Equal(0xFFFF, Check(Filter.CheckPacket, Dns));

				foreach (bool Labels in new[] { true, false }) {
					string Text = null, Listing = Path.Combine(Dir, "out" + Labels + ".asm");
					Assert.Equal(PSSDKRES.HNERR_OK, Filter.DecompileBPFAsmToStr(ref Text, Labels));
					// With labels, the jump target at index 8 is named L8. Without them, jumps use
					// offsets.
					Assert.Equal(Labels, Text.Contains("L8:"));
					Assert.Equal(PSSDKRES.HNERR_OK, Filter.DecompileBPFAsmToFile(Listing, Labels));
					Assert.Equal(Text, File.ReadAllText(Listing));
					HNUserFilter Back = new HNUserFilter();
					Assert.Equal(PSSDKRES.HNERR_OK, Back.CompileBPFAsmFromStr(Text));
					Assert.Equal(Program(Hand), Program(Back));
				}
			} finally {
				Directory.Delete(Dir, true);
			}
		}

		[Fact]
		public void Filter_AsmErrorsReportTheirTypeCodeLineAndPosition()
		{
			HNUserFilter Filter = new HNUserFilter();
			List<string> Seen = new List<string>();
			bool GoOn = true;
			Filter.OnBPFAsmError += (s, Type, Err, Line, Pos) => { Seen.Add(Type + " " + Err + " " + Line + ":" + Pos); return GoOn; };
			// Positions are line:column from 1. 2000 blanks stop at column 1025, the first past
			// 1024. 300 instructions put "far" out of a byte's reach.
			var Cases = new[] {
				new { Text = "ld #1\nret #0 @", Seen = "HNERR_BPF_BAD_SYMBOL 2:8" },
				new { Text = "ret #0 /* open", Seen = "HNERR_BPF_UNTERM_COMMENT 1:8" },
				new { Text = "ldh [12", Seen = "HNERR_BPF_UNTERM_STRING 1:8" },
				new { Text = "a: ret #0\na: ret #1", Seen = "HNERR_BPF_DUP_LABEL 2:1" },
				new { Text = "div #0\nret a", Seen = "HNERR_BPF_DEVIDE_BY_ZERO 1:5" },
				new { Text = "st M[16]\nret #0", Seen = "HNERR_BPF_BAD_MEM 1:6" },
				new { Text = "st #1\nret #0", Seen = "HNERR_BPF_BAD_CMD_FMT 1:4" },
				new { Text = "ld #" + new string('c', 40) + "\nret a", Seen = "HNERR_BPF_BAD_ID_LEN 1:5" },
				new { Text = "add y\nret a", Seen = "HNERR_BPF_BAD_REG 1:5" },
				new { Text = "ldxh 4*([14]&0xf)\nret #0", Seen = "HNERR_BPF_BAD_SIZE 1:1" },
				new { Text = "ja nowhere\nret #0", Seen = "HNERR_BPF_UNK_LABEL 1:4" },
				new { Text = "back: ld #1\nja back\nret #0", Seen = "HNERR_BPF_BACK_LABEL 2:4" },
				new { Text = "jeq #1, far, 0\n" + string.Concat(Enumerable.Repeat("ld #1\n", 300)) + "far: ret #0", Seen = "HNERR_BPF_LONG_LABEL 1:9" },
				new { Text = new string(' ', 2000) + "ret #0", Seen = "HNERR_BPF_STR_TOO_LONG 1:1025" },
				new { Text = "foo #1", Seen = "HNERR_BPF_UNKNOWN_ID 1:1" },
				new { Text = "ret #NOPE", Seen = "HNERR_BPF_UNKNOWN_ID 1:6" },
				new { Text = "ret #0 x", Seen = "HNERR_BPF_ERR 1:8" },
				new { Text = "ld #1", Seen = "HNERR_BPF_COMPILE_ERR 1:1" },
			};
			// A failed compile leaves the existing program untouched, as the count of 1 below
			// shows.
			Filter.AddCmd(0x06, 7);
			foreach (var c in Cases) {
				Seen.Clear();
				// The generic error may print as HNERR_BPF_ERROR, so both spellings are folded
				// together.
				Assert.Equal(c.Seen.Split(' ')[0], Filter.CompileBPFAsmFromStr(c.Text).ToString().Replace("HNERR_BPF_ERROR", "HNERR_BPF_ERR"));
				Assert.Equal(new[] { "betBpfError " + c.Seen }, Seen.Select(x => x.Replace("HNERR_BPF_ERROR", "HNERR_BPF_ERR")));
			}
			Assert.Equal(1, Filter.InstructionsCount);

			Seen.Clear();
			// A file that cannot be opened reports line and position 0.
			Assert.Equal(PSSDKRES.HNERR_BPF_CANT_OPEN_FILE, Filter.CompileBPFAsmFromFile("/nonexistent/filter.asm"));
			// Redefining a constant only warns. The later value wins, so ret #N returns 2.
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFDefinesFromStr("#define N 1\n#define N 2"));
			Assert.Equal(new[] { "betBpfError HNERR_BPF_CANT_OPEN_FILE 0:0", "betBpfWarning HNERR_BPF_CONST_REDEFINE 2:9" }, Seen);
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromStr("ret #N"));
			Assert.Equal(2, Check(Filter.CheckPacket, Dns));
			// 10 + 0x10 = 26.
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CompileBPFAsmFromStr("ld #010\nadd #0x10\nret a"));	// decimal, not octal
			Assert.Equal(26, Check(Filter.CheckPacket, Dns));

			// Going on reports each error and returns the first; stopping ends at the first.
			Seen.Clear();
			// "foo" and "add y" each raise an error, and the first one is returned.
			Assert.Equal(PSSDKRES.HNERR_BPF_UNKNOWN_ID, Filter.CompileBPFAsmFromStr("foo\nadd y\nret #0"));
			Assert.Equal(2, Seen.Count);
			Seen.Clear();
			GoOn = false;
			Assert.Equal(PSSDKRES.HNERR_BPF_UNKNOWN_ID, Filter.CompileBPFAsmFromStr("foo\nadd y\nret #0"));
			Assert.Single(Seen);
		}

		[Fact]
		public void PssdkFilter_CompilesAsmAndDecompilesItBack()
		{
			P.HNUserFilter Filter = new P.HNUserFilter(), Back = new P.HNUserFilter();
			List<int> Errors = new List<int>();
			// Returning false stops at the first error.
			Filter.OnBPFAsmError += (s, Type, Err, Line, Pos) => { Errors.Add(Err); return false; };
			Assert.Equal(0, Filter.CompileBPFDefinesFromStr(Defines));
			Assert.Equal(0, Filter.CompileBPFAsmFromStr(DnsAsm));
			Assert.Equal(0xFFFF, Check(Filter.CheckPacket, Dns));
			Assert.Equal((int)P.Errors.HNERR_BPF_UNK_LABEL, Filter.CompileBPFAsmFromStr("ja away\nret #0"));
			Assert.Equal(new[] { (int)P.Errors.HNERR_BPF_UNK_LABEL }, Errors);

			string Text = null;
			Assert.Equal(0, Filter.DecompileBPFAsmToStr(ref Text, true));
			Assert.Equal(0, Back.CompileBPFAsmFromStr(Text));
			Assert.Equal(9, Back.InstructionsCount);
			Assert.Equal(0xFFFF, Check(Back.CheckPacket, Dns));
			Assert.Equal(0, Check(Back.CheckPacket, Web));
		}

		[Fact]
		public void Filter_StoresProgramsInTheSerializeLayout()
		{
			HNUserFilter Filter = new HNUserFilter(), Loaded = new HNUserFilter();
			HNBPF_PROGRAMM Prog = new HNBPF_PROGRAMM {
				CommandCount = 3,
				Instructions = new[] {
					new HNBPF_INSTRUCTION { Code = 0x28, k = 12 },
					new HNBPF_INSTRUCTION { Code = 0x15, jt = 0, jf = 0, k = 0x806 },
					new HNBPF_INSTRUCTION { Code = 0x16 },
				}
			};
			Prog.Serialize(Filter);
			Assert.Equal(3, Filter.InstructionsCount);
			Assert.Equal(PSSDKRES.HNERR_OK, Filter.CheckFilter());
			// Little-endian: a 32-bit count, then per instruction a 16-bit code, jt and jf bytes
			// and a 32-bit k, so 0x806 is stored as 6, 8.
			byte[] Expected = { 3, 0, 0, 0, 0x28, 0, 0, 0, 12, 0, 0, 0, 0x15, 0, 0, 0, 6, 8, 0, 0, 0x16, 0, 0, 0, 0, 0, 0, 0 };
			Assert.Equal(Expected, Program(Filter));
			// 27 bytes is one short of 4 + 3 * 8.
			Assert.Equal(PSSDKRES.HNERR_BUFFER_TOO_SMALL, Filter.SaveToMemory(new byte[27], 27));
			// 20 bytes cannot hold the 3 instructions the count announces.
			Assert.Equal(PSSDKRES.HNERR_FLT_BAD_LEN, Loaded.LoadFromMemory(Expected, 20));

			string File1 = Path.GetTempFileName();
			try {
				// The new temp file is empty and fails to load just like a missing one.
				Assert.Equal(PSSDKRES.HNERR_LOAD_FILE_ERROR, Loaded.LoadFromFile(File1));
				Assert.Equal(PSSDKRES.HNERR_LOAD_FILE_ERROR, Loaded.LoadFromFile(File1 + ".missing"));
				Assert.Equal(PSSDKRES.HNERR_OK, Filter.SaveToFile(File1));
				Assert.Equal(Expected, File.ReadAllBytes(File1));
				Assert.Equal(PSSDKRES.HNERR_OK, Loaded.LoadFromFile(File1));
			} finally {
				File.Delete(File1);
			}
			HNBPF_PROGRAMM Back = new HNBPF_PROGRAMM();
			Back.Deserialize(Loaded);
			Assert.Equal(3u, Back.CommandCount);
			Assert.Equal(Prog.Instructions, Back.Instructions);
			Assert.Equal(PSSDKRES.HNERR_SAVE_FILE_ERROR, Filter.SaveToFile("/nonexistent/filter.bpf"));
		}

		[Fact]
		public void PssdkFilter_StoresProgramsInTheSerializeLayout()
		{
			P.HNUserFilter Filter = new P.HNUserFilter(), Loaded = new P.HNUserFilter();
			P.HNBPF_PROGRAMM Prog = new P.HNBPF_PROGRAMM {
				CommandCount = 2,
				Instructions = new[] { new P.HNBPF_INSTRUCTION { Code = 0x80 }, new P.HNBPF_INSTRUCTION { Code = 0x16 } }
			};
			Prog.Serialize(Filter);
			string File1 = Path.GetTempFileName();
			try {
				Assert.Equal(0, Filter.SaveToFile(File1));
				Assert.Equal(0, Loaded.LoadFromFile(File1));
			} finally {
				File.Delete(File1);
			}
			P.HNBPF_PROGRAMM Back = new P.HNBPF_PROGRAMM();
			Back.Deserialize(Loaded);
			Assert.Equal(2, Back.CommandCount);
			Assert.Equal(Prog.Instructions, Back.Instructions);
			Assert.Equal(Dns.Length, Check(Loaded.CheckPacket, Dns));
			// 8 bytes cannot hold 4 + 2 * 8.
			Assert.Equal((int)P.Errors.HNERR_BUFFER_TOO_SMALL, Loaded.SaveToMemory(new byte[8], 8));
		}
	}
}
