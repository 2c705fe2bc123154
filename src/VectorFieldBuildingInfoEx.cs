/*
 * Passes a non-null VectorFieldBuildingInfo to CacheManager.Shared.ReleaseLightPoolItem; a null
 * info is ignored.
 */
namespace Evnonex
{
    public static class VectorFieldBuildingInfoEx
    {
        public static void SafeRelease(this VectorFieldBuildingInfo info)
        {
            if (info != null)
            {
                CacheManager.Shared.ReleaseLightPoolItem(info);
            }
        }
    }
}
