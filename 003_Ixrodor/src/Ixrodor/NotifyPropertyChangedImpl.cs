/*
 * Base class that raises PropertyChanged for a named property and does nothing when no handler is
 * attached.
 */
namespace Ixrodor
{
	using System;
	using System.ComponentModel;

	public abstract class NotifyPropertyChangedImpl: INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
	
		protected void FirePropertyChanged(String name)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
