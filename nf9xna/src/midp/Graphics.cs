/*
 * The phone API's 2D drawing on a SpriteBatch. Drawing goes between Begin and End (a draw outside
 * them is drawn at once, in a batch of its own); the clip is the
 * device's scissor rectangle, so setClip inside Begin/End first draws what is queued. Colours set
 * with setColor fill rectangles; images are drawn untinted. Anchors, as the game passes them:
 * 1 LEFT, 2 HCENTER, 4 RIGHT, 8 TOP, 16 VCENTER, 32 BOTTOM (no horizontal or vertical flag means
 * left or top), and 64 draws the image mirrored left to right (the game anchors the left edge
 * gradient with it and the right one without). The canvas is drawn turned a quarter onto the
 * portrait back buffer: canvas x runs down the buffer and canvas y from its right edge leftwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace midp
{
    public class Graphics
    {
        private const int HCENTER = 2;
        private const int RIGHT = 4;
        private const int VCENTER = 16;
        private const int BOTTOM = 32;
        private const int MIRROR = 64;

        private static readonly RasterizerState s_clipState = new RasterizerState
        {
            CullMode = CullMode.None,
            ScissorTestEnable = true
        };

        private GraphicsDevice m_device;
        private SpriteBatch m_batch;
        /// <summary>
        /// One white pixel, stretched and tinted to fill rectangles.
        /// </summary>
        private Texture2D m_pixel;
        private Color m_color = Color.Black;
        private Rectangle m_clip;
        private bool m_begun;
        private int m_bufferWidth;
        private Matrix m_turn;

        internal Graphics(GraphicsDevice device)
        {
            m_device = device;
            m_batch = new SpriteBatch(device);
            m_pixel = new Texture2D(device, 1, 1);
            m_pixel.SetData(new Color[] { Color.White });
            m_bufferWidth = device.PresentationParameters.BackBufferWidth;
            m_clip = new Rectangle(0, 0, device.PresentationParameters.BackBufferHeight, m_bufferWidth);
            m_turn = Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(m_bufferWidth, 0, 0);
        }

        public void Begin()
        {
            m_device.ScissorRectangle = new Rectangle(m_bufferWidth - m_clip.Bottom, m_clip.X, m_clip.Height, m_clip.Width);
            m_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, s_clipState, null, m_turn);
            m_begun = true;
        }

        public void End()
        {
            m_batch.End();
            m_begun = false;
        }

        public void setClip(int x, int y, int w, int h)
        {
            if (m_begun)
                m_batch.End();
            m_clip = new Rectangle(x, y, w, h);
            if (m_begun)
                Begin();
        }

        public int getClipX()
        {
            return m_clip.X;
        }

        public int getClipY()
        {
            return m_clip.Y;
        }

        public int getClipWidth()
        {
            return m_clip.Width;
        }

        public int getClipHeight()
        {
            return m_clip.Height;
        }

        /// <summary>
        /// rgb is 0xRRGGBB; the colour is opaque.
        /// </summary>
        public void setColor(int rgb)
        {
            m_color = new Color((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        public void setColor(Color color)
        {
            m_color = color;
        }

        public void fillRect(int x, int y, int w, int h)
        {
            bool begun = m_begun;
            if (!begun)
                Begin();
            m_batch.Draw(m_pixel, new Rectangle(x, y, w, h), m_color);
            if (!begun)
                End();
        }

        public void drawImage(Image img, float x, float y, int anchor)
        {
            drawImage(img, x, y, anchor, 0f, 0xFF);
        }

        /// <summary>
        /// Turns the image by rotation radians about its centre after placing it by the anchor;
        /// alpha runs from 0 (invisible) to 255 (opaque).
        /// </summary>
        public void drawImage(Image img, float x, float y, int anchor, float rotation, int alpha)
        {
            int w = img.getWidth();
            int h = img.getHeight();
            if ((anchor & HCENTER) != 0)
                x -= w / 2;
            else if ((anchor & RIGHT) != 0)
                x -= w;
            if ((anchor & VCENTER) != 0)
                y -= h / 2;
            else if ((anchor & BOTTOM) != 0)
                y -= h;
            Vector2 centre = new Vector2(w / 2, h / 2);
            SpriteEffects effects = (anchor & MIRROR) != 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            bool begun = m_begun;
            if (!begun)
                Begin();
            m_batch.Draw(img.m_texture, new Vector2(x, y) + centre, null, Color.White * (alpha / 255f),
                         rotation, centre, 1f, effects, 0f);
            if (!begun)
                End();
        }
    }
}
