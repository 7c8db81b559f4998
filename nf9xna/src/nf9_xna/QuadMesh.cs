/*
 * Record for one quad of the quad table: its group, texture, scope and layer, the base position
 * of its centre and the animatable attributes, all 16.16: attribF[0], [1] the offset from the base,
 * [2], [3] width and height, [4] alpha, [5] rotation in degrees. The m3g mesh exists while its
 * group is loaded.
 */
using m3g;

namespace nf9_xna
{
    public class QuadMesh
    {
        public int groupIndex;
        public int textureIndex;
        public QuadTexture texturePtr;
        public int scope;
        public int layer;
        public bool initVisible;

        public int baseXF;
        public int baseYF;
        public int[] attribF = new int[6];
        // set when an animation changed attribF and the node has not been updated yet
        public bool modified;

        public Mesh mesh;
        public VertexBuffer vertexBuffer;
    }
}
