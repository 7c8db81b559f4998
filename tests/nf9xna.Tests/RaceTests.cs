/* The race through SceneGame as AppEngine creates it: a circuit driven to its end, a player slower
   than every opponent, a quick race's laps and result, the tutorial to its end. The car accelerates
   by itself, so "the accelerator held" is no input at all; holding the brake (KEY_DOWN) keeps the
   player slowest.
   Needs a GraphicsDevice (Xvfb). */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    [Collection("Game")]
    public class RaceTests
    {
        const int STEP = 50;
        private readonly GameFixture m_fixture;

        public RaceTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        static int field(SceneGame game, string name)
        {
            return (int)typeof(SceneGame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        // A career event started as the menu starts it, and the scene AppEngine makes for it.
        static SceneGame startRace(AppEngine engine, int raceType, int sector, int eventIndex)
        {
            engine.setCurrentRaceSectorIndex(sector);
            engine.setCurrentRaceEventIndex(eventIndex);
            engine.setRaceParameters(raceType);
            engine.setNextRaceNumLaps(engine.getCurrentEvent().laps);
            engine.loadTrack(engine.getCurrentEvent().trackId);
            engine.changeScene(1, -1);
            engine.runLoop(16);
            return engine.getSceneGame();
        }

        // Steps the scene with these keys held until it reaches a state of at least untilState.
        internal static int drive(SceneGame game, int keys, int untilState)
        {
            int[] none = new int[0];
            for (int i = 0; i < 20000 && field(game, "m_state") < untilState; i++)
            {
                game.processKeys(keys, none, 0);
                game.update(STEP);
            }
            return field(game, "m_state");
        }

        static AppEngine newCareer()
        {
            AppEngine.createAppEngine(new MonkeyApp());
            AppEngine engine = AppEngine.getCanvas();
            engine.resetRMSGameData();
            engine.rmsSetActiveCarIndex(0);
            return engine;
        }

        [Fact]
        public void ACircuitDrivenToItsLapsEndsByPositionAndARaceWonIsClearedPaidAndSaved()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                int money = engine.rmsGetCareerMoney();
                SceneGame game = startRace(engine, AppEngine.RACE_TYPE_CAREER, 0, 0);

                int state = drive(game, 0, 8);
                Assert.True(state == 8 || state == 9);
                Assert.Equal(state == 8, field(game, "m_playerPosition") == 1);
                Assert.Equal(state == 8, engine.getEventClearedStatus(0, 0));
                if (state == 8)
                {
                    Assert.Equal(money + engine.getCurrentEvent().purse + StylePointStats.getCashBonus(field(game, "m_stylePoints")), engine.rmsGetCareerMoney());
                    AppEngine.createAppEngine(new MonkeyApp());
                    Assert.True(AppEngine.getCanvas().getEventClearedStatus(0, 0));
                }
            });
        }

        [Fact]
        public void APlayerSlowerThanEveryOpponentFails()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                SceneGame game = startRace(engine, AppEngine.RACE_TYPE_CAREER, 0, 0);

                Assert.Equal(9, drive(game, AppEngine.KEY_DOWN, 8));
                Assert.False(engine.getEventClearedStatus(0, 0));
            });
        }

        [Fact]
        public void AQuickRaceRunsThreeLapsOfItsTrack()
        {
            m_fixture.Held(() =>
            {
                SceneGame game = startRace(newCareer(), AppEngine.RACE_TYPE_QUICK, 0, 0);
                drive(game, 0, 5);
                Assert.Equal(3 * field(game, "m_trackLengthF"), field(game, "m_raceLengthF"));
            });
        }

        [Fact]
        public void AQuickRaceWonLeavesTheCareersClearedEventsUnchanged()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                engine.setCurrentRaceSectorIndex(0);
                engine.setCurrentRaceEventIndex(0);
                engine.getCurrentEvent().trafficMax = 0; // random traffic would hold the unsteered player back
                SceneGame game = startRace(engine, AppEngine.RACE_TYPE_QUICK, 0, 0);
                Assert.Equal(8, drive(game, 0, 8));
                Assert.Equal(0, engine.getEventClearedCount());
            });
        }

        // Every goal with the key it asks for, through the engine's loop: brake, steer both ways,
        // speedbreak, drift; at the slipstream brake till the special opponent passes, then nitro up
        // behind it; nitro; fire on the result screen.
        [Fact]
        public void TheTutorialDrivenThroughEveryGoalEndsInTheMenuWithThePlayersOwnCar()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                engine.resumeGame(); // as the MIDlet's start does: runLoop steps a running engine only
                engine.onTutorialStart();
                engine.rmsSetActiveCarIndex(17);
                SceneGame game = startRace(engine, AppEngine.RACE_TYPE_TUTORIAL, 4, 0);
                FieldInfo enemy = typeof(SceneGame).GetField("m_tutorialEnemy", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo player = typeof(SceneGame).GetField("m_playerCar", BindingFlags.NonPublic | BindingFlags.Instance);
                Keys held = Keys.None;
                for (int i = 0; i < 20000 && engine.getSceneGame() == game; i++)
                {
                    int d = enemy.GetValue(game) == null ? 0 : ((TrackObject)enemy.GetValue(game)).getRaceDistanceF() - ((TrackObject)player.GetValue(game)).getRaceDistanceF();
                    Keys key = field(game, "m_state") == 11 ? Keys.Enter : field(game, "m_tutorialState") switch
                    {
                        3 => Keys.Down, 4 => (i / 20) % 2 == 0 ? Keys.Left : Keys.Right, 6 => Keys.Up, 8 => Keys.Left,
                        9 => d < 0 ? Keys.Down : d > (3 << 16) ? Keys.Enter : Keys.None, 10 => Keys.Enter, _ => Keys.None
                    };
                    engine.keyReleased((int)held);
                    engine.keyPressed((int)key);
                    held = key;
                    engine.runLoop(STEP);
                }
                Assert.NotNull(engine.getSceneMenu());
                Assert.Equal(0, engine.rmsGetActiveCarIndex());
            });
        }
    }
}
