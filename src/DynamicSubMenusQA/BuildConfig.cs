/*
 * Groups compile-time string constants that serve as build settings.
 */
namespace DynamicSubMenusQA
{
    internal static class BuildConfig
    {
        public const string DriveFolder = "dorleRo";
        public const string MenuLabel = "dorleRo";
        /// <summary>
        /// The escaped backslash joins two path segments.
        /// </summary>
        public const string ExeName = "dorleRo\\dorleRo";
    }
}
