/*
 * Marks a BreDialogBoxButton enum field with one dialog button (caption, returned result,
 * position); a field may carry several.
 */
using System;
using System.Windows;

namespace BelvaNex.Forex.Windows.Controls
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    class BreDialogBoxButtonAttribute: Attribute
    {
        public BreDialogBoxButtonAttribute( string buttonName, MessageBoxResult result, int index = 0)
        {
            ButtonName = buttonName;
            Result = result;
            // Buttons are ordered by ascending Index; those left at the default 0 keep their
            // declared order, since OrderBy is stable.
            Index = index;
        }

        public string  ButtonName { get; private set; }
        public MessageBoxResult Result { get; private set; }
        public int Index { get; private set; }
       
    }
}
