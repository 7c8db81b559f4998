/* The program's start: Game1's menu scene runs its start-up screens, a new career (movie, SMS, first
   car bought) and reaches the main menu, stepped by the program and driven by its keys. */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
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
            HashSet<int> seen = new HashSet<int>();
            DateTime limit = DateTime.Now.AddSeconds(120);
            int state = -1;
            while (state != SceneMenu.STATE_MAINMENU && DateTime.Now < limit)
            {
                // Enter ends the movie, dismisses the SMS and buys the first car shown (yes at its confirm)
                m_fixture.OnGameThread(() =>
                {
                    state = engine.getSceneMenu().getState();
                    seen.Add(state);
                    if (state >= SceneMenu.STATE_INITIAL_BUY_CAR_SMS && state != SceneMenu.STATE_MAINMENU)
                        engine.keyPressed((int)Keys.Enter);
                });
                m_fixture.OnGameThread(() => engine.keyReleased((int)Keys.Enter));
            }
            Assert.Equal(SceneMenu.STATE_MAINMENU, state);
            Assert.Contains(SceneMenu.STATE_NEW_CAREER_TRANSITION, seen);
            Assert.Contains(SceneMenu.STATE_INITIAL_BUY_CAR, seen);
            Assert.Equal(1, engine.getCareerNumCarsOwned());
            Assert.True(m_fixture.Running);
        }
    }
}
