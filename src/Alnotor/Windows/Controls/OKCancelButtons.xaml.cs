using System.Windows;
using System.Windows.Controls;

namespace Alnotor.Windows.Controls
{
	public partial class OKCancelButtons : UserControl
	{
		#region Properties
		/// <summary>
		/// Registered as a dependency property so XAML can bind it; the default is true, so the
		/// confirm button stays enabled unless OkEnabled is set.
		/// </summary>
		public static readonly DependencyProperty OkEnabledProperty =
			DependencyProperty.Register("OkEnabled",
			typeof(bool),
			typeof(OKCancelButtons),
			new PropertyMetadata(true));

		/// <summary>
		/// The wrapper only forwards to GetValue/SetValue, because bindings bypass it.
		/// </summary>
		public bool OkEnabled
		{
			get { return (bool)GetValue(OkEnabledProperty); }
			set { SetValue(OkEnabledProperty, value); }
		}
		#endregion

		public OKCancelButtons()
		{
			InitializeComponent();
		}
	}
}
