/*
 * Contract for a list item that shows display text and carries selected and indicator flags.
 */
namespace Cyrotor.Interfaces
{
    public interface ISelectableListItem
    {
        string DisplayText { get; }
        bool IsSelected { get; set; }
        bool Indicator { get; set; }
    }
}
