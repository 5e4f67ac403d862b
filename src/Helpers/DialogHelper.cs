/*
 * Helpers for modal WPF windows. ShowDialog attaches the owner found by GetOwner and centers on
 * it, or on the screen if there is no owner. OnRenderSizeChanged_ToCenter shifts a window so it
 * stays centered while its size changes.
 */
using System.Waf.Applications;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
	public static class DialogHelper
	{
		internal static bool? ShowDialog(Window dialog, object owner)
		{
			dialog.Owner = GetOwner(owner);
			if (dialog.Owner != null)
			{
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			return (dialog.ShowDialog());
		}

		internal static Window GetOwner(object obj)
		{
			Window owner = null;
			if(obj is Window)
			{
				owner = obj as Window;
			}
			else if(obj is DependencyObject)
			{
				owner = Window.GetWindow(obj as DependencyObject);
			}

			// A hidden window is not used as owner, so the dialog centers on the screen instead.
			if(owner != null && !owner.IsVisible)
			{
				return null;
			}

			return owner;
		}

		internal static void OnRenderSizeChanged_ToCenter(SizeChangedInfo sizeInfo, Window dialog)
		{
			try
			{
				// For example, if the height shrinks from 400 to 300, Top moves down by 50, which
				// keeps the window's midpoint in place.
				if(sizeInfo.HeightChanged)
					dialog.Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
				if(sizeInfo.WidthChanged)
					dialog.Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
			}
			catch
			{
				//ignore exceptions
			}
		}
	}
}
