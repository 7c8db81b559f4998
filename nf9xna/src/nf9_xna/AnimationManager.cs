/*
 * Loads the 2D animation data from its three files and the images it draws from, and gives the
 * palette colours to the drawing code. The files are big-endian binary, read as resources:
 *   subimages (SUBIMAGE_FILE): short count, then per subimage 5 shorts: image ID, x, y, w, h
 *   animations (ANIM_FILE):    short count, then per animation a short frame count and per frame
 *                              4 shorts: subimage, x offset, y offset, duration (ms)
 *   colours (COLORS_FILE):     short count, then one int 0xRRGGBB per colour
 */
using System.Collections.Generic;
using midp;

namespace nf9_xna
{
    public static class AnimationManager
    {
        private const int SUBIMAGE_FILE = 401;
        private const int ANIM_FILE = 402;
        private const int COLORS_FILE = 403;

        private static AnimationManagerData s_data;

        public static void constructAnimationManager(AnimationManagerData data)
        {
            s_data = data;
            data.subimages = new short[0][];
            data.anims = new short[0][][];
            data.colors = new int[0];
            data.images = new Dictionary<int, Image>();
        }

        private static short[] readShorts(DataInputStream dis, int count)
        {
            short[] values = new short[count];
            for (int i = 0; i != count; ++i)
            {
                values[i] = dis.readShort();
            }
            return values;
        }

        public static void loadSubimageFile(AnimationManagerData data, ResourceManager rm)
        {
            DataInputStream dis = new DataInputStream(ResourceManager.loadBinaryFile(SUBIMAGE_FILE));
            data.subimages = new short[dis.readShort()][];
            for (int i = 0; i != data.subimages.Length; ++i)
            {
                data.subimages[i] = readShorts(dis, 5);
            }
            dis.close();
        }

        public static void loadAnimFile(AnimationManagerData data, ResourceManager rm)
        {
            DataInputStream dis = new DataInputStream(ResourceManager.loadBinaryFile(ANIM_FILE));
            data.anims = new short[dis.readShort()][][];
            for (int i = 0; i != data.anims.Length; ++i)
            {
                data.anims[i] = new short[dis.readShort()][];
                for (int j = 0; j != data.anims[i].Length; ++j)
                {
                    data.anims[i][j] = readShorts(dis, 4);
                }
            }
            dis.close();
        }

        public static void loadColorsFile(AnimationManagerData data, ResourceManager rm)
        {
            DataInputStream dis = new DataInputStream(ResourceManager.loadBinaryFile(COLORS_FILE));
            data.colors = new int[dis.readShort()];
            for (int i = 0; i != data.colors.Length; ++i)
            {
                data.colors[i] = dis.readInt();
            }
            dis.close();
        }

        /// <summary>
        /// Loads an image the subimages refer to, once.
        /// </summary>
        public static void loadImage(ResourceManager rm, int imageId)
        {
            if (!s_data.images.ContainsKey(imageId))
            {
                s_data.images[imageId] = Image.createImage(global::System.IO.Path.ChangeExtension(ResourceManager.ID_TO_FILENAME(imageId), null));
            }
        }

        public static void setColor(Graphics g, int colorIndex)
        {
            g.setColor(s_data.colors[colorIndex]);
        }
    }
}
