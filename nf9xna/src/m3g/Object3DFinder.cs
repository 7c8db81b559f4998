/*
 * Keeps the first non-null result of calling find with the stored user ID; later calls do nothing
 * once found.
 */
namespace m3g
{
	public class Object3DFinder
	{
		public Object3DFinder(int userID)
		{
			m_userID = userID;
			m_found = null;
		}
		public void Dispose()
		{
		}
	    public void find(Object3D root)
		{
			if (root != null && m_found == null)
			{
				m_found = root.find(m_userID);
			}
		}
		public Object3D getFound()
		{
			return m_found;
		}
		private readonly int m_userID;
		private Object3D m_found;
	}
}
