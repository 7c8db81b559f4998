/*
 * Stands in for the M3G Group: a Node that holds child nodes. find and animate reach the children;
 * a duplicate holds duplicates of the children.
 */
using System.Collections.Generic;

namespace m3g
{
    public class Group : Node
    {
        private List<Node> m_children = new List<Node>();

        public static Group m3g_cast(Object3D obj)
        {
            return obj as Group;
        }

        internal override void duplicated()
        {
            base.duplicated();
            List<Node> children = m_children;
            m_children = new List<Node>();
            foreach (Node child in children)
            {
                addChild((Node)child.duplicate());
            }
        }

        /// <summary>A child that has a parent is first taken from it.</summary>
        public void addChild(Node child)
        {
            if (child.m_parent != null) child.m_parent.removeChild(child);
            m_children.Add(child);
            child.m_parent = this;
        }

        public void removeChild(Node child)
        {
            if (m_children.Remove(child)) child.m_parent = null;
        }

        public int getChildCount()
        {
            return m_children.Count;
        }

        public Node getChild(int index)
        {
            return m_children[index];
        }

        public override Object3D find(int userID)
        {
            Object3D found = base.find(userID);
            for (int i = 0; found == null && i < m_children.Count; i++)
            {
                found = m_children[i].find(userID);
            }
            return found;
        }

        public override void animate(int worldTime)
        {
            base.animate(worldTime);
            foreach (Node child in m_children)
            {
                child.animate(worldTime);
            }
        }
    }
}
