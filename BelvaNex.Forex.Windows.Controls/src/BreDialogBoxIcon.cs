/*
 * Names the icons a dialog box can show; None is zero, so it is the default value.
 */
#pragma warning disable 1591


namespace BelvaNex.Forex.Windows.Controls
{
	public enum BreDialogBoxIcon
	{
		None = 0,
		Information,
		Warning,
		Error,
		Question
	}
}
