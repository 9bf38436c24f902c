/*
 * External states with fixed integer codes: other, requested or ordered.
 */
namespace Lantano.Maintenance.Core.Entities
{
    public enum ExternalStates
    {
        Other = 0, Requested = 1, Ordered = 2
    }
}
