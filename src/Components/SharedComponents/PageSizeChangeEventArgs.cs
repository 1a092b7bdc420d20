/*
 * Event data carrying the number of items per page chosen in a paging control.
 */
namespace Allanor.RecoveryTool.Components.SharedComponents;
public class PageSizeChangeEventArgs : EventArgs
{
	public int PageSize { get; set; }

	public PageSizeChangeEventArgs(int nbItemsPerPage)
	{
		PageSize = nbItemsPerPage;
	}
}
