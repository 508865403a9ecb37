/*
 * Shows a window modally while disabling a native owner window, and re-enables the owner in a
 * finally block even if ShowDialog throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelvaNex.Forex.Windows.Controls;
using BelvaNex.NativeLib;

namespace SmartOrders.UI.Views
{
	public static class BreWindowExtensions
	{
		public static bool? ShowModal(this BreWindow window, IntPtr owner)
		{
			User32.EnableWindow(owner, false);
			bool? ret = null;
			try
			{
				ret = window.ShowDialog();
			}
			finally
			{
				User32.EnableWindow(owner, true);
			}
			return ret;
		}
	}
}
