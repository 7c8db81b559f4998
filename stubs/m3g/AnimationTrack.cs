/*
 * Stands in for the M3G AnimationTrack with its keyframe sequence: the property it animates
 * (M3G's values) and keyframes of times in ms and values. getSampleValue interpolates linearly
 * between keyframes (orientation quaternions are renormalised) and holds the end values outside
 * them. Only the Loader makes tracks.
 */
namespace m3g
{
    public class AnimationTrack : Object3D
    {
        internal const int ALPHA = 256;
        internal const int ORIENTATION = 268;
        internal const int SCALE = 270;
        internal const int TRANSLATION = 275;
        internal const int VISIBILITY = 276;

        private readonly int m_property;
        private readonly int[] m_times;
        private readonly float[][] m_values;

        internal AnimationTrack(int property, int[] times, float[][] values)
        {
            m_property = property;
            m_times = times;
            m_values = values;
        }

        public int getTargetProperty()
        {
            return m_property;
        }

        public float[] getSampleValue(int time)
        {
            int last = m_times.Length - 1;
            if (time <= m_times[0]) return (float[])m_values[0].Clone();
            if (time >= m_times[last]) return (float[])m_values[last].Clone();
            int k = 0;
            while (time >= m_times[k + 1]) k++;
            float s = (float)(time - m_times[k]) / (m_times[k + 1] - m_times[k]);
            float[] value = new float[m_values[k].Length];
            float lengthSq = 0.0f;
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = m_values[k][i] + s * (m_values[k + 1][i] - m_values[k][i]);
                lengthSq += value[i] * value[i];
            }
            if (m_property == ORIENTATION)
            {
                float inv = 1.0f / (float)System.Math.Sqrt(lengthSq);
                for (int i = 0; i < 4; i++) value[i] *= inv;
            }
            return value;
        }
    }
}
