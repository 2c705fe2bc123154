namespace Evnonex
{
    public static class AssetPathExtension
    {
        public static AssetPath ToAssetPath(this string path)
        {
            return new AssetPath(path);
        }

        /// <summary>
        /// Null-safe, so an unset path copies as null.
        /// </summary>
        public static AssetPath Clone(this AssetPath path)
        {
            return path == null ? null : new AssetPath(path.ToString());
        }
    }
}
