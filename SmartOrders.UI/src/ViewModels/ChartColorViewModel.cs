/*
 * Wraps a ChartingColor for display in a list. ToString gives a Polish label: one for
 * ChartingColor.Color and another for every other value. Equality and hash come from the enum
 * value alone, so a new wrapper matches an existing list item.
 */
using SmartOrders.Config;
using System;

namespace SmartOrders.UI.ViewModels
{
	public class ChartColorViewModel : IEquatable<ChartColorViewModel>
	{
		public ChartingColor ChartingColor { get; private set; }

		public ChartColorViewModel(ChartingColor color)
		{
			this.ChartingColor = color;
		}

		public override string ToString()
		{
			return ChartingColor == ChartingColor.Color
					? "Niebiesko - czerwone"
					: "Monochromatyczne";
		}

		public override bool Equals(object obj)
		{
			if (obj is ChartColorViewModel)
				return Equals((ChartColorViewModel)obj);
			else
				return false;
		}

		public bool Equals(ChartColorViewModel other)
		{
			return ChartingColor == other.ChartingColor;
		}

		public override int GetHashCode()
		{
			return (int)ChartingColor;
		}


	}
}
