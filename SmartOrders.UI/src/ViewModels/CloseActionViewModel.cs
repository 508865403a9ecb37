/*
 * Wraps a CloseType for display in a list, with a Polish label from GetDescription. Equality and
 * hash use only the enum value, so a freshly built wrapper selects the matching existing item.
 */
using System;

namespace SmartOrders.UI.ViewModels
{
    public class CloseActionViewModel : IEquatable<CloseActionViewModel>
    {
        public CloseType CloseType { get; private set; }

        public CloseActionViewModel(CloseType closeType)
        {
            CloseType = closeType;
        }

        public override string ToString()
        {
            return GetDescription();
        }

        public override bool Equals(object obj)
        {
            if (obj is CloseActionViewModel)
                return Equals((CloseActionViewModel)obj);
            else
                return false;
        }

        public bool Equals(CloseActionViewModel obj)
        {
            return CloseType == obj.CloseType;
        }

        public override int GetHashCode()
        {
            return (int)CloseType;
        }

        /// <summary>
        /// Covers the four close and delete actions. Any other CloseType value yields an empty
        /// string, so ToString shows a blank label for it.
        /// </summary>
        string GetDescription()
        {
            switch (CloseType)
            {
                case CloseType.CloseAll:
                    return "Zamknij wszystkie otwarte";
                case CloseType.CloseAllForInstrument:
                    return "Zamknij wszystkie otwarte dla aktualnego instrumentu";
                case CloseType.DeleteAllPending:
                    return "Usuń wszystkie oczekujące";
                case CloseType.DeleteAllPendingForInstrument:
                    return "Usuń wszystkie oczekujące dla aktualnego instrumentu";
                default:
                    return string.Empty;
            }
        }


    }
}
