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

        [Fact]
        public void ReadUTFRefusesAByteThatStartsNoCharacter()
        {
            // Two bytes: 'A', then 0x80, a continuation byte with no lead byte before it.
            byte[] record = { 0, 2, 0x41, 0x80 };
            DataInputStream input = new DataInputStream(record, 0, record.Length);
            global::System.Threading.Tasks.Task<Exception> read =
                global::System.Threading.Tasks.Task.Run(() => Record.Exception(() => input.readUTF()));
            Assert.True(read.Wait(5000));   // it gives up rather than spinning on the byte
            Assert.IsType<FormatException>(read.Result);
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

    [Collection("Game")]
    public class MidpGameTests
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
            TestCanvas canvas = new TestCanvas();
            m_fixture.Held(() =>
            {
                m_fixture.SetCurrent(canvas);
                GraphicsDevice device = JavaLib.GraphicsDevice;
                Image image = Image.createImage("midp_blue");
                RenderTarget2D target = new RenderTarget2D(device, 32, 32);
                canvas.m_paint = g =>
                {
                    g.Begin();
                    g.setColor(0xFF0000);
                    // The canvas's bottom left corner is the buffer's top left (the canvas is turned).
                    g.fillRect(0, 470, 10, 10);
                    g.drawImage(image, 20, 460, 2 | 16);  // HCENTER | VCENTER
                    g.End();
                };
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                canvas.repaint();
                canvas.serviceRepaints();
                device.SetRenderTarget(null);
                m_fixture.SetCurrent(null);
                target.GetData(pixels);
                target.Dispose();
            });

            Assert.Equal(Color.Red, pixels[9 * 32 + 9]);
            Assert.Equal(Color.Black, pixels[10 * 32 + 10]);
            // The 4x4 image centred on (20, 460) covers 18 to 21 each way in the buffer.
            Assert.Equal(Color.Blue, pixels[18 * 32 + 18]);
            Assert.Equal(Color.Blue, pixels[21 * 32 + 21]);
            Assert.Equal(Color.Black, pixels[18 * 32 + 17]);
            Assert.Equal(Color.Black, pixels[22 * 32 + 21]);
        }

        // Each touch is put in, then frames run until the canvas has it (a frame of an inactive
        // window reads no input).
        private void touch(TestCanvas canvas, TouchLocationState state, int x, int y)
        {
            int count = canvas.m_events.Count;
            m_fixture.OnGameThread(() => m_fixture.Touch(7, state, x, y));
            for (int i = 0; i < 100 && canvas.m_events.Count == count; i++)
                m_fixture.OnGameThread(() => { });
        }

        [Fact]
        public void JavaLibGameHandsPressDragAndReleaseToTheCurrentCanvas()
        {
            TestCanvas canvas = new TestCanvas();
            m_fixture.OnGameThread(() => m_fixture.SetCurrent(canvas));
            global::System.Threading.Thread.Sleep(600);  // a press of its own, not one more tap of an earlier one
            touch(canvas, TouchLocationState.Pressed, 100, 120);
            touch(canvas, TouchLocationState.Moved, 150, 160);
            touch(canvas, TouchLocationState.Released, 150, 160);
            m_fixture.OnGameThread(() => m_fixture.SetCurrent(null));

            // Turned into the canvas: x from the buffer's y, y from the right edge of the 480-wide buffer.
            Assert.Equal(new[] { "pressed 120,379 0 1", "dragged 160,329 0 1", "released 160,329 0 1" },
                         canvas.m_events);
        }
    }
}
