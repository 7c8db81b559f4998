/*
 * The clips of the 3D animations. The animation tracks of a model run on one timeline; a clip is a
 * span of it, given per animation ID in Content/res/anim3d.txt as "id start end" (ms). Hands out the
 * players that run clips on nodes.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace nf9_xna
{
    public class AnimationManager3D
    {
        private readonly Dictionary<int, int[]> m_clips = new Dictionary<int, int[]>();

        public AnimationManager3D()
        {
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream("Content/res/anim3d.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] f = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length == 3)
                        m_clips[int.Parse(f[0])] = new int[] { int.Parse(f[1]), int.Parse(f[2]) };
                }
            }
        }

        /// <summary>
        /// Start and end time of the clip animId.
        /// </summary>
        internal int[] getClip(int animId)
        {
            return m_clips[animId];
        }

        public AnimPlayer3D createAnimPlayer3D()
        {
            return new AnimPlayer3D(this);
        }
    }
}
