/*
 * Contract for objects carrying an editable duration and an optional price.
 */
using System;

namespace Lantano.Maintenance.Core.Entities
{
    public interface IDurationHolder
    {
        TimeSpan Duration { get; set; }
        int? Price { get; set; }
    }
}
