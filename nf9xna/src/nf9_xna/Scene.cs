/*
 * Base of the two scenes, the menus (SceneMenu) and the race (SceneGame). AppEngine builds one at a
 * time and drives it: start, then update/render and the pointer and key entry points each loop
 * step, pause/resume when the application loses or regains focus, end and Dispose when the scene
 * is switched. The scenes share the button, arrow and label images of the icon menus and the menu
 * sounds.
 */
namespace nf9_xna
{
    public class Scene
    {
        /// <summary>
        /// The pointer message handed to processPointer, as (int)PointerEvent.
        /// </summary>
        public enum PointerEvent
        {
            POINTER_EVENT_NONE = 0,
            POINTER_EVENT_PRESSED = 1,
            POINTER_EVENT_RELEASED = 2,
            POINTER_EVENT_DRAGGED = 3
        }

        /// <summary>
        /// Main menu items, indexes into the menus' MAIN_MENU_ICONS and MAIN_MENU_STRINGS (strings
        /// 616 achievements and 617 leaderboards).
        /// </summary>
        public const int MENU_ACHIEVEMENTS = 5;
        public const int MENU_LEADERBOARDS = 6;

        // menu sounds, group 1 of the media manager, loaded by SceneMenu
        private const int SOUND_NAVIGATE = 10;
        private const int SOUND_SELECT = 11;

        protected AppEngine m_engine;

        /// <summary>
        /// Shared by both scenes and loaded once, so a scene switch does not reload them.
        /// </summary>
        public static midp.Image imgButtonOn;
        public static midp.Image imgButtonOff;

        protected midp.Image imgArrow;
        protected midp.Image imgLabel;

        public Scene(AppEngine engine)
        {
            m_engine = engine;
        }

        public virtual void start(int initialState)
        {
        }

        public virtual void update(int timeStep)
        {
        }

        public virtual void render(midp.Graphics g)
        {
        }

        public virtual void pause()
        {
        }

        public virtual void resume()
        {
        }

        public virtual void end()
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// message is a PointerEvent; pointerNum tells the fingers apart.
        /// </summary>
        public virtual void processPointer(int message, int x, int y, int pointerNum, int tapCount)
        {
        }

        /// <summary>
        /// Called once per loop step: keysPressedDown holds the AppEngine.KEY_ bits held now,
        /// keyBuffer[0..keyBufferCount) the keys newly pressed since the last step.
        /// </summary>
        public virtual void processKeys(int keysPressedDown, int[] keyBuffer, int keyBufferCount)
        {
        }

        public void loadGlobalMenuImages()
        {
            if (imgButtonOn == null)
            {
                imgButtonOn = midp.Image.createImage("menu_button_on");
                imgButtonOff = midp.Image.createImage("menu_button_off");
            }
            imgArrow = midp.Image.createImage("menu_arrow");
            imgLabel = midp.Image.createImage("menu_label");
        }

        public void playSoundNavigate()
        {
            m_engine.getMediaManager().playMedia(AppEngine.SOUND_GROUP_UI, SOUND_NAVIGATE, 100);
        }

        public void playSoundSelect()
        {
            m_engine.getMediaManager().playMedia(AppEngine.SOUND_GROUP_UI, SOUND_SELECT, 100);
        }

        /// <summary>
        /// No gamer signs in here (XNAConnect), so the lists are the titled text window with no
        /// entries.
        /// </summary>
        public void initAchievementsMenu()
        {
            m_engine.initWindowMultiPageText(IStringConstants.STRING_ACHIEVEMENTS, IStringConstants.STRING_NULL, IStringConstants.STRING_NULL);
            m_engine.initTitle(IStringConstants.STRING_ACHIEVEMENTS, IStringConstants.STRING_NULL);
        }

        public void initLeaderBoardsMenu()
        {
            m_engine.initWindowMultiPageText(IStringConstants.STRING_LEADERBOARDS, IStringConstants.STRING_NULL, IStringConstants.STRING_NULL);
            m_engine.initTitle(IStringConstants.STRING_LEADERBOARDS, IStringConstants.STRING_NULL);
        }
    }
}
