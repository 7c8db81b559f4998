/*
 * An image of the phone API on a Texture2D: createImage loads Content/<name>.png (with its alpha
 * premultiplied, as Graphics blends).
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace midp
{
    public class Image
    {
        internal Texture2D m_texture;

        private Image(Texture2D texture)
        {
            m_texture = texture;
        }

        public static Image createImage(string name)
        {
            using (Stream stream = TitleContainer.OpenStream("Content/" + name + ".png"))
            {
                return new Image(Texture2D.FromStream(JavaLib.GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha));
            }
        }

        public int getWidth()
        {
            return m_texture.Width;
        }

        public int getHeight()
        {
            return m_texture.Height;
        }
    }
}
