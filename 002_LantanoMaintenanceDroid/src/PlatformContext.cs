/*
 * Supplies the platform context: the fixed app code and the version from AssemblyInfo.
 */
using System;
namespace Lantano.Maintenance.Droid
{
	internal class PlatformContext : Core.Services.IPlatformContext
	{
		public string AppCode { get { return "DROID"; } }
		public Version Version { get { return AssemblyInfo.Version; } }
	}
}
