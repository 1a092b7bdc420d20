/*
 * Event data carrying the page number chosen in a paging control.
 */
namespace Allanor.RecoveryTool.Components.SharedComponents;
public class PageNumberChangeEventArgs : EventArgs
{
	public int CurrentPage { get; set; }

	public PageNumberChangeEventArgs(int currentPage)
	{
		CurrentPage = currentPage;
	}
}
