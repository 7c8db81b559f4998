/* The race through SceneGame as AppEngine creates it: a circuit driven to its end, a player slower
   than every opponent, a quick race's laps and result, the tutorial to its end, a cop takeout's
   takedowns, a hot car's damage limit, a bounty's cost target, a speedtrap's cameras and the pause
   menu's achievements and leaderboards. The car accelerates
   by itself, so "the accelerator held" is no input at all; holding the brake (KEY_DOWN) keeps the
   player slowest.
   Needs a GraphicsDevice (Xvfb). */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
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
            return member<int>(game, name);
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

        // The same with the event's traffic off: random traffic would hold the unsteered player back.
        static SceneGame startRaceWithoutTraffic(AppEngine engine, int raceType, int sector, int eventIndex)
        {
            engine.setCurrentRaceSectorIndex(sector);
            engine.setCurrentRaceEventIndex(eventIndex);
            engine.getCurrentEvent().trafficMax = 0;
            return startRace(engine, raceType, sector, eventIndex);
        }

        static T member<T>(SceneGame game, string name)
        {
            return (T)typeof(SceneGame).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        // Steps the scene with these keys held until it reaches a state of at least untilState.
        internal static int drive(SceneGame game, int keys, int untilState)
        {
            return drive(game, step => keys, untilState);
        }

        // The same with the keys of each step.
        internal static int drive(SceneGame game, Func<int, int> keys, int untilState)
        {
            int[] none = new int[0];
            for (int i = 0; i < 20000 && field(game, "m_state") < untilState; i++)
            {
                game.processKeys(keys(i), none, 0);
                game.update(STEP);
            }
            return field(game, "m_state");
        }

        // The brake held from the start until every cop has passed the player; true if a car hit him meanwhile.
        static bool brakeTillTheCopsPass(SceneGame game)
        {
            bool hit = false;
            for (int i = 0; i < 2000; i++)
            {
                game.processKeys(AppEngine.KEY_DOWN, new int[0], 0);
                game.update(STEP);
                hit |= field(game, "m_collisionShakeTime") > 0;
                bool passed = field(game, "m_state") == 6;
                foreach (TrackObject obj in member<TrackObject[]>(game, "m_trackObjects"))
                    passed &= !obj.isInitialised() || !obj.getFlags(TrackObject.FLAG_COP) || obj.getDistanceFromPlayerF() > (2 << 16);
                if (passed)
                    break;
            }
            return hit;
        }

        // Runs action as a bought copy (the events past the first lie behind the trial gate), then the trial again.
        static void paid(Action action)
        {
            Guide.s_testPaid = true;
            Game1.IsTrialMode = Guide.IsTrialMode;
            try
            {
                action();
            }
            finally
            {
                Guide.s_testPaid = false;
                Game1.IsTrialMode = Guide.IsTrialMode;
            }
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
                SceneGame game = startRaceWithoutTraffic(engine, AppEngine.RACE_TYPE_QUICK, 0, 0);
                Assert.Equal(8, drive(game, 0, 8));
                Assert.Equal(0, engine.getEventClearedCount());
            });
        }

        [Fact]
        public void ACopTakeoutRunsTillItsTakedownsAndRamsFromBehindLeaveThePlayerRacing()
        {
            m_fixture.Held(() => paid(() =>
            {
                AppEngine engine = newCareer();
                SceneGame game = startRaceWithoutTraffic(engine, AppEngine.RACE_TYPE_CAREER, 0, 3);
                Assert.True(brakeTillTheCopsPass(game));
                TrackObject player = member<TrackObject>(game, "m_playerCar");
                Assert.Equal(100 << 16, player.getHealthF());
                Assert.False(player.isDying());
                Assert.Equal(6, field(game, "m_state"));   // no takedown yet: the event goes on

                Assert.Equal(8, drive(game, 0, 8));        // caught up with, the cops are rammed till wrecked
                Assert.Equal(engine.getCurrentEvent().requiredTakedowns, field(game, "m_numObjectsDestroyed"));
            }));
        }

        [Fact]
        public void AHotCarRammedByTheCopsIsBustedOnlyOnceItsDamageReachesTheLimit()
        {
            m_fixture.Held(() => paid(() =>
            {
                AppEngine engine = newCareer();
                SceneGame game = startRace(engine, AppEngine.RACE_TYPE_CAREER, 0, 5);
                Assert.True(brakeTillTheCopsPass(game));
                TrackObject player = member<TrackObject>(game, "m_playerCar");
                int damage = (100 << 16) - player.getHealthF();
                Assert.True(damage > 0);
                player.addDamage(engine.getCurrentEvent().hotCarDamageLimit - damage - 1);
                game.update(STEP);
                Assert.Equal(6, field(game, "m_state"));
                player.addDamage(1);
                game.update(STEP);
                Assert.Equal(10, field(game, "m_state"));
            }));
        }

        [Fact]
        public void ABountyGoesOnTillItsCostTargetIsCausedAndKeepsTheCostAsItsOwnTracksRecord()
        {
            m_fixture.Held(() => paid(() =>
            {
                AppEngine engine = newCareer();
                SceneGame game = startRaceWithoutTraffic(engine, AppEngine.RACE_TYPE_CAREER, 1, 5); // the player rams the slow opponents of the grid
                for (int i = 0; i < 2000 && field(game, "m_costToState") == 0; i++)
                {
                    game.processKeys(0, new int[0], 0);
                    game.update(STEP);
                }
                int cost = field(game, "m_costToState");
                Assert.InRange(cost, 1, engine.getCurrentEvent().costTarget - 1);
                Assert.Equal(6, field(game, "m_state"));

                engine.getCurrentEvent().costTarget = cost;
                game.update(STEP);
                Assert.Equal(8, field(game, "m_state"));
                Assert.Equal(field(game, "m_costToState"), engine.getRecordForEvent(1, 5));
                Assert.Equal(-1, engine.getRecordForEvent(0, 0)); // the races' track keeps no cost as its time
            }));
        }

        [Fact]
        public void ASpeedtrapIsWonAtItsFinishOnlyWhenTheSpeedsAtItsCamerasReachTheTarget()
        {
            m_fixture.Held(() => paid(() =>
            {
                foreach (bool slow in new[] { false, true })
                {
                    AppEngine engine = newCareer();
                    SceneGame game = startRaceWithoutTraffic(engine, AppEngine.RACE_TYPE_CAREER, 0, 6);
                    Assert.Equal(slow ? 9 : 8, drive(game, step => slow && step % 4 == 0 ? AppEngine.KEY_DOWN : 0, 8));
                    Assert.True(member<TrackObject>(game, "m_playerCar").getFlags(TrackObject.FLAG_FINISHED));
                    Assert.Equal(slow, field(game, "m_costToState") < engine.getCurrentEvent().costTarget);
                }
            }));
        }

        // A tap on the pause strip's icon at canvas x once its scroll-in is over, then its scroll-out.
        static void choose(SceneGame game, int x)
        {
            for (int i = 0; i < 20; i++)
                game.update(STEP);
            game.processPointer((int)Scene.PointerEvent.POINTER_EVENT_PRESSED, x, 200, 0, 1);
            game.processPointer((int)Scene.PointerEvent.POINTER_EVENT_RELEASED, x, 200, 0, 1);
            for (int i = 0; i < 20; i++)
                game.update(STEP);
        }

        [Fact]
        public void ThePauseMenusAchievementsAndLeaderboardsGoBackToIt()
        {
            m_fixture.Held(() =>
            {
                SceneGame game = startRace(newCareer(), AppEngine.RACE_TYPE_QUICK, 0, 0);
                drive(game, 0, 6);
                int[] back = { AppEngine.KEY_BACK };
                game.processKeys(0, back, 1);
                game.update(STEP);
                Assert.Equal(1, field(game, "m_menuState"));   // paused

                choose(game, 478);                              // achievements
                Assert.Equal(8, field(game, "m_menuState"));
                game.processKeys(0, back, 1);
                game.update(STEP);
                Assert.Equal(1, field(game, "m_menuState"));

                choose(game, 600);                              // leaderboards, which has nothing to show here
                Assert.Equal(1, field(game, "m_menuState"));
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
                Keys held = Keys.None;
                for (int i = 0; i < 20000 && engine.getSceneGame() == game; i++)
                {
                    TrackObject enemy = member<TrackObject>(game, "m_tutorialEnemy");
                    int d = enemy == null ? 0 : enemy.getRaceDistanceF() - member<TrackObject>(game, "m_playerCar").getRaceDistanceF();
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
