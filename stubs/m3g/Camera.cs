/*
 * Stands in for the M3G Camera: a Node that keeps its projection matrix. setParallel builds the
 * M3G parallel projection (fovy is the height of the view volume), setPerspective the M3G
 * perspective one (fovy in degrees); the default is identity.
 */
namespace m3g
{
    public class Camera : Node
    {
        private Transform m_projection = new Transform();

        internal override void duplicated()
        {
            base.duplicated();
            Transform projection = new Transform();
            projection.set(m_projection);
            m_projection = projection;
        }

        public void setParallel(float fovy, float aspect, float near, float far)
        {
            float[] m = new float[16];
            m[0] = 2.0f / (aspect * fovy);
            m[5] = 2.0f / fovy;
            m[10] = -2.0f / (far - near);
            m[11] = -(near + far) / (far - near);
            m[15] = 1.0f;
            m_projection.set(m);
        }

        public void setPerspective(float fovy, float aspect, float near, float far)
        {
            float h = (float)System.Math.Tan(fovy * System.Math.PI / 360.0);
            float[] m = new float[16];
            m[0] = 1.0f / (aspect * h);
            m[5] = 1.0f / h;
            m[10] = -(near + far) / (far - near);
            m[11] = -2.0f * near * far / (far - near);
            m[14] = -1.0f;
            m_projection.set(m);
        }

        public void getProjection(Transform transform)
        {
            transform.set(m_projection);
        }
    }
}
