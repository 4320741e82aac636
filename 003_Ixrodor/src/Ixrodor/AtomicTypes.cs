/*
 * Struct holders for a DateTime and a TimeSpan, where Value and Set go through a SpinLock.
 * Implicit conversions let them stand in for the plain types. As value types, each copy carries
 * its own lock and its own value.
 */
using System;
using System.Threading;

namespace Ixrodor
{
	public struct AtomicDateTime
	{
		private SpinLock spin;
		private DateTime value;
		
		public DateTime Value {
			get {
				bool taken = false;
				// The flag must start false because SpinLock.Enter throws if it is already true.
				// The loop repeats until the lock is taken.
				do { spin.Enter(ref taken); } while(!taken);
				var value = this.value;
				// Passing true issues a memory barrier on release, so other threads see the read
				// finish.
				spin.Exit(true);
				return value;
			}
		}

		public void Set(DateTime value)
		{
			bool taken = false;
			do { spin.Enter(ref taken); } while(!taken);
			this.value = value;
			spin.Exit(true);
		}

		/// <summary>
		/// The operand is a copy, whose lock may have been copied while another thread held it, so
		/// the copy's value is read without its lock.
		/// </summary>
		public static implicit operator DateTime(AtomicDateTime obj) { return obj.value; }

		/// <summary>
		/// The conversion builds a new holder whose lock is not held.
		/// </summary>
		public static implicit operator AtomicDateTime(DateTime obj) { return new AtomicDateTime { value = obj }; }

		/// <summary>
		/// Each operand is a copy read as in the conversions, and the result is a plain DateTime.
		/// </summary>
		public static DateTime operator -(AtomicDateTime time, AtomicTimeSpan span) { return (DateTime)time - (TimeSpan)span; }
	}

	public struct AtomicTimeSpan
	{
		private SpinLock spin;
		private TimeSpan value;

		public TimeSpan Value {
			get {
				bool taken = false;
				do { spin.Enter(ref taken); } while(!taken);
				var value = this.value;
				spin.Exit(true);
				return value;
			}
		}

		public void Set(TimeSpan value)
		{
			bool taken = false;
			do { spin.Enter(ref taken); } while(!taken);
			this.value = value;
			spin.Exit(true);
		}

		public static implicit operator TimeSpan(AtomicTimeSpan obj) { return obj.value; }

		public static implicit operator AtomicTimeSpan(TimeSpan obj) { return new AtomicTimeSpan { value = obj }; }
	}
}
