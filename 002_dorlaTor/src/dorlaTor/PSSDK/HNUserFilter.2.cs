/*
 * Wraps a native BPF filter held in the unmanaged pointer hFtr as a Component. Each member passes
 * hFtr to a Module1.Bpf* function and casts the result to PSSDKRES, int or bool. The two compile
 * methods copy the source string into unmanaged ANSI memory for the duration of the call. A single
 * event reports assembler errors and returns the handler's bool. HNBPF_INSTRUCTION and
 * HNBPF_PROGRAMM hold a managed copy of a program: Serialize packs it into a byte buffer for the
 * filter's LoadFromMemory, and Deserialize sizes a buffer from ProgrammSize, has SaveToMemory fill
 * it, and reads the instructions back.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using dorlaTor.PSSDK;

namespace dorlaTor.PSSDK
{
    public class HNUserFilter : Component
    {
        /// <summary>
        /// Native filter handle. A non-null value means it is owned here and is destroyed once in
        /// FreeResources.
        /// </summary>
        private unsafe void* hFtr;
        
        public event OnBPFAsmErrorEventHandler OnBPFAsmError;

        /// <summary>
        /// The bool return value is marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool CallBackOnBPFAsmError(System.IntPtr Param, int ErrType, UInt32 Err, int Line, int Pos);
        private CallBackOnBPFAsmError pfOnBPFAsmError = null;
        
        /// <summary>
        /// With no subscribers the result is false. When several handlers are attached, the
        /// multicast call returns only the last handler's result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool raise_OnBPFAsmError(Object sender, HNBpfErrorType ErrType, PSSDKRES Err, int Line, int Pos)
        {
            if (OnBPFAsmError != null) 
                return OnBPFAsmError(sender, ErrType, Err, Line, Pos);
            else
                return false;
        }

        /// <summary>
        /// The container is created by InitializeComponent and disposed in FreeResources if it
        /// exists.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Teardown: it releases the container, then detaches the native error callback before
        /// destroying the handle.
        /// </summary>
        private unsafe void FreeResources()
        {
            if (components != null)
                this.components.Dispose();

            if (hFtr != null)
            {
                Module1.BpfSetOnBPFAsmError(hFtr, IntPtr.Zero, 0);

                Module1.BpfDestroy(hFtr);
                // Clearing the pointer makes IsValid false and makes repeated calls skip this
                // block.
                hFtr = null;
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        [Browsable(false)]
        public unsafe bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (hFtr != null);
            }
        }

        [Browsable(false)]
        public unsafe IntPtr Handle
        {
            get
            {
                return (IntPtr)hFtr;
            }
        }

        [Browsable(false)]
        public unsafe int InstructionsCount
        {
            get 
            {
                // Deserialize uses this value as the number of instructions to allocate and read.
                return (int)Module1.BpfGetInstructionsCount(hFtr);
            }
        }

        [Browsable(false)]
        public unsafe int ErrInstruction
        {
            get
            {
                return (int)Module1.BpfGetErrInstruction(hFtr);
            }
        }

        [Browsable(false)]
        public unsafe int ProgrammSize
        {
            get
            {
                // Deserialize uses this value as the byte length of the buffer it passes to
                // SaveToMemory.
                return (int)Module1.BpfGetProgrammSize(hFtr);
            }
        }

        public unsafe bool UseFastUserFilter
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Any nonzero native value means true. The setter sends 1 or 0.
                return (Module1.BpfGetUseFastBPF(hFtr) != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.BpfSetUseFastBPF(hFtr, (value ? 1 : 0));
            }
        }

        public unsafe PSSDKRES Clear()
        {
            return (PSSDKRES)Module1.BpfClear(hFtr);
        }
        
        public unsafe PSSDKRES AddCmd(short Code, int k)
        {
            // Casting k to UInt32 keeps its bit pattern, so -1 is passed as 4294967295.
            return (PSSDKRES)Module1.BpfAddCmd(hFtr, Code, (UInt32)k);
        }

        public unsafe PSSDKRES AddJmp(short Code, int k, short TrueOffset, short FalseOffset)
        {
            // Same as AddCmd, with k cast to UInt32 and the true and false offsets passed as
            // 16-bit values.
            return (PSSDKRES)Module1.BpfAddJmp(hFtr, Code, (UInt32)k, TrueOffset, FalseOffset);
        }
        
        public unsafe PSSDKRES CheckFilter()
        {
            return (PSSDKRES)Module1.BpfCheckFilter(hFtr);
        }

        public unsafe int CheckPacket(IntPtr pPacket, int PacketSize)
        {
            // PacketSize is cast to UInt32 without a check, and the native unsigned result is
            // returned cast to int.
            return (int)Module1.BpfCheckPacket(hFtr, pPacket.ToPointer(), (UInt32)PacketSize);
        }

        public unsafe PSSDKRES CompileToFastBPF()
        {
            return (PSSDKRES)Module1.BpfCompileToFastBPF(hFtr);
        }

        public unsafe PSSDKRES CompileBPFDefinesFromStr(string Str)
        {
            // StringToHGlobalAnsi copies Str into unmanaged memory as null-terminated ANSI text. A
            // null Str yields IntPtr.Zero.
            IntPtr pStr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Str);

            sbyte* szStr = (sbyte*)pStr.ToPointer();

            UInt32 iRes = Module1.BpfCompileBPFDefinesFromStr(hFtr, szStr);

            // Rebuilding the IntPtr from szStr gives the same address as pStr, so FreeHGlobal
            // releases exactly the block allocated above, after the native call has finished with
            // it.
            IntPtr hGlobalStr = new IntPtr((void*) szStr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(hGlobalStr);

            return (PSSDKRES)iRes;
        }

        public unsafe PSSDKRES CompileBPFAsmFromStr(string Str)
        {
            IntPtr pStr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Str);

            sbyte* szStr = (sbyte*)pStr.ToPointer();

            // This follows the same marshalling as CompileBPFDefinesFromStr: allocate an ANSI
            // copy, call, then free it.
            UInt32 iRes = Module1.BpfCompileBPFAsmFromStr(hFtr, szStr);

            IntPtr hGlobalStr = new IntPtr((void*) szStr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(hGlobalStr);

            return (PSSDKRES)iRes;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool DoOnBPFAsmError(IntPtr Param, int ErrType, UInt32 Err, int Line, int Pos)
        {
            // The raw integers are cast to HNBpfErrorType and PSSDKRES, and the handler's bool
            // goes back as the callback's result.
            return this.raise_OnBPFAsmError(this, (HNBpfErrorType)ErrType, (PSSDKRES)Err, Line, Pos);
        }

        /// <summary>
        /// FreeResources runs only on explicit disposal, and base.Dispose(true) is in finally so it
        /// runs even if teardown throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    FreeResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }

    /// <summary>
    /// Serialize writes the fields in this order as 2 + 1 + 1 + 4 bytes, so each instruction takes
    /// 8 bytes.
    /// </summary>
    public class HNBPF_INSTRUCTION
    {
        public Int16 Code;
        public byte jt;
        public byte jf;
        public Int32 k;

        public HNBPF_INSTRUCTION() { }
    }

    /// <summary>
    /// CommandCount must equal Instructions.Length, or Serialize writes nothing.
    /// </summary>
    public class HNBPF_PROGRAMM
    {
        public UInt32 CommandCount;
        public HNBPF_INSTRUCTION[] Instructions;

        public void Serialize(HNUserFilter BpfObj)
        {
            int i;

            System.IO.MemoryStream MemStream = null;
            System.IO.BinaryWriter WriteStream = null;

            // A zero count returns before Instructions is read. A nonzero count with a mismatched
            // array also returns silently, and the filter is not changed.
            if (CommandCount == 0 || (int)CommandCount != Instructions.Length)
                return;

            MemStream = new System.IO.MemoryStream();
            WriteStream = new System.IO.BinaryWriter(MemStream);

            // The layout is a 4-byte count followed by 8 bytes per instruction, little-endian as
            // BinaryWriter writes it. For example, two instructions give 4 + 2 × 8 = 16 bytes.
            WriteStream.Write(CommandCount);

            for (i = 0; i < Instructions.Length; i++)
            {
                WriteStream.Write(Instructions[i].Code);
                WriteStream.Write(Instructions[i].jt);
                WriteStream.Write(Instructions[i].jf);
                WriteStream.Write(Instructions[i].k);
            }

            // GetBuffer returns the stream's whole backing array, which can be longer than the
            // data, so the real Length is passed as the size.
            BpfObj.LoadFromMemory(MemStream.GetBuffer(), (UInt32)MemStream.Length);
        }

        public void Deserialize(HNUserFilter BpfObj)
        {
            int i;

            System.IO.MemoryStream MemStream = null;
            System.IO.BinaryReader ReadStream = null;

            // When there are zero instructions, the fields are emptied and the method returns.
            int ArraySize = BpfObj.InstructionsCount;
            // A zero count empties both fields and returns without reading from the filter.
            if (ArraySize == 0)
            {
                CommandCount = 0;
                this.Instructions = new HNBPF_INSTRUCTION[0];
                return;
            }

            this.Instructions = new HNBPF_INSTRUCTION[ArraySize];

            MemStream = new System.IO.MemoryStream();
            // SetLength allocates and zero-fills the buffer, so GetBuffer returns an array of
            // at least ProgrammSize bytes for native code to fill.
            MemStream.SetLength(BpfObj.ProgrammSize);

            BpfObj.SaveToMemory(MemStream.GetBuffer(), (UInt32)MemStream.Length);

            ReadStream = new System.IO.BinaryReader(MemStream);

            // The header count is stored as read from the buffer, while the loop runs ArraySize
            // times from InstructionsCount. If ProgrammSize is shorter than 4 + 8 × ArraySize,
            // BinaryReader throws EndOfStreamException.
            CommandCount = ReadStream.ReadUInt32();

            for (i = 0; i < ArraySize; i++)
            {
                this.Instructions[i] = new HNBPF_INSTRUCTION();

                // Fields are read in the same order and widths that Serialize writes them.
                this.Instructions[i].Code = ReadStream.ReadInt16();
                this.Instructions[i].jt = ReadStream.ReadByte();
                this.Instructions[i].jf = ReadStream.ReadByte();
                this.Instructions[i].k = ReadStream.ReadInt32();
            }
        }
    }
}
