/*
 * What the phone API reaches of the running game: the Game (set by JavaLibGame), its graphics
 * device and services, and resources read from the Content folder.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace midp
{
    public static class JavaLib
    {
        public static Game Game { get; internal set; }

        public static GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public static IServiceProvider ServiceProvider
        {
            get { return Game.Services; }
        }

        /// <summary>
        /// Reads Content/<name> whole into a stream, or gives null where there is no such file.
        /// The flag of the phone code makes no difference here.
        /// </summary>
        public static InputStream getResourceAsStream(string name, bool flag)
        {
            try
            {
                using (Stream stream = TitleContainer.OpenStream("Content/" + name))
                {
                    return new MemoryInputStream(stream);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }
    }
}
