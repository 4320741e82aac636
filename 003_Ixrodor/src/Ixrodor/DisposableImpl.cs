/*
 * Base class for one-shot disposal. An interlocked flag lets only the first Dispose call, from any
 * thread or from the finalizer, run DisposeImpl. An exception from DisposeImpl is written to the
 * console instead of thrown.
 */
using System;
using System.Threading;

namespace Ixrodor
{
	public abstract class DisposableImpl: IDisposable
	{
		int disposing;
	
		public bool Disposed { get { return Thread.VolatileRead(ref this.disposing) != 0; } }
	
		public void Dispose()
		{
			if (Interlocked.CompareExchange(ref this.disposing, 1, 0) == 0) {
				try {
					this.DisposeImpl();
					GC.SuppressFinalize(this);
				} catch(Exception ex) {
					Console.WriteLine("Dispose Failed: {0} ({1})", ex.Message, GetType().FullName);
				}
			}
		}
	
		protected abstract void DisposeImpl();
		~DisposableImpl() { this.Dispose(); }
	}
}
