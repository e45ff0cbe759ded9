/// <summary>
/// Holds version and product identity as compile-time constants, and the combined version strings
/// below are literals rather than being built from the part constants, so they must be edited
/// together.
/// </summary>
public class VersionInfo
{
  public const string MajorVersion = "2";
  public const string MinorVersion = "2";
  public const string BuildNumber = "0";
  public const string RevisionNumber = "3325";
  public const string RevisionTime = "2009/12/03 18:00:02";
  public const string SourceURL = "svn://build-server.example/Modulus 96/Branches/PartnerLab/Luminometer Edition";
  public const bool LocalChanges = false;
  public const bool MixedRevisions = false;
  public const string RevisionRange = "3328";
  /// <summary>
  /// Major and minor joined by a dot; BuildVersion, AssemblyVersion and DisplayVersion extend it
  /// with BuildNumber and RevisionNumber.
  /// </summary>
  public const string MainVersion = "2.2";
  public const string BuildVersion = "2.2.0";
  public const string AssemblyVersion = "2.2.0.3325";
  public const string DisplayVersion = "2.2.0 (Rev 3325)";
  public const string Company = "Contoso Instruments, Inc.";
  public const string Product = "Modulus II Microplate";
  public const string Copyright = "Copyright © 2009, Contoso Instruments, Inc.";
  public const string Trademark = "";
}
