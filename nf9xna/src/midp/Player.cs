/*
 * The phone API's media players on MonoGame audio. Manager.createPlayer opens Content/<filename>:
 * a .wav becomes a SoundEffect instance, anything else a Song played through MediaPlayer (the
 * music); where the file is absent it gives null. Volume runs from 0 to 100 and Pitch is a speed
 * factor (1 is normal; halving or doubling is as far as it goes). stop pauses a sound, so start goes
 * on from there, but stops a song, since Player.resume goes on with a paused MediaPlayer after the
 * game comes back. A sound is placed in 3D against the listener set through Manager. A loop count
 * of -1 repeats for ever; any other count plays once.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace midp
{
    public static class Manager
    {
        internal static readonly AudioListener s_listener = new AudioListener();

        public static Player createPlayer(string filename)
        {
            string path = "Content/" + filename;
            if (filename.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    using (Stream stream = TitleContainer.OpenStream(path))
                    {
                        return new Player(SoundEffect.FromStream(stream));
                    }
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
            }
            string file = Path.Combine(AppContext.BaseDirectory, path);
            if (!File.Exists(file))
                return null;
            return new Player(Song.FromUri(filename, new Uri(file, UriKind.Relative)));
        }

        public static void setListenerPosition(float x, float y, float z)
        {
            s_listener.Position = new Vector3(x, y, z);
        }

        public static void setListenerOrientation(float fx, float fy, float fz, int ux, int uy, int uz)
        {
            s_listener.Forward = new Vector3(fx, fy, fz);
            s_listener.Up = new Vector3(ux, uy, uz);
        }
    }

    public class Player
    {
        private SoundEffect m_sound;
        private SoundEffectInstance m_instance;
        private AudioEmitter m_emitter;
        private Song m_song;
        private bool m_looping;
        private float m_volume = 100f;
        private float m_pitch = 1f;

        internal Player(SoundEffect sound)
        {
            m_sound = sound;
            m_instance = sound.CreateInstance();
            m_emitter = new AudioEmitter();
        }

        internal Player(Song song)
        {
            m_song = song;
        }

        public float Volume
        {
            get { return m_volume; }
            set
            {
                m_volume = value;
                float volume = MathHelper.Clamp(value / 100f, 0f, 1f);
                if (m_instance != null)
                    m_instance.Volume = volume;
                else if (isActiveSong())
                    MediaPlayer.Volume = volume;
            }
        }

        public float Pitch
        {
            get { return m_pitch; }
            set
            {
                m_pitch = value;
                if (m_instance != null)
                    m_instance.Pitch = MathHelper.Clamp((float)global::System.Math.Log2(value), -1f, 1f);
            }
        }

        public void setLoopCount(int count)
        {
            m_looping = count == -1;
            if (m_instance != null)
                m_instance.IsLooped = m_looping;
        }

        public void start()
        {
            if (m_instance != null)
            {
                if (m_instance.State == SoundState.Paused)
                    m_instance.Resume();
                else
                    m_instance.Play();
            }
            else
            {
                MediaPlayer.IsRepeating = m_looping;
                MediaPlayer.Volume = MathHelper.Clamp(m_volume / 100f, 0f, 1f);
                MediaPlayer.Play(m_song);
            }
        }

        public void stop()
        {
            if (m_instance != null)
                m_instance.Pause();
            else if (isActiveSong())
                MediaPlayer.Stop();
        }

        public void close()
        {
            if (m_instance != null)
            {
                m_instance.Dispose();
                m_sound.Dispose();
            }
            else
            {
                if (isActiveSong())
                    MediaPlayer.Stop();
                m_song.Dispose();
            }
        }

        public bool isPlaying()
        {
            if (m_instance != null)
                return m_instance.State == SoundState.Playing;
            return isActiveSong() && MediaPlayer.State == MediaState.Playing;
        }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public long getDuration()
        {
            TimeSpan duration = m_instance != null ? m_sound.Duration : m_song.Duration;
            return (long)duration.TotalMilliseconds;
        }

        public void setPosition(float x, float y, float z)
        {
            if (m_instance == null)
                return;
            m_emitter.Position = new Vector3(x, y, z);
            m_instance.Apply3D(Manager.s_listener, m_emitter);
        }

        public void setVelocity(float x, float y, float z)
        {
            if (m_instance == null)
                return;
            m_emitter.Velocity = new Vector3(x, y, z);
            m_instance.Apply3D(Manager.s_listener, m_emitter);
        }

        /// <summary>
        /// Goes on with the music that MediaPlayer holds paused.
        /// </summary>
        public static void resume()
        {
            if (MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Resume();
        }

        private bool isActiveSong()
        {
            return m_song != null && MediaPlayer.Queue.ActiveSong == m_song;
        }
    }
}
