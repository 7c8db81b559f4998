/*
 * Record for one texture of the quad table: the image it samples, the region of that image in
 * pixels (a width or height of 0 takes the whole side, a negative one mirrors), its compositing mode
 * index and filter, and the m3g texture and coordinates made for it while meshes use it.
 */
using m3g;

namespace nf9_xna
{
    public class QuadTexture
    {
        public int imageIndex;
        // index into the manager's compositing modes
        public int blendMode;
        public int filtering;
        public int texX;
        public int texY;
        public int texW;
        public int texH;

        // meshes loaded with this texture
        public int refCount;
        public Texture2D texture;
        public VertexArray vertexArray;
    }
}
