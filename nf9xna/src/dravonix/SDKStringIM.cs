/*
 * A mutable string of the text SDK: a char buffer and a length. setCharAt may write past the length
 * (the buffer grows) and setLength then takes the written characters in. Strings from the table hold
 * the placeholder token "%s"; replaceFirst and replace return a new string with the tokens filled in.
 */
using System;

namespace dravonix
{
    public class SDKStringIM
    {
        public const string TOKEN = "%s";

        private char[] m_chars;
        private int m_length;

        public SDKStringIM() : this(16, 0)
        {
        }

        // No flags are defined; every caller passes 0.
        public SDKStringIM(int capacity, int flags)
        {
            m_chars = new char[capacity];
        }

        public SDKStringIM(string s)
        {
            m_chars = s.ToCharArray();
            m_length = m_chars.Length;
        }

        private void ensureCapacity(int capacity)
        {
            if (capacity > m_chars.Length)
            {
                Array.Resize(ref m_chars, System.Math.Max(capacity, m_chars.Length * 2));
            }
        }

        public int length()
        {
            return m_length;
        }

        public void setLength(int length)
        {
            ensureCapacity(length);
            m_length = length;
        }

        public char charAt(int index)
        {
            return m_chars[index];
        }

        public void setCharAt(int index, char c)
        {
            ensureCapacity(index + 1);
            m_chars[index] = c;
        }

        public void append(string s)
        {
            ensureCapacity(m_length + s.Length);
            s.CopyTo(0, m_chars, m_length, s.Length);
            m_length += s.Length;
        }

        public void append(SDKStringIM s)
        {
            ensureCapacity(m_length + s.m_length);
            Array.Copy(s.m_chars, 0, m_chars, m_length, s.m_length);
            m_length += s.m_length;
        }

        public SDKStringIM replaceFirst(SDKStringIM replacement)
        {
            return replace(new SDKStringIM[] { replacement });
        }

        /// <summary>
        /// Fills the tokens in order: the first token gets replacements[0], the next one
        /// replacements[1] and so on. Tokens beyond the replacements stay as they are, and text put
        /// in is never searched for tokens again.
        /// </summary>
        public SDKStringIM replace(SDKStringIM[] replacements)
        {
            string text = toString();
            SDKStringIM result = new SDKStringIM(m_length, 0);
            int pos = 0;
            for (int i = 0; i < replacements.Length; ++i)
            {
                int token = text.IndexOf(TOKEN, pos, StringComparison.Ordinal);
                if (token < 0)
                {
                    break;
                }
                result.append(text.Substring(pos, token - pos));
                result.append(replacements[i]);
                pos = token + TOKEN.Length;
            }
            result.append(text.Substring(pos));
            return result;
        }

        public string toString()
        {
            return new string(m_chars, 0, m_length);
        }

        /// <summary>
        /// The buffer behind the string; null once the string is disposed.
        /// </summary>
        public char[] getEAString()
        {
            return m_chars;
        }

        public void Dispose()
        {
            m_chars = null;
            m_length = 0;
        }
    }
}
