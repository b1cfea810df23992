/*
 * Holds the loaded tables as static fields shared by the whole program; each one is null until it
 * is assigned.
 */
using System.Collections.Generic;

/// <summary>
/// The tables loaded by GameSettings.ReLoadLocalResources.
/// </summary>
public static class LocalResources
{
    /// <summary>
    /// The IdBasedList tables are looked up by Id, while the plain lists are searched by scanning,
    /// as RemoteIPRegionManager does with RegionMap.
    /// </summary>
    public static IdBasedList<SkinInfo> SkinTable;
    public static List<RandNameInfo> RandomNameTable;
    public static IdBasedList<ErrorInfo> ErrorTable;
    public static IdBasedList<GradeInfo> GradeTable;
    public static List<RegionMapInfo> RegionMap;
    public static IdBasedList<BulletScreenInfo> BulletScreenTable;
    public static List<SensitiveWordInfo> SensitiveWordTable;
    public static IdBasedList<GuideInfo> GuideTable;
    public static List<InGameLevelInfo> InGameLevelTable;
}
