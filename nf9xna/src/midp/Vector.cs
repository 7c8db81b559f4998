/*
 * The phone API's growable array of objects, on a List; elementAt and setElementAt throw for an
 * index outside 0 to size() - 1.
 */
using System.Collections.Generic;

namespace midp
{
    public class Vector
    {
        private List<object> m_elements;

        public Vector()
        {
            m_elements = new List<object>();
        }

        public Vector(int initialCapacity)
        {
            m_elements = new List<object>(initialCapacity);
        }

        public void addElement(object obj)
        {
            m_elements.Add(obj);
        }

        public object elementAt(int index)
        {
            return m_elements[index];
        }

        public void setElementAt(object obj, int index)
        {
            m_elements[index] = obj;
        }

        public int size()
        {
            return m_elements.Count;
        }
    }
}
