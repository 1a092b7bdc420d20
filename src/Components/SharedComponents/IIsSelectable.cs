/*
 * Contract for grid rows that carry an identifier and a selection flag the page can set.
 */
namespace Allanor.RecoveryTool.Components.SharedComponents
{
    public interface IIsSelectable
    {
        bool IsSelected { get; set; }
        string Id { get; set; }
    }
}
