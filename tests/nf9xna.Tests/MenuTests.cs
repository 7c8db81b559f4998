/* The menus as the program runs them (issue 8): main menu items, back, the about menu, the tutorial option, the local
   records, a car purchase confirm, the options' taps, the trial's event gate, the event map's taps and the drift events, driven through the engine's key callbacks while Game1 steps and paints. */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    /// <summary>
    /// Shares GameFixture's one running game with the other "Game" collection tests, so these run
    /// one at a time, and each test rebuilds its own career through open.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture m_fixture;
        private readonly AppEngine m_engine;

        public MenuTests(GameFixture fixture)
        {
            m_fixture = fixture;
            m_engine = fixture.m_engine;
        }

        /// <summary>
        /// Reads the scene on the game thread between Updates; -1 means the current scene is not a
        /// SceneMenu, as during a race.
        /// </summary>
        private int state()
        {
            int s = -1;
            m_fixture.OnGameThread(() => s = m_engine.getCurrentScene() is SceneMenu menu ? menu.getState() : -1);
            return s;
        }

        /// <summary>
        /// Each empty OnGameThread waits out one Update, so this advances the game frame by frame
        /// until the condition holds or 30 seconds pass. It never fails by itself, which is why
        /// callers assert after it.
        /// </summary>
        private void waitFor(Func<bool> until)
        {
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (!until() && DateTime.Now < limit)
                m_fixture.OnGameThread(() => { });
        }

        // a career with its first car; the menu scene starts at the given state, active a few steps later
        private void open(int s, Action career = null)
        {
            // While held, Game1 does not step the engine, so the save reset, the first car and the
            // scene change all happen with no frame in between; runLoop is then called by hand on
            // the game thread.
            m_fixture.Held(() =>
            {
                m_engine.resetRMSGameData();
                m_engine.rmsSetGameExists(true);
                m_engine.purchaseCareerCar(0);
                m_engine.rmsSetActiveCarIndex(0);
                // The hook runs after the first car is bought and before the scene change, so a
                // test can clear events that the opened screen then shows.
                career?.Invoke();
                m_engine.changeScene(0, s);
                m_engine.runLoop(16);
            });
            // After Held returns, Game1 steps again, and the menu takes some frames to reach state
            // s.
            waitFor(() => state() == s);
            Assert.Equal(s, state());
            // The extra frames let the screen finish coming in before any key or tap reaches it.
            settle();
        }

        private void settle()
        {
            for (int i = 0; i < 5; i++)
                m_fixture.OnGameThread(() => { });
        }

        /// <summary>
        /// Press and release each get an Update of their own, as a key held for at least one frame
        /// would.
        /// </summary>
        private void press(Keys key)
        {
            m_fixture.OnGameThread(() => m_engine.keyPressed((int)key));
            m_fixture.OnGameThread(() => m_engine.keyReleased((int)key));
        }

        /// <summary>
        /// Taps at the position QuadEffectManager reports for the mesh, as pointer 0 with a tap
        /// count of 1, then lets the result settle.
        /// </summary>
        private void tap(int mesh)
        {
            QuadEffectManager qem = m_engine.getQuadEffectManager();
            int x = qem.getMeshX(mesh), y = qem.getMeshY(mesh);
            m_fixture.OnGameThread(() => m_engine.pointerPressed(x, y, 0, 1));
            m_fixture.OnGameThread(() => m_engine.pointerReleased(x, y, 0, 1));
            settle();
        }

        /// <summary>
        /// rights counts Right presses from the first main menu item; for example, three Rights
        /// then Enter opens the options screen.
        /// </summary>
        [Theory]
        [InlineData(0, SceneMenu.STATE_CAREER_SECTORSELECT)]
        [InlineData(2, SceneMenu.STATE_CAREER_GARAGE)]
        [InlineData(3, SceneMenu.STATE_OPTIONS)]
        [InlineData(4, SceneMenu.STATE_HELP)]
        [InlineData(6, SceneMenu.STATE_UPSELL)]
        public void MainMenuItemsOpenTheirScreensAndBackReturns(int rights, int s)
        {
            open(SceneMenu.STATE_MAINMENU);
            for (int i = 0; i < rights; i++)
                press(Keys.Right);
            press(Keys.Enter);
            waitFor(() => state() == s);
            Assert.Equal(s, state());
            settle();
            // The same Back key returns to the main menu from each of these screens.
            press(Keys.Back);
            waitFor(() => state() == SceneMenu.STATE_MAINMENU);
            Assert.Equal(SceneMenu.STATE_MAINMENU, state());
        }

        [Fact]
        public void QuickRaceStartsARace()
        {
            // One Right from the first main menu item, then Enter, leaves the menus for a
            // SceneGame.
            open(SceneMenu.STATE_MAINMENU);
            press(Keys.Right);
            press(Keys.Enter);
            waitFor(() => m_engine.getCurrentScene() is SceneGame);
            Assert.IsType<SceneGame>(m_engine.getCurrentScene());
        }

        [Fact]
        public void BuyCarConfirmNoKeepsTheCarsYesBuysIt()
        {
            // The first Enter opens the confirm and Back answers no, so the buy screen stays and
            // the car count is unchanged. The next two Enters confirm and answer yes, which leads
            // to the garage with one more car owned.
            open(SceneMenu.STATE_CAREER_BUY_CAR);
            int owned = m_engine.getCareerNumCarsOwned();
            press(Keys.Enter);   // the purchase confirm
            press(Keys.Back);    // no
            settle();
            Assert.Equal(SceneMenu.STATE_CAREER_BUY_CAR, state());
            Assert.Equal(owned, m_engine.getCareerNumCarsOwned());

            press(Keys.Enter);
            press(Keys.Enter);   // yes
            waitFor(() => state() == SceneMenu.STATE_CAREER_GARAGE);
            Assert.Equal(SceneMenu.STATE_CAREER_GARAGE, state());
            Assert.Equal(owned + 1, m_engine.getCareerNumCarsOwned());
        }

        [Fact]
        public void TheGarageCameraTurnsTheShortWayRoundPastHalfATurn()
        {
            // Calls the private cameraMoveToFixedPoint through reflection and reads the
            // interpolation ends it set. 205887 is pi in 16.16 (3.14159 * 65536), so a gap below
            // it means the camera turns less than half a turn, not the long way.
            open(SceneMenu.STATE_CAREER_GARAGE);
            int[] from = null, to = null;
            m_fixture.OnGameThread(() =>
            {
                SceneMenu menu = m_engine.getSceneMenu();
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                System.Reflection.MethodInfo moveTo = typeof(SceneMenu).GetMethod("cameraMoveToFixedPoint", flags);
                // Camera 1's eye lies at azimuth pi, camera 7's at -2.08: a sixth of a turn on past pi.
                moveTo.Invoke(menu, new object[] { 1, true });
                moveTo.Invoke(menu, new object[] { 7, false });
                from = (int[])typeof(SceneMenu).GetField("m_cameraInterpFromCoords", flags).GetValue(menu);
                to = (int[])typeof(SceneMenu).GetField("m_cameraInterpToCoords", flags).GetValue(menu);
            });
            Assert.True(Math.Abs(to[0] - from[0]) < 205887, $"{from[0]} to {to[0]}");   // under half a turn
        }

        [Fact]
        public void OptionsAboutOpensTheAboutMenuWhoseButtonsActOnTheRelease()
        {
            // Five Rights from the first options item reach the About entry.
            open(SceneMenu.STATE_OPTIONS);
            for (int i = 0; i < 5; i++)
                press(Keys.Right);
            press(Keys.Enter);
            waitFor(() => state() == SceneMenu.STATE_ABOUT_MENU);
            Assert.Equal(SceneMenu.STATE_ABOUT_MENU, state());
            settle();

            QuadEffectManager qem = m_engine.getQuadEffectManager();
            int x = qem.getMeshX(QuadEffectManager.MESH_ABOUT_BUTTON_ABOUT_MID);
            int y = qem.getMeshY(QuadEffectManager.MESH_ABOUT_BUTTON_ABOUT_MID);
            // A press alone must leave the about menu where it is; only the release at the same
            // spot opens the about screen.
            m_fixture.OnGameThread(() => m_engine.pointerPressed(x, y, 0, 1));
            settle();
            Assert.Equal(SceneMenu.STATE_ABOUT_MENU, state());
            m_fixture.OnGameThread(() => m_engine.pointerReleased(x, y, 0, 1));
            waitFor(() => state() == SceneMenu.STATE_ABOUT);
            Assert.Equal(SceneMenu.STATE_ABOUT, state());
        }

        [Fact]
        public void APaintJobBoughtTakesItsPrice()
        {
            open(SceneMenu.STATE_CAREER_TUNERSHOP);
            press(Keys.Right);   // visuals
            press(Keys.Enter);
            waitFor(() => state() == SceneMenu.STATE_CAREER_TUNERSHOP_TYPEMENU);
            settle();
            press(Keys.Right);   // paint job
            press(Keys.Enter);
            waitFor(() => state() == SceneMenu.STATE_CAREER_TUNERSHOP_PAINTJOB);
            settle();
            // The paint job's price is read before buying, and the money is set to 7500, so with a
            // price of, say, 2000, the expected balance is 5500.
            int price = m_engine.getCarAccessoryCost(0, 1, 1, 0);
            m_fixture.OnGameThread(() => m_engine.rmsSetCareerMoney(7500));
            press(Keys.Enter);   // the purchase confirm
            press(Keys.Enter);   // yes
            waitFor(() => state() == SceneMenu.STATE_CAREER_TUNERSHOP_TYPEMENU);
            Assert.True(price > 0);
            Assert.Equal(7500 - price, m_engine.rmsGetCareerMoney());
        }

        [Fact]
        public void AnAboutMenuLinkHandsItsAddressToTheBrowser()
        {
            open(SceneMenu.STATE_ABOUT_MENU);
            QuadEffectManager qem = m_engine.getQuadEffectManager();
            // Mesh 396 is tapped as a link on the about menu.
            int x = qem.getMeshX(396);
            int y = qem.getMeshY(396);
            // Cleared first so the wait below sees only an address shown by this tap.
            Microsoft.Phone.Tasks.WebBrowserTask.s_shownUri = null;
            m_fixture.OnGameThread(() => m_engine.pointerPressed(x, y, 0, 1));
            m_fixture.OnGameThread(() => m_engine.pointerReleased(x, y, 0, 1));
            waitFor(() => Microsoft.Phone.Tasks.WebBrowserTask.s_shownUri != null);
            Assert.Contains("mobileeula", Microsoft.Phone.Tasks.WebBrowserTask.s_shownUri.ToString());
        }

        [Fact]
        public void TheOptionsTutorialConfirmedStartsTheTutorialRace()
        {
            // Three Rights reach the tutorial option; Enter opens its confirm and the second Enter
            // answers yes. The race is expected in sector index 4.
            open(SceneMenu.STATE_OPTIONS);
            for (int i = 0; i < 3; i++)
                press(Keys.Right);
            press(Keys.Enter);   // the tutorial's confirm
            press(Keys.Enter);   // yes
            waitFor(() => m_engine.getCurrentScene() is SceneGame);
            Assert.IsType<SceneGame>(m_engine.getCurrentScene());
            Assert.Equal(4, m_engine.getCurrentRaceSectorIndex());
        }

        [Fact]
        public void InOptionsATapOnBackGoesBackAndOneOnTheFirstIconTogglesTheCarMarkers()
        {
            open(SceneMenu.STATE_OPTIONS);
            bool markers = m_engine.areCarMarkersEnabled();
            // A tap before the icon menu has slid in could land where the buttons are not yet
            // placed.
            waitFor(() => !m_engine.isIconMenuAnimating());   // slid in
            tap(m_engine.ICON_MENU_BUTTON_MESHES[0]);
            // The toggle takes effect only after the icon's flash, so the test waits for the value
            // to change.
            waitFor(() => m_engine.areCarMarkersEnabled() != markers);   // after the icon's flash
            Assert.Equal(!markers, m_engine.areCarMarkersEnabled());
            Assert.Equal(SceneMenu.STATE_OPTIONS, state());
            tap(QuadEffectManager.MESH_SOFTKEY_BACK_BACKING);
            waitFor(() => state() == SceneMenu.STATE_MAINMENU);
            Assert.Equal(SceneMenu.STATE_MAINMENU, state());
            // The toggled value is still set after options are left.
            Assert.Equal(!markers, m_engine.areCarMarkersEnabled());
        }

        [Fact]
        public void ATapOnTheLocalRecordsTableTurnsOnePage()
        {
            // One tap on the leaderboard's mesh must move the private page index from the first
            // page to 1.
            open(SceneMenu.STATE_LEADERBOARD);
            QuadEffectManager qem = m_engine.getQuadEffectManager();
            int x = qem.getMeshX(QuadEffectManager.MESH_LEADERBOARD_BACK);
            int y = qem.getMeshY(QuadEffectManager.MESH_LEADERBOARD_BACK);
            int page = -1;
            m_fixture.OnGameThread(() => m_engine.pointerPressed(x, y, 0, 1));
            m_fixture.OnGameThread(() => m_engine.pointerReleased(x, y, 0, 1));
            settle();
            m_fixture.OnGameThread(() => page = (int)typeof(SceneMenu).GetField("m_leaderboardCurPage",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m_engine.getSceneMenu()));
            Assert.Equal(1, page);
        }

        [Fact]
        public void TrialOpensThePurchaseScreenBeyondTheFirstEvent()
        {
            // The fixture runs in trial mode. Choosing event index 1 must lead to the purchase
            // screen, not a race.
            Assert.True(Game1.IsTrialMode);
            open(SceneMenu.STATE_CAREER_EVENTSELECT);
            m_fixture.OnGameThread(() => m_engine.setCurrentRaceEventIndex(1));
            press(Keys.Enter);
            waitFor(() => state() == SceneMenu.STATE_PURCHASE_FULL_VERSION);
            Assert.Equal(SceneMenu.STATE_PURCHASE_FULL_VERSION, state());

            // Reopened with fresh data, the event already chosen starts a race in trial mode.
            open(SceneMenu.STATE_CAREER_EVENTSELECT);
            press(Keys.Enter);
            waitFor(() => m_engine.getCurrentScene() is SceneGame);
            Assert.IsType<SceneGame>(m_engine.getCurrentScene());
        }

        [Fact]
        public void ATapOnAnEventsMarkerSelectsItAndASecondTapStartsIt()
        {
            // events 0 and 1 cleared: event 2 is chosen, event 1 open
            open(SceneMenu.STATE_CAREER_EVENTSELECT, () =>
            {
                m_engine.setCurrentRaceSectorIndex(0);
                m_engine.setEventCleared(0, 0);
                m_engine.setEventCleared(0, 1);
            });
            // The first tap on event 1's marker only selects it, leaving event select with the
            // current event set to 1.
            tap(QuadEffectManager.MESH_MAP_EVENT_MARKER_SUNSETHILLS_02);
            Assert.Equal(SceneMenu.STATE_CAREER_EVENTSELECT, state());
            Assert.Equal(1, m_engine.getCurrentRaceEventIndex());
            tap(QuadEffectManager.MESH_MAP_EVENT_MARKER_SUNSETHILLS_02);
            // the trial starts only the first event: event 1 started opens the purchase screen
            waitFor(() => state() == SceneMenu.STATE_PURCHASE_FULL_VERSION);
            Assert.Equal(SceneMenu.STATE_PURCHASE_FULL_VERSION, state());
        }

        [Fact]
        public void PaidTheDriftEventsItemOpensTheirSelectAndTheLastWonLeadsToTheDriftFinishedScreen()
        {
            // Switches Guide to paid and copies that into Game1.IsTrialMode on the game thread;
            // the finally block undoes both so later tests run in trial mode again.
            m_fixture.OnGameThread(() => { Guide.s_testPaid = true; Game1.IsTrialMode = Guide.IsTrialMode; });
            try
            {
                // the career cleared (the drift item shows), the drift events up to the last
                open(SceneMenu.STATE_MAINMENU, () =>
                {
                    // Sectors 0 to 2 have eight events each and sector 3 has four cleared here, 28
                    // in all, which the test expects to leave sector 3's event 4 chosen.
                    for (int s = 0; s < 4; s++)
                        for (int e = 0; e < (s < 3 ? 8 : 4); e++)
                            m_engine.setEventCleared(s, e);
                });
                // Six Rights reach the drift events item, which shows once the career is cleared.
                for (int i = 0; i < 6; i++)
                    press(Keys.Right);
                press(Keys.Enter);
                waitFor(() => state() == SceneMenu.STATE_CAREER_EVENTSELECT);
                Assert.Equal(SceneMenu.STATE_CAREER_EVENTSELECT, state());
                Assert.Equal(3, m_engine.getCurrentRaceSectorIndex());
                Assert.Equal(4, m_engine.getCurrentRaceEventIndex());
                Assert.True(m_engine.isCurrentRaceCareer());
                settle();
                tap(QuadEffectManager.MESH_MAP_EVENT_MARKER_DRIFTMODE_05);   // the chosen event: started
                waitFor(() => m_engine.getCurrentScene() is SceneGame);
                Assert.IsType<SceneGame>(m_engine.getCurrentScene());
                int result = 0;
                // drifts at full lock, each scored when the steering lets go, up to the event's target
                m_fixture.Held(() => result = RaceTests.drive(m_engine.getSceneGame(), step => step % 60 < 50 ? AppEngine.KEY_LEFT : 0, 8));
                Assert.Equal(8, result);
                DateTime limit = DateTime.Now.AddSeconds(60);
                // Enter is pressed repeatedly to get through the post-race screens, up to 60
                // seconds, until the drift-finished screen shows.
                while (state() != SceneMenu.STATE_SAFEHOUSE_DRIFT_FINISHED && DateTime.Now < limit)
                    press(Keys.Enter);   // through the post-race screens
                Assert.Equal(SceneMenu.STATE_SAFEHOUSE_DRIFT_FINISHED, state());
            }
            finally
            {
                m_fixture.OnGameThread(() => { Guide.s_testPaid = false; Game1.IsTrialMode = Guide.IsTrialMode; });
            }
        }
    }
}
