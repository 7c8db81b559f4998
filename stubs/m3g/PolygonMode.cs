/*
 * Stands in for the M3G PolygonMode: keeps the culling mode (M3G's values; back faces culled by
 * default).
 */
namespace m3g
{
    public class PolygonMode
    {
        public const int CULL_NONE = 162;

        private int m_culling = 160;    // CULL_BACK

        public void setCulling(int mode)
        {
            m_culling = mode;
        }
    }
}
