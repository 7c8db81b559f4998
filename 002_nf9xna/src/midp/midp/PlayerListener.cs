using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using XLSLoader;

namespace midp
{
    /// <summary>
    /// Base for media player event listeners; subclasses override playerUpdate.
    /// </summary>
    public class PlayerListener
    {
        /// <summary>
        /// These event name fields are never assigned here, so they stay null.
        /// </summary>
        public readonly string CLOSED;
        public readonly string DEVICE_AVAILABLE;
        public readonly string DEVICE_UNAVAILABLE;
        public readonly string DURATION_UPDATED;
        public readonly string END_OF_MEDIA;
        public readonly string ERROR;
        public readonly string STARTED;
        public readonly string STOPPED;
        public readonly string VOLUME_CHANGED;

        protected PlayerListener()
        {
        }

        /// <summary>
        /// Does nothing by default; _event names the event and eventData carries its data.
        /// </summary>
        public virtual void playerUpdate(Player player, string _event, object eventData)
        {
        }
    }
}
