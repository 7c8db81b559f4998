/*
 * A keyframed animation of quad attributes from the quad table: each attribute is one attribF slot
 * of one QuadMesh, each keyframe a time (ms) and one value per attribute. Playing moves the time
 * towards a target keyframe time; every change writes the linearly interpolated values into the
 * meshes and has the manager update their nodes. Play properties are bits: PLAY_LOOP starts over
 * at the end, PLAY_RESTART starts from the first keyframe (else play carries on from the current
 * time).
 */
namespace nf9_xna
{
    public class AnimPlayerQuad
    {
        public const int PLAY_LOOP = 1;
        public const int PLAY_RESTART = 2;

        private readonly QuadEffectManager m_manager;

        private QuadMesh[] m_meshes = new QuadMesh[0];
        private int[] m_attribIds = new int[0];
        private int[] m_times = new int[0];
        // [keyframe][attribute]
        private int[][] m_values = new int[0][];

        private int m_time;
        private int m_fromTime;
        private int m_toTime;
        private bool m_loop;
        private bool m_animating;

        /// <summary>
        /// index is the animation's number in the quad table; the player does not need it.
        /// </summary>
        public AnimPlayerQuad(QuadEffectManager manager, int index)
        {
            m_manager = manager;
        }

        public void setNumAttributes(int num)
        {
            m_meshes = new QuadMesh[num];
            m_attribIds = new int[num];
        }

        public void setupAttribute(int attrib, QuadMesh mesh, int attribIndex)
        {
            m_meshes[attrib] = mesh;
            m_attribIds[attrib] = attribIndex;
        }

        public void setNumKeyframes(int num)
        {
            m_times = new int[num];
            m_values = new int[num][];
            for (int i = 0; i != num; ++i)
            {
                m_values[i] = new int[m_meshes.Length];
            }
        }

        public void setKeyframeTime(int keyframe, int time)
        {
            m_times[keyframe] = time;
        }

        public void setAttribValue(int attrib, int keyframe, int value)
        {
            m_values[keyframe][attrib] = value;
        }

        public int getNumKeyframes()
        {
            return m_times.Length;
        }

        public int getLastKeyframeIndex()
        {
            return m_times.Length - 1;
        }

        public bool isAnimating()
        {
            return m_animating;
        }

        public void playAnim(int properties)
        {
            playAnimAcross(properties, 0, getLastKeyframeIndex());
        }

        public void playAnimReverse(int properties)
        {
            playAnimAcross(properties, getLastKeyframeIndex(), 0);
        }

        /// <summary>
        /// Plays from keyframe from to keyframe to, backwards when to comes first.
        /// </summary>
        public void playAnimAcross(int properties, int from, int to)
        {
            m_fromTime = m_times[from];
            m_toTime = m_times[to];
            m_loop = (properties & PLAY_LOOP) != 0;
            m_animating = true;
            if ((properties & PLAY_RESTART) != 0)
            {
                setTime(m_fromTime);
            }
        }

        /// <summary>
        /// Plays from the current time to the keyframe, once.
        /// </summary>
        public void playAnimTo(int keyframe)
        {
            m_fromTime = m_time;
            m_toTime = m_times[keyframe];
            m_loop = false;
            m_animating = true;
        }

        public void snapToFrame(int frame)
        {
            snapToTime(m_times[frame]);
        }

        public void snapToTime(int time)
        {
            m_animating = false;
            setTime(time);
        }

        public void stopAnim()
        {
            m_animating = false;
        }

        public void update(int timeStep)
        {
            if (!m_animating)
            {
                return;
            }
            int time = m_toTime >= m_fromTime ? m_time + timeStep : m_time - timeStep;
            bool reached = m_toTime >= m_fromTime ? time >= m_toTime : time <= m_toTime;
            if (reached)
            {
                if (m_loop)
                {
                    time = m_fromTime;
                }
                else
                {
                    time = m_toTime;
                    m_animating = false;
                }
            }
            setTime(time);
        }

        /// <summary>
        /// Sets the time and writes the values at it, held at the first and last keyframe outside
        /// them.
        /// </summary>
        private void setTime(int time)
        {
            m_time = time;
            int last = m_times.Length - 1;
            if (last < 0)
            {
                return;
            }
            int k = 0;
            while (k < last - 1 && time >= m_times[k + 1])
            {
                ++k;
            }
            int k1 = midp.Math.min(k + 1, last);
            int span = m_times[k1] - m_times[k];
            long t = span <= 0 ? 0 : midp.Math.max(0, midp.Math.min(time - m_times[k], span));
            for (int i = 0; i != m_meshes.Length; ++i)
            {
                int v0 = m_values[k][i];
                int v1 = m_values[k1][i];
                QuadMesh mesh = m_meshes[i];
                mesh.attribF[m_attribIds[i]] = span <= 0 ? v0 : (int)(v0 + (v1 - v0) * t / span);
                mesh.modified = true;
            }
            for (int i = 0; i != m_meshes.Length; ++i)
            {
                if (m_meshes[i].modified)
                {
                    m_manager.updateMesh(m_meshes[i]);
                }
            }
        }
    }
}
