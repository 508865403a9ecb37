/*
 * Describes a change to a list by start index and length; ToString renders index 3 and length 2 as
 * "List modified: index 3, length 2".
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class ListModifiedMessage : ObservableObject
    {
        public int Index { get; private set; }
        public int Length { get; private set; }

        public ListModifiedMessage(int index, int length)
        {
            Index = index;
            Length = length;
        }

        public override string ToString()
        {
            return $"List modified: index {Index}, length {Length}";
        }
    }
}
