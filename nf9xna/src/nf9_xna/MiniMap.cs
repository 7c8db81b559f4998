/*
 * Builds a flat 3D scene of the track and draws it into one rectangle of the screen. create must
 * run once before render. It samples the spline into a shaded strip six vertices wide, adds the
 * optional start and finish quads, and gives each track object's map node its own arrow mesh, all
 * as children of one World. Each render call moves the parallel camera to the player's position
 * and heading, rescales the arrows and draws the World over what is already on screen.
 */
using midp;
using static midp.JavaLib;
using common;
using m3g;

namespace nf9_xna
{
  //
  // render mini map
  //
  public class MiniMap
  {
    /// <summary>
    /// create shifts spline positions left by this amount to place the start and finish line
    /// meshes, and render does the same to place the camera. Both sets of meshes build their
    /// vertices around the origin and are moved by translation.
    /// </summary>
    public const int SHIFT_DIFF = 6; // Diff between M3G render and physics. Normal shift = 12 (ie. (distF << 12) == distM)
                                     // We want to shift 6 less, since making 3D meshes M3G -4096 / +4095.

    //
    // constructor
    //
    public MiniMap()
    {
      m_world = null;
      m_camera = null;
      m_cameraTransform = new Transform();
      m_trackMesh = null;
      m_startLineMesh = null;
      m_finishLineMesh = null;

      // The World owns every map node. The camera is added as a child and made active, so render
      // only has to set the camera's transform.
      m_world = new World();

      m_camera = new Camera();
      m_cameraTransform = new Transform();
      m_world.addChild(m_camera);
      m_world.setActiveCamera(m_camera);

      // Both clears are turned off, so rendering the World draws the map over the frame already in
      // the target instead of wiping it.
      Background background = new Background();
      background.setColorClearEnable(false);
      background.setDepthClearEnable(false);
      m_world.setBackground(background);

      // A parallel projection gives a flat overhead view with no perspective. All zooming comes
      // from the scale in render's camera transform.
      m_camera.setParallel(1.0f, 1.0f, -1.0f, 1.0f);
    }
    //
    // destructor
    //
    public virtual void Dispose()
    {
      // Only the references are dropped, and the nodes are not removed from the World. create and
      // render both use m_world, so neither may be called after this.
      m_world = null;
      m_camera = null;
      m_cameraTransform = null;

      m_trackMesh = null;
      m_startLineMesh = null;
      m_finishLineMesh = null;
    }

