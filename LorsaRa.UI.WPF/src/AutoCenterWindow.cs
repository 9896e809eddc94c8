using System.Windows;

namespace LorsaRa.UI.WPF
{
	/// <summary>A window that keeps itself centred over its owner (else its screen) when its size changes.</summary>
	public class AutoCenterWindow : Window
	{
		/// <summary>When true, size changes before the window is loaded do not move it.</summary>
		public bool AutoCenterOnlyAfterLoaded { get; set; }

		public AutoCenterWindow()
		{
			Loaded += (s, e) => CenterWindow();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			if (IsLoaded || !AutoCenterOnlyAfterLoaded)
				CenterWindow();
		}

		private void CenterWindow()
		{
			if (WindowState != WindowState.Normal)
				return;
			Rect area = Owner != null && Owner.WindowState == WindowState.Normal
				? new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight)
				: Helper.GetScreenBounds(Owner ?? this);
			Left = area.Left + (area.Width - ActualWidth) / 2;
			Top = area.Top + (area.Height - ActualHeight) / 2;
		}
	}
}
