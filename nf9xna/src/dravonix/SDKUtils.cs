/*
 * The text SDK's entry points: the string table, the current font and the Graphics that text is drawn
 * with. The table in Content has one line per string ID (line 0 is ID 0); '|' in a string is a line
 * break for wrapString. Wrapped text is described by a short[]: slot 0 holds the line count and slots
 * 1..count the offset where each line starts.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using nf9_xna;

namespace dravonix
{
    public static class SDKUtils
    {
        public const char WRAP_CHAR = '|';

        private static string[] s_strings;
        private static SDKFont s_font;
        private static midp.Graphics s_graphics;

        public static void loadStringTable(string resourceName)
        {
            List<string> strings = new List<string>();
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine("Content", resourceName))))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    strings.Add(line);
                }
            }
            s_strings = strings.ToArray();
        }

        public static void setGraphics(midp.Graphics g)
        {
            s_graphics = g;
        }

        public static void setFont(object font)
        {
            s_font = (SDKFont)font;
        }

        /// <summary>
        /// Copies string stringId into dest, creating dest when it is null.
        /// </summary>
        public static void getString(int stringId, ref SDKStringIM dest)
        {
            if (dest == null)
            {
                dest = new SDKStringIM();
            }
            dest.setLength(0);
            dest.append(s_strings[stringId]);
        }

        public static int getLineSize()
        {
            return s_font.getLineHeight();
        }

        public static int getStringWidth(SDKStringIM str)
        {
            return s_font.getStringWidth(str, 0, str.length());
        }

        public static void drawString(SDKStringIM str, int x, int y, int anchor)
        {
            s_font.drawString(s_graphics, str, 0, str.length(), x, y, anchor);
        }

        /// <summary>
        /// Splits str into lines no wider than lineWidth in the current font: at the last space that
        /// fits, at each WRAP_CHAR, and inside a word that is wider than a whole line. The space or
        /// WRAP_CHAR ending a line belongs to no line. offsets grows when it has too few slots.
        /// maxWidth, the menu's inner width at every caller, plays no part in the breaks.
        /// </summary>
        public static void wrapString(ref SDKStringIM str, ref short[] offsets, int lineWidth, int maxWidth)
        {
            int len = str.length();
            int numLines = 0;
            int start = 0;
            while (start < len)
            {
                int next = len;
                int width = 0;
                int lastSpace = -1;
                for (int i = start; i < len; ++i)
                {
                    char c = str.charAt(i);
                    if (c == WRAP_CHAR)
                    {
                        next = i + 1;
                        break;
                    }
                    if (c == ' ')
                    {
                        lastSpace = i;
                    }
                    width += s_font.getCharWidth(c);
                    if (width > lineWidth && i > start)
                    {
                        next = (lastSpace > start) ? lastSpace + 1 : i;
                        break;
                    }
                }

                ++numLines;
                if (offsets == null || offsets.Length <= numLines)
                {
                    short[] grown = new short[numLines * 2 + 1];
                    if (offsets != null)
                    {
                        offsets.CopyTo(grown, 0);
                    }
                    offsets = grown;
                }
                offsets[numLines] = (short)start;
                start = next;
            }

            if (offsets == null || offsets.Length == 0)
            {
                offsets = new short[1];
            }
            offsets[0] = (short)numLines;
        }

        /// <summary>
        /// Draws numLines lines of a wrapped string from slot startLine of offsets (1 is the first
        /// line), one line height apart. The vertical part of anchor places the whole block at y,
        /// the horizontal part places each line at x.
        /// </summary>
        public static void drawWrappedString(SDKStringIM str, short[] offsets, int startLine, int numLines, int x, int y, int anchor)
        {
            int lineSize = getLineSize();
            if ((anchor & GlobalConstants.VCENTER) != 0)
                y -= (numLines * lineSize) >> 1;
            else if ((anchor & (GlobalConstants.BOTTOM | GlobalConstants.BASELINE)) != 0)
                y -= numLines * lineSize;

            int lastLine = System.Math.Min(startLine + numLines, offsets[0] + 1);
            for (int line = startLine; line < lastLine; ++line)
            {
                int start = offsets[line];
                int end = (line < offsets[0]) ? offsets[line + 1] : str.length();
                if (end > start && (str.charAt(end - 1) == ' ' || str.charAt(end - 1) == WRAP_CHAR))
                {
                    --end;
                }
                s_font.drawString(s_graphics, str, start, end - start, x, y, (anchor & (GlobalConstants.LEFT | GlobalConstants.HCENTER | GlobalConstants.RIGHT)) | GlobalConstants.TOP);
                y += lineSize;
            }
        }
    }
}
