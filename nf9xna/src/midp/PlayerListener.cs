/*
 * Base class for receiving player events: a Player reports an event by calling playerUpdate with
 * one of the event-name strings below and optional event data. The names are readonly instance
 * fields, so they are read through an instance, and the protected constructor lets only subclasses
 * be created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using XLSLoader;

namespace midp
{
    public class PlayerListener
    {
        /// <summary>
        /// The event names a Player hands to playerUpdate.
        /// </summary>
        public readonly string CLOSED = "closed";
        public readonly string DEVICE_AVAILABLE = "deviceAvailable";
        public readonly string DEVICE_UNAVAILABLE = "deviceUnavailable";
        public readonly string DURATION_UPDATED = "durationUpdated";
        public readonly string END_OF_MEDIA = "endOfMedia";
        public readonly string ERROR = "error";
        public readonly string STARTED = "started";
        public readonly string STOPPED = "stopped";
        public readonly string VOLUME_CHANGED = "volumeChanged";

        protected PlayerListener()
        {
        }

        /// <summary>
        /// Does nothing by default; a subclass overrides it to react to the events it cares about.
        /// </summary>
        public virtual void playerUpdate(Player player, string _event, object eventData)
        {
        }
    }
}
