/*
 * Abstract callback type whose subclasses implement soundFadedTo, receiving the manager, the group
 * and event ids and the volume a fade has reached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
namespace nf9_xna
{
	public abstract class MediaManagerFadeListener
	{
		public abstract void soundFadedTo(MediaManager manager, int groupID, int eventID, int volume);
		public MediaManagerFadeListener()
		{
		}
		public void Dispose()
		{
		}
	}
}
