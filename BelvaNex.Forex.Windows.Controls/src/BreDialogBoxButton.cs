/*
 * Lists the button sets a dialog box can show. Each member carries one attribute per button,
 * giving its caption and the MessageBoxResult it returns; the buttons after the first also get a
 * third number counting up from 1.
 */
#pragma warning disable 1591

using System.Windows;

namespace BelvaNex.Forex.Windows.Controls
{
    public enum BreDialogBoxButton
	{
		/// <summary>
		/// None is -1, below every built-in value, and has no button attribute attached.
		/// </summary>
		None = -1,
		//build-in dialog buttons
		[BreDialogBoxButtonAttribute("OK", MessageBoxResult.OK)] 
		OK = 0,
		[BreDialogBoxButtonAttribute("OK", MessageBoxResult.OK), BreDialogBoxButtonAttribute("Anuluj", MessageBoxResult.Cancel, 1)] 
		OKCancel = 1,
		[BreDialogBoxButtonAttribute("Tak", MessageBoxResult.Yes), BreDialogBoxButtonAttribute("Nie", MessageBoxResult.No, 1), BreDialogBoxButtonAttribute("Anuluj", MessageBoxResult.Cancel, 2)] 
		YesNoCancel = 3,
		[BreDialogBoxButtonAttribute("Tak", MessageBoxResult.Yes), BreDialogBoxButtonAttribute("Nie", MessageBoxResult.No, 1)] 
		YesNo = 4,
	}
}
