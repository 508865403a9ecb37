/*
 * Holds a link's display text and target, set once in the constructor; NewsLoader creates one for
 * each well-formed link marker in news text.
 */
namespace SmartOrders.Domain
{
	public class Link : ILink
	{
		public Link(string description, string navigateUri)
		{
			Description = description;
			NavigateUri = navigateUri;
		}

		public string Description { get; private set; }

		public string NavigateUri { get; private set; }
	}
}
