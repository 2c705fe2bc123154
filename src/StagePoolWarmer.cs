namespace Evnonex
{
    /// <summary>
    /// Light pools that live as long as a stage: warmed when the stage initializes and given back
    /// when it closes. The world's and sensors' nearest-target queries claim DistanceInfo records.
    /// </summary>
    public static class StagePoolWarmer
    {
        private const int kDISTANCE_INFO_COUNT = 32;

        private static CacheManager.LightPoolToken<DistanceInfo> tokenDistanceInfo;

        public static void Warmup()
        {
            // A second stage before the first one's Clear keeps the pool it already holds.
            if (tokenDistanceInfo != null) return;

            tokenDistanceInfo = CacheManager.Shared.WarmUpLightPool<DistanceInfo>(kDISTANCE_INFO_COUNT,
                (count, result) => {
                    for (int i = 0; i < count; i++)
                        result.Add(new DistanceInfo());
                });
        }

        public static void Clear()
        {
            tokenDistanceInfo?.Close();
            tokenDistanceInfo = null;
        }
    }
}
