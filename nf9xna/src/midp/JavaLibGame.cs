/*
 * The XNA host of a MIDlet, the base of the game class. The constructor sets the back buffer
 * size. After Initialize, a load thread creates the MIDlet through loadMIDlet, loads it on the
 * graphics device and starts it, then sets isLoaded (the game shows its splash until then). From
 * then on each Update hands the frame's touches (TouchPanel; the left mouse button is a finger) and the
 * keys (by their XNA Keys code; GamePad Back is the Back key) to the Display's current Displayable:
 * press, drag (only when the finger moved) and release, with a pointer number (0 or 1, the lowest
 * free) and a tap count (presses less than 500 ms apart count up, from 1). Touches are turned into
 * the canvas's landscape place (see Canvas).
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace midp
{
    public abstract class JavaLibGame : Game
    {
        private const int MAX_POINTERS = 2;
        private const int TAP_TIME = 500;
        private const int MOUSE_ID = -1;

        public static volatile bool isLoaded;
        public static global::System.Threading.Thread loadThread;

        private GraphicsDeviceManager m_graphics;
        private MIDlet m_midlet;
        private int[] m_pointerIds = new int[MAX_POINTERS];
        private bool[] m_pointerDown = new bool[MAX_POINTERS];
        private Vector2[] m_pointerPositions = new Vector2[MAX_POINTERS];
        private long m_lastPressTime;
        private int m_tapCount;
        private List<Keys> m_keysDown = new List<Keys>();
        private bool m_mouseDown;

        protected JavaLibGame(int width, int height)
        {
            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferWidth = width;
            m_graphics.PreferredBackBufferHeight = height;
            JavaLib.Game = this;
        }

        protected abstract MIDlet loadMIDlet();

        protected override void Initialize()
        {
            base.Initialize();
            TouchPanel.EnableMouseTouchPoint = true;
            loadThread = new global::System.Threading.Thread(load);
            loadThread.IsBackground = true;
            loadThread.Start();
        }

        private void load()
        {
            MIDlet midlet = loadMIDlet();
            midlet.Load(GraphicsDevice);
            midlet.startApp();
            m_midlet = midlet;
            isLoaded = true;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!isLoaded)
                return;
            Displayable current = m_midlet.getDisplay().getCurrent();
            if (current == null)
                return;

            foreach (TouchLocation touch in TouchPanel.GetState())
                handleTouch(current, touch.Id, touch.State, touch.Position);
            // The mouse's left button is a finger too (DesktopGL's TouchPanel sees no mouse).
            MouseState mouse = Mouse.GetState();
            bool mouseDown = mouse.LeftButton == ButtonState.Pressed;
            if (mouseDown || m_mouseDown)
                handleTouch(current, MOUSE_ID, !m_mouseDown ? TouchLocationState.Pressed : mouseDown ? TouchLocationState.Moved : TouchLocationState.Released,
                            new Vector2(mouse.X, mouse.Y));
            m_mouseDown = mouseDown;

            // Keys go by their XNA code; the phone's Back button is the Back key.
            List<Keys> down = new List<Keys>(Keyboard.GetState().GetPressedKeys());
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && !down.Contains(Keys.Back))
                down.Add(Keys.Back);
            foreach (Keys key in down)
            {
                if (m_keysDown.Contains(key))
                    current.OnKeyRepeated((int)key);
                else
                    current.OnKeyPressed((int)key);
            }
            foreach (Keys key in m_keysDown)
            {
                if (!down.Contains(key))
                    current.OnKeyReleased((int)key);
            }
            m_keysDown = down;
        }

        private void handleTouch(Displayable current, int id, TouchLocationState state, Vector2 position)
        {
            int x = (int)position.Y;
            int y = GraphicsDevice.PresentationParameters.BackBufferWidth - 1 - (int)position.X;
            int pointer = findPointer(id);
            if (state == TouchLocationState.Pressed && pointer < 0)
            {
                pointer = Array.IndexOf(m_pointerDown, false);
                if (pointer < 0)
                    return;
                m_pointerDown[pointer] = true;
                m_pointerIds[pointer] = id;
                m_pointerPositions[pointer] = position;
                long now = System.currentTimeMillis();
                m_tapCount = now - m_lastPressTime < TAP_TIME ? m_tapCount + 1 : 1;
                m_lastPressTime = now;
                current.OnPointerPressed(x, y, pointer, m_tapCount);
            }
            else if (state == TouchLocationState.Moved && pointer >= 0)
            {
                if (position != m_pointerPositions[pointer])
                {
                    m_pointerPositions[pointer] = position;
                    current.OnPointerDragged(x, y, pointer, m_tapCount);
                }
            }
            else if (state == TouchLocationState.Released && pointer >= 0)
            {
                m_pointerDown[pointer] = false;
                current.OnPointerReleased(x, y, pointer, m_tapCount);
            }
        }

        private int findPointer(int id)
        {
            for (int i = 0; i < MAX_POINTERS; i++)
            {
                if (m_pointerDown[i] && m_pointerIds[i] == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The XNA 4.0 form of Game.OnExiting, which the game class overrides. The MIDlet goes with
        /// the program, as a phone destroys it when the program ends.
        /// </summary>
        protected virtual void OnExiting(object sender, EventArgs args)
        {
            if (isLoaded)
                m_midlet.destroyApp(true);
            base.OnExiting(sender, (ExitingEventArgs)args);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            OnExiting(sender, (EventArgs)args);
        }
    }
}
