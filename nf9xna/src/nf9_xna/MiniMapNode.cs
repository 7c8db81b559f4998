/*
 * Holds an optional Mesh as a minimap marker; each setter forwards to it only once setMesh has
 * supplied a mesh, and calls made before that are ignored.
 */
using m3g;

namespace nf9_xna
{
	public class MiniMapNode
	{
		private Mesh m_mesh;

		public MiniMapNode()
		{
			m_mesh = null;
		}

		/** Set the x and z of this node using fixed point*/
		public void setTranslationx(int x, int z)
		{
			if( m_mesh != null)
			{
				// Both coordinates are shifted left by 6, multiplying by 64, and the third
				// coordinate is always 0.
				m_mesh.setTranslationx(x << MiniMap.SHIFT_DIFF, z << MiniMap.SHIFT_DIFF, 0);
			}
		}

		/** Set the rotation of this node using fixed point values.*/
		public void setOrientationx(int rotationDegF)
		{
			if( m_mesh != null)
			{
				// The angle is negated and applied about the axis (0, 0, 65536).
				m_mesh.setOrientationx(-rotationDegF, 0, 0, 65536);
			}
		}

		/** Set whether the renderering of an object is enabled or not. True being enabled false
		*  being disabled.*/
		public void setRenderingEnable(bool enabled)
		{
			if( m_mesh != null)
			{
				m_mesh.setRenderingEnable(enabled);
			}
		}

		/** Set the color of this node*/
		public void setColor(int c)
		{
			if( m_mesh != null)
			{
				m_mesh.getVertexBuffer().setDefaultColor(c);
			}
		}

		/** Set the mesh of this node.*/
		public void setMesh(Mesh mesh)
		{
			m_mesh = mesh;
		}

		/** Get the Mesh of this node.*/
		public Mesh getMesh()
		{
			return m_mesh;
		}
	}
}
