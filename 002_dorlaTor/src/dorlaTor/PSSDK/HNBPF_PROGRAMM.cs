/*
 * Converts a program of filter instructions to and from a flat binary image shared with an
 * HNUserFilter. Serialize writes a UInt32 count, then 8 bytes per instruction (Int16 code, byte
 * jt, byte jf, Int32 k) through BinaryWriter, and passes the bytes to LoadFromMemory. Deserialize
 * sizes a stream to the filter's ProgrammSize, lets SaveToMemory fill it, and reads the same
 * layout back.
 */
using System;
using System.IO;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNBPF_PROGRAMM.
	/// </summary>

	public class HNBPF_INSTRUCTION
    {
		/// <summary>
		/// Fields are written and read in declaration order, so reordering them changes the binary
		/// layout.
		/// </summary>
		public Int16 Code;
        public byte jt;
        public byte jf;
        public Int32 k;
    }

	public class HNBPF_PROGRAMM
    {

		/// <summary>
		/// Serialize writes nothing unless this equals Instructions.Length.
		/// </summary>
		public uint CommandCount;

		public HNBPF_INSTRUCTION[] Instructions;

		public void Serialize(HNUserFilter BpfObj)
		{
			uint sz = CommandCount;
			// For example, CommandCount 3 with two instructions returns at once and leaves the
			// filter as it was.
			if(sz == 0 || (sz) != Instructions.Length)
			{
				return;
			}
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(CommandCount);
			foreach(HNBPF_INSTRUCTION ins in Instructions)
			{
				writer.Write(ins.Code);
				writer.Write(ins.jt);
				writer.Write(ins.jf);
				writer.Write(ins.k);
			}
			// GetBuffer can be longer than the data written, so stream.Length gives the true size:
			// 4 + 3 * 8 = 28 bytes for three instructions.
			BpfObj.LoadFromMemory(stream.GetBuffer(), (uint)stream.Length);
		}

		public void Deserialize(HNUserFilter BpfObj)
		{
			// The array size comes from InstructionsCount, not from the count stored in the
			// buffer.
			int sz = BpfObj.InstructionsCount;
			if(sz == 0)
			{
				CommandCount = 0;
				Instructions = new HNBPF_INSTRUCTION[0];
				return;
			}
			Instructions = new HNBPF_INSTRUCTION[sz];
			MemoryStream stream = new MemoryStream();
			// SetLength makes GetBuffer expose at least ProgrammSize bytes for the native side to
			// fill. Reading then starts at position 0.
			stream.SetLength((Int64)BpfObj.ProgrammSize);
			BpfObj.SaveToMemory(stream.GetBuffer(), (uint)stream.Length);
			BinaryReader reader = new BinaryReader(stream);
			// This stored count is kept in CommandCount, but the loop runs over the array sized
			// from InstructionsCount.
			CommandCount = reader.ReadUInt32();
			for(int n=0; n<Instructions.Length; ++n)
			{
				Instructions[n] = new HNBPF_INSTRUCTION();
				Instructions[n].Code = reader.ReadInt16();
				Instructions[n].jt = reader.ReadByte();
				Instructions[n].jf = reader.ReadByte();
				Instructions[n].k = reader.ReadInt32();
			}
		}
	}
}
