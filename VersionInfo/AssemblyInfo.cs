using System.Reflection;

// VersionInfo.dll carries the product's version: SetupCE reads FileVersion and Comments from it.
[assembly: AssemblyTitle("VersionInfo")]
[assembly: AssemblyDescription(VersionInfo.DisplayVersion)]
[assembly: AssemblyCompany(VersionInfo.Company)]
[assembly: AssemblyProduct(VersionInfo.Product)]
[assembly: AssemblyCopyright(VersionInfo.Copyright)]
[assembly: AssemblyTrademark(VersionInfo.Trademark)]
[assembly: AssemblyVersion(VersionInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(VersionInfo.AssemblyVersion)]
[assembly: AssemblyInformationalVersion(VersionInfo.DisplayVersion)]
