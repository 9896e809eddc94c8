using System;
using System.Windows.Input;

namespace LorsaRa.UI.WPF
{
	/// <summary>Shows the cursor over the whole application until disposed, then restores the previous one.</summary>
	public sealed class MouseCursor : IDisposable
	{
		private readonly Cursor _previous;
		private bool _disposed;

		public MouseCursor(Cursor cursor)
		{
			_previous = Mouse.OverrideCursor;
			Mouse.OverrideCursor = cursor;
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			Mouse.OverrideCursor = _previous;
		}
	}
}
