/* The menus through SceneMenu as AppEngine creates and drives it: main menu items, back, a car purchase
   confirm, and the trial's event gate. Needs a GraphicsDevice (Xvfb). */
using System;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    public class MenuTests
    {
        static AppEngine engine;

        static void run(Func<bool> until)
        {
            for (int i = 0; i < 3000 && !until(); i++)
                engine.runLoop(16);
        }

        static SceneMenu open(int state)
        {
            if (engine == null)
            {
                AppEngine.createAppEngine(new MonkeyApp());
                engine = AppEngine.getCanvas();
            }
            engine.changeScene(0, state);
            run(() => engine.getSceneMenu() != null && engine.getSceneMenu().getState() == state);
            settle();
            Assert.Equal(state, engine.getSceneMenu().getState());
            return engine.getSceneMenu();
        }

        // a state that came in is active from the next step on
        static void settle()
        {
            for (int i = 0; i < 5; i++)
                engine.runLoop(16);
        }

        static void press(SceneMenu menu, int key)
        {
            menu.processKeys(key, new[] { key }, 1);
            engine.runLoop(16);
        }

        [Theory]
        [InlineData(0, SceneMenu.STATE_CAREER_SECTORSELECT)]
        [InlineData(2, SceneMenu.STATE_CAREER_GARAGE)]
        [InlineData(3, SceneMenu.STATE_OPTIONS)]
        [InlineData(4, SceneMenu.STATE_HELP)]
        public void MainMenuItemsOpenTheirScreensAndBackReturns(int rights, int state)
        {
            SceneMenu menu = open(SceneMenu.STATE_MAINMENU);
            for (int i = 0; i < rights; i++)
                press(menu, AppEngine.KEY_RIGHT);
            press(menu, AppEngine.KEY_FIRE);
            run(() => menu.getState() == state);
            Assert.Equal(state, menu.getState());

            settle();
            press(menu, AppEngine.KEY_BACK);
            run(() => menu.getState() == SceneMenu.STATE_MAINMENU);
            Assert.Equal(SceneMenu.STATE_MAINMENU, menu.getState());
        }

        [Fact]
        public void QuickRaceStartsARace()
        {
            SceneMenu menu = open(SceneMenu.STATE_MAINMENU);
            press(menu, AppEngine.KEY_RIGHT);
            press(menu, AppEngine.KEY_FIRE);
            run(() => engine.getCurrentScene() is SceneGame);
            Assert.IsType<SceneGame>(engine.getCurrentScene());
        }

        [Fact]
        public void BuyCarConfirmNoKeepsTheCarsYesBuysIt()
        {
            SceneMenu menu = open(SceneMenu.STATE_CAREER_BUY_CAR);
            int owned = engine.getCareerNumCarsOwned();

            press(menu, AppEngine.KEY_FIRE);   // opens the purchase confirm
            press(menu, AppEngine.KEY_BACK);   // no
            settle();
            Assert.Equal(SceneMenu.STATE_CAREER_BUY_CAR, menu.getState());
            Assert.Equal(owned, engine.getCareerNumCarsOwned());

            press(menu, AppEngine.KEY_FIRE);
            press(menu, AppEngine.KEY_FIRE);   // yes
            run(() => menu.getState() == SceneMenu.STATE_CAREER_GARAGE);
            Assert.Equal(SceneMenu.STATE_CAREER_GARAGE, menu.getState());
            Assert.Equal(owned + 1, engine.getCareerNumCarsOwned());
        }

        [Fact]
        public void TrialOpensThePurchaseScreenBeyondTheFirstEvent()
        {
            Assert.True(Game1.IsTrialMode);
            engine?.setCurrentRaceSectorIndex(0);
            SceneMenu menu = open(SceneMenu.STATE_CAREER_EVENTSELECT);
            engine.setCurrentRaceSectorIndex(0);
            engine.setCurrentRaceEventIndex(1);
            press(menu, AppEngine.KEY_FIRE);
            run(() => menu.getState() == SceneMenu.STATE_PURCHASE_FULL_VERSION);
            Assert.Equal(SceneMenu.STATE_PURCHASE_FULL_VERSION, menu.getState());

            menu = open(SceneMenu.STATE_CAREER_EVENTSELECT);
            engine.setCurrentRaceEventIndex(0);
            press(menu, AppEngine.KEY_FIRE);
            run(() => engine.getCurrentScene() is SceneGame);
            Assert.IsType<SceneGame>(engine.getCurrentScene());
        }
    }
}
