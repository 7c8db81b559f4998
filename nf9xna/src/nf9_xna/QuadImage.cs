/*
 * Record for one image of the quad table: its resource ID, the loaded image, how many textures use
 * it, and the scale that maps its integer texture coordinates (in units of the longer side) to 0..1.
 */
using m3g;

namespace nf9_xna
{
    public class QuadImage
    {
        public int resId;
        // null until a texture needs it; dropped when refCount returns to 0
        public Image2D image;
        public int refCount;

        // 1 / texMax; 0 until the image is first loaded
        public float texMeshScale;
        // the longer side in pixels, and how many times each side fits in it
        public int texMax;
        public int texXMulti;
        public int texYMulti;
    }
}
