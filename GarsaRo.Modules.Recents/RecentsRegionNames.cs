/*
 * Holds the string constant naming the record-video region.
 */
namespace GarsaRo.Modules.Recents
{
    public static class RecentsRegionNames
    {
        public const string RegionRecordVideoView = "RegionRecordVideoView";
    }
}
