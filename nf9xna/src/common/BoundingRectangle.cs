/*
 * Axis-aligned rectangle on the x/z plane, used to test whether a point, or a circle of a given
 * radius around it, lies wholly inside.
 */
using Microsoft.Xna.Framework;

namespace common
{
    public class BoundingRectangle
    {
        public BoundingRectangle()
        {
            m_x1 = 0;
            m_z1 = 0;
            m_x2 = 0;
            m_z2 = 0;
        }
        
        public BoundingRectangle(int x1, int z1, int x2, int z2)
        {
            m_x1 = x1;
            m_z1 = z1;
            m_x2 = x2;
            m_z2 = z2;
        }

        public void set(int x1, int z1, int x2, int z2)
        {
            m_x1 = x1;
            m_z1 = z1;
            m_x2 = x2;
            m_z2 = z2;
        }

        public int getX1() { return m_x1; }
        public int getZ1() { return m_z1; }
        public int getX2() { return m_x2; }
        public int getZ2() { return m_z2; }

        public bool isPointWithin(int x, int z)
        {
            // A radius of zero reduces this to a plain inclusive point test.
            return isPointWithin(x, z, 0);
        }
        /// <summary>
        /// Bounds are inclusive and need x1&lt;=x2 and z1&lt;=z2. For rectangle (0,0)-(10,10),
        /// point (8,5) with radius 2 passes because 8+2=10&lt;=10, while radius 3 fails because
        /// 11&gt;10.
        /// </summary>
        public bool isPointWithin(int x, int z, int radius)
        {
            return ((x - radius >= m_x1) && (x + radius <= m_x2)
            && (z - radius >= m_z1) && (z + radius <= m_z2));
        }

        public int m_x1;
        public int m_z1;
        public int m_x2;
        public int m_z2;
    }
}
