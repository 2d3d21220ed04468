/*
 * A Popup that follows, hides and closes with its parent Window, as returned by GetParent<Window>.
 * While open, it repositions on the window's moves and resizes by calling Popup's non-public
 * UpdatePosition through reflection. When the window deactivates, an IsMouseSensitive popup closes
 * outright. Otherwise IsOpen is coerced to false until the window is activated again and is then
 * coerced once more, so the requested value returns. With IsMouseSensitive set, a mouse press
 * anywhere in the window also closes it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace item.FenriVo.Wpf.Controls
{
	public class ExtendedPopup : Popup
	{
		#region Static constructor

		public static readonly DependencyProperty IsMouseSensitiveProperty =
			DependencyProperty.Register("IsMouseSensitive", typeof(bool), typeof(ExtendedPopup));

		static ExtendedPopup()
		{
			// The IsOpen coercion lets _isDeactivated hide the popup without losing the value that
			// was requested.
			IsOpenProperty.OverrideMetadata(typeof(ExtendedPopup), new FrameworkPropertyMetadata(null, CoerceIsOpen));
			_updatePosition = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.NonPublic | BindingFlags.Instance);
		}

		#endregion

		#region Public properties

		public bool IsMouseSensitive
		{
			get { return (bool)GetValue(IsMouseSensitiveProperty); }
			set { SetValue(IsMouseSensitiveProperty, value); }
		}

		#endregion

		#region Private fields

		private bool _isDeactivated;

		#endregion

		#region Handling methods

		/// <summary>
		/// Returns the requested value unless the window is deactivated. A request of true while
		/// deactivated yields false, and the coercion after reactivation yields true again.
		/// </summary>
		private static object CoerceIsOpen(DependencyObject sender, object value)
		{
			var popup = sender as ExtendedPopup;
			var isOpen = (bool)value;

			return isOpen && !popup._isDeactivated;
		}

		private void OnParentPlacementChanged(object sender, EventArgs e)
		{
			UpdatePosition();
		}

		private void OnParentMouseDown(object sender, RoutedEventArgs e)
		{
			var parent = this.GetParent<Window>();

			// The handler unsubscribes itself, so it closes the popup once per opening.
			parent.PreviewMouseDown -= OnParentMouseDown;
			IsOpen = false;
		}

		private void OnParentDeactivated(object sender, EventArgs e)
		{
			var parent = this.GetParent<Window>();

			if (!IsMouseSensitive)
			{
				// The handler subscribes for the next activation only; OnParentActivated
				// unsubscribes it again.
				parent.Activated += OnParentActivated;
				_isDeactivated = true;
				CoerceValue(IsOpenProperty);
			}
			else
			{
				IsOpen = false;
			}
		}

		private void OnParentActivated(object sender, EventArgs e)
		{
			var parent = this.GetParent<Window>();

			parent.Activated -= OnParentActivated;
			_isDeactivated = false;
			CoerceValue(IsOpenProperty);
		}

		#endregion

		#region Private methods

		protected override void OnOpened(EventArgs e)
		{
			var parent = this.GetParent<Window>();

			if (IsMouseSensitive)
				parent.PreviewMouseDown += OnParentMouseDown;

			parent.LocationChanged += OnParentPlacementChanged;
			parent.SizeChanged += OnParentPlacementChanged;
			parent.Deactivated += OnParentDeactivated;

			base.OnOpened(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			var parent = this.GetParent<Window>();

			if (IsMouseSensitive)
				parent.PreviewMouseDown -= OnParentMouseDown;

			parent.LocationChanged -= OnParentPlacementChanged;
			parent.SizeChanged -= OnParentPlacementChanged;
			parent.Deactivated -= OnParentDeactivated;

			base.OnClosed(e);
		}

		private static MethodInfo _updatePosition;

		protected void UpdatePosition()
		{
			_updatePosition.Invoke(this, null);
		}

		#endregion
	}
}
