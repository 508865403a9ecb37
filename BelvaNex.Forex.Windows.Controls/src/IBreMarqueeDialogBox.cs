#pragma warning disable 1591

namespace BelvaNex.Forex.Windows.Controls
{
	public interface IBreMarqueeDialogBox
	{
		/// <summary>
		/// A window handle, zero when no owner is set.
		/// </summary>
		nint Owner { get; }

		void SetOwner(nint owner);

		void Hide();
	}
}
