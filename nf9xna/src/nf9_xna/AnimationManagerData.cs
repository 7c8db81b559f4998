/*
 * The 2D animation data that AnimationManager loads: the subimages (rectangles of images), the
 * animations (frame lists over subimages), the colour palette and the images loaded so far.
 */
using System.Collections.Generic;
using midp;

namespace nf9_xna
{
    public class AnimationManagerData
    {
        // per subimage: image resource ID, x, y, width, height
        public short[][] subimages;
        // per animation, per frame: subimage, x offset, y offset, duration in ms
        public short[][][] anims;
        // 0xRRGGBB
        public int[] colors;
        // by image resource ID
        public Dictionary<int, Image> images;
    }
}
