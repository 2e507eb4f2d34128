/*
 * Numeric custom command codes; CacherScheduler registers code 129 to trigger a cache sync.
 */
namespace LMServerService
{
    public enum CustomCmdConstants
    {
        TRIGGER_GALDALOR_LICENSE_AGGREGATOR = 128,
        TRIGGER_CACHE_POPULATION = 129
    }
}
