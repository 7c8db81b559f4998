/*
 * Stands in for the M3G Object3D, the base of the scene graph and its components: a user ID that
 * find looks for, the animation tracks attached to the object, and duplicate, which copies the
 * object (subclasses say in duplicated what their copy does not share with the original).
 */
using System.Collections.Generic;

namespace m3g
{
    public class Object3D
    {
        internal int m_userID;
        internal List<AnimationTrack> m_animationTracks = new List<AnimationTrack>();

        public int getUserID()
        {
            return m_userID;
        }

        /// <summary>The object's class ID in the M3G format; 0: none of its own.</summary>
        public virtual int getM3GUniqueClassID()
        {
            return 0;
        }

        /// <summary>This object if it has the user ID; Group also searches its descendants.</summary>
        public virtual Object3D find(int userID)
        {
            return m_userID == userID ? this : null;
        }

        public Object3D duplicate()
        {
            Object3D copy = (Object3D)MemberwiseClone();
            copy.duplicated();
            return copy;
        }

        /// <summary>
        /// Called on a fresh copy: the copy takes its own lists; the tracks themselves are shared.
        /// </summary>
        internal virtual void duplicated()
        {
            m_animationTracks = new List<AnimationTrack>(m_animationTracks);
        }

        public int getAnimationTrackCount()
        {
            return m_animationTracks.Count;
        }

        public AnimationTrack getAnimationTrack(int index)
        {
            return m_animationTracks[index];
        }

        public void removeAnimationTrack(AnimationTrack track)
        {
            m_animationTracks.Remove(track);
        }
    }
}
