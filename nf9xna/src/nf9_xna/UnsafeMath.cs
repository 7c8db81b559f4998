/*
 * The 16.16 fixed-point format as constants, for code that shifts integers into it directly.
 */
namespace nf9_xna
{
    public static class UnsafeMath
    {
        public const int FIXED_POINT_SHIFT = 16;
        public const int ONE_FIXED = 1 << FIXED_POINT_SHIFT;
    }
}
