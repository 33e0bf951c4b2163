namespace SharedCS.Settings
{
    /// <summary>
    /// The target screen sizes the image settings choose by index.
    /// </summary>
    public static class ImageDimensions
    {
        private static readonly int[] Widths = { 640, 800, 1024, 1280, 1600, 1920 };
        private static readonly int[] Heights = { 480, 600, 768, 1024, 1200, 1080 };

        public static int GetImageWidthFromIndex(int index)
        {
            return Widths[index];
        }

        public static int GetImageHeightFromIndex(int index)
        {
            return Heights[index];
        }
    }
}
