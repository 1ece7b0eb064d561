/*
 * Enum with two values that tell the Add case apart from the Update case.
 */
namespace Cyrotor.Models
{
    public enum ValidationResultState
    {
        Add,
        Update
    }
}
