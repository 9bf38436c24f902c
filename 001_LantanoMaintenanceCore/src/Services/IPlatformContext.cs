/*
 * Supplies an application code and version from the platform layer.
 */
using System;

namespace Lantano.Maintenance.Core.Services
{
    public interface IPlatformContext
    {
        string AppCode { get; }
        Version Version { get; }
    }
}
