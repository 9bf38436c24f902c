/*
 * Coaction states; NonConfirmed and Confirmed are aliases sharing the values 1 and 2.
 */
namespace Lantano.Maintenance.Core.Entities
{
    public enum CoactionState { NoCoaction = 0, HasCoaction = 1, IsCoaction = 2, NonConfirmed = HasCoaction, Confirmed = IsCoaction }
}
