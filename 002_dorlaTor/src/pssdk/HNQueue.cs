/*
 * Wraps one native packet queue handle from pssdk.dll. The constructor creates the queue and
 * registers four callbacks, and each callback raises a public event with this queue as sender; the
 * finalizer destroys the handle. The remaining members forward to native calls on the handle:
 * counts and sizes, allocating and freeing items, starting and stopping, taking free and full
 * items with a millisecond argument and handing them back, and unblocking waits on either kind of
 * item.
 */
namespace pssdk
{
using System;
using System.Runtime.InteropServices;

       //HNQueue object
       public class HNQueue : IEventsHNQueue
       {
        // callbacks
        private CallBackOnThreadBegin   pfOnThreadBegin;
        /// <summary>
        /// Each callback delegate is held in a field for the queue's lifetime, because native code
        /// keeps only a function pointer and an unreferenced delegate could be collected while
        /// still registered.
        /// </summary>
        private CallBackOnThreadEnd     pfOnThreadEnd;
        private CallBackOnPacketReceive pfOnPacketReceive;
        private CallBackOnDeleteItems   pfOnDeleteItems;

        // call events' dispatchers
        public event OnThreadBeginEventHandler OnThreadBegin;
        public event OnThreadEndEventHandler OnThreadEnd;
        public event OnPacketReceiveEventHandler OnPacketReceive;
        public event OnDeleteItemsEventHandler OnDeleteItems;


