/*
 * Plays one clip of AnimationManager3D on a node: the clip's time advances by the frame time times
 * the playback speed (16.16, 65536 = real time) and is applied to the node's animation tracks as
 * their world time. A clip that is not looped stops at its end.
 */
using m3g;

namespace nf9_xna
{
    public class AnimPlayer3D
    {
        private readonly AnimationManager3D m_manager;
        private Node m_node;
        private int m_animId = -1;
        private int m_startTime;
        private int m_endTime;
        private int m_time;
        private bool m_loop;
        private bool m_animating;
        private int m_speedF = 65536;

        internal AnimPlayer3D(AnimationManager3D manager)
        {
            m_manager = manager;
        }

        public void setNode(Node node)
        {
            m_node = node;
        }

        /// <summary>
        /// rewind starts the clip at its beginning; otherwise the current time carries on, kept
        /// within the clip.
        /// </summary>
        public void startAnim(int animId, bool rewind, bool loop)
        {
            int[] clip = m_manager.getClip(animId);
            m_animId = animId;
            m_startTime = clip[0];
            m_endTime = clip[1];
            m_loop = loop;
            m_animating = true;
            setAnimWorldTime(rewind ? m_startTime : midp.Math.max(m_startTime, midp.Math.min(m_time, m_endTime)));
        }

        public void updateAnim(int timeStep)
        {
            if (!m_animating)
                return;
            int time = m_time + (int)(((long)timeStep * m_speedF) >> 16);
            if (time >= m_endTime)
            {
                if (m_loop && m_endTime > m_startTime)
                {
                    time = m_startTime + (time - m_startTime) % (m_endTime - m_startTime);
                }
                else
                {
                    time = m_endTime;
                    m_animating = false;
                }
            }
            setAnimWorldTime(time);
        }

        public void setAnimWorldTime(int time)
        {
            m_time = time;
            if (m_node != null)
                m_node.animate(time);
        }

        public int getAnimTime()
        {
            return m_time;
        }

        public int getAnimID()
        {
            return m_animId;
        }

        public bool isAnimating()
        {
            return m_animating;
        }

        public void setAnimating(bool animating)
        {
            m_animating = animating;
        }

        public void setPlaybackSpeed(int speed)
        {
            m_speedF = speed;
        }
    }
}
