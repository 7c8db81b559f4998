/*
 * Stands in for the M3G Node: a scene graph node placed in its parent by translation, orientation
 * (kept as a unit quaternion), scale and a general transform, applied in that order as
 * T * R * S * M. It keeps its alpha factor, rendering flag and scope, applies its animation tracks
 * in animate and computes getTransformTo from the real chain of parents.
 */
namespace m3g
{
    public class Node : Object3D
    {
        private const float F16 = 1.0f / 65536.0f;

        internal Group m_parent;
        private float m_tx, m_ty, m_tz;
        private float m_sx = 1.0f, m_sy = 1.0f, m_sz = 1.0f;
        private float[] m_orientation = { 0.0f, 0.0f, 0.0f, 1.0f };
        private Transform m_transform = new Transform();
        private float m_alphaFactor = 1.0f;
        private bool m_renderingEnabled = true;
        private int m_scope = -1;

        internal override void duplicated()
        {
            base.duplicated();
            m_parent = null;
            m_orientation = (float[])m_orientation.Clone();
            Transform transform = new Transform();
            transform.set(m_transform);
            m_transform = transform;
        }

        public Node getParent()
        {
            return m_parent;
        }

        public void setTranslation(float tx, float ty, float tz)
        {
            m_tx = tx;
            m_ty = ty;
            m_tz = tz;
        }

        public void setTranslationx(int txF, int tyF, int tzF)
        {
            setTranslation(txF * F16, tyF * F16, tzF * F16);
        }

        public void getTranslationx(int[] xyzF)
        {
            xyzF[0] = (int)(m_tx * 65536.0f);
            xyzF[1] = (int)(m_ty * 65536.0f);
            xyzF[2] = (int)(m_tz * 65536.0f);
        }

        public void setOrientation(float angle, float ax, float ay, float az)
        {
            float halfAngle = angle * (float)System.Math.PI / 360.0f;
            float s = (float)System.Math.Sin(halfAngle) / (float)System.Math.Sqrt(ax * ax + ay * ay + az * az);
            m_orientation[0] = ax * s;
            m_orientation[1] = ay * s;
            m_orientation[2] = az * s;
            m_orientation[3] = (float)System.Math.Cos(halfAngle);
        }

        public void setOrientationx(int angleF, int axF, int ayF, int azF)
        {
            setOrientation(angleF * F16, axF * F16, ayF * F16, azF * F16);
        }

        public void setScalex(int sxF, int syF, int szF)
        {
            m_sx = sxF * F16;
            m_sy = syF * F16;
            m_sz = szF * F16;
        }

        public void setTransform(ref Transform transform)
        {
            if (transform == null) m_transform.setIdentity();
            else m_transform.set(transform);
        }

        public void setAlphaFactorx(int alphaF)
        {
            m_alphaFactor = alphaF * F16;
        }

        public void setRenderingEnable(bool enable)
        {
            m_renderingEnabled = enable;
        }

        public bool isRenderingEnabled()
        {
            return m_renderingEnabled;
        }

        public void setScope(int scope)
        {
            m_scope = scope;
        }

        /// <summary>
        /// Sets transform to the one that takes points from this node's space to target's: the
        /// inverse of target's composite transform times this node's.
        /// </summary>
        public void getTransformTo(Node target, Transform transform)
        {
            Transform mine = new Transform();
            getCompositeTransform(mine);
            target.getCompositeTransform(transform);
            transform.invert();
            transform.postMultiply(ref mine);
        }

        /// <summary>The transform from this node's space to its root's.</summary>
        internal void getCompositeTransform(Transform transform)
        {
            if (m_parent != null) m_parent.getCompositeTransform(transform);
            else transform.setIdentity();
            transform.postTranslate(m_tx, m_ty, m_tz);
            transform.postRotateQuat(m_orientation[0], m_orientation[1], m_orientation[2], m_orientation[3]);
            transform.postScale(m_sx, m_sy, m_sz);
            transform.postMultiply(ref m_transform);
        }

        /// <summary>
        /// Sets the properties that this node's tracks animate to their values at worldTime.
        /// </summary>
        public virtual void animate(int worldTime)
        {
            foreach (AnimationTrack track in m_animationTracks)
            {
                float[] value = track.getSampleValue(worldTime);
                switch (track.getTargetProperty())
                {
                    case AnimationTrack.ALPHA:
                        m_alphaFactor = value[0];
                        break;
                    case AnimationTrack.ORIENTATION:
                        System.Array.Copy(value, m_orientation, 4);
                        break;
                    case AnimationTrack.SCALE:
                        m_sx = value[0];
                        m_sy = value[1];
                        m_sz = value[2];
                        break;
                    case AnimationTrack.TRANSLATION:
                        setTranslation(value[0], value[1], value[2]);
                        break;
                    case AnimationTrack.VISIBILITY:
                        m_renderingEnabled = value[0] >= 0.5f;
                        break;
                }
            }
        }
    }
}
