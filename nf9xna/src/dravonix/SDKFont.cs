/*
 * A font of the text SDK. Its file in Content is one line "cellWidth cellHeight colour" (colour as
 * hex RRGGBB). The glyph art is a placeholder: every character is a cell wide and a line is a cell
 * high; a space or the line-break mark draws nothing, any other glyph is a box filling its cell less
 * a one-pixel gap. Anchors are those of GlobalConstants (LEFT 1, HCENTER 2, RIGHT 4, TOP 8,
 * VCENTER 16, BOTTOM 32, BASELINE 64); the baseline is the bottom of the cell.
 */
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using nf9_xna;

namespace dravonix
{
    public class SDKFont
    {
        private int m_cellWidth;
        private int m_cellHeight;
        private int m_colour;

        public static SDKFont load(string resourceName)
        {
            string[] fields;
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine("Content", resourceName))))
            {
                fields = reader.ReadLine().Split(' ');
            }
            SDKFont font = new SDKFont();
            font.m_cellWidth = int.Parse(fields[0]);
            font.m_cellHeight = int.Parse(fields[1]);
            font.m_colour = int.Parse(fields[2], NumberStyles.HexNumber);
            return font;
        }

        public int getCharWidth(char c)
        {
            return m_cellWidth;
        }

        public int getLineHeight()
        {
            return m_cellHeight;
        }

        public int getStringWidth(SDKStringIM str, int offset, int length)
        {
            int width = 0;
            for (int i = offset; i < offset + length; ++i)
            {
                width += getCharWidth(str.charAt(i));
            }
            return width;
        }

        /// <summary>
        /// Draws length characters of str from offset, placed by anchor around (x, y).
        /// </summary>
        public void drawString(midp.Graphics g, SDKStringIM str, int offset, int length, int x, int y, int anchor)
        {
            if ((anchor & GlobalConstants.HCENTER) != 0)
                x -= getStringWidth(str, offset, length) >> 1;
            else if ((anchor & GlobalConstants.RIGHT) != 0)
                x -= getStringWidth(str, offset, length);
            if ((anchor & GlobalConstants.VCENTER) != 0)
                y -= m_cellHeight >> 1;
            else if ((anchor & (GlobalConstants.BOTTOM | GlobalConstants.BASELINE)) != 0)
                y -= m_cellHeight;

            g.setColor(m_colour);
            for (int i = offset; i < offset + length; ++i)
            {
                char c = str.charAt(i);
                if (c != ' ' && c != SDKUtils.WRAP_CHAR)
                {
                    g.fillRect(x, y, m_cellWidth - 1, m_cellHeight - 1);
                }
                x += getCharWidth(c);
            }
        }

        // The placeholder glyphs hold no texture, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
