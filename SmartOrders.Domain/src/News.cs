/*
 * Holds one news item's title and description as sequences mixing plain strings with Link objects,
 * plus its media items; NewsLoader leaves any of the three null when the source element is absent.
 */
using System.Collections.Generic;

namespace SmartOrders.Domain
{
	public class News : INews
	{
		public News(IEnumerable<object> title, IEnumerable<object> description, ICollection<IMediaItem> mediaCollection)
		{
			Title = title;
			Description = description;
			MediaCollection = mediaCollection;
		}

		public IEnumerable<object> Title { get; private set; }

		public IEnumerable<object> Description { get; private set; }

		public ICollection<IMediaItem> MediaCollection { get; private set; }
	}
}
