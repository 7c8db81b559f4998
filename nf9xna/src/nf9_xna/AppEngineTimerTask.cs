/*
 * Runs on each timer tick to advance and redraw the game, and shuts the app down once the game
 * stops running.
 */
using System;
using nf9_xna;
using midp;

namespace nf9_xna
{
	public class AppEngineTimerTask : TimerTask
	{
		public static readonly int CACHE_GROUP_CAR_TEXTURES = 1;
		public static readonly int CACHE_GROUP_CAR_MODELS = 2;
		public static readonly int CACHE_GROUP_TEMPORARY = 3;
	
		public const int M3G_TRANSFORM_FIXED = 0;
		public const int M3G_TRANSFORMABLE_FIXED = 0;
		
		public const int MAX_FRAMETIME = 100;
		
		long timeStartFrame;
		
		AppEngine engine;

		public AppEngineTimerTask(AppEngine e)
		{
			timeStartFrame 	= midp.System.currentTimeMillis();
			engine 			= e;

		}
		
		public void Dispose()
		{
			engine = null;
		}

		public override void run()
		{
			if(!engine.m_gameRunning)
			{
				// The task cancels itself before destroying the app so no further ticks run the
				// loop.
				cancel();
				engine.m_midlet.destroyApp(true);
				
				return;
			}
			
			if(!engine.m_paused)
			{
				long timeStartLoop = midp.System.currentTimeMillis();
					
				// Passes the milliseconds since the previous frame, at least 1. Time spent paused
				// is included, because timeStartFrame is only updated here.
				engine.runLoop( midp.Math.max( 1, (int)(timeStartLoop - timeStartFrame) ) );
				
				timeStartFrame = timeStartLoop;
				engine.repaint();
				engine.serviceRepaints();
			}
			
		}
		
	}
}
