/* The program as it runs: one Game1 per test process (a GraphicsDevice can be made only once), run
   on a thread of its own under Xvfb, shared by the tests of the "Game" collection. Tests hand it
   actions that run at the start of an Update; while held, Game1 neither steps nor paints the
   engine, so a test can drive AppEngine itself. */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using midp;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class GameFixture : IDisposable
    {
        private class TestGame : Game1
        {
            public readonly ConcurrentQueue<Action> m_actions = new ConcurrentQueue<Action>();
            public volatile bool m_held;

            protected override void Update(GameTime gameTime)
            {
                while (m_actions.TryDequeue(out Action action))
                    action();
                if (!m_held)
                    base.Update(gameTime);
            }

            protected override void Draw(GameTime gameTime)
            {
                if (!m_held)
                    base.Draw(gameTime);
            }
        }

        private TestGame m_game;
        private readonly global::System.Threading.Thread m_thread;
        /// <summary>The engine the program made at its start.</summary>
        public readonly AppEngine m_engine;

        public GameFixture()
        {
            m_thread = new global::System.Threading.Thread(() =>
            {
                m_game = new TestGame();
                m_game.Run();
                m_game.Dispose();
            });
            m_thread.Start();
            DateTime limit = DateTime.Now.AddSeconds(60);
            while (!JavaLibGame.isLoaded && m_thread.IsAlive && DateTime.Now < limit)
                global::System.Threading.Thread.Sleep(10);
            Assert.True(JavaLibGame.isLoaded);
            m_engine = AppEngine.getCanvas();
        }

        public bool Running
        {
            get { return m_thread.IsAlive; }
        }

        /// <summary>
        /// Runs action on the game thread and waits until the Update it ran in is over.
        /// </summary>
        public void OnGameThread(Action action)
        {
            ExceptionDispatchInfo error = null;
            global::System.Threading.ManualResetEventSlim ran = new global::System.Threading.ManualResetEventSlim();
            m_game.m_actions.Enqueue(() =>
            {
                try { action(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                ran.Set();
            });
            Assert.True(ran.Wait(60000));
            error?.Throw();
        }

        /// <summary>
        /// Runs action on the game thread with the program's own stepping held, then gives the
        /// program its engine back (a test may have made engines of its own).
        /// </summary>
        public void Held(Action action)
        {
            m_game.m_held = true;
            try
            {
                OnGameThread(action);
            }
            finally
            {
                AppEngine.AppEngine_instance = m_engine;
                m_game.m_held = false;
            }
        }

        /// <summary>
        /// Makes canvas the current Displayable of the program's MIDlet (null: the engine again).
        /// </summary>
        public void SetCurrent(Canvas canvas)
        {
            Display.getDisplay(m_engine.m_midlet).setCurrent(canvas ?? (Canvas)m_engine);
        }

        /// <summary>
        /// Puts a touch into the window's TouchPanel as the platform does for a finger or the mouse.
        /// </summary>
        public void Touch(int id, TouchLocationState state, int x, int y)
        {
            object panel = typeof(GameWindow).GetField("TouchPanelState", BindingFlags.NonPublic | BindingFlags.Instance)
                                             .GetValue(m_game.Window);
            panel.GetType().GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Instance, null,
                                      new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null)
                 .Invoke(panel, new object[] { id, state, new Vector2(x, y) });
        }

        public void Dispose()
        {
            m_game.m_actions.Enqueue(() => m_game.Exit());
            m_thread.Join(10000);
        }
    }
}
