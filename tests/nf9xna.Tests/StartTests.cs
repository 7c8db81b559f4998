/* The program's start: Game1's menu scene runs its start-up screens, a new career (movie, SMS, first
   car bought) and reaches the main menu, stepped by the program and driven by taps. */
using System;
using System.Collections.Generic;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture m_fixture;

        public StartTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void ANewCareerReachesTheMainMenu()
        {
            AppEngine engine = m_fixture.m_engine;
            // no saved game, whatever an earlier run saved; the menu scene starts over as at the start
            m_fixture.Held(() =>
            {
                engine.resetRMSGameData();
                engine.changeScene(0, SceneMenu.STATE_INVALID);
                engine.runLoop(16);
            });
            // Taps in turn on the SMS's next key, the car shown and the confirm's yes: they end the
            // movie, dismiss the SMS and buy the first car shown.
            QuadEffectManager qem = engine.getQuadEffectManager();
            int[] meshes = { QuadEffectManager.MESH_SOFTKEY_BACK_BACKING + 4, QuadEffectManager.MESH_CAR_MENU_SELECT_IDLE,
                             QuadEffectManager.MESH_WINDOW_BUTTON_POSITIVE };
            HashSet<int> seen = new HashSet<int>();
            DateTime limit = DateTime.Now.AddSeconds(120);
            int state = -1;
            for (int i = 0; state != SceneMenu.STATE_MAINMENU && DateTime.Now < limit; i++)
            {
                int x = 0, y = 0;
                m_fixture.OnGameThread(() =>
                {
                    state = engine.getSceneMenu().getState();
                    seen.Add(state);
                    x = qem.getMeshX(meshes[i % 3]);
                    y = qem.getMeshY(meshes[i % 3]);
                    if (state >= SceneMenu.STATE_INITIAL_BUY_CAR_SMS && state != SceneMenu.STATE_MAINMENU)
                        engine.pointerPressed(x, y, 0, 1);
                });
                m_fixture.OnGameThread(() => engine.pointerReleased(x, y, 0, 1));
            }
            Assert.Equal(SceneMenu.STATE_MAINMENU, state);
            Assert.Contains(SceneMenu.STATE_NEW_CAREER_TRANSITION, seen);
            Assert.Contains(SceneMenu.STATE_INITIAL_BUY_CAR, seen);
            Assert.Equal(1, engine.getCareerNumCarsOwned());
            Assert.True(m_fixture.Running);
        }
    }
}
