/*
 * Wraps a native filter handle held in hFtr and forwards each operation to a Module1 function.
 * Instructions are added one at a time with AddCmd and AddJmp, or compiled from assembly or define
 * text passed in as ANSI strings. CheckFilter, CompileToFastBPF and CheckPacket then act on the
 * loaded program. DoOnBPFAsmError matches the native error callback: it converts the raw integers
 * to HNBpfErrorType and PSSDKRES and returns the handler's bool. Disposal follows the same pattern
 * as the queue wrapper, clearing the callback before destroying the handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNUserFilter.
	/// </summary>
	public class HNUserFilter : System.ComponentModel.Component
	{
		/// <summary>
		/// Null means no native filter exists. Members pass this handle to Module1 without checking
		/// it.
		/// </summary>
		private unsafe void* hFtr = null;

		/// <summary>
		/// U1 marshals the bool return value as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private delegate bool CallBackOnBPFAsmError(
			IntPtr Param, 
			int ErrType,
			uint Err,
			int Line,
			int Pos
			);

		private CallBackOnBPFAsmError pfOnBPFAsmError;

		public event OnBPFAsmErrorEventHandler OnBPFAsmError;

		public bool raise_OnBPFAsmError(System.Object sender, dorlaTor.PSSDK.HNBpfErrorType ErrType, dorlaTor.PSSDK.PSSDKRES Err, System.Int32 Line, System.Int32 Pos)
		{
			// With no handler the result is false; with several handlers, the last one's return
			// value is used.
			if ((OnBPFAsmError != null))
			{
				return OnBPFAsmError(sender, ErrType, Err, Line, Pos);
			}
			return false;
		}
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HNUserFilter()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		unsafe private void DisposeInternal()
		{
			if (components != null)
			{
				components.Dispose();
			}
			if (hFtr != null)
			{					
				// The error callback is cleared before BpfDestroy, and the handle is then nulled
				// so IsValid turns false.
				Module1.BpfSetOnBPFAsmError(hFtr, 0, 0);
				Module1.BpfDestroy(hFtr);
				hFtr = null;
			}
		}
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				return (hFtr)!=null;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)this.hFtr;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe Int32 InstructionsCount
		{
			get
			{
				// The native count is cast to Int32 unchecked.
				return (Int32)Module1.BpfGetInstructionsCount(hFtr);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe Int32 ErrInstruction
		{
			get
			{
				return (Int32)Module1.BpfGetErrInstruction(hFtr);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe Int32 ProgrammSize
		{
			get
			{
				// HNBPF_PROGRAMM.Deserialize uses this value to size its read buffer.
				return (Int32)Module1.BpfGetProgrammSize(hFtr);
			}
		}

		public unsafe bool UseFastUserFilter
		{
			get
			{
				return Module1.BpfGetUseFastBPF(hFtr) != 0;
			}
			set
			{
				Module1.BpfSetUseFastBPF(hFtr,
					value == true ? 1 : 0
				);
			}
		}

		unsafe public PSSDKRES Clear()
		{
			return (PSSDKRES)Module1.BpfClear(
				hFtr
				);
		}

		unsafe public PSSDKRES AddCmd(Int16 Code, Int32 K)
		{
			// K is cast to UInt32 unchecked, so -1 is passed as 0xFFFFFFFF with the same bits.
			return (PSSDKRES)Module1.BpfAddCmd(
				hFtr,
				Code,
				(UInt32)K
				);
		}

		unsafe public PSSDKRES AddJmp(Int16 Code, Int32 K, Int16 TrueOffset, Int16 FalseOffset)
		{
			return (PSSDKRES)Module1.BpfAddJmp(
				hFtr,
				Code,
				(UInt32)K,
				TrueOffset,
				FalseOffset
				);
		}

		unsafe public PSSDKRES CheckFilter()
		{
			return (PSSDKRES)Module1.BpfCheckFilter(
				hFtr
				);
		}

		unsafe public Int32 CheckPacket(
			IntPtr pPacket,
			Int32 PacketSize
			)
		{
			// The native result is returned as a raw Int32, not as a PSSDKRES.
			return (Int32)Module1.BpfCheckPacket(
				hFtr,
				pPacket.ToPointer(),
				(UInt32)PacketSize
				);
		}

		unsafe public PSSDKRES CompileToFastBPF()
		{
			return (PSSDKRES)Module1.BpfCompileToFastBPF(
				hFtr
				);
		}

		unsafe public PSSDKRES CompileBPFDefinesFromStr(String Str)
		{
			sbyte* pStr;
			// Copies the string into unmanaged memory as null-terminated ANSI, replacing
			// characters the code page lacks.
			IntPtr hGlobal = Marshal.StringToHGlobalAnsi(Str);
			pStr = (sbyte*)hGlobal.ToPointer();
			UInt32 ret = Module1.BpfCompileBPFDefinesFromStr(hFtr, pStr);
			// Rebuilding the IntPtr from pStr gives the same address, which is then freed once the
			// native call returns.
			hGlobal = new IntPtr(pStr);
			Marshal.FreeHGlobal(hGlobal);
			return (PSSDKRES)ret;
		}

		unsafe public PSSDKRES CompileBPFAsmFromStr(String Str)
		{
			sbyte* pStr;
			IntPtr hGlobal = Marshal.StringToHGlobalAnsi(Str);
			pStr = (sbyte*)hGlobal.ToPointer();
			UInt32 ret = Module1.BpfCompileBPFAsmFromStr(hFtr, pStr);
			hGlobal = new IntPtr(pStr);
			Marshal.FreeHGlobal(hGlobal);
			return (PSSDKRES)ret;
		}

		private bool DoOnBPFAsmError(
			IntPtr Param, 
			int ErrType,
			uint Err,
			int Line,
			int Pos
			)
		{
			// The return value goes back to the native caller; it is false when no handler is
			// attached.
			return raise_OnBPFAsmError(
				this,
				(HNBpfErrorType)ErrType,
				(PSSDKRES)Err, 
				Line, 
				Pos
				);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(System.Boolean disposing)
		{
			// As in the queue wrapper, native teardown happens only on the disposing path, and
			// base.Dispose runs even if it fails.
			if (disposing)
			{
				try
				{
					DisposeInternal();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
