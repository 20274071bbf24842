using System.Drawing;

namespace rmSolve
{
    /// <summary>
    /// The components' icons. Their art is missing: each is a blank placeholder
    /// of the size Grasshopper shows (24x24, the plug-in's logo 32x32).
    /// </summary>
    internal static class Resource1
    {
        internal static Bitmap FF => new Bitmap(24, 24);
        internal static Bitmap logo32 => new Bitmap(32, 32);
        internal static Bitmap Spilt_Curve => new Bitmap(24, 24);
        internal static Bitmap Array_on_Curve => new Bitmap(24, 24);
        internal static Bitmap Separate_1 => new Bitmap(24, 24);
        internal static Bitmap Separate_2 => new Bitmap(24, 24);
        internal static Bitmap Point => new Bitmap(24, 24);
        internal static Bitmap Surfeace_Planer => new Bitmap(24, 24);
        internal static Bitmap face_center => new Bitmap(24, 24);
        internal static Bitmap rm => new Bitmap(24, 24);
    }
}
