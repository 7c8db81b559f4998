/* The program's start: Game1 loads, runs its start-up screens and reaches the main menu. */
using System;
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
        public void Game1ReachesTheMainMenu()
        {
            DateTime limit = DateTime.Now.AddSeconds(120);
            int state = -1;
            while (state != SceneMenu.STATE_MAINMENU && DateTime.Now < limit)
            {
                m_fixture.OnGameThread(() =>
                {
                    SceneMenu menu = m_fixture.m_engine.getSceneMenu();
                    state = menu == null ? -1 : menu.getState();
                    // the new career's movie ends at a tap, and its car purchase is skipped by back
                    if (m_fixture.m_engine.isVideoPlaying() || state == SceneMenu.STATE_INITIAL_BUY_CAR_SMS)
                        m_fixture.Touch(1, Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Pressed, 240, 400);
                });
                m_fixture.OnGameThread(() =>
                    m_fixture.Touch(1, Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released, 240, 400));
            }
            Assert.Equal(SceneMenu.STATE_MAINMENU, state);
            Assert.True(m_fixture.Running);
        }
    }
}
