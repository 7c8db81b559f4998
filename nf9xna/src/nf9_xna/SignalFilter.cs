/*
 * Smooths a signal: the filtered value is the mean of the last samples added, so a jump in the
 * input is spread over that many steps (the camera's field of view, the revving of the engine at
 * the start, the drift's random influence, the chopper's volume).
 */
namespace nf9_xna
{
	public class SignalFilter
	{
		private int[] m_samples;
		private int m_next;
		private int m_sum;

		/// <summary>
		/// All samples start at initialValue, so the filter reads that value until others come.
		/// </summary>
		public SignalFilter(int numSamples, int initialValue)
		{
			m_samples = new int[numSamples];
			reset(initialValue);
		}

		public void reset(int value)
		{
			for (int i = 0; i < m_samples.Length; i++)
			{
				m_samples[i] = value;
			}
			m_sum = value * m_samples.Length;
			m_next = 0;
		}

		public void addSample(int value)
		{
			m_sum += value - m_samples[m_next];
			m_samples[m_next] = value;
			m_next = (m_next + 1) % m_samples.Length;
		}

		public int getFilteredValue()
		{
			return m_sum / m_samples.Length;
		}
	}
}
