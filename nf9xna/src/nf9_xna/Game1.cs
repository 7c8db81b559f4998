/*
 * Hosts the ported game on XNA. A splash texture is shown until JavaLibGame reports that loading
 * is done; after that, Update drives the MIDlet engine's runLoop and Draw drives its repaint.
 * Initialize must run before Draw, since it creates the splash and the SpriteBatch. Two volume
 * mechanisms run side by side: Update saves the volume when the game goes inactive and restores it
 * on return, while OnDeactivated and OnActivated swap between the player's media volume and the
 * game's own. Activation also refreshes IsTrialMode from Guide.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using midp;
namespace nf9_xna
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : JavaLibGame
    {
        /// <summary>
        /// Created lazily by loadMIDlet and reused, so repeated calls return the same instance.
        /// </summary>
        private MonkeyApp midlet;
        private Texture2D splash;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Set only if media was already playing when the game was constructed; OnActivated then
        /// resumes Player.
        /// </summary>
        public static bool isUserMusicPlaying = false;
        /// <summary>
        /// Any code can set this to make the next active Update exit.
        /// </summary>
        public static bool exitGame = false;
        public static bool IsTrialMode = true;

        bool wasPaused = false;
        /// <summary>
        /// Both start from the volume at construction. OnDeactivated and OnActivated swap them so
        /// that each side gets its own level back.
        /// </summary>
        float savedMediaPlayerVolume = MediaPlayer.Volume;
        float savedGameVolume = MediaPlayer.Volume;
        /// <summary>
        /// Captured once per inactive stretch; wasPaused stops later inactive frames from
        /// overwriting it.
        /// </summary>
        float savedVolume = 0;

        public Game1() : base(480, 800)
        {
            Content.RootDirectory = "Content";
            TargetElapsedTime = TimeSpan.FromTicks(333333);  /* 30 fps */
            if (MediaPlayer.State == MediaState.Playing) isUserMusicPlaying = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            splash = Content.Load<Texture2D>("Default");
            spriteBatch = new SpriteBatch(GraphicsDevice);
           
            base.Initialize();
            
        }
        
        protected override MIDlet loadMIDlet()
        {
            if (midlet == null)
            {
                midlet = new MonkeyApp();
            }
            return midlet;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While inactive, the engine is not stepped at all.
            if (!IsActive)
            {
                /*  Must save the volume at the time the game was paused. This must be done in Update
                    because that's the only place it can be read properly.
                 */
                if (wasPaused == false)
                {
                    wasPaused = true;
                    savedVolume = MediaPlayer.Volume;
                }
                return;
            }


            // On the first active frame after a pause, the saved volume is restored, and Player
            // resumes only if loading has finished.
            if (wasPaused)
            {
                wasPaused = false;
                MediaPlayer.Volume = savedVolume;
                if (JavaLibGame.isLoaded)
                {
                    Player.resume();
                }
            }

            if (exitGame || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Exit();
            }

            base.Update(gameTime);

            // During loading only the Back button is checked; pressing it exits and drops both
            // loading threads.
            if (!JavaLibGame.isLoaded)
            {
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                {
                    Exit();
                    SceneMenu.eaLogoThread = null;
                    JavaLibGame.loadThread = null;
                }
                return;
            }
            // A loaded game without an engine cannot run, so the game exits instead.
            if (midlet == null || midlet.m_engine == null)
            {
                Exit();
                return;
            }
            // TimeSpan.Milliseconds is the 0 to 999 component, for example 33 at 30 fps.
            midlet.m_engine.runLoop(gameTime.ElapsedGameTime.Milliseconds);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Nothing is painted while inactive, leaving the cleared black frame.
            if (!IsActive)
            {
                return;
            }

            if (!JavaLibGame.isLoaded)
            {
                spriteBatch.Begin();
                // The splash is stretched to the fixed 480 by 800 size given to the base
                // constructor.
                spriteBatch.Draw(splash,
                                 new Rectangle(0, 0, 480, 800),
                                 Color.White);
                spriteBatch.End();
                base.Draw(gameTime);
                return;
            }
			
            if (splash != null)
            {
                // Once loading is done the splash is never drawn again, so its reference is
                // released.
                splash = null;
            }
            
            // A repaint request followed by serviceRepaints makes the engine paint within this
            // Draw call.
            midlet.m_engine.repaint();
            midlet.m_engine.serviceRepaints();
            
            base.Draw(gameTime);
        }
        protected override void EndDraw()
        {
            base.EndDraw();
        }
        protected override void OnExiting(Object sender, EventArgs args)
        {
            base.OnExiting(sender, args);
        }
        
        protected override void OnActivated(Object sender, EventArgs args)
        {
            base.OnActivated(sender, args);

            // The player's current volume is kept before the game's saved level is applied.
            savedMediaPlayerVolume = MediaPlayer.Volume;
            MediaPlayer.Volume = savedGameVolume;
            // The first active Update restores savedVolume, so it takes the game's level too.
            savedVolume = savedGameVolume;
            if (isUserMusicPlaying)
            {
                Player.resume();
            }

            // Read on every activation, so a change in license status is picked up on return.
            IsTrialMode = Guide.IsTrialMode;
        }

        protected override void OnDeactivated(Object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);

            // Mirrors OnActivated: the game's level is kept and the player's level is given back.
            savedGameVolume = MediaPlayer.Volume;
            MediaPlayer.Volume = savedMediaPlayerVolume;
        }
    }
}
