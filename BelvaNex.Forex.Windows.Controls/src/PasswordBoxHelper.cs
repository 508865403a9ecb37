/*
 * Makes a PasswordBox's Password bindable through attached properties, since Password itself is
 * not a dependency property. Setting BindPassword to true subscribes to PasswordChanged, which
 * copies the typed text into BoundPassword. A change to BoundPassword from a binding is written
 * back into the box. The private UpdatingPassword flag marks copies that come from the box, so the
 * resulting BoundPassword change does not assign Password again.
 */
#pragma warning disable 1591

using System.Windows;
using System.Windows.Controls;

namespace BelvaNex.Forex.Windows.Controls
{
	public static class PasswordBoxHelper
	{
		public static readonly DependencyProperty BoundPassword =
			DependencyProperty.RegisterAttached(nameof(BoundPassword), typeof(string), typeof(PasswordBoxHelper), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

		private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = d as PasswordBox;

			// Changes on anything other than a PasswordBox, or on a box without BindPassword, are
			// ignored. So a BoundPassword value set before BindPassword is never pushed into the
			// box.
			if (box is null || (bool)d.GetValue(BindPassword) == false)
			{
				return;
			}

			// The handler is detached while Password is assigned, so that assignment's
			// PasswordChanged event does not copy the value straight back into BoundPassword.
			box.PasswordChanged -= HandlePasswordChanged;

			var newPassword = (string)e.NewValue;

			// This is true only inside HandlePasswordChanged, where the box already holds this
			// text.
			if ((bool)box.GetValue(UpdatingPassword) == false)
			{
				box.Password = newPassword;
			}

			box.PasswordChanged += HandlePasswordChanged;
		}

		public static readonly DependencyProperty BindPassword =
			DependencyProperty.RegisterAttached(nameof(BindPassword), typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false, OnBindPasswordChanged));

		private static readonly DependencyProperty UpdatingPassword =
			DependencyProperty.RegisterAttached(nameof(UpdatingPassword), typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

		private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			if (dp is not PasswordBox box)
			{
				return;
			}

			var wasBound = (bool)e.OldValue;
			var needToBind = (bool)e.NewValue;

			// Turning the flag off drops the subscription, and turning it on adds exactly one.
			if (wasBound)
			{
				box.PasswordChanged -= HandlePasswordChanged;
			}

			if (needToBind)
			{
				box.PasswordChanged += HandlePasswordChanged;
			}
		}

		private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
		{
			// Only this helper attaches the handler, and it attaches it only to PasswordBox
			// instances.
			var box = sender as PasswordBox;

			// Set a flag to indicate that we're updating the password
			box.SetValue(UpdatingPassword, true);
			// Push the new password into the BoundPassword property
			box.SetValue(BoundPassword, box.Password);
			// Clearing the flag right away means only the synchronous BoundPassword change above
			// sees it set.
			box.SetValue(UpdatingPassword, false);
		}

		public static void SetBindPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(BindPassword, value);
		}

		public static bool GetBindPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(BindPassword);
		}

		public static string GetBoundPassword(DependencyObject dp)
		{
			return (string)dp.GetValue(BoundPassword);
		}

		public static void SetBoundPassword(DependencyObject dp, string value)
		{
			dp.SetValue(BoundPassword, value);
		}

		private static bool GetUpdatingPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(UpdatingPassword);
		}

		private static void SetUpdatingPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(UpdatingPassword, value);
		}
	}
}
