/*
 * Per-group record of the last cache update time, kept as UTC DateTime ticks.
 */
namespace InteractiveGameClientWPF.Service.WebCache.Data;

public class VersionData
{
    public long LastUpdateTimeUTC;
}
