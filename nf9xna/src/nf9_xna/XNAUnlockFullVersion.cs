/*
 * The purchase screen of the trial (SceneMenu state 49): a message that the full game unlocks the
 * rest, a store button that opens the marketplace and a menu button back to the main menu. The
 * purchase itself happens in the store; the trial stays a trial here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace nf9_xna
{
    public class XNAUnlockFullVersion
    {
        /// <summary>
        /// A touch button: the shared button image with a label, centred on (x, y). A press on it
        /// lights it, a release on it acts.
        /// </summary>
        public class Button
        {
            private int m_stringId;
            private int m_x;
            private int m_y;
            private bool m_pressed;
            private global::System.Action m_onRelease;

            public Button(int stringId, int x, int y, global::System.Action onRelease)
            {
                m_stringId = stringId;
                m_x = x;
                m_y = y;
                m_onRelease = onRelease;
            }

            private bool contains(int x, int y)
            {
                int halfW = Scene.imgButtonOff.getWidth() >> 1;
                int halfH = Scene.imgButtonOff.getHeight() >> 1;
                return x >= m_x - halfW && x <= m_x + halfW && y >= m_y - halfH && y <= m_y + halfH;
            }

            /// <summary>
            /// message is a Scene.PointerEvent.
            /// </summary>
            public void handleInput(int message, int x, int y)
            {
                bool inside = contains(x, y);
                if (message == (int) Scene.PointerEvent.POINTER_EVENT_PRESSED)
                {
                    m_pressed = inside;
                }
                else if (message == (int) Scene.PointerEvent.POINTER_EVENT_DRAGGED)
                {
                    m_pressed = m_pressed && inside;
                }
                else if (message == (int) Scene.PointerEvent.POINTER_EVENT_RELEASED)
                {
                    bool act = m_pressed && inside;
                    m_pressed = false;
                    if (act)
                    {
                        m_onRelease();
                    }
                }
            }

            /// <summary>
            /// Draws inside the caller's Begin/End.
            /// </summary>
            public void render(midp.Graphics g)
            {
                g.drawImage(m_pressed ? Scene.imgButtonOn : Scene.imgButtonOff, (float) m_x, (float) m_y, 18);
                AppEngine.getCanvas().drawString(g, m_stringId, AppEngine.FONT_MENU_ICON_DESC, m_x, m_y, 18);
            }
        }

        private const int STRING_UNLOCK = 618;
        private const int STRING_DEMO_ONLY = 504;
        private const int STRING_RETURN_TO_MAIN_MENU = 566;
        private const int BUTTON_SPACING = 122;
        private const int BUTTON_Y_FROM_BOTTOM = 80;

        private AppEngine m_engine;

        public Button btnMenu;
        public Button btnStore;

        public XNAUnlockFullVersion(AppEngine engine)
        {
            m_engine = engine;
        }

        public void Initialize()
        {
            int y = m_engine.getHeight() - BUTTON_Y_FROM_BOTTOM;
            btnMenu = new Button(STRING_RETURN_TO_MAIN_MENU, m_engine.getHalfWidth() - BUTTON_SPACING, y, backToMenu);
            btnStore = new Button(STRING_UNLOCK, m_engine.getHalfWidth() + BUTTON_SPACING, y, openStore);
        }

        private void openStore()
        {
            Guide.ShowMarketplace(PlayerIndex.One);
        }

        private void backToMenu()
        {
            m_engine.getSceneMenu().stateTransitionOut(SceneMenu.STATE_MAINMENU);
        }

        public void Render(midp.Graphics g)
        {
            g.Begin();
            g.setColor(-16777216);
            g.fillRect(0, 0, m_engine.getWidth(), m_engine.getHeight());
            m_engine.drawString(g, STRING_UNLOCK, AppEngine.FONT_MENU_TITLE, m_engine.getHalfWidth(), 40, 2 | 8);
            m_engine.wrapString(STRING_DEMO_ONLY, AppEngine.FONT_MENU_ITEM_SELECTED, m_engine.getWidth() - 80);
            m_engine.drawWrappedString(g, AppEngine.FONT_MENU_ITEM_SELECTED, m_engine.getHalfWidth(), 120, 2 | 8);
            btnMenu.render(g);
            btnStore.render(g);
            g.End();
        }
    }
}
