/*
 * Wraps a native packet queue held in the unmanaged pointer hQue and exposes it as a Component.
 * Every property and method passes hQue to a matching Module1.Que* function and converts the raw
 * result: integer codes are cast to PSSDKRES, and nonzero flags become true. The five events are
 * raised through public raise_ methods, and the private Do* handlers forward callback-shaped
 * arguments to them with this as the sender. Dispose(true) runs FreeResources, which disposes the
 * container, unhooks the callbacks and destroys the handle, leaving hQue null and IsValid false.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using dorlaTor.PSSDK;

namespace dorlaTor.PSSDK
{
    public class HNQueue : Component
    {
        /// <summary>
        /// Native queue handle. A non-null value means it is owned here and is destroyed once in
        /// FreeResources.
        /// </summary>
        private unsafe void* hQue;
        
        /// <summary>
        /// Each raise_ method below reads its event once through ?.Invoke, so raising with no
        /// subscribers does nothing, and a handler removed on another thread between the check and
        /// the call cannot cause a null reference.
        /// </summary>
        public event OnThreadBeginEventHandler OnThreadBegin;
        public event OnThreadEndEventHandler OnThreadEnd;
        public event OnPacketReceiveEventHandler OnPacketReceive;
        public event OnPacketsReceiveEventHandler OnPacketsReceive;
        public event OnDeleteItemsEventHandler OnDeleteItems;

        /// <summary>
        /// These private delegate types follow the callback argument lists: every one begins with
        /// Param, and the thread-level ones also carry ThParam. The Do* methods further down have
        /// matching signatures.
        /// </summary>
        private delegate void CallBackOnThreadBegin(System.IntPtr Param, ref System.IntPtr ThParam);
        private CallBackOnThreadBegin pfOnThreadBegin = null;
        private delegate void CallBackOnThreadEnd(System.IntPtr Param, System.IntPtr ThParam);
        private CallBackOnThreadEnd pfOnThreadEnd = null;
        private delegate void CallBackOnPacketReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, UInt32 IncPacketSize);
        private CallBackOnPacketReceive pfOnPacketReceive = null;
        private delegate void CallBackOnPacketsReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPackets, UInt32 Count);
        private CallBackOnPacketsReceive pfOnPacketsReceive = null;
        private delegate void CallBackOnDeleteItems(System.IntPtr Param);
        private CallBackOnDeleteItems pfOnDeleteItems = null;
        
        /// <summary>
        /// ThParam is passed by ref to the handlers, so a handler can assign it. DoOnThreadBegin
        /// forwards its own ref parameter, so the new value reaches that method's caller as well.
        /// </summary>
        public void raise_OnThreadBegin(Object sender, ref System.IntPtr ThParam)
        {
            this.OnThreadBegin?.Invoke(sender, ref ThParam);
        }
        
        public void raise_OnThreadEnd(Object sender, System.IntPtr ThParam)
        {
            this.OnThreadEnd?.Invoke(sender, ThParam);
        }

        public void raise_OnPacketReceive(Object sender, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, UInt32 IncPacketSize)
        {
            this.OnPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
        }

        public void raise_OnPacketsReceive(Object sender, System.IntPtr ThParam, System.IntPtr hPackets, UInt32 Count)
        {
            this.OnPacketsReceive?.Invoke(sender, ThParam, hPackets, Count);
        }

        public void raise_OnDeleteItems(Object sender)
        {
            this.OnDeleteItems?.Invoke(sender);
        }
        
        /// <summary>
        /// The container exists only once InitializeComponent has run, which is why FreeResources
        /// checks it for null before disposing it.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Teardown. It unhooks all five callbacks first so worker threads cannot reach managed
        /// delegates while QueDestroy runs.
        /// </summary>
        private unsafe void FreeResources()
        {
            if (components != null)
                this.components.Dispose();

            if (hQue != null)
            {
                Module1.QueSetOnThreadBegin(hQue, System.IntPtr.Zero, 0);
                Module1.QueSetOnThreadEnd(hQue, System.IntPtr.Zero, 0);
                Module1.QueSetOnPacketRecv(hQue, System.IntPtr.Zero, 0);
                Module1.QueSetOnPacketsRecv(hQue, System.IntPtr.Zero, 0);
                Module1.QueSetOnDeleteItems(hQue, System.IntPtr.Zero, 0);
                
                Module1.QueDestroy(hQue);
                // Clearing the pointer makes IsValid return false and makes a second call skip
                // this block.
                hQue = null;
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Browsable(false) hides the property from the designer's property grid. It reports true
        /// whenever hQue is non-null.
        /// </summary>
        [Browsable(false)]
        public unsafe bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (hQue != null);
            }
        }

        [Browsable(false)]
        public unsafe IntPtr Handle
        {
            get
            {   
                // This returns the raw pointer as an IntPtr, or IntPtr.Zero when there is no
                // handle.
                return (IntPtr)hQue;
            }
        }

        /// <summary>
        /// The getter and setter forward straight to native code with no managed validation or
        /// caching, so every read queries Module1 again.
        /// </summary>
        public unsafe UInt32 ItemsCount
        {
            get
            {
                return Module1.QueGetItemsCount(hQue);
            }
            set
            {
                Module1.QueSetItemsCount(hQue, value);
            }
        }

        public unsafe UInt32 MaxPacketSize
        {
            get
            {
                return Module1.QueGetMaxPacketSize(hQue);
            }
            set
            {
                Module1.QueSetMaxPacketSize(hQue, value);
            }
        }

        [Browsable(false)]
        public unsafe UInt64 AllocatedSize
        {
            get 
            {
                return Module1.QueGetAllocatedSize(hQue);
            }
        }

        [Browsable(false)]
        public unsafe UInt32 FreeCount
        {
            get 
            {
                return Module1.QueGetFreeCount(hQue);
            }
        }

        [Browsable(false)]
        public unsafe UInt32 FullCount
        {
            get 
            {
                return Module1.QueGetFullCount(hQue);
            }
        }

        public unsafe bool OrderingById
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The native getter returns an integer, and any nonzero value maps to true. The
                // setter sends 1 for true and 0 for false.
                return (Module1.QueGetOrderingById(hQue) != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.QueSetOrderingById(hQue, (value ? 1 : 0));
            }
        }

        public unsafe bool ReceiveManyAtOnce
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (Module1.QueGetReceiveManyAtOnce(hQue) != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.QueSetReceiveManyAtOnce(hQue, (value ? 1 : 0));
            }
        }

        /// <summary>
        /// The raw unsigned result is only cast to PSSDKRES and never turned into an exception, so
        /// callers must inspect the returned code.
        /// </summary>
        public unsafe PSSDKRES AllocItems()
        {
            return (PSSDKRES)Module1.QueAllocItems(hQue);
        }

        public unsafe PSSDKRES FreeItems()
        {
            return (PSSDKRES)Module1.QueFreeItems(hQue);
        }

        public unsafe PSSDKRES Start()
        {
            return (PSSDKRES)Module1.QueStart(hQue);
        }

        public unsafe PSSDKRES Stop()
        {
            return (PSSDKRES)Module1.QueStop(hQue);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsStarted()
        {
            return (Module1.QueIsStarted(hQue) != 0);
        }

        /// <summary>
        /// Milliseconds is cast to UInt32 without a check, so a negative value wraps around: -1
        /// becomes 4294967295.
        /// </summary>
        public unsafe IntPtr Get_FreeItem(int Milliseconds)
        {
            return (IntPtr)Module1.QueGetFreeItem(hQue, (UInt32)Milliseconds);
        }

        public unsafe void Return_FreeItem(IntPtr hPacket)
        {   
            // The IntPtr is turned back into a raw pointer with ToPointer and passed together with
            // this.hQue.
            Module1.QueReturnFreeItem(this.hQue, hPacket.ToPointer());
        }

        public unsafe IntPtr Get_FullItem(int Milliseconds)
        {
            // This uses the same unchecked UInt32 cast of Milliseconds as Get_FreeItem. The
            // returned pointer is wrapped in an IntPtr as it is.
            return (IntPtr)Module1.QueGetFullItem(hQue, (UInt32)Milliseconds);
        }

        public unsafe void Return_FullItem(IntPtr hPacket)
        {
            Module1.QueReturnFullItem(this.hQue, hPacket.ToPointer());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnblockWaitFree()
        {
            // The native call's nonzero result becomes true.
            return (Module1.QueUnblockWaitFree(hQue) != 0);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnblockWaitFull()
        {
            return (Module1.QueUnblockWaitFull(hQue) != 0);
        }

        /// <summary>
        /// Each Do* handler drops the Param argument and raises its event with this as the sender,
        /// passing the remaining arguments through unchanged.
        /// </summary>
        private void DoOnThreadBegin(System.IntPtr Param, ref System.IntPtr ThParam)
        {
            this.raise_OnThreadBegin(this, ref ThParam);
        }

        private void DoOnThreadEnd(System.IntPtr Param, System.IntPtr ThParam)
        {
            this.raise_OnThreadEnd(this, ThParam);
        }

        private void DoOnPacketReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, UInt32 IncPacketSize)
        {
            this.raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
        }

        private void DoOnPacketsReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPackets, UInt32 Count)
        {
            this.raise_OnPacketsReceive(this, ThParam, hPackets, Count);
        }

        private void DoOnDeleteItems(System.IntPtr Param)
        {
            this.raise_OnDeleteItems(this);
        }

        /// <summary>
        /// With disposing true, native teardown runs first, and base.Dispose sits in finally so it
        /// still runs if FreeResources throws. On the false path, which a Component finalizer
        /// takes, FreeResources is skipped, so the native handle is released only through an
        /// explicit Dispose.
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
}