    //
    // create
    //
    public void create(NonUniformSpline spline, bool point2Point, bool showStartLine, int startLineDistF, int finishLineDistF, TrackObject[] trackObjects)
    {
      // These nulls are passed for the unused third output of getPositionAndTangent and for the
      // position bias.
      int[] nul = null;
      float[] noBias = null;

      // These static scratch arrays are overwritten by every spline query below, so p and t only
      // ever hold the latest sample.
      int[] p = s_tempInt4_1;
      int[] t = s_tempInt4_2;

      int nodeCount = spline.getNodeCount();
      // A point-to-point track has one segment fewer than it has nodes, while a loop also joins
      // its last node back to node 0. For example, 10 nodes give 9 or 10 segments.
      int numSplinePoints = (point2Point ? nodeCount - 1 : nodeCount);

      //
      // create track mesh
      //

      int[] trackCorners = new int[] 
      { // x, colour as argb
        -(20 << 13),
        (0 << 24) | (159 << 16) | (159 << 8) | 159, // grey, alpha 0
        -72089,
        (255 << 24) | (159 << 16) | (159 << 8) | 159, // grey
        -45875,
        (255 << 24) | (127 << 16) | (127 << 8) | 127, // dark grey
        45875,
        (255 << 24) | (127 << 16) | (127 << 8) | 127, // dark grey
        72089,
        (255 << 24) | (159 << 16) | (159 << 8) | 159, // grey
        (20 << 13),
        (0 << 24) | (159 << 16) | (159 << 8) | 159, // grey, alpha 0
      };

      // Each node gives one ring of six vertices from trackCorners, which holds pairs of lateral
      // offset and ARGB colour. The outer pairs have alpha 0, so the strip fades at its edges. The
      // index count is 12 per segment plus 4 joining indices between segments, so a 10-node loop
      // needs 10*12 + 9*4 = 156.
      int trackVertexCount = nodeCount * 6;
      int numTrackIndices = numSplinePoints * (2 * 6) + (numSplinePoints - 1) * 4;
      int[] trackIndices = new int[numTrackIndices];

      short[] positions = new short[trackVertexCount * 3];
      // Colour bytes above 127 wrap when cast to sbyte but keep their bit pattern, so 159 is
      // stored as -97.
      sbyte[] colours = new sbyte[trackVertexCount * 4];

      int cur3 = 0;
      int cur4 = 0;
      for (int i = 0; i < nodeCount; i++)
      {
        int distF = spline.getDistanceAtNode(i);
        spline.getPositionAndTangent(distF, ref p, ref t, ref nul);
        // After normalising, (t[2], -t[0]) is a unit vector across the track in the ground plane,
        // so each corner offset is a true distance from the centre line.
        MathExt.normalise3(t);

        for (int j = 0; j < 6; j++)
        {
          int x = trackCorners[j << 1];
          int argb = trackCorners[(j << 1) + 1];
          int alpha = ((argb >> 24) & 0xff);
          int r = (argb >> 16) & 0xff;
          int g = (argb >> 8) & 0xff;
          int b = (argb) & 0xff;

          // The addition happens before the shift, so the whole offset point is scaled down by 10
          // bits to fit a short. The spline's z becomes the mesh's second coordinate, and every
          // track vertex gets -256 as its third.
          int posX = p[0] + MathExt.Fmul(t[2], x) >> 10;
          int posZ = p[2] - MathExt.Fmul(t[0], x) >> 10;

          positions[cur3] = (short)posX;
          positions[cur3 + 1] = (short)posZ;
          positions[cur3 + 2] = (short)(-256); // height
          colours[cur4    ] = (sbyte)r;
          colours[cur4 + 1] = (sbyte)g;
          colours[cur4 + 2] = (sbyte)b;
          colours[cur4 + 3] = (sbyte)alpha;
          cur3 += 3;
          cur4 += 4;
        }
      }

      int cur = 0;
      for (int i = 0; i < numSplinePoints; i++)
      {
        if (i != 0)
        {
          cur += 4;
        }
        int indS = cur;// store i to apply degenerate triangles
        int thisI = i == nodeCount ? 0 : i; // done to get the start point at the actual end of the track
        // The modulo lets a loop's final segment use ring 0 as its next ring. On a point-to-point
        // track i + 1 always stays below nodeCount.
        int nextI = (i + 1) % nodeCount; // for second coords ring
        int thisI6 = thisI * 6;
        int nextI6 = nextI * 6;

        // add ring positions
        for (int j = 0; j < 6; j++)
        {
          // Each pair takes the next ring and then this ring at the same lateral slot, so the
          // strip zigzags across the track and makes 10 triangles per segment.
          trackIndices[cur++] = (j + nextI6);
          trackIndices[cur++] = (j + thisI6);
        }

        // The four slots reserved before this segment are filled only now because they copy its
        // first two indices. The result reads prevLast, prevLast, cur0, cur0, cur1, then the
        // segment itself. This gives zero-area triangles that bridge the gap, and the even count
        // keeps the next segment's winding the same.
        if (i != 0)
        {
          // add additional indices to produce degenerate triangles to join strip segments together
          trackIndices[indS - 4] = trackIndices[indS - 5];
          trackIndices[indS - 3] = trackIndices[indS];
          trackIndices[indS - 2] = trackIndices[indS];
          trackIndices[indS - 1] = trackIndices[indS + 1];
        }
      }

      // Positions are three components of two bytes each, and the scale of 1.0 below uses the
      // shorts as they are.
      VertexArray trackVertices = new VertexArray(trackVertexCount, 3, 2);
      trackVertices.set(0, trackVertexCount, positions);

      VertexArray trackColours = new VertexArray(trackVertexCount, 4, 1);
      trackColours.set(0, trackVertexCount, colours);

      VertexBuffer trackVb = new VertexBuffer();
      trackVb.setPositions(trackVertices, 1.0f, noBias);
      trackVb.setColors(trackColours);

      // One strip length covers the entire index array, so the whole track is a single draw.
      TriangleStripArray trackTsa = new TriangleStripArray(trackIndices, new int[] { trackIndices.Length });

      Appearance trackApp = new Appearance();
      trackApp.setPolygonMode(new PolygonMode());
      trackApp.getPolygonMode().setCulling(PolygonMode.CULL_NONE);
      trackApp.setCompositingMode(new CompositingMode());
      trackApp.getCompositingMode().setBlending(CompositingMode.ALPHA);

      m_trackMesh = new Mesh(trackVb, trackTsa, trackApp);
      m_trackMesh.commit();
      m_world.addChild(m_trackMesh);

      //
      // create start line mesh
      //
      if (showStartLine)
      {
        // The start line corners combine ±3<<16 across the track with ±1<<15 along it. They are
        // built around the origin and moved to the sampled point by translation rather than baked
        // in like the track.
        spline.getPositionAndTangent(startLineDistF, ref p, ref t, ref nul);
        MathExt.normalise3(t);

        int x1 = MathExt.Fmul(t[2], (3 << 16)) + MathExt.Fmul(t[0], (1 << 15));
        int z1 = MathExt.Fmul(-t[0], (3 << 16)) + MathExt.Fmul(t[2], (1 << 15));
        int x2 = MathExt.Fmul(t[2], -(3 << 16)) + MathExt.Fmul(t[0], -(1 << 15));
        int z2 = MathExt.Fmul(-t[0], -(3 << 16)) + MathExt.Fmul(t[2], -(1 << 15));

        short[] lpositions = new short[4 * 3];

        int curL3 = 0;
        lpositions[curL3] = (short)(x1 >> 10);
        lpositions[curL3 + 1] = (short)(z1 >> 10);
        // The height -128 differs from the track's -256, so the line and the track never share a
        // depth.
        lpositions[curL3 + 2] = (short)(-128);
        curL3 += 3;

        lpositions[curL3] = (short)(x2 >> 10);
        lpositions[curL3 + 1] = (short)(z1 >> 10);
        lpositions[curL3 + 2] = (short)(-128);
        curL3 += 3;

        lpositions[curL3] = (short)(x1 >> 10);
        lpositions[curL3 + 1] = (short)(z2 >> 10);
        lpositions[curL3 + 2] = (short)(-128);
        curL3 += 3;

        lpositions[curL3] = (short)(x2 >> 10);
        lpositions[curL3 + 1] = (short)(z2 >> 10);
        lpositions[curL3 + 2] = (short)(-128);
        curL3 += 3;

        int[] lindices = new int[4] { 0, 1, 2, 3 };

        VertexArray lvertices = new VertexArray(4, 3, 2);
        lvertices.set(0, 4, lpositions);

        VertexBuffer lvb = new VertexBuffer();
        lvb.setPositions(lvertices, 1.0f, noBias);
        // There is no colour array, so every vertex takes this default, in which all bits are set.
        lvb.setDefaultColor(~0);

        TriangleStripArray ltsa = new TriangleStripArray(lindices, new int[] { lindices.Length });

        Appearance lapp = new Appearance();
        lapp.setPolygonMode(new PolygonMode());
        lapp.getPolygonMode().setCulling(PolygonMode.CULL_NONE);
        lapp.setCompositingMode(new CompositingMode());
        lapp.getCompositingMode().setBlending(CompositingMode.REPLACE);

        m_startLineMesh = new Mesh(lvb, ltsa, lapp);
        // p is shifted by SHIFT_DIFF, the same conversion render applies to the camera position.
        m_startLineMesh.setTranslationx(p[0] << SHIFT_DIFF, p[2] << SHIFT_DIFF, 0);
        m_startLineMesh.commit();
        m_world.addChild(m_startLineMesh);
      }

      //
      // create finish line mesh
      //
      if (point2Point)
      {
        // The finish line is built the same way at finishLineDistF, but only for point-to-point
        // tracks, so a loop never gets one.
        spline.getPositionAndTangent(finishLineDistF, ref p, ref t, ref nul);
        MathExt.normalise3(t);

        int x1 = MathExt.Fmul(t[2], (3 << 16)) + MathExt.Fmul(t[0], (1 << 15));
        int z1 = MathExt.Fmul(-t[0], (3 << 16)) + MathExt.Fmul(t[2], (1 << 15));
        int x2 = MathExt.Fmul(t[2], -(3 << 16)) + MathExt.Fmul(t[0], -(1 << 15));
        int z2 = MathExt.Fmul(-t[0], -(3 << 16)) + MathExt.Fmul(t[2], -(1 << 15));
        int y1 = -(1 << 7);

        short[] lpositions = new short[4 * 3];

        int curL3 = 0;
        lpositions[curL3] = (short)(x1 >> 10);
        lpositions[curL3 + 1] = (short)(z1 >> 10);
        lpositions[curL3 + 2] = (short)(y1);
        curL3 += 3;

        lpositions[curL3] = (short)(x2 >> 10);
        lpositions[curL3 + 1] = (short)(z1 >> 10);
        lpositions[curL3 + 2] = (short)(y1);
        curL3 += 3;

        lpositions[curL3] = (short)(x1 >> 10);
        lpositions[curL3 + 1] = (short)(z2 >> 10);
        lpositions[curL3 + 2] = (short)(y1);
        curL3 += 3;

        lpositions[curL3] = (short)(x2 >> 10);
        lpositions[curL3 + 1] = (short)(z2 >> 10);
        lpositions[curL3 + 2] = (short)(y1);
        curL3 += 3;

        int[] lindices = new int[4] { 0, 1, 2, 3 };

        VertexArray lvertices = new VertexArray(4, 3, 2);
        lvertices.set(0, 4, lpositions);

        VertexBuffer lvb = new VertexBuffer();
        lvb.setPositions(lvertices, 1.0f, noBias);
        lvb.setDefaultColor(~0);

        TriangleStripArray ltsa = new TriangleStripArray(lindices, new int[] { lindices.Length });

        Appearance lapp = new Appearance();
        lapp.setPolygonMode(new PolygonMode());
        lapp.getPolygonMode().setCulling(PolygonMode.CULL_NONE);
        lapp.setCompositingMode(new CompositingMode());
        lapp.getCompositingMode().setBlending(CompositingMode.REPLACE);

        m_finishLineMesh = new Mesh(lvb, ltsa, lapp);
        m_finishLineMesh.commit();
        m_finishLineMesh.setTranslationx(p[0] << SHIFT_DIFF, p[2] << SHIFT_DIFF, 0);
        m_world.addChild(m_finishLineMesh);
      }

      //
      // create a mini-map symbol mesh for each object.
      //
      short[] myPositions = new short[4 * 3];

      // The four strip vertices make two triangles forming an arrow with its tip at (0,80), its
      // notch at (0,-24) and height 0.
      int curM3 = 0;
      myPositions[curM3] = (short)-(80 * 1);
      myPositions[curM3 + 1] = (short)-(80 * 1);
      myPositions[curM3 + 2] = 1 * 0;
      curM3 += 3;

      myPositions[curM3] = (short)(0 * 1);
      myPositions[curM3 + 1] = (short)(80 * 1);
      myPositions[curM3 + 2] = 1 * 0;
      curM3 += 3;

      myPositions[curM3] = (short)(0 * 1);
      myPositions[curM3 + 1] = (short)-(24 * 1);
      myPositions[curM3 + 2] = 1 * 0;
      curM3 += 3;

      myPositions[curM3] = (short)(80 * 1);
      myPositions[curM3 + 1] = (short)-(80 * 1);
      myPositions[curM3 + 2] = 1 * 0;
      curM3 += 3;

      int[] myIndices = new int[4] { 0, 1, 2, 3 };

      VertexArray myVertices = new VertexArray(4, 3, 2);
      myVertices.set(0, 4, myPositions);


      VertexBuffer myVb = new VertexBuffer();

      myVb.setPositions(myVertices, 1.0f, noBias);

      TriangleStripArray myTsa = new TriangleStripArray(myIndices, new int[] { myIndices.Length });

      Appearance myApp = new Appearance();
      myApp.setPolygonMode(new PolygonMode());
      myApp.getPolygonMode().setCulling(PolygonMode.CULL_NONE);
      myApp.setCompositingMode(new CompositingMode());
      myApp.getCompositingMode().setBlending(CompositingMode.REPLACE);

      for (int i = 0; i < trackObjects.Length; i++)
      {
        MiniMapNode mapNode = trackObjects[i].getMiniMapNode();
        // Each object gets its own Mesh over a duplicated VertexBuffer, while the index array and
        // Appearance are shared. The mesh is handed to the object's map node and added to the
        // World, so render will rescale it.
        Mesh objectMesh = new Mesh((VertexBuffer)myVb.duplicate(), myTsa, myApp);
        objectMesh.commit();
        mapNode.setMesh(objectMesh);
        m_world.addChild(objectMesh);
      }
    }

