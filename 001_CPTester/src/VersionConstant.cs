/// <summary>
/// Holds the version number, shown version and version date as string constants.
/// </summary>
public static class VersionConstant
{
    public const string __VERSION__ = "3.53.1";
    public const string __VERSION_SHOWN__ = "3.53.1";
    public const string __VERSION_DATE__ = "13th June 2018";
}
