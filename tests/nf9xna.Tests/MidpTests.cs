/*
 * midp and the range decoder, used as the game uses them: a saved record read back, a timer task,
 * and (on one shared game, run on its own thread, see GameFixture) drawing into a render target
 * and touches handed to the current Canvas.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using midp;
using SevenZip.Compression.RangeCoder;
using Xunit;

namespace nf9xna.Tests
{
    public class MidpTests
    {
        [Fact]
        public void ARecordWrittenWithDataOutputStreamIsReadBackAfterReopening()
        {
            ByteArrayOutputStream bytes = new ByteArrayOutputStream();
            DataOutputStream output = new DataOutputStream(bytes);
            output.writeInt(-123456);
            output.writeUTF("career");
            output.writeBoolean(true);
            byte[] data = bytes.toUnsignedByteArray();

            RecordStore store = RecordStore.openRecordStore("midptest", true);
            try
            {
                int id = store.addRecord(data, 0, data.Length);
                store.closeRecordStore();

                store = RecordStore.openRecordStore("midptest", false);
                Assert.Equal(1, id);
                Assert.Equal(1, store.getNumRecords());
                byte[] record = store.getRecord(id);
                DataInputStream input = new DataInputStream(record, 0, record.Length);
                Assert.Equal(-123456, input.readInt());
                Assert.Equal("career", input.readUTF());
                Assert.True(input.readBoolean());
                store.closeRecordStore();
            }
            finally
            {
                RecordStore.deleteRecordStore("midptest");
            }
            Assert.Null(RecordStore.openRecordStore("midptest", false));
        }

        private class CountingTask : TimerTask
        {
            public int m_runs;

            public override void run()
            {
                // Cancels itself on the third run, as AppEngineTimerTask does when the game stops.
                if (++m_runs == 3)
                    cancel();
            }
        }

        [Fact]
        public void ATimerRunsItsTaskUntilTheTaskCancels()
        {
            Timer timer = new Timer();
            CountingTask task = new CountingTask();

            timer.scheduleAtFixedRate(task, 0, 10);
            DateTime limit = DateTime.Now.AddSeconds(5);
            while (task.m_runs < 3 && DateTime.Now < limit)
                global::System.Threading.Thread.Sleep(10);
            global::System.Threading.Thread.Sleep(100);
            timer.cancel();

            Assert.Equal(3, task.m_runs);
        }

        [Fact]
        public void BitTreeDecoderDecodesRangeCodedSymbols()
        {
            // Symbols 5, 2, 7, 0, 6 of 3 bits, range coded with adaptive bit models, top bit first.
            byte[] coded = { 0x00, 0xAB, 0x32, 0x8A, 0xC9, 0xB4 };
            Decoder decoder = new Decoder();
            decoder.Init(new MemoryStream(coded));
            BitTreeDecoder tree = new BitTreeDecoder(3);
            tree.Init();

            uint[] symbols = new uint[5];
            for (int i = 0; i < symbols.Length; i++)
                symbols[i] = tree.Decode(decoder);

            Assert.Equal(new uint[] { 5, 2, 7, 0, 6 }, symbols);
        }
    }

    public class TestCanvas : Canvas
    {
        public readonly List<string> m_events = new List<string>();
        public Action<Graphics> m_paint;

        protected override void paint(Graphics g)
        {
            m_paint(g);
        }

        public override void pointerPressed(int x, int y, int pointerNum, int tapCount)
        {
            m_events.Add($"pressed {x},{y} {pointerNum} {tapCount}");
        }

        public override void pointerDragged(int x, int y, int pointerNum, int tapCount)
        {
            m_events.Add($"dragged {x},{y} {pointerNum} {tapCount}");
        }

        public override void pointerReleased(int x, int y, int pointerNum, int tapCount)
        {
            m_events.Add($"released {x},{y} {pointerNum} {tapCount}");
        }
    }

    public class TestMIDlet : MIDlet
    {
        public readonly TestCanvas m_canvas = new TestCanvas();

        protected internal override void startApp()
        {
            Display.getDisplay(this).setCurrent(m_canvas);
        }

        protected internal override void pauseApp()
        {
        }

        protected internal override void destroyApp(bool unconditional)
        {
        }
    }

    /// <summary>
    /// A game runs once per process, on a thread of its own (Run blocks, and graphics work of the
    /// load thread is done in Run's loop). Tests hand it actions, which run at the start of an
    /// Update, before JavaLibGame reads the input.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private class TestGame : JavaLibGame
        {
            public readonly TestMIDlet m_midlet = new TestMIDlet();
            public readonly ConcurrentQueue<Action> m_actions = new ConcurrentQueue<Action>();

            public TestGame() : base(480, 800)
            {
            }

            protected override MIDlet loadMIDlet()
            {
                return m_midlet;
            }

            protected override void Update(GameTime gameTime)
            {
                List<Action> actions = new List<Action>();
                while (m_actions.TryDequeue(out Action action))
                    actions.Add(action);
                foreach (Action action in actions)
                    action();
                base.Update(gameTime);
            }
        }

        private TestGame m_game;
        private readonly global::System.Threading.Thread m_thread;

        public GameFixture()
        {
            m_thread = new global::System.Threading.Thread(() =>
            {
                m_game = new TestGame();
                m_game.Run();
                m_game.Dispose();
            });
            m_thread.Start();
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (!JavaLibGame.isLoaded && m_thread.IsAlive && DateTime.Now < limit)
                global::System.Threading.Thread.Sleep(10);
            Assert.True(JavaLibGame.isLoaded);
        }

        public TestCanvas Canvas
        {
            get { return m_game.m_midlet.m_canvas; }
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
            });
            m_game.m_actions.Enqueue(() => ran.Set());
            Assert.True(ran.Wait(10000));
            error?.Throw();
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

    public class MidpGameTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_fixture;

        public MidpGameTests(GameFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void GraphicsFillsRectanglesAndDrawsAnchoredImagesIntoARenderTarget()
        {
            Color[] pixels = new Color[32 * 32];
            m_fixture.OnGameThread(() =>
            {
                GraphicsDevice device = JavaLib.GraphicsDevice;
                Image image = Image.createImage("midp_blue");
                RenderTarget2D target = new RenderTarget2D(device, 32, 32);
                m_fixture.Canvas.m_paint = g =>
                {
                    g.Begin();
                    g.setColor(0xFF0000);
                    g.fillRect(0, 0, 10, 10);
                    g.drawImage(image, 20, 20, 2 | 16);  // HCENTER | VCENTER
                    g.End();
                };
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                m_fixture.Canvas.repaint();
                m_fixture.Canvas.serviceRepaints();
                device.SetRenderTarget(null);
                target.GetData(pixels);
                target.Dispose();
            });

            Assert.Equal(Color.Red, pixels[9 * 32 + 9]);
            Assert.Equal(Color.Black, pixels[10 * 32 + 10]);
            // The 4x4 image centred on (20, 20) covers 18 to 21 each way.
            Assert.Equal(Color.Blue, pixels[18 * 32 + 18]);
            Assert.Equal(Color.Blue, pixels[21 * 32 + 21]);
            Assert.Equal(Color.Black, pixels[18 * 32 + 17]);
            Assert.Equal(Color.Black, pixels[22 * 32 + 21]);
        }

        [Fact]
        public void JavaLibGameHandsPressDragAndReleaseToTheCurrentCanvas()
        {
            TestCanvas canvas = m_fixture.Canvas;
            m_fixture.OnGameThread(() => m_fixture.Touch(7, TouchLocationState.Pressed, 100, 120));
            m_fixture.OnGameThread(() => m_fixture.Touch(7, TouchLocationState.Moved, 150, 160));
            m_fixture.OnGameThread(() => { });
            m_fixture.OnGameThread(() => m_fixture.Touch(7, TouchLocationState.Released, 150, 160));

            Assert.Equal(new[] { "pressed 100,120 0 1", "dragged 150,160 0 1", "released 150,160 0 1" },
                         canvas.m_events);
        }
    }
}
