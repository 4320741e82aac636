/*
 * Recycles Bitmap buffers between a producer and a consumer through two locked queues: empty
 * buffers wait in the dirty queue, and drawn ones wait in the ready queue tagged with a time. A
 * producer takes an empty buffer with GetEmptyBuffer, draws it and hands it on with PushBuffer; a
 * consumer takes it with GetBuffer and gives it back with ReturnBuffer. Both getters poll with
 * Sleep(0) until a buffer shows up, and return null once the collection is disposed. After
 * disposal, pushed and returned buffers are disposed instead of queued, and Clear disposes
 * everything still queued.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Ixrodor.Overlay
{
    // ハードウェア・サーフェスメモリ確保に時間がかかるのでバッファを再利用する
    internal class FrameBufferCollection : DisposableImpl
    {
        readonly Queue<Bitmap> dirtyqueue = new Queue<Bitmap>();
        readonly Queue<Item> readyqueue = new Queue<Item>();
        int capacity = 3;

        public FrameBufferCollection()
        {
        }
        protected override void DisposeImpl()
        {
            Clear();
        }

        public int Capacity
        {
            get { return capacity; }
            set { capacity = value; }
        }

        public void Clear()
        {
            // Both queues are locked together so neither side can enqueue a buffer while they are
            // being emptied.
            lock (dirtyqueue)
            lock (readyqueue)
            {
                while (dirtyqueue.Count > 0)
                    dirtyqueue.Dequeue().Dispose();
                while (readyqueue.Count > 0)
                    readyqueue.Dequeue().surface.Dispose();
            }
        }

        public Bitmap GetEmptyBuffer()
        {
            while (!Disposed)
            {
                lock (dirtyqueue)
                {
                    if (dirtyqueue.Count > 0)
                        return dirtyqueue.Dequeue();
                }
                Chronos.Sleep(0);
            }
            return null;
        }

        public void PushBuffer(Bitmap surface, long time)
        {
            lock (readyqueue)
            {
                // After disposal the surface is disposed instead of queued.
                if (Disposed)
                {
                    surface.Dispose();
                    return;
                }
                readyqueue.Enqueue(new Item(time, surface));
            }
        }

        public Bitmap GetBuffer(out long time)
        {
            for (int count = 0; !Disposed; count++)
            {
                lock (readyqueue)
                {
                    if (readyqueue.Count > 0)
                    {
                        // count is the number of empty polling passes made before a buffer was
                        // ready; any non-zero value is written to the console.
                        if (count > 0)
                            System.Console.WriteLine("slip " + count);
                        Item item = readyqueue.Dequeue();
                        time = item.time;
                        return item.surface;
                    }
                }
                Chronos.Sleep(0);
            }
            time = 0;
            return null;
        }

        public void ReturnBuffer(Bitmap surface)
        {
            lock (dirtyqueue)
            {
                if (Disposed)
                {
                    surface.Dispose();
                    return;
                }
                dirtyqueue.Enqueue(surface);
            }
        }

        struct Item
        {
            public long time;
            public Bitmap surface;
            public Item(long time, Bitmap surface)
            {
                this.time = time;
                this.surface = surface;
            }
        }
    }
}