         /// <summary>
         /// Every import except QueCreate takes the handle QueCreate returned as its first
         /// argument; int and bool results reach callers unchanged.
         /// </summary>
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
	       private static extern IntPtr QueCreate();
	       [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueDestroy(IntPtr hQue);
        
        [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueGetMaxPacketSize(IntPtr hQue);
	       [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetMaxPacketSize(IntPtr hQue, int MaxPacketSize);

         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueGetItemsCount(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetItemsCount(IntPtr hQue, int ItemsCount);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueGetAllocatedSize(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueGetFreeCount(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueGetFullCount(IntPtr hQue);

         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueAllocItems(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueFreeItems(IntPtr hQue);

         /// <summary>
         /// Get and Return calls exchange raw item handles with no managed tracking; the wrappers
         /// below pass them through unchanged.
         /// </summary>
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern IntPtr QueGetFreeItem(IntPtr hQue, int Milliseconds);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern void QueReturnFreeItem(IntPtr hQue, IntPtr hPkt);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern IntPtr QueGetFullItem(IntPtr hQue, int Milliseconds);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern void QueReturnFullItem(IntPtr hQue, IntPtr hPkt);

         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern bool QueUnblockWaitFree(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern bool QueUnblockWaitFull(IntPtr hQue);

         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueStart(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueStop(IntPtr hQue);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern bool QueIsStarted(IntPtr hQue);

         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetOnThreadBegin(IntPtr hQue, CallBackOnThreadBegin pfOnThreadBegin, int Param);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetOnThreadEnd(IntPtr hQue, CallBackOnThreadEnd pfOnThreadEnd, int Param);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetOnDeleteItems(IntPtr hQue, CallBackOnDeleteItems pfOnDeleteItems, int Param);
         [DllImport("pssdk.dll", CharSet = CharSet.Ansi)]
         private static extern int QueSetOnPacketRecv(IntPtr hQue, CallBackOnPacketReceive pfOnPacketReceive, int Param);

         // pload
         private IntPtr hQue = System.IntPtr.Zero;

         public HNQueue()
         {
           hQue = QueCreate();
           // If QueCreate returns zero, no callbacks are registered and IsValid reports false, yet
           // every member still forwards the zero handle.
           if(hQue != System.IntPtr.Zero)
           {
             // Each delegate is stored before it is registered, so the field already holds it when
             // native code receives the pointer.
             pfOnThreadBegin = new CallBackOnThreadBegin(DoOnThreadBegin);
             QueSetOnThreadBegin(hQue, pfOnThreadBegin, 0);
             pfOnThreadEnd = new CallBackOnThreadEnd(DoOnThreadEnd);
             QueSetOnThreadEnd(hQue, pfOnThreadEnd, 0);
             pfOnPacketReceive = new CallBackOnPacketReceive(DoOnPacketReceive);
             QueSetOnPacketRecv(hQue, pfOnPacketReceive, 0);
             pfOnDeleteItems = new CallBackOnDeleteItems(DoOnDeleteItems);
             QueSetOnDeleteItems(hQue, pfOnDeleteItems, 0);
           }
         }

         /// <summary>
         /// The finalizer is the class's only release path, so the native queue lives until garbage
         /// collection finalizes this object.
         /// </summary>
         ~HNQueue()
         {
          if (hQue != System.IntPtr.Zero) QueDestroy(hQue);
         }

         public bool IsValid { get { return (hQue != System.IntPtr.Zero); } }
         /// <summary>
         /// The raw handle stays owned by this object and is destroyed by its finalizer, so callers
         /// must keep the queue reachable while they use it.
         /// </summary>
         public IntPtr Handle { get { return hQue; } }

         /// <summary>
         /// The setters here and on MaxPacketSize discard the native return value, so a failed set
         /// is not reported to the caller.
         /// </summary>
         public int ItemsCount
         {
           get { return QueGetItemsCount(hQue); }
           set { QueSetItemsCount(hQue, value); }
         }

         public int MaxPacketSize
         {
           get { return QueGetMaxPacketSize(hQue); }
           set { QueSetMaxPacketSize(hQue, value); }
         }
         public int AllocatedSize
         {
           get { return QueGetAllocatedSize(hQue); }
         }
         public int FreeCount
         {
           get { return QueGetFreeCount(hQue); }
         }
         public int FullCount
         {
           get { return QueGetFullCount(hQue); }
         }

         public int AllocItems()
         {
           return QueAllocItems(hQue);
         }
         public int FreeItems()
         {
           return QueFreeItems(hQue);
         }

         public int Start()
         {
           return QueStart(hQue);
         }
         public int Stop()
         {
           return QueStop(hQue);
         }
         public bool IsStarted()
         {
           return QueIsStarted(hQue);
         }

         /// <summary>
         /// Returns whatever the native call yields, without checking it for zero, so callers must
         /// test the handle themselves.
         /// </summary>
         public IntPtr Get_FreeItem(int Milliseconds)
         {
           return QueGetFreeItem(hQue, Milliseconds);
         }
         public void Return_FreeItem(IntPtr hPacket)
         {
           QueReturnFreeItem(hQue, hPacket);
         }
         public IntPtr Get_FullItem(int Milliseconds)
         {
           return QueGetFullItem(hQue, Milliseconds);
         }
         public void Return_FullItem(IntPtr hPacket)
         {
           QueReturnFullItem(hQue, hPacket);
         }

         public bool UnblockWaitFree()
         {
           return QueUnblockWaitFree(hQue);
         }
         public bool UnblockWaitFull()
         {
           return QueUnblockWaitFull(hQue);
         }

        /// <summary>
        /// ThParam is passed by reference, so a handler can write a value back to the native
        /// caller; a parameter of the same name arrives by value in the thread-end and packet
        /// callbacks.
        /// </summary>
        private void DoOnThreadBegin(int Param, ref int ThParam)
        {
          OnThreadBegin?.Invoke(this, ref ThParam);
        }
        private void DoOnThreadEnd(int Param, int ThParam)
        {
          OnThreadEnd?.Invoke(this, ThParam);
        }
        /// <summary>
        /// The packet handle and data pointer are raw pointers passed through without marshaling;
        /// IncPacketSize is forwarded as is.
        /// </summary>
        private void DoOnPacketReceive(int Param, int ThParam, IntPtr hPacket, IntPtr pPacketData, int IncPacketSize)
        {
          OnPacketReceive?.Invoke(this, ThParam, hPacket, pPacketData, IncPacketSize);
        }
        /// <summary>
        /// Param is dropped here as in the other dispatchers, so handlers get only the queue.
        /// </summary>
        private void DoOnDeleteItems(int Param)
        {
          OnDeleteItems?.Invoke(this);
        }

        /// <summary>
        /// These signatures must match the native callback types, since the runtime builds the
        /// function pointers from them when the delegates are passed to the Set calls.
        /// </summary>
        private delegate void CallBackOnDeleteItems(int Param);
        private delegate void CallBackOnPacketReceive(int Param, int ThParam, IntPtr hPacket, IntPtr pPacketData, int IncPacketSize);
        private delegate void CallBackOnThreadBegin(int Param, ref int ThParam);
        private delegate void CallBackOnThreadEnd(int Param, int ThParam);

       }
}
