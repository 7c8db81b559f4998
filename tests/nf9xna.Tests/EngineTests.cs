/* AppEngine as MonkeyApp creates it: a saved career read back, an old store reset, buying a car,
   the unlock rules and a queued scene change. Needs a GraphicsDevice (Xvfb). */
using midp;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection do not run in parallel with each other and share
    /// one GameFixture, so these tests never touch the engine and its record stores at the same
    /// time.
    /// </summary>
    [Collection("Game")]
    public class EngineTests
    {
        private readonly GameFixture m_fixture;

        public EngineTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        // A restart of the program: the engine is created anew and reads the stores at start.
        static AppEngine start()
        {
            AppEngine.createAppEngine(new MonkeyApp());
            return AppEngine.getCanvas();
        }

        /// <summary>
        /// The reset brings the career back to its defaults, so data saved by an earlier test does
        /// not change the starting money or the owned cars.
        /// </summary>
        static AppEngine newCareer()
        {
            AppEngine engine = start();
            engine.resetRMSGameData();
            return engine;
        }

        [Fact]
        public void ASavedGameLoadsBackEqual()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                engine.rmsSetGameExists(true);
                engine.purchaseCareerCar(1);
                engine.rmsSetActiveCarIndex(1);
                engine.rmsSetCurrentCarSusHeight(-3000);
                // This marks three events as cleared, which the engine created next must report
                // back from the store.
                engine.cheatProgression(3, false);
                engine.saveRMSGameData();

                // A second engine is created here, so every value below has to come from the saved
                // store rather than from the first engine's memory.
                AppEngine loaded = start();
                Assert.True(loaded.rmsGameExists());
                Assert.Equal(1, loaded.rmsGetActiveCarIndex());
                Assert.Equal(engine.rmsGetCareerMoney(), loaded.rmsGetCareerMoney());
                Assert.Equal(1, loaded.getCareerNumCarsOwned());
                Assert.Equal(-3000, loaded.rmsGetCurrentCarSusHeight());
                Assert.Equal(3, loaded.getEventClearedCount());
            });
        }

        [Fact]
        public void AStoreOlderThanTheOldestReadableIsReset()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                engine.rmsSetGameExists(true);
                engine.purchaseCareerCar(0);
                engine.saveRMSGameData();
                // This second reset gives the starting money, which the reset engine below must
                // report.
                int defaultMoney = newCareer().rmsGetCareerMoney();

                // Record 1 is overwritten with a five-byte record the test names as version 56,
                // and the engine is expected to treat it as too old to read and to start a new
                // career.
                byte[] version56 = { 0, 0, 0, 56, 1 };
                RecordStore rs = RecordStore.openRecordStore(AppEngine.RMS_DATA, true);
                rs.setRecord(1, version56, 0, version56.Length);
                rs.closeRecordStore();

                AppEngine loaded = start();
                Assert.False(loaded.rmsGameExists());
                Assert.Equal(0, loaded.getCareerNumCarsOwned());
                Assert.Equal(defaultMoney, loaded.rmsGetCareerMoney());
            });
        }

        [Fact]
        public void BuyingACarTakesItsPriceAndIsRefusedWithoutTheMoney()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                int money = engine.rmsGetCareerMoney();

                engine.purchaseCareerCar(1);
                // The purchase must take exactly the car's price, which assumes the default money
                // is enough to pay for car 1.
                Assert.Equal(money - engine.getCarPrice(1), engine.rmsGetCareerMoney());
                Assert.Equal(1, engine.getCareerNumCarsOwned());
                Assert.Equal(1, engine.getNthOwnedCar(0));

                int left = engine.rmsGetCareerMoney();
                // The last buyable index is used, and the next assertion checks that it really
                // costs more than the money left, so the refused purchase below tests the refusal
                // and not a price the player could pay.
                sbyte dear = (sbyte)(engine.getNumCarsBuyable() - 1);
                Assert.True(engine.getCarPrice(dear) > left);
                engine.purchaseCareerCar(dear);
                Assert.Equal(left, engine.rmsGetCareerMoney());
                Assert.Equal(1, engine.getCareerNumCarsOwned());
            });
        }

        [Fact]
        public void EventsAndCarsStayLockedUntilTheirRulesAreMet()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = newCareer();
                Assert.True(engine.isEventUnlocked(0, 0));
                Assert.False(engine.isEventUnlocked(0, 1));
                Assert.False(engine.isEventUnlocked(1, 0));
                // A quarter of the buyable count: with 12 buyable cars this is car 3, expected to
                // stay locked until the first sector's events are cleared.
                int carByEvent = engine.getNumCarsBuyable() / 4;
                Assert.False(engine.isCarUnlocked(carByEvent));

                // One cleared event opens the next event in the sector but not the one after it,
                // so events in a sector unlock in order.
                engine.cheatProgression(1, false);
                Assert.True(engine.isEventUnlocked(0, 1));
                Assert.False(engine.isEventUnlocked(0, 2));

                // Clearing a whole sector's worth of events opens the first event of sector 1 and
                // also unlocks carByEvent.
                engine.cheatProgression(AppEngine.NUM_EVENTS_PER_CAREER_SECTOR, false);
                Assert.True(engine.isEventUnlocked(1, 0));
                Assert.True(engine.isCarUnlocked(carByEvent));
            });
        }

        [Fact]
        public void RunLoopPerformsAQueuedSceneChange()
        {
            m_fixture.Held(() =>
            {
                AppEngine engine = start();
                // The change is only queued, so the menu scene is still null until the loop runs.
                engine.changeScene(0, SceneMenu.STATE_MAINMENU);
                Assert.Null(engine.getSceneMenu());

                // One pass of the run loop carries out the queued change and creates the menu
                // scene.
                engine.runLoop(16);
                Assert.NotNull(engine.getSceneMenu());
            });
        }
    }
}
