/*
 * Stands in for the M3G IndexBuffer, the base of the submesh index lists (here TriangleStripArray).
 */
namespace m3g
{
    public class IndexBuffer
    {
    }
}
