/*
 * Carries one media entry of a news item, namely its source and click addresses, media type and
 * display size, all fixed in the constructor.
 */
using System;

namespace SmartOrders.Domain
{
	public class MediaItem : IMediaItem
	{
		public MediaItem(string uri, string clickUri, MediaType type, double width, double heigth)
		{
			Uri = uri;
			ClickUri = clickUri;
			Type = type;
			Width = width;
			Height = heigth;
		}

		public string Uri { get; private set; }

		public string ClickUri { get; private set; }

		public MediaType Type { get; private set; }

		public double Width { get; private set; }

		public double Height { get; private set; }
	}
}
