/*
 * Builds, checks and runs packet filter programs inside pssdk.dll through a handle created when
 * the object is constructed. A program comes in one instruction at a time through AddCmd and
 * AddJmp, from a file or byte buffer, or as source text compiled by the native side. It can be
 * written out again to a file, a buffer or text. CheckFilter and CheckPacket then validate the
 * program and run it against a packet buffer. The native side reports errors through a callback
 * registered in the constructor, which this class raises as the OnBPFAsmError event.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Wraps one native filter handle, created in the constructor and released by Dispose or the finalizer.
	/// Every member passes that handle straight to pssdk.dll.
	/// </summary>
	public class HNUserFilter : System.ComponentModel.Component
	{
		#region Native API

		[DllImport("pssdk.dll", EntryPoint = "BpfCreate")]
		private static extern IntPtr BpfCreate();
		[DllImport("pssdk.dll", EntryPoint = "BpfDestroy")]
		private static extern int BpfDestroy(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfGetInstructionsCount")]
		private static extern int BpfGetInstructionsCount(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfClear")]
		private static extern int BpfClear(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfAddCmd")]
		private static extern int BpfAddCmd(IntPtr hFtr, short Code, int k);
		[DllImport("pssdk.dll", EntryPoint = "BpfAddJmp")]
		private static extern int BpfAddJmp(IntPtr hFtr, short Code, int k, short TrueOffset, short FalseOffset);
		[DllImport("pssdk.dll", EntryPoint = "BpfCheckFilter")]
		private static extern int BpfCheckFilter(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfGetErrInstruction")]
		private static extern int BpfGetErrInstruction(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfCheckPacket")]
		private static extern int BpfCheckPacket(IntPtr hFtr, IntPtr pPacket, int PacketSize);
		[DllImport("pssdk.dll", EntryPoint = "BpfLoadFromFileW", CharSet = CharSet.Unicode)]
		private static extern int BpfLoadFromFile(IntPtr hFtr, string FileName);
		[DllImport("pssdk.dll", EntryPoint = "BpfSaveToFileW", CharSet = CharSet.Unicode)]
		private static extern int BpfSaveToFile(IntPtr hFtr, string FileName);
		[DllImport("pssdk.dll", EntryPoint = "BpfLoadFromMemory")]
		private static extern int BpfLoadFromMemory(IntPtr hFtr, byte[] pProgramm, int Size);
		[DllImport("pssdk.dll", EntryPoint = "BpfSaveToMemory")]
		private static extern int BpfSaveToMemory(IntPtr hFtr, byte[] pProgramm, int Size);
		[DllImport("pssdk.dll", EntryPoint = "BpfGetProgrammSize")]
		private static extern int BpfGetProgrammSize(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfGetUseFastBPF")]
		private static extern bool BpfGetUseFastBPF(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfSetUseFastBPF")]
		private static extern bool BpfSetUseFastBPF(IntPtr hFtr, bool bUseFastBpf);
		[DllImport("pssdk.dll", EntryPoint = "BpfCompileToFastBPF")]
		private static extern int BpfCompileToFastBPF(IntPtr hFtr);
		[DllImport("pssdk.dll", EntryPoint = "BpfCompileBPFDefinesFromFileW", CharSet = CharSet.Unicode)]
		private static extern int BpfCompileBPFDefinesFromFile(IntPtr hFtr, string FileName);
		/// <summary>
		/// These string entry points are declared CharSet.Ansi, so the text is converted to the
		/// system ANSI code page and characters outside it may be replaced. The file-name variants
		/// instead use the Unicode W entry points.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "BpfCompileBPFDefinesFromStr", CharSet = CharSet.Ansi)]
		private static extern int BpfCompileBPFDefinesFromStr(IntPtr hFtr, string Str);
		[DllImport("pssdk.dll", EntryPoint = "BpfCompileBPFAsmFromFileW", CharSet = CharSet.Unicode)]
		private static extern int BpfCompileBPFAsmFromFile(IntPtr hFtr, string FileName);
		[DllImport("pssdk.dll", EntryPoint = "BpfCompileBPFAsmFromStr", CharSet = CharSet.Ansi)]
		private static extern int BpfCompileBPFAsmFromStr(IntPtr hFtr, string Str);
		[DllImport("pssdk.dll", EntryPoint = "BpfDecompileBPFAsmToFileW", CharSet = CharSet.Unicode)]
		private static extern int BpfDecompileBPFAsmToFile(IntPtr hFtr, string FileName, bool StrLabels);
		[DllImport("pssdk.dll", EntryPoint = "BpfDecompileBPFAsmToStr", CharSet = CharSet.Ansi)]
		private static extern int BpfDecompileBPFAsmToStr(IntPtr hFtr, System.Text.StringBuilder Str, ref int Size, bool StrLabels);
		[DllImport("pssdk.dll", EntryPoint = "BpfSetOnBPFAsmError")]
		private static extern IntPtr BpfSetOnBPFAsmError(IntPtr hFtr, CallBackOnBPFAsmError pfOnBPFAsmError, IntPtr Param);

		#endregion

		/// <summary>
		/// Zero when BpfCreate failed or after Dispose; every wrapper below passes it to native
		/// code as is.
		/// </summary>
		private IntPtr hFtr = IntPtr.Zero;

		public HNUserFilter()
		{
			InitializeComponent();

			// Create filter
			hFtr = BpfCreate();

			// When creation fails, no callback is registered and IsValid reports false.
			if (hFtr != IntPtr.Zero)
			{
				// Set CallBack
				pfOnBPFAsmError = new CallBackOnBPFAsmError(this.DoOnBPFAsmError);
				// The delegate is kept in a field for the object's lifetime, so the garbage
				// collector cannot reclaim it while the native filter still holds a pointer to it.
				// A delegate referenced only for the duration of this call could be collected and
				// leave native code calling into released memory.
				BpfSetOnBPFAsmError(hFtr, pfOnBPFAsmError, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Releases the native filter of one never disposed, on the finalizer thread.
		/// </summary>
		~HNUserFilter()
		{
			// Destroy filter
			if (hFtr != IntPtr.Zero)
			{
				BpfDestroy(hFtr);
			}
		}

		[Browsable(false)]
		public bool IsValid
		{
			get
			{
				return (hFtr != IntPtr.Zero);
			}
		}

		[Browsable(false)]
		public IntPtr Handle
		{
			get
			{
				return (hFtr);
			}
		}

		#region Getters and Setters

		[Browsable(false)]
		public int InstructionsCount
		{
			get
			{
				return (BpfGetInstructionsCount(hFtr));
			}
		}

		[Browsable(false)]
		public int ErrInstruction
		{
			get
			{
				return (BpfGetErrInstruction(hFtr));
			}
		}

		[Browsable(false)]
		public int ProgrammSize
		{
			get
			{
				return (BpfGetProgrammSize(hFtr));
			}
		}

		/// <summary>
		/// Unlike the other properties, this one carries no [Browsable(false)], so it appears in
		/// the designer's property grid.
		/// </summary>
		public bool UseFastUserFilter
		{
			set
			{
				BpfSetUseFastBPF(hFtr, value);
			}
			get
			{
				return (BpfGetUseFastBPF(hFtr));
			}
		}

		#endregion

		#region Filter API

		public PSSDKRES Clear()
		{
			return ((PSSDKRES)(BpfClear(hFtr)));
		}
		public PSSDKRES AddCmd(short Code, int k)
		{
			return ((PSSDKRES)(BpfAddCmd(hFtr, Code, k)));
		}
		public PSSDKRES AddJmp(short Code, int k, short TrueOffset, short FalseOffset)
		{
			return((PSSDKRES)(BpfAddJmp(hFtr, Code, k, TrueOffset, FalseOffset)));
		}
		public PSSDKRES CheckFilter()
		{
			return((PSSDKRES)(BpfCheckFilter(hFtr)));
		}
		public int CheckPacket(IntPtr pPacket, int PacketSize)
		{
			// Returns the native int unconverted, while the other filter methods cast their result
			// to PSSDKRES.
			return (BpfCheckPacket(hFtr, pPacket, PacketSize));
		}
		public PSSDKRES LoadFromFile(string FileName)
		{
			return ((PSSDKRES)(BpfLoadFromFile(hFtr, FileName)));
		}
		public PSSDKRES SaveToFile(string FileName)
		{
			return ((PSSDKRES)(BpfSaveToFile(hFtr, FileName)));
		}
		public PSSDKRES LoadFromMemory(byte[] pProgramm, int Size)
		{
			// Size is passed as given and is not compared with pProgramm.Length here; the array
			// reaches native code as a pointer to its first element.
			return ((PSSDKRES)(BpfLoadFromMemory(hFtr, pProgramm, Size)));
		}
		public PSSDKRES SaveToMemory(byte[] pProgramm, int Size)
		{
			return ((PSSDKRES)(BpfSaveToMemory(hFtr, pProgramm, Size)));
		}

		public PSSDKRES CompileToFastBPF()
		{
			return ((PSSDKRES)(BpfCompileToFastBPF(hFtr)));
		}

		public PSSDKRES CompileBPFDefinesFromFile(string FileName)
		{
			return ((PSSDKRES)(BpfCompileBPFDefinesFromFile(hFtr, FileName)));
		}
		public PSSDKRES CompileBPFDefinesFromStr(string Str)
		{
			return ((PSSDKRES)(BpfCompileBPFDefinesFromStr(hFtr, Str)));
		}
		public PSSDKRES CompileBPFAsmFromFile(string FileName)
		{
			return ((PSSDKRES)(BpfCompileBPFAsmFromFile(hFtr, FileName)));
		}
		public PSSDKRES CompileBPFAsmFromStr(string Str)
		{
			return ((PSSDKRES)(BpfCompileBPFAsmFromStr(hFtr, Str)));
		}
		public PSSDKRES DecompileBPFAsmToFile(string FileName, bool StrLabels)
		{
			return ((PSSDKRES)(BpfDecompileBPFAsmToFile(hFtr,
				FileName, StrLabels)));
		}
		public PSSDKRES DecompileBPFAsmToStr(ref string Str, bool StrLabels)
		{
			// Makes two native calls. The first passes a null buffer and only fills Size with the
			// needed length. If that length is nonzero, one extra slot is added for the
			// terminating null and the second call writes into a StringBuilder of that capacity; a
			// reported Size of 120 gives capacity 121. When Size stays 0, Str keeps its previous
			// value and the first call's result is returned.
			int Err, Size=0;
			Err = BpfDecompileBPFAsmToStr(hFtr, null, ref Size, StrLabels);
			if (Size != 0)
			{
				Size++;
				System.Text.StringBuilder _Str;
				_Str = new System.Text.StringBuilder(Size);
				Err = BpfDecompileBPFAsmToStr(hFtr, _Str, ref Size, StrLabels);
				Str = _Str.ToString();
			}
			return ((PSSDKRES)(Err));
		}

		#endregion

		#region Events

		private delegate bool CallBackOnBPFAsmError(IntPtr Param, int ErrType, int Err, int Line, int Pos);
		private CallBackOnBPFAsmError pfOnBPFAsmError;

		private OnBPFAsmErrorEventHandler asmErrorHandlers;
		public event OnBPFAsmErrorEventHandler OnBPFAsmError
		{
			// Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
			// handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.asmErrorHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.asmErrorHandlers -= value; }
		}

		/// <summary>
		/// Native code calls this through pfOnBPFAsmError. With no subscribers it returns false;
		/// with several, it returns the last handler's result, as any multicast delegate with a
		/// return value does.
		/// </summary>
		private bool DoOnBPFAsmError(IntPtr Param, int ErrType, int Err, int Line, int Pos)
		{
			if (asmErrorHandlers == null) return(false);
			// The raw ints are cast to HNBpfErrorType and PSSDKRES without range checks.
			return(asmErrorHandlers (this, (HNBpfErrorType)ErrType, (PSSDKRES)Err, Line, Pos));
		}

		#endregion

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The native filter is destroyed here only on an explicit Dispose; on the
				// finalizer path the destructor above releases it instead.
				if (hFtr != IntPtr.Zero)
				{
					BpfDestroy(hFtr);
					// Zeroing the handle makes IsValid false and keeps the destructor from
					// destroying the same filter a second time.
					hFtr = IntPtr.Zero;
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