    //
    // render
    //
    public void render(Graphics g, int scaleF, int posXF, int posYF, int orientationF, int mapX, int mapY, int mapWidth, int mapHeight)
    {
      AppEngine canvas = AppEngine.getCanvas();
      // The camera transform is rebuilt from identity every frame. It is moved to the player's
      // position, turned by minus the heading about z, scaled and turned 90 degrees. This keeps
      // the player at the centre of the view while the map turns with the player.
      m_cameraTransform.setIdentity();
      m_cameraTransform.postTranslatex(posXF << SHIFT_DIFF, posYF << SHIFT_DIFF, 0);
      m_cameraTransform.postRotatex(-orientationF, 0, 0, 1 << 16);
      // The zoom grows in proportion to scaleF and widens the area the parallel camera covers. The
      // negative x scale mirrors that axis.
      int zoomF = MathExt.Fmul(15 << 22, scaleF);
      m_cameraTransform.postScalex(-zoomF, zoomF, zoomF);
      m_cameraTransform.postRotatex((90 << 16), 0, 0, 1 << 16);
      m_camera.setTransform(ref m_cameraTransform);

      // Every child except the track, camera and line meshes, meaning the object arrows, is scaled
      // by scaleF. Because the camera scale also grows with scaleF, the arrows keep a fixed
      // on-screen size while the track zooms. Any new child added to the World would be scaled as
      // well.
      int numChildren = m_world.getChildCount();
      for (int i = 0; i < numChildren; i++)
      {
        Node child = m_world.getChild(i);
        if (child != m_trackMesh && child != m_camera && child != m_startLineMesh && child != m_finishLineMesh)
        {
          child.setScalex(scaleF, scaleF, scaleF);
        }
      }

      Graphics3D g3D = canvas.getGraphics3D();

      g3D.bindTarget(g, midp.JavaLib.GraphicsDevice);
      // The current viewport is saved and restored after the render, so later 3D drawing on this
      // target is not confined to the map rectangle.
      int x = g3D.getViewportX();
      int y = g3D.getViewportY();
      int width = g3D.getViewportWidth();
      int height = g3D.getViewportHeight();
      // X and width swap roles with Y and height, and the first argument is measured from the
      // canvas bottom, matching the rotated target. For example, a canvas height of 480, mapY of
      // 10 and mapHeight of 100 give a viewport x of 370.
      g3D.setViewport((canvas.getHeight() - mapY) - mapHeight, mapX, mapHeight, mapWidth);
      g3D.render(m_world);
      g3D.setViewport(x, y, width, height);
      g3D.releaseTarget();
    }

    //
    // private
    //
    private World m_world; // map world
    private Camera m_camera; // map camera
    private Transform m_cameraTransform; // set up in render
    private Mesh m_trackMesh; // the actual track
    private Mesh m_startLineMesh; // a small line at the start (if shown)
    private Mesh m_finishLineMesh; // a small line at the finish (point to point only)

    //
    // static private
    //
    private static int[] s_tempInt4_1 = new int[4];
    private static int[] s_tempInt4_2 = new int[4];
  }
}
