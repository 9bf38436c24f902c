using System.Runtime.Versioning;

internal class AssemblyInfo
{
    internal static System.Version Version
    {
        get;
    } = new System.Version(VersionText);

    internal const string Product = "S• Maintenance";
    internal const string Description = "Maintenance Management System";
    internal const string Company = "Lantano s.r.o.";
    internal const string Copyright = "© 2022 Lantano s.r.o.";
    internal const string VersionText = "1.28.0.0";
}
