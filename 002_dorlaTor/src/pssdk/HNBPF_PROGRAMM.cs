/*
 * Converts a filter program to and from the byte layout an HNUserFilter loads and saves: an int
 * count, then each instruction's Code, jt, jf and k. Serialize writes that layout and loads it
 * into the filter; Deserialize reads it back from the filter's saved copy.
 */
namespace pssdk
{
using System.IO;

    public struct HNBPF_PROGRAMM
    {
      public int                  CommandCount;
      public HNBPF_INSTRUCTION[]  Instructions;


      public void Serialize(HNUserFilter BpfObj)
      {
        // A zero count, or one that disagrees with the array length, loads nothing and leaves the
        // filter as it was.
        if(CommandCount==0 || CommandCount!=Instructions.Length) return;
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write(CommandCount);
        for (int i = 0; i < Instructions.Length; i++)
        {
          bw.Write(Instructions[i].Code);
          bw.Write(Instructions[i].jt);
          bw.Write(Instructions[i].jf);
          bw.Write(Instructions[i].k);
        };
        BpfObj.LoadFromMemory(ms.GetBuffer(), (int) ms.Length);
      }

      public void Deserialize(HNUserFilter BpfObj)
      {
        int cnt = BpfObj.InstructionsCount;
        if (cnt == 0) { CommandCount = 0; Instructions = new HNBPF_INSTRUCTION[0]; return; }
        // The array size comes from InstructionsCount, not from the count read at the start of the
        // buffer.
        Instructions = new HNBPF_INSTRUCTION[cnt];
        MemoryStream ms =  new MemoryStream();
        // SetLength zero-fills the stream so GetBuffer exposes a writable array of at least
        // ProgrammSize bytes for the native copy.
        ms.SetLength(BpfObj.ProgrammSize);
        BpfObj.SaveToMemory(ms.GetBuffer(), (int)ms.Length);
        BinaryReader br = new BinaryReader(ms);
        CommandCount = br.ReadInt32();
        for (int i = 0; i < Instructions.Length; i++)
        {
          Instructions[i].Code = br.ReadInt16();
          Instructions[i].jt = br.ReadByte();
          Instructions[i].jf = br.ReadByte();
          Instructions[i].k = br.ReadInt32();
        };

      }
    }

}
