namespace SmartOrders.Domain;
/// <summary>
/// Action to apply to a file; zero means no action.
/// </summary>
public enum FileAction
{
	/// <summary>
	/// None
	/// </summary>
	None = 0,
	/// <summary>
	/// Add file
	/// </summary>
	Add = 1,
	/// <summary>
	/// Delete file.
	/// </summary>
	Delete = 2
}
