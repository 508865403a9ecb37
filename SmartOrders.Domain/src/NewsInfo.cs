/*
 * Describes one news set with its identifier, optional date, title, priority, display size and the
 * news items it contains. NewsLoader fills absent numeric attributes with 0, an absent title with
 * an empty string and an absent date with null.
 */
using System;
using System.Collections.Generic;

namespace SmartOrders.Domain
{
	public class NewsInfo : INewsInfo
	{
		public NewsInfo(int id, DateTime? date, string title, int priority, int width, int height, List<INews> newsSet)
		{
			Id = id;
			Date = date;
			Title = title;
			Priority = priority;
			Width = width;
			Height = height;
			NewsSet = newsSet;
		}

		public int Id { get; private set; }

		public DateTime? Date { get; private set; }

		public string Title { get; private set; }

		public int Priority { get; private set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		public List<INews> NewsSet { get; private set; }
	}
}
