/*
 * Renders a 3D world through the camera, draws a grey panel on top, and moves a rectangle that the
 * player drags by touch. It can also load one colour palette from the packaged pals.bin. Drag
 * state is kept in roundRect and dragPoint, which the press, drag and release handlers update in
 * that order.
 */
using System;
using Microsoft.Xna.Framework;

namespace nf9_xna
{
	class GameCanvas : midp.Canvas
	{
		private static readonly Point UnsetPoint = new Point(-1, -1);
		private midp.MIDlet parent;
		private long startTime;
		private midp.Image img;
		private midp.Font font;
		private bool initialized;
		private int frame;
		
		private m3g.Object3D[] model;
		private m3g.Graphics3D graphics3D;
		private m3g.Background bkg;
		private m3g.Camera camera;
		private m3g.Transform camTrans;
		private m3g.World world;
		private Rectangle roundRect = new Rectangle(100, 100, 50, 50);
		private Point dragPoint = UnsetPoint;
		private int startAngle = 90;
		
		public GameCanvas(midp.MIDlet midlet)
		{
			parent = midlet;
			new Microsoft.Xna.Framework.Content.ContentManager(midp.JavaLib.ServiceProvider, "Content");
			startTime = midp.System.currentTimeMillis();
			init();
		}
		
		private void  init()
		{
			// paint renders this world through its camera, so both exist before the first paint.
			graphics3D = m3g.Graphics3D.getInstance();
			camera = new m3g.Camera();
			camTrans = new m3g.Transform();
			world = new m3g.World();
			world.addChild(camera);
			world.setActiveCamera(camera);
			initialized = true;
		}
		
		private int[] findPalette(int palID)
		{
			try
			{
				midp.InputStream fis = midp.JavaLib.getResourceAsStream("pals.bin", false);
				midp.DataInputStream dis = new midp.DataInputStream(fis);
				int colourCount;
				int x;
				// Each palette in pals.bin is a count byte followed by that many RGB triplets, so
				// earlier palettes are skipped by count times three bytes.
				for (x = 0; x < palID; x++)
				{
					colourCount = dis.readUnsignedByte();
					dis.skipBytes(colourCount * 3);
				}
				colourCount = dis.readUnsignedByte();
				int[] pal = new int[colourCount];
				for (int i = 0; i < colourCount; i++)
				{
					int red = dis.readUnsignedByte();
					int green = dis.readUnsignedByte();
					int blue = dis.readUnsignedByte();
					// Packs each triplet as 0xRRGGBB, so bytes 0x12, 0x34 and 0x56 give 0x123456.
					pal[i] = (red << 16) | (green << 8) | blue;
				}
				return pal;
			}
			catch (System.Exception)
			{
				return null;
			}
		}
		
		protected override void  paint(midp.Graphics g)
		{
			// The 3D scene is rendered first so the 2D panel drawn between Begin and End lands on
			// top of it.
			graphics3D.setCamera(camera, ref camTrans);
			graphics3D.render(world);

			g.Begin();
			g.setClip(0, 0, getWidth(), getHeight());
			g.setColor(0x666666);
			g.fillRect(0, 0, 50, 100);
			g.End();
		}
		
		internal override void keyPressed(int key)
		{ }
		
		internal override void pointerPressed(int x, int y)
		{
			if (roundRect.Contains(x, y)) {
				// Stores the touch's offset inside the rectangle: a press at (120, 130) on a
				// rectangle at (100, 100) gives (20, 30).
				dragPoint = new Point(x - roundRect.X, y - roundRect.Y);
			}
			else {
				dragPoint = UnsetPoint;
			}
		}
		
		internal override void pointerDragged(int x, int y)
		{
			if (dragPoint != UnsetPoint) {
				// Keeping that offset makes the rectangle follow the finger, so dragging to (200,
				// 200) puts it at (180, 170).
				roundRect.X = x - dragPoint.X;
				roundRect.Y = y - dragPoint.Y;
			}
		}
		
		internal override void pointerReleased(int x, int y)
		{
			dragPoint = UnsetPoint;
		}
		
		
		public override void pointerPressed(int x, int y, int pointerNum, int tapCount)
		{ }
		public override void pointerReleased(int x, int y, int pointerNum, int tapCount)
		{ }
		public override void pointerDragged(int x, int y, int pointerNum, int tapCount)
		{ }

		public void run()
		{
			if (!initialized)
				init();
			repaint();
			this.serviceRepaints(); // Flushes graphics
		}
	}
}
