/*
 * Declares the constants and per-instance fields of the racing scene's SceneGame partial class;
 * this part holds no methods. Most distances, speeds, rates and gauge sizes are fixed-point ints.
 * Some are written as a float times G.FX_BASE_F, cast to int so the fraction is cut off. Others
 * are written as integer literals that are already scaled. Small int constants act as enumerations
 * for the scene, menu, loading, zoom, tutorial, lightning, slipstream and post-race states.
 * Power-of-two constants form bit masks for steering sources, HUD elements, collisions, tutorial
 * goals and post-race screens.
 */
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna;

using m3g;

using midp;
using common;



namespace nf9_xna
{
   public partial class SceneGame : Scene
   {
      // state of drift messages
      //START JPORT FAKE ENUM ~~~~~~~~~>
      enum DriftMsgState
      {
         /// <summary>
         /// The values run 0 to 3 in the order none, start, drifting, end. Because the zero value
         /// is DMS_NONE, an m_driftState field that has never been set reads as no drift message.
         /// </summary>
         DMS_NONE = 0,
         DMS_START = 1,
         DMS_DRIFTING = 2,
         DMS_END = 3
      };
      //END JPORT FAKE ENUM ~~~~~~~~~>

      //START JPORT ~~~~~~~~>
      bool backWasPressed;
      //END JPORT ~~~~~~~~>

      // pointer input
      public const int PS_IDLE = 0;
      /// <summary>
      /// Pointer states are plain ints from 0 to 4, not an enum. m_pointerState starts at the int
      /// default of 0, so a new scene begins in PS_IDLE without any explicit setup.
      /// </summary>
      public const int PS_SINGLEDOWN = 1;
      public const int PS_BRAKING = 2;
      public const int PS_SINGLEDRAGGING = 3;
      public const int PS_DOUBLEDRAGGING = 4;

      /// <summary>
      /// There are two parallel sets of pointer fields, a primary one and an alt one, so two
      /// touches can be tracked at once. Each set keeps a pointer number, the mark point where the
      /// touch went down, the current drag point and a drag timer. The two double-drag and
      /// single-drag states suggest which set matters at a given time.
      /// </summary>
      private int m_pointerState;
      private int m_pointerNum;
      private int m_pointerMarkX;
      private int m_pointerMarkY;
      private int m_pointerDragX;
      private int m_pointerDragY;
      private int m_pointerDragTimer;
      private int m_altPointerNum;
      private int m_altPointerMarkX;
      private int m_altPointerMarkY;
      private int m_altPointerDragX;
      private int m_altPointerDragY;
      private int m_altPointerDragTimer;

      //***********************************************************************************************************
      //CONSTANTS
      //***********************************************************************************************************

      // NITRO
      public static readonly int[] NITRO_METER_TEXTURES =
      {
         G.TEX_NITRO_METER_BG, 
         G.TEX_NITRO_METER_OUTLINE, 
         G.TEX_NITRO_METER_HIGHLIGHT, 
         G.TEX_NITRO_METER
      };

      //track view and movement limits
      public const int TRACKCAM_NEARCLIP = 3276;

      /// <summary>
      /// The far clip and the normal FOV bounds are integer literals that are already in
      /// fixed-point form. A replacement must also be a scaled value, not a plain number of units.
      /// </summary>
      public const int TRACKCAM_FARCLIP = 4915200;

      public const int FOV_NORMAL_MIN_F = 4915200;
      public const int FOV_NORMAL_MAX_F = 7536640;
      /// <summary>
      /// These are fixed-point multipliers. The boost one (1.1) widens and the speedbreaker one
      /// (0.7) narrows any FOV value they scale, by 10% and 30%. FOV_ZOOM_FOCUS_F is an absolute
      /// value (12.0), not a multiplier.
      /// </summary>
      public const int FOV_BOOST_MULT_F = (int)((1.1f) * G.FX_BASE_F);
      public const int FOV_SPEEDBREAKER_MULT_F = (int)((0.7f) * G.FX_BASE_F);
      public const int FOV_ZOOM_FOCUS_F = (int)((12.0f) * G.FX_BASE_F);

      /// <summary>
      /// HUD_DRIFT_POSITION_Y and HUD_SPEEDBRAKE_POSITION_Y are both 65. Any code that places both
      /// readouts by these constants puts them at the same y, so changing only one separates them.
      /// </summary>
      const int HUD_DRIFT_POSITION_Y = 65;
      const int HUD_LAPTIME_POSITION_Y = 50;
      const int HUD_SPEEDBRAKE_POSITION_Y = 65;
      const int HUD_HEIGHT = 34;

      //game world values
      public const int TRACK_VISIBLE_DIST_AHEAD = 4259840;
      public const int TRACK_VISIBLE_DIST_BEHIND = 327680;
      public const int TRACK_VISIBLE_DIST_BEHIND_ZOOM = 786432;
      /// <summary>
      /// The fog bounds are floats that are not scaled by G.FX_BASE_F, unlike the int distances
      /// around them. Compare them only with float values.
      /// </summary>
      public const float TRACK_FOG_START = 10.0f;
      public const float TRACK_FOG_END = 55.0f;

      /// <summary>
      /// The car visibility distance is 35 units scaled. The light, LOD and health distances below
      /// it are progressively shorter: 13, 8 and 4.
      /// </summary>
      public const int MAX_VISIBLE_CAR_DISTANCE = (int)((35f) * G.FX_BASE_F);

      //max visible distance thats ahead, so we dont get visible cars that are behind the camera
      public const int MAX_VISIBLE_CAR_DISTANCE_INV = 1872;
      public const int MAX_VISIBLE_LIGHT_DISTANCE = (int)((13f) * G.FX_BASE_F);
      public const int MAX_VISIBLE_LOD_DISTANCE = (int)((8f) * G.FX_BASE_F);
      /// <summary>
      /// MAX_VISIBLE_WHEEL_DISTANCE is defined as MAX_VISIBLE_LOD_DISTANCE, so changing the LOD
      /// distance changes the wheel distance too.
      /// </summary>
      public const int MAX_VISIBLE_WHEEL_DISTANCE = MAX_VISIBLE_LOD_DISTANCE;
      public const int MAX_VISIBLE_BEHIND_DISTANCE = 131072;
      public const int MAX_VISIBLE_HEALTH_DISTANCE = (int)((4f) * G.FX_BASE_F);
      /// <summary>
      /// The marker limits are asymmetric. Markers can count as visible up to 20 units ahead but
      /// only 5 behind, with a separate 0.3 limit for markers behind the screen.
      /// </summary>
      public const int MAX_VISIBLE_MARKER_DISTANCE_AHEAD = (int)((20f) * G.FX_BASE_F);
      public const int MAX_VISIBLE_MARKER_DISTANCE_BEHIND_SCREEN = (int)((0.3f) * G.FX_BASE_F);
      public const int MAX_VISIBLE_MARKER_DISTANCE_BEHIND = (int)((5f) * G.FX_BASE_F);

      /// <summary>
      /// The boost gauge is full at 100 scaled units. BOOST_MIN_USABLE_AMOUNT is 20 of those 100, a
      /// fifth of a full gauge. The deplete rate is a pre-scaled literal, while the restore rate is
      /// built from 0.55.
      /// </summary>
      public const int BOOST_GAUGE_MAX = (int)((100f) * G.FX_BASE_F);
      public const int BOOST_DEPLETE_RATE = 1091829;
      public const int BOOST_RESTORE_RATE = (int)((0.55f) * G.FX_BASE_F);
      public const int BOOST_MIN_USABLE_AMOUNT = (int)((20f) * G.FX_BASE_F);
      public const int BOOST_MAX_TIME = (int)((3f) * G.FX_BASE_F);

      /// <summary>
      /// The default camera offsets behind and above the car are pre-scaled literals. Retuning them
      /// needs values in the same fixed-point form.
      /// </summary>
      public const int DEFAULT_CAMERA_DIST_BEHIND = 47185;
      public const int DEFAULT_CAMERA_DIST_ABOVE = 20971;

      //how far space the camera has to shift from a crash
      public const int CAMERASHAKE_MAX_RANGE = (int)((0.03f) * G.FX_BASE_F);

      public const int DEFAULT_CAMERA_LOOKAHEAD_DIST = (int)((1f) * G.FX_BASE_F);
      public const int DEFAULT_LATERAL_STEER_MAX = (int)((2.7f) * G.FX_BASE_F);
      public const int OFFTRACK_BUMP_SCALE = (int)((2f) * G.FX_BASE_F);
      public const int HWY_BATTLE_DISTANCE = (int)((50) * G.FX_BASE_F);
      public const int NUM_SIMUL_COPTAKEOUT_PURSUERS = 2;
      /// <summary>
      /// This constant puts the product inside the parentheses (G.FX_BASE_F * 0.6f). After the int
      /// cast the result is the same as the (0.6f) * G.FX_BASE_F form used elsewhere.
      /// </summary>
      public const int LATERAL_DRIFT_STEER_MULT = (int)((G.FX_BASE_F * 0.6f));
      /// <summary>
      /// Collision ranges are much longer along the track (Z, 5) than across it (X, 1.5). The
      /// no-collision distance behind is also 5.
      /// </summary>
      public const int COLLISION_MINRANGE_X = (int)((1.5f) * G.FX_BASE_F);
      public const int COLLISION_MINRANGE_Z = (int)((5f) * G.FX_BASE_F);
      public const int NOCOLLISION_BEHIND_DIST = (int)((5f) * G.FX_BASE_F);
      public const int COLLISION_STEER_FACTOR = (int)((0.7f) * G.FX_BASE_F);
      /// <summary>
      /// A slipstream may be up to 4 units behind a car but only 0.4 to the side, so the lateral
      /// limit is a tenth of the longitudinal one.
      /// </summary>
      public const int SLIPSTREAM_MAXDIST = (int)((4f) * G.FX_BASE_F);
      public const int SLIPSTREAM_MAXLATDIST = (int)((0.4f) * G.FX_BASE_F);

      public const int ZOOM_FOCUS_YOFFSET = 9830;
      public const int CAMERA_FOV_ZOOMFOCUS_COPALERT = 806092;
      public const int CAMERA_ROTATION_SPEED = (int)((0.7f) * G.FX_BASE_F);
      public const int COLLISION_SHAKE_TIME = (int)((0.5f) * G.FX_BASE_F);
      public const int COLLISION_SHAKE_MAXRANGE = (int)((0.05f) * G.FX_BASE_F);
      public const int COLLISION_SHAKE_TOPSPEED = 491520;
      public const int COLLISION_SHAKE_TOPSPEED_INV = 8738;
      //WHEEL TO CORNER VALUES
      public static readonly int[] CORNER_VALUES;
      /// <summary>
      /// LOW_STEERING_THRESH (1.875) and CORNER_FORCE_FACTOR_F (a pre-scaled literal) belong with
      /// the wheel-to-corner values declared just above.
      /// </summary>
      public const int LOW_STEERING_THRESH = (int)((1.875f) * G.FX_BASE_F);
      public const int CORNER_FORCE_FACTOR_F = 11140;

      public const int COLLISION_STEER_AMOUNT = (int)((1.500f) * G.FX_BASE_F);
      public const int COLLISION_STEER_RECENTER = (int)((0.5f) * G.FX_BASE_F);
      /// <summary>
      /// CORNER_CALIB_SPEED and CORNER_CALIB_SPEED_INV are a reciprocal pair: 1 / 6.25 = 0.16. The
      /// inverse lets a division by the calibration speed be done as a multiplication. Change both
      /// together, or they will disagree.
      /// </summary>
      const int CORNER_CALIB_SPEED = (int)((6.25f) * G.FX_BASE_F);
      public const int CORNER_CALIB_SPEED_INV = (int)((0.16f) * G.FX_BASE_F);

      /// <summary>
      /// CORNER_FACTOR_FADE_TIME is an unscaled time value (500), like the other *_TIME and *_DELAY
      /// ints below, not a fixed-point quantity.
      /// </summary>
      const int CORNER_FACTOR_FADE_TIME = 500;

      /// <summary>
      /// The grid lateral values use a start of 0.9 and a spacing of 0.6, both scaled.
      /// </summary>
      public const int RACEGRID_LATPOS_START = (int)((0.9f) * G.FX_BASE_F);
      public const int RACEGRID_LATPOS_SPACING = (int)((0.6f) * G.FX_BASE_F);

      /// <summary>
      /// Traffic spawn distances range from 12 to 81.25 scaled units, with the
      /// TRAFFIC_SPAWN_MIN_DISTANCE bound lower than the TRAFFIC_AHEAD_DIST of 19 below.
      /// </summary>
      public const int TRAFFIC_SPAWN_MIN_DISTANCE = (int)((12f) * G.FX_BASE_F);
      public const int TRAFFIC_SPAWN_MAX_DISTANCE = (int)((81.25f) * G.FX_BASE_F);

      /// <summary>
      /// The intersection spawn offsets are unequal: 5.5 on the left and 7 on the right.
      /// </summary>
      public const int INTRSECT_LEFT_SPAWN_OFFS = (int)((5.5f) * G.FX_BASE_F);
      public const int INTRSECT_RIGHT_SPAWN_OFFS = (int)((7f) * G.FX_BASE_F);

      /// <summary>
      /// The left and right intersection spawn lateral positions mirror each other, -3.37 and
      /// +3.37. The negative value is for the left side.
      /// </summary>
      public const int INTRSECT_LEFT_SPAWN_LATPOS = (int)(-(3.37f) * G.FX_BASE_F);
      //150ft
      public const int INTRSECT_RIGHT_SPAWN_LATPOS = (int)((3.37f) * G.FX_BASE_F);

      public const int TRAFFIC_AHEAD_DIST = (int)((19f) * G.FX_BASE_F);
      public const int TRAFFIC_BEHIND_DIST = (int)((7f) * G.FX_BASE_F);
      /// <summary>
      /// Spawn delays come as pairs of bounds: 1500 to 10000 for the main timers and 500 to 7000
      /// for the lateral ones. All are unscaled ints.
      /// </summary>
      const int TRAFFIC_SPAWN_MIN_DELAY = 1500;
      const int TRAFFIC_SPAWN_MAX_DELAY = 10000;
      const int TRAFFIC_SPAWN_MIN_DELAY_LAT = 500;
      const int TRAFFIC_SPAWN_MAX_DELAY_LAT = 7000;
      public const int TRAFFIC_SPAWN_CLEAR = (int)((2f) * G.FX_BASE_F);
      const int TRAFFIC_SLOW_PLAYER = (int)((2.5f) * G.FX_BASE_F);
      /// <summary>
      /// MAX_LAT_TRAFFIC caps lateral traffic at two. It is a plain count, not a fixed-point value.
      /// </summary>
      const int MAX_LAT_TRAFFIC = 2;
      public const int LAT_TRAFFIC_AHEAD_DIST = (int)((6f) * G.FX_BASE_F);

      public const int CHASEDOWN_LOSING_DISTANCE = (int)((10) * G.FX_BASE_F);

      // collision check
      const int COLLISION_CHECK_AHEAD_N = 5;
      const int PROXIMITY_CHECK_AHEAD_N = 3;


      // virtual keyboard
      public const int keybd_sz = 48;
      /// <summary>
      /// The virtual keyboard uses 48-pixel keys and is anchored at x 0, y 100.
      /// </summary>
      public const int keybd_x = 0;
      public const int keybd_y = 100;

      /// <summary>
      /// These keyboard and login fields are static. They are shared by every SceneGame instance
      /// and outlive any single scene object.
      /// </summary>
      public static string email;
      public static string password;
      public static int keybd_anim;
      public static int keybd_pressed;
      public static bool caps;
      public static bool email_selected;

      // wrecking cars
      // proximity checking
      const int COP_CRASH_ANIM_SIDE_LEFT = 0;
      /// <summary>
      /// SIDE_LEFT (0) and SIDE_RIGHT (1) are the row indexes of COP_CRASH_ANIMS. SIDE_NUM matches
      /// its two rows and NUM_PER_SIDE its four columns.
      /// </summary>
      const int COP_CRASH_ANIM_SIDE_RIGHT = 1;
      const int COP_CRASH_ANIM_SIDE_NUM = 2;
      const int COP_CRASH_ANIM_NUM_PER_SIDE = 4;

      /// <summary>
      /// The table is indexed as [side, variant]. For example, [COP_CRASH_ANIM_SIDE_RIGHT, 2] gives
      /// RGlobal.ANIM_PLAYER_RIGHTCOPCRASH_3, because columns count from zero.
      /// </summary>
      public static readonly int[,] COP_CRASH_ANIMS = new int[2, 4] {{
         RGlobal.ANIM_PLAYER_LEFTCOPCRASH_1,
         RGlobal.ANIM_PLAYER_LEFTCOPCRASH_2,
         RGlobal.ANIM_PLAYER_LEFTCOPCRASH_3,
         RGlobal.ANIM_PLAYER_LEFTCOPCRASH_4
      }, {
         RGlobal.ANIM_PLAYER_RIGHTCOPCRASH_1,
         RGlobal.ANIM_PLAYER_RIGHTCOPCRASH_2,
         RGlobal.ANIM_PLAYER_RIGHTCOPCRASH_3,
         RGlobal.ANIM_PLAYER_RIGHTCOPCRASH_4
      }};

      /// <summary>
      /// The proximity window reaches 6.4 ahead and is 0.8 wide. Its behind bound is written as a
      /// negative number (-0.9), so a distance below zero can still be inside the window.
      /// </summary>
      public const int PROXIMITY_RANGE = (int)((6.4f) * G.FX_BASE_F);
      public const int PROXIMITY_RANGE_BEHIND = (int)(-(0.9f) * G.FX_BASE_F);
      public const int PROXIMITY_LAT = (int)((0.8f) * G.FX_BASE_F);


      /// <summary>
      /// The damage bases are fixed-point values. A cop takeout base (80) is ten times the hot car
      /// base (8), and the boost and flip factors (2.5 and 3.5) are multipliers.
      /// </summary>
      public const int HOT_CAR_BASE_DAMAGE_F = (int)((8f) * G.FX_BASE_F);
      public const int HOT_CAR_GRIND_DAMAGE_F = (int)((1.6f) * G.FX_BASE_F);
      public const int COP_TAKEOUT_BASE_DAMAGE_F = (int)((80f) * G.FX_BASE_F);
      public const int BASE_DAMAGE_F = (int)((15f) * G.FX_BASE_F);
      public const int BOOST_DAMAGE_FACTOR = (int)((2.5f) * G.FX_BASE_F);
      public const int FLIP_DAMAGE_FACTOR = (int)((3.5f) * G.FX_BASE_F);
      /// <summary>
      /// HEADON_MIN_SPEED_DIFF is zero, so the head-on range runs 0 to 8. The side-on range is
      /// narrower and does not start at zero: 0.3 to 1.6.
      /// </summary>
      public const int HEADON_MIN_SPEED_DIFF = 0 * G.FX_BASE_F;
      public const int HEADON_MAX_SPEED_DIFF = (int)((8f) * G.FX_BASE_F);
      public const int SIDEON_MIN_SPEED_DIFF = (int)((0.3f) * G.FX_BASE_F);
      public const int SIDEON_MAX_SPEED_DIFF = (int)((1.6f) * G.FX_BASE_F);
      /// <summary>
      /// The bump thresholds rise from tiny (1) to small (2) to a pre-scaled literal for medium.
      /// </summary>
      public const int TINY_BUMP_F = (int)((1f) * G.FX_BASE_F);
      public const int SMALL_BUMP_F = (int)((2f) * G.FX_BASE_F);
      public const int MED_BUMP_F = 319815;

      public const int M_TO_YD = 71670;

      // Stylepoints
      public const int STYLEPOINTS_NEAR_MISS_LAT_DIST = (int)((0.52f) * G.FX_BASE_F);
      /// <summary>
      /// A near miss uses a lateral distance of 0.52 and a spline distance of 0.5. A wider trigger
      /// distance of 1.0 and a minimum speed of 3.4 go with them.
      /// </summary>
      public const int STYLEPOINTS_NEAR_MISS_SPLINE_DIST = (int)((0.5f) * G.FX_BASE_F);
      public const int STYLEPOINTS_NEAR_MISS_TRIGGER_SPLINE_DIST = (int)((1.0f) * G.FX_BASE_F);
      public const int STYLEPOINTS_NEAR_MISS_TRIGGER_SPEED = (int)((3.4f) * G.FX_BASE_F);
      public const int STYLEPOINTS_SLIPSTREAM_MULT = 655;

      public const int STYLEPOINTS_SLIPSTREAM_BOOST_MULT = (int)((0.02f) * G.FX_BASE_F);
      /// <summary>
      /// Each bounding-box array holds eight entries: -a, -a, a, a followed by -b, -b, b, b. For
      /// the construction barrier a is 2.5 and b is 1.5. The phone booth uses 0.5 for both, and the
      /// dumpster uses 0.75 and 3.0.
      /// </summary>
      public static readonly int[] BB_CONSTRUCTION_BARRIER = new int[] { -(int)((2.5f) * G.FX_BASE_F), -(int)((2.5f) * G.FX_BASE_F), (int)((2.5f) * G.FX_BASE_F), (int)((2.5f) * G.FX_BASE_F), -(int)((1.5f) * G.FX_BASE_F), -(int)((1.5f) * G.FX_BASE_F), (int)((1.5f) * G.FX_BASE_F), (int)((1.5f) * G.FX_BASE_F) };
      //3ft
      public static readonly int[] BB_PHONE_BOOTH = new int[] { -(int)((0.5f) * G.FX_BASE_F), -(int)((0.5f) * G.FX_BASE_F), (int)((0.5f) * G.FX_BASE_F), (int)((0.5f) * G.FX_BASE_F), -(int)((0.5f) * G.FX_BASE_F), -(int)((0.5f) * G.FX_BASE_F), (int)((0.5f) * G.FX_BASE_F), (int)((0.5f) * G.FX_BASE_F) };
      //3ft
      public static readonly int[] BB_DUMPSTER = new int[] { -(int)((0.75f) * G.FX_BASE_F), -(int)((0.75f) * G.FX_BASE_F), (int)((0.75f) * G.FX_BASE_F), (int)((0.75f) * G.FX_BASE_F), -(int)((3.0f) * G.FX_BASE_F), -(int)((3.0f) * G.FX_BASE_F), (int)((3.0f) * G.FX_BASE_F), (int)((3.0f) * G.FX_BASE_F) };
      public const int MARKER_Y_OFFSET = 29491;

      //drift mini game
      public const int DRIFT_MINIGAME_ACCEL_INPUT_SPEED = 72089;
      /// <summary>
      /// The speedbreaker gauge has the same 100 maximum as boost. Its minimum usable amount is 25,
      /// a quarter of full, compared with boost's fifth.
      /// </summary>
      public const int SPEEDBREAKER_GAUGE_MAX = (int)((100f) * G.FX_BASE_F);
      public const int SPEEDBREAKER_DEPLETE_RATE = 1835;
      public const int SPEEDBREAKER_RESTORE_RATE = (int)((0.005f) * G.FX_BASE_F);
      public const int SPEEDBREAKER_MIN_USABLE_AMOUNT = (int)((25) * G.FX_BASE_F);
      public const int POST_DRIFT_BOOST_TIME_MULT = 111;

      //tutorial
      public const int TUTORIAL_ENEMY_SPAWN_DIST = (int)((3f) * G.FX_BASE_F);
      /// <summary>
      /// The tutorial message speeds are fixed-point values: 70 for the first speed and 96 for the
      /// second.
      /// </summary>
      public const int TUTORIAL_MESSAGE_SPEED_F = (int)((70f) * G.FX_BASE_F);
      public const int TUTORIAL_MESSAGE_SPEED2_F = (int)((96f) * G.FX_BASE_F);

      /// <summary>
      /// Each steering source (key, touch or accelerometer) has its own bit per direction. Left
      /// uses 1, 2 and 4; right uses 8, 16 and 32.
      /// </summary>
      public const int STEERING_KEY_LEFT = 1;
      public const int STEERING_KEY_RIGHT = 8;
      public const int STEERING_TOUCH_LEFT = 2;
      public const int STEERING_TOUCH_RIGHT = 16;
      public const int STEERING_ACCEL_LEFT = 4;
      public const int STEERING_ACCEL_RIGHT = 32;
      /// <summary>
      /// Worked example: STEERING_LEFT = 1 + 4 + 2 = 7, STEERING_RIGHT = 8 + 32 + 16 = 56 and
      /// STEERING_ALL = 63. No bits overlap, so each sum equals a bitwise OR, and masking
      /// m_steeringFlags with STEERING_LEFT picks out every left source at once.
      /// </summary>
      public const int STEERING_LEFT = STEERING_KEY_LEFT + STEERING_ACCEL_LEFT + STEERING_TOUCH_LEFT;
      public const int STEERING_RIGHT = STEERING_KEY_RIGHT + STEERING_ACCEL_RIGHT + STEERING_TOUCH_RIGHT;
      public const int STEERING_KEY_ALL = STEERING_KEY_LEFT + STEERING_KEY_RIGHT;
      public const int STEERING_TOUCH_ALL = STEERING_TOUCH_LEFT + STEERING_TOUCH_RIGHT;
      public const int STEERING_ACCEL_ALL = STEERING_ACCEL_LEFT + STEERING_ACCEL_RIGHT;
      public const int STEERING_ALL = STEERING_LEFT + STEERING_RIGHT;

      //pursuers/bounty
      const int MAX_PURSUERS = 4;
      /// <summary>
      /// BOUNTY_FLASH_MASK is 255, an eight-bit mask. BOUNTY_FLASH_TIME (1530) is exactly six times
      /// that mask.
      /// </summary>
      const short BOUNTY_FLASH_MASK = 255;
      const byte BOUNTY_FLASH_T_ON = (100);
      const short BOUNTY_FLASH_TIME = (1530);


      // Chopper
      const int CHOPPER_MAX_VOL = 70;
      const int CHOPPER_TAIL_VOL_OFFSET = 30;
      const int CHOPPER_COOLDOWN_DELAY = 10000;

      /// <summary>
      /// The loading thread has three states. m_loadingThreadState starts at WAIT (1), not at the
      /// int default IDLE (0).
      /// </summary>
      const int LOADINGTHREAD_STATE_IDLE = 0;
      const int LOADINGTHREAD_STATE_WAIT = 1;
      const int LOADINGTHREAD_STATE_QUIT = 2;

      /// <summary>
      /// MAX_UPDATE_LOADING_TIME is a plain int (64), kept in the same unscaled form as the other
      /// time constants.
      /// </summary>
      const int MAX_UPDATE_LOADING_TIME = (64);

      /// <summary>
      /// Loading phases are numbered 0 to 12 in the order the track is built: init, 3D, track,
      /// objects, animations, effects, cars, skydome, setup and sound, then the two finishing
      /// states. m_loadingState holds one of them.
      /// </summary>
      const int LOADING_INIT = 0;
      const int LOADING_INIT_3D = 1;
      const int LOADING_TRACK = 2;
      const int LOADING_OBJECTS = 3;
      const int LOADING_ANIMS = 4;
      const int LOADING_CHASSIS_FX = 5;
      const int LOADING_WHEEL_FX = 6;
      const int LOADING_CARS = 7;
      const int LOADING_SKYDOME = 8;
      const int LOADING_SETUP = 9;
      const int LOADING_SOUND = 10;
      const int LOADING_PRE_FINISHED = 11;
      const int LOADING_FINISHED = 12;



      /// <summary>
      /// Track ids run 0 to 4. LOAD_TRACK_ARRAYS, a jagged string array, is declared further down.
      /// </summary>
      public const int LOAD_TRACK_CAUSEWAY = 0;
      public const int LOAD_TRACK_DOWNTOWN = 1;
      public const int LOAD_TRACK_PALM_HARBOUR = 2;
      public const int LOAD_TRACK_PORT_CRESCENT = 3;
      public const int LOAD_TRACK_SUNSET_HILLS = 4;


      // Lightning
      public const int LIGHTNING_CACHE = 0;
      public const int LIGHTNING_NONE = 1;
      public const int LIGHTNING_WAITING = 2;
      public const int LIGHTNING_FRAME_0 = 3;
      public const int LIGHTNING_FRAME_1 = 4;

      // Nitro
      const int NITRO_FLASH_DURATION = 3000;
      const int NITRO_FLASH_CYCLE = 500;

      // Camera
      const int NUM_LIGHTNING = 4;
      const int NUM_LIGHTNING_FRAMES = 2;

      /// <summary>
      /// Zoom states are numbered in sequence: pre-zoom 0, zoom in 1, hold 2, zoom out 3 and
      /// post-zoom 4. m_zoomState holds one of them.
      /// </summary>
      const int ZOOM_STATE_PREZOOM = 0;

      const int ZOOM_STATE_ZOOMIN = 1;
      const int ZOOM_STATE_ZOOMHOLD = 2;
      const int ZOOM_STATE_ZOOMOUT = 3;
      const int ZOOM_STATE_POSTZOOM = 4;

      /// <summary>
      /// Cop sighting and cop flip have their own pre-zoom and hold durations. The cop flip
      /// pre-zoom and the shared post-zoom duration are both 0.
      /// </summary>
      const int COPSIGHTING_PREZOOM_DURATION = 200;
      const int COPSIGHTING_ZOOM_HOLD_DURATION = 800;

      const int COPFLIP_PREZOOM_DURATION = 0;
      const int COPFLIP_ZOOM_HOLD_DURATION = 800;

      const int ZOOM_IN_DURATION = 500;

      const int ZOOM_OUT_DURATION = 800;

      const int ZOOM_POSTZOOM_DURATION = 0;

      const int MAX_FLASH_TIME = 1000;

      /// <summary>
      /// FOCUS_COPSIGHTING and FOCUS_COPFLIP are the two focus kinds. Their duration pairs are
      /// declared just above.
      /// </summary>
      const int FOCUS_COPSIGHTING = 0;
      const int FOCUS_COPFLIP = 1;

      /// <summary>
      /// The camera rig takes 250 to adjust and 750 to return after a flip.
      /// </summary>
      const int CAMERA_RIG_ADJUST_TIME = 250;
      const int CAMERA_RIG_FLIP_RETURN_TIME = 750;

      /// <summary>
      /// The start music timer (17000) is longer than the results music timer (10000).
      /// </summary>
      const int START_MUSIC_TIMER_LENGTH = (17000);
      const int RESULTS_MUSIC_TIMER_LENGTH = (10000);

      //player car damage class constants
      const int MAX_SPARKS = 5;

      //min time between spark onsets per spark and per area
      const int SPARK_MIN_TIME = (200);

      //priority queue of stat entries representing the score bonuses received
      private StatEntry[] m_messageQueue;

      // index of message being displayed in animation
      private int m_animatingMessageIndex;


      // no. of messages waiting to be displayed
      private int m_numWaitingMessages;

      // no. of messages active, from list of 3 that can appear at once
      private int m_numActiveMessages;

      // timer to keep bounty score up for longer than whatever bonus is being added
      private int m_bountyScoreDisplayTimer;

      // latest score received, to be applied to bounty when score timer done
      private int m_latestBountyScore;

      // state of the drift message (start/middle/end)
      private DriftMsgState m_driftState;

      //time to display the drift scores
      private int m_driftDisplayTime;

      /// <summary>
      /// MAX_COLLISION_PAIRS is 20. The IDX constants name four slots, 0 to 3, for the two cars,
      /// the flags and the overlap. The COLL_FLAG values are distinct bits, so several can share
      /// the flags slot.
      /// </summary>
      const int MAX_COLLISION_PAIRS = 20;
      const int COLL_PAIR_CAR1_IDX = 0;
      const int COLL_PAIR_CAR2_IDX = 1;
      const int COLL_PAIR_FLAGS_IDX = 2;
      const int COLL_PAIR_OVERLAP_IDX = 3;
      /// <summary>
      /// Worked example: a pair that has just collided on the left carries the flags 1 | 2 = 3.
      /// Testing with COLL_FLAG_LEFT then gives a nonzero result, and testing with COLL_FLAG_RIGHT
      /// gives zero.
      /// </summary>
      const int COLL_FLAG_JUST_COLLIDED = 1;
      const int COLL_FLAG_LEFT = 2;
      const int COLL_FLAG_RIGHT = 4;
      const int COLL_FLAG_BACK = 8;
      const int COLL_FLAG_FORWARD = 16;

      /// <summary>
      /// The lap display time is 1500, shortened to 1000 for the final lap.
      /// </summary>
      const int LAP_DISPLAY_TIME = 1500;
      const int LAP_DISPLAY_TIME_FIN = 1000;

      /// <summary>
      /// BUSTED_INTERVAL is 9000 in the same unscaled units as the other timers.
      /// </summary>
      const int BUSTED_INTERVAL = 9000;

      // the amount by which to shift for the motion keyframe
      const int MOTION_TIMESTEP_SHIFT = 9;

      /// <summary>
      /// MOTION_TIMESTEP_SHIFT (9) and MOTION_SIN_SHIFT (8) are shift counts, not values. Used as
      /// shifts, they scale by 512 and 256.
      /// </summary>
      const int MOTION_SIN_SHIFT = 8;



      // slipstreaming constants
      const int SLIPSTREAM_NONE = 0;
      /// <summary>
      /// Slipstream states are none, pre and boost. The pre phase lasts 3500 and the boost phase
      /// 3000.
      /// </summary>
      const int SLIPSTREAM_PRE = 1;
      const int SLIPSTREAM_BOOST = 2;

      const int SLIPSTREAM_PRE_TIME = 3500;
      const int SLIPSTREAM_BOOST_TIME = 3000;

      /// <summary>
      /// The minimum slipstream speeds are pre-scaled literals, with a lower threshold for the
      /// player than for other cars.
      /// </summary>
      public const int MIN_SLIPSTREAM_SPEED = 368640;
      public const int MIN_PLAYER_SLIPSTREAM_SPEED = 163840;

      //scroll constants for result screen
      const int SCROLL_STATE_NONE = 0;
      /// <summary>
      /// scrollState starts at 0, which equals SCROLL_STATE_NONE.
      /// </summary>
      const int SCROLL_STATE_SCROLL_ON = 1;
      const int SCROLL_STATE_SCROLL_OFF = 2;

      //menu system stuff
      const int MENU_ITEM_Y = 200;
      /// <summary>
      /// The menu items are laid out at y 200 with a width of 106 and a height of 75.
      /// MENU_SCROLL_SPEED and MENU_ICON_SPACING are in the same units.
      /// </summary>
      const int MENU_ITEM_WIDTH = 106;
      const int MENU_ITEM_HEIGHT = 75;
      const int MENU_SCROLL_SPEED = 50;
      const int MENU_ICON_SPACING = 16;

      //icon constants
      public const int MENU_ICON_RESTART = 0;
      /// <summary>
      /// Menu icon ids run 0 to 5.
      /// </summary>
      public const int MENU_ICON_RETURN = 1;
      public const int MENU_ICON_OPTIONS = 2;
      public const int MENU_ICON_HELP = 3;
      public const int MENU_ICON_ACHIEVEMENTS = 4;
      public const int MENU_ICON_LEADERBOARDS = 5;

      // scene states
      const int STATE_NONE = -1;
      /// <summary>
      /// Scene states run 0 to 16, with STATE_NONE at -1. m_state is initialised to STATE_NONE, so
      /// a new scene is not already in STATE_LOADING, which would be the int default of 0.
      /// </summary>
      const int STATE_LOADING = 0;
      const int STATE_STARTRACE = 1;
      const int STATE_STATS = 2;
      const int STATE_INTROCAM = 3;
      const int STATE_INTROCUTSCENE = 4;
      const int STATE_STARTLIGHTS = 5;
      const int STATE_MAIN = 6;
      const int STATE_CUTSCENE = 7;
      const int STATE_SUCCESS = 8;
      const int STATE_FAIL = 9;
      const int STATE_BUSTED = 10;
      const int STATE_POST_RACE = 11;
      const int STATE_RETRY = 12;
      const int STATE_CHANGESCENE = 13;
      const int STATE_UPLOAD = 14;
      const int STATE_LOGIN = 15;
      const int STATE_LOGINERROR = 16;

      // menu states
      const int MENU_STATE_NONE = 0;
      /// <summary>
      /// Menu states run 0 to 9, with 0 meaning no menu. CONFIRM_TOP and CONFIRM_HEIGHT position
      /// the confirm dialog.
      /// </summary>
      const int MENU_STATE_MAIN = 1;
      const int MENU_STATE_HELP = 2;
      const int MENU_STATE_ABOUT = 3;
      const int MENU_STATE_OPTIONS = 4;
      const int MENU_STATE_OPTIONS_SOUND = 5;
      const int MENU_STATE_CONFIRMEXIT = 6;
      const int MENU_STATE_CONFIRMRESTART = 7;
      const int MENU_STATE_ACHIEVEMENTS = 8;
      const int MENU_STATE_LEADERBOARDS = 9;
      const int CONFIRM_TOP = 100;
      const int CONFIRM_HEIGHT = 150;



      //post-race screen options (flags)

      const int POST_RACE_NONE = 0;
      /// <summary>
      /// The post-race screens are eight distinct bits, from 1 to 128, which matches
      /// POST_RACE_NUM_SCREENS. POST_RACE_NONE is the empty set. For example, stats plus new record
      /// is 1 | 2 = 3.
      /// </summary>
      const int POST_RACE_STATS = 1;
      const int POST_RACE_NEW_RECORD = 2;
      const int POST_RACE_STYLEPOINTS = 4;
      const int POST_RACE_CUTSCENE = 8;
      const int POST_RACE_MOVIE = 16;
      const int POST_RACE_UNLOCK_SECTOR = 32;
      const int POST_RACE_UNLOCK_CARS = 64;
      const int POST_RACE_UPSELL = 128;
      const int POST_RACE_NUM_SCREENS = 8;
      /// <summary>
      /// The post-race screen states run 0 to 6 in this order: enter, fade in, transition in, idle,
      /// transition out, exit and finished.
      /// </summary>
      const int POST_RACE_STATE_ENTER = 0;
      const int POST_RACE_STATE_FADE_IN = 1;
      const int POST_RACE_STATE_TRANS_IN = 2;
      const int POST_RACE_STATE_IDLE = 3;
      const int POST_RACE_STATE_TRANS_OUT = 4;
      const int POST_RACE_STATE_EXIT = 5;
      const int POST_RACE_STATE_FIN = 6;


      /// <summary>
      /// ICON_MENU_Y is 200, the same value as MENU_ITEM_Y.
      /// </summary>
      const int ICON_MENU_Y = 200;

      // drift
      const int DRIFT_START_DELAY = (500);
      /// <summary>
      /// The drift minimum speed is a pre-scaled literal. MIN_DRIFT_TIME (1500) is an unscaled
      /// time, and DRIFT_SCORE_DOWNSHIFT (5) is a shift count; as a shift it scales by 32.
      /// </summary>
      const int DRIFT_DISPLAY_TIME = 1000;
      const int DRIFT_MINIGAME_MIN_SPEED = 245760;
      const int DRIFT_SCORE_DOWNSHIFT = 5;
      const int MIN_DRIFT_TIME = 1500;

      /// <summary>
      /// POPUP_MESH_Y_F is fixed-point, but POPUP_BODY_OFFSET_Y (24) is a plain int.
      /// </summary>
      const int POPUP_MESH_Y_F = (int)((100.0f) * G.FX_BASE_F);
      const int POPUP_BODY_OFFSET_Y = 24;
      const int POST_DRIFT_CORNER_FORCE_FADE_IN_TIME = 1500;

      const int SPEEDBREAKER_DISPLAY_TIME = 1000;
      /// <summary>
      /// The speedbreaker speed threshold is a pre-scaled literal.
      /// DRIFT_MINIGAME_MIN_SCORE_FOR_BOOST is an unscaled score (500).
      /// </summary>
      const int SPEEDBREAKER_MIN_SPEED = 286720;
      const int DRIFT_MINIGAME_MIN_SCORE_FOR_BOOST = 500;

      const int HUD_LAP_TIME = (4000);

      /// <summary>
      /// The event result values are 0 for none, 1 for success and 2 for fail. m_eventResult is
      /// declared further down.
      /// </summary>
      const int EVENT_RESULT_NONE = 0;
      const int EVENT_RESULT_SUCCESS = 1;
      const int EVENT_RESULT_FAIL = 2;

      public const int ROTATE_MENU_VCENTER = 60;

      //cutscenes
      bool m_tutorialKeyPressed;
      /// <summary>
      /// Tutorial states run 0 to 11. TUTORIAL_STATE_COUNT (12) equals the number of states,
      /// including NONE.
      /// </summary>
      const int TUTORIAL_STATE_NONE = 0;
      const int TUTORIAL_STATE_INITIAL_PAUSE = 1;
      const int TUTORIAL_STATE_ACCELERATION = 2;
      const int TUTORIAL_STATE_BRAKING = 3;
      const int TUTORIAL_STATE_STEERING = 4;
      const int TUTORIAL_STATE_TRAFFIC = 5;
      const int TUTORIAL_STATE_SPEEDBREAKER = 6;
      const int TUTORIAL_STATE_SPEEDBREAKER_POST = 7;
      const int TUTORIAL_STATE_DRIFT = 8;
      const int TUTORIAL_STATE_SLIPSTREAM = 9;
      const int TUTORIAL_STATE_NITRO = 10;
      const int TUTORIAL_STATE_NITRO_POST = 11;
      const int TUTORIAL_STATE_COUNT = 12;

      /// <summary>
      /// The tutorial delays are unscaled times: 4000 between states, 1000 after a goal, 2000
      /// before the first message and 10000 for civilian spawns.
      /// </summary>
      const int TUTORIAL_STATECHANGE_DELAY = 4000;
      const int TUTORIAL_POSTGOAL_DELAY = 1000;
      const int TUTORIAL_FIRST_MESSAGE_DELAY = 2000;
      const int TUTORIAL_CIVILIAN_SPAWN_TIME = 10000;

      const int TUTORIAL_FONT = 1;
      const int TUTORIAL_MESSAGE_PADDING = 4;
      const int TUTORIAL_MESSAGE_HEIGHT = 35;

      /// <summary>
      /// Tutorial goals are distinct bits from 1 to 64, so any combination fits in one int such as
      /// m_tutorialGoalsReached.
      /// </summary>
      const int TUT_GOAL_STEER_LEFT = 1;
      const int TUT_GOAL_STEER_RIGHT = 2;
      const int TUT_GOAL_SPEEDBREAK = 4;
      const int TUT_GOAL_SLIPSTREAM = 8;
      const int TUT_GOAL_NITRO = 16;
      const int TUT_GOAL_DRIFT = 32;
      const int TUT_GOAL_BRAKE = 64;

      /// <summary>
      /// Tutorial message states run 0 to 2: slide in, in and slide out.
      /// </summary>
      const int TUTE_MESSAGE_STATE_SLIDEIN = 0;
      const int TUTE_MESSAGE_STATE_IN = 1;
      const int TUTE_MESSAGE_STATE_SLIDEOUT = 2;

      // HUD
      const int HUD_NEEDLE_MIN_ANGLE_F = (int)((40f) * G.FX_BASE_F);
      /// <summary>
      /// The needle start angle is 40 and its sweep is -215. Adding them gives an end angle of
      /// -175, so the needle turns in the negative direction.
      /// </summary>
      const int HUD_NEEDLE_TOTAL_ANGLE_F = (int)(-(215f) * G.FX_BASE_F);
      /// <summary>
      /// The speedbreaker bar is 84 by 5 pixels. SOFTKEY_BAR_HEIGHT (18) is in the same pixel
      /// units.
      /// </summary>
      const int HUD_SPEEDBRAKE_BAR_WIDTH = 84;
      const int HUD_SPEEDBRAKE_BAR_HEIGHT = 5;
      const int SOFTKEY_BAR_HEIGHT = 18;
      const int COP_TAKEOUT_END_TIME = (4000);
      /// <summary>
      /// MAX_DRIFT_ROTATION is a pre-scaled literal. The rotation speeds next to it (400, 100 and
      /// 400) are plain ints.
      /// </summary>
      const int MAX_DRIFT_ROTATION = 51472;
      const int MAX_DRIFT_ROTATION_SPEED = 400;
      const int DRIFT_RECENTRE_ROTATION_SPEED = 100;
      const int SPEEDBREAKER_ROTATION_SPEED = 400;
      /// <summary>
      /// SPEED_DOWNSHIFT is public and is a shift count of 12. As a shift it scales by 4096.
      /// </summary>
      public const int SPEED_DOWNSHIFT = 12;
      const int VIEWPORT_LEFT = 0;
      const int VIEWPORT_TOP = 0;
      private int[][] s_tempInt4x4;
      /// <summary>
      /// The pursuer and cop counters are plain ints. m_attackerCrashCounter, below, is a short.
      /// </summary>
      private int m_pursuerCount;
      private int m_currNumCops;
      private int m_currNumAliveCops;
      bool m_shouldSpawnAnotherCop;

      // number of cop cars that have crashed into the player (and perhaps how many more we still need to spawn)
      private short m_attackerCrashCounter;
      private int m_costToState;
      private int m_numObjectsDestroyed;

      int LOADING_BAR_OFFSET;
      /// <summary>
      /// m_pursuers is created with four slots, the same count as MAX_PURSUERS, but the size is
      /// written as a literal. Changing one does not change the other.
      /// </summary>
      TrackObject[] m_pursuers = new TrackObject[4];

      // chases
      bool m_eventUsingChopper;

      /// <summary>
      /// The chopper volume is held in a SignalFilter, and m_chopperCooldown goes with
      /// CHOPPER_COOLDOWN_DELAY.
      /// </summary>
      private SignalFilter m_chopperVolumeLevel;

      private int m_chopperCooldown;
      private bool m_shouldShowChopper;
      bool m_chopperShowing;

      private int m_takenPoliceSoundGroups;

      // the loading thread
      private global::System.Threading.Thread m_loadingThread;

      /// <summary>
      /// The loading thread state starts at WAIT, not at IDLE.
      /// </summary>
      private int m_loadingThreadState = LOADINGTHREAD_STATE_WAIT;

      // mask telling me what I need to load
      private long m_loadMask;

      /// <summary>
      /// m_updateLoadingTime goes with the MAX_UPDATE_LOADING_TIME constant above.
      /// </summary>
      private int m_updateLoadingTime;

      // loading
      private int m_loadedAnimImages;

      // the loading state, a series of phase that the loading of the track must go through
      private int m_loadingState;

      /// <summary>
      /// LOAD_TRACK_ARRAYS is static and jagged, so it is shared by all instances, and each row can
      /// have its own length.
      /// </summary>
      public static string[][] LOAD_TRACK_ARRAYS;

      //these were moved out of the spots where they were initialized.
      int m_nitroLevel;
      /// <summary>
      /// m_nitroLevel and m_nitroFlashTimer are instance fields that start at 0.
      /// </summary>
      int m_nitroFlashTimer;

      // lights meshes
      Node m_standardLightsMesh;
      /// <summary>
      /// The light mesh nodes are held separately: standard, undercover, brakes and headlights. The
      /// nitro meshes are held as an array.
      /// </summary>
      Node m_underCoverLightsMesh;
      Node m_brakesMesh;
      Node m_headlightsMesh;
      Node[] m_nitroMeshes;

      // Health mesh
      Node m_healthMesh;

      // car markers/indicators
      Node[] m_carMarkers;

      // lightning
      int m_lightningState;
      /// <summary>
      /// m_lightningState takes the LIGHTNING_* values. The timer, the maximum timer and the index
      /// go with it.
      /// </summary>
      int m_lightningTimer;
      int m_lightningMaxTimer;
      int m_lightningIndex;
      Node[][] m_lightning;

      // cam zooming
      TrackObject m_zoomFocus;
      /// <summary>
      /// The zoom fields store the state, the elapsed time, the hold duration and the focus FOV for
      /// the ZOOM_STATE_* sequence, along with the TrackObject being focused on.
      /// </summary>
      bool m_zoomFocusing;
      int m_zoomState;
      int m_zoomTime;
      int m_zoomFocusYOffset;
      int m_zoomHoldDuration;
      int m_cameraFOVZoomFocus;
      int m_flashTime;
      bool m_animateFOV;

      // Chopper
      Node m_goMesh;
      /// <summary>
      /// Each animated node (go, chopper and rain) is paired with its own AnimPlayer3D field.
      /// </summary>
      AnimPlayer3D m_goAnimPlayer;
      Node m_chopper;
      AnimPlayer3D m_chopperAnimPlayer;
      Node m_rain;
      AnimPlayer3D m_rainAnimPlayer;

      //camera rig
      bool m_cameraAnimating;
      /// <summary>
      /// The camera rig is described by three nodes (rig, at and from), its own animation player
      /// and adjust timers measured against the CAMERA_RIG_* times.
      /// </summary>
      bool m_cameraAnimationHolding;
      int m_camAdjustTime;
      int m_camAdjustTimeTotal;

      Node m_cameraRig;
      Node m_cameraRigAt;
      Node m_cameraRigFrom;
      AnimPlayer3D m_cameraRigAnimPlayer3D;
      int m_cameraSplineDistanceF;
      int m_collisionShakeTime;
      int m_collisionShakeRange;
      bool m_beingBlocked;

      // lap time display
      const int HUD_LAPPOS_LABEL_LEFT = 25;
      /// <summary>
      /// The lap and position HUD coordinates are in pixels. The label, number, slash and
      /// denominator each have their own x, and some have their own y.
      /// </summary>
      const int HUD_LAPPOS_LABEL_Y = 256;
      const int HUD_LAPPOS_NUM_X = 93;
      const int HUD_LAPPOS_NUM_Y = 253;
      const int HUD_LAPPOS_SLASH_X = 105;
      const int HUD_LAPPOS_DENOM_X = 116;
      const int HUD_LAPPOS_DENOM_Y = 260;

      // HUD elements
      CarModel m_playerCarModel = null;

      /// <summary>
      /// m_playerCarModel and m_reflectionMap are initialised to null explicitly; both would be
      /// null by default anyway.
      /// </summary>
      Image2D m_reflectionMap = null;

      // for traffic when the player is moving slow (or stopped) in an intersection
      //alternative constants for each traffic type
      //these ones were pointlessly recalculated each frame in a method so I store them here but still indexed appropriately
      midp.Vector m_civyCarModels;
      /// <summary>
      /// There are separate model vectors for civilian, racer and attacker cars, each of type
      /// midp.Vector.
      /// </summary>
      midp.Vector m_racerCarModels;
      midp.Vector m_attackerCarModels;

      /// <summary>
      /// The traffic density is kept as a fixed-point scale and an inverse-named partner, together
      /// with a maximum and a set of flags.
      /// </summary>
      int m_trafficDensityScaleF;
      int m_trafficMax;
      int m_trafficDensityScaleInvF;
      int m_trafficFlags;

      // timers for lateral traffic
      int m_aheadLeftTrafficTimer;
      /// <summary>
      /// The lateral traffic timers cover three spots (ahead-left, ahead-right and behind-right),
      /// and each timer has a matching distance field.
      /// </summary>
      int m_aheadRightTrafficTimer;
      int m_behindRightTrafficTimer;
      int m_aheadLeftTrafficDistance;
      int m_aheadRightTrafficDistance;
      int m_behindRightTrafficDistance;

      // is the proximity check triggered by moving in to the ahead or behind spawn cull range?
      bool m_proxToAheadSpawn;
      /// <summary>
      /// These two flags record whether the proximity check came from the ahead spawn cull range or
      /// the behind one.
      /// </summary>
      bool m_proxToBehindSpawn;
      int m_lastWhooshSoundId;
      int m_activeIntersection;

      // timers for when the next spawn should occur
      int m_leftTrafficTimer;
      /// <summary>
      /// m_leftTrafficTimer and m_rightTrafficTimer go with the TRAFFIC_SPAWN delay bounds. The
      /// per-type counts follow them.
      /// </summary>
      int m_rightTrafficTimer;
      int m_attackerCount;
      bool m_hasDoneFirstCopZoom;
      int m_civilianCount;
      int m_latCivilianCount;
      int m_racerCount;

      bool m_smsDismissed;
      // driving

      // freemodedriving
      int m_steeringValueF;
      /// <summary>
      /// m_steeringValueF is fixed-point, as its suffix shows. m_collisionSteer has no suffix.
      /// </summary>
      int m_collisionSteer;

      //hud
      int m_hudLapTimer;
      /// <summary>
      /// m_hudRedrawFlags is an int, wide enough for every HE_* bit up to bit 17.
      /// </summary>
      int m_hudTachoValueF;
      int m_hudRedrawFlags;
      int m_hudText;
      int m_hudInd;


      /// <summary>
      /// LAP_KO_NUM_CARS is 5, the same as the length of both LAP_KO icon arrays.
      /// </summary>
      const int LAP_KO_NUM_CARS = 5;

      /// <summary>
      /// Each lap knockout icon array has five slots. Index 3 is -1 because the player's icon is
      /// not taken from this table.
      /// </summary>
      public static readonly int[] LAP_KO_MIDDLE_CAR_ICONS = {
      RGlobal.SPR_RIVALPROFILE_BIG_RC_AHEAD,
      RGlobal.SPR_RIVALPROFILE_BIG_RC_1,
      RGlobal.SPR_RIVALPROFILE_BIG_RC_2,
      -1, // player (handled in code)
      RGlobal.SPR_RIVALPROFILE_BIG_RC_3,
   };

      /// <summary>
      /// This array uses the same layout as the middle-car icons, with small sprites instead of big
      /// ones and the player slot again at index 3.
      /// </summary>
      public static readonly int[] LAP_KO_LOSER_CAR_ICONS = {
      RGlobal.SPR_RIVALPROFILE_SMALL_RC_AHEAD,
      RGlobal.SPR_RIVALPROFILE_SMALL_RC_1,
      RGlobal.SPR_RIVALPROFILE_SMALL_RC_2,
      -1, // player (handled in code)
      RGlobal.SPR_RIVALPROFILE_SMALL_RC_3,
   };

      /// <summary>
      /// The HE_* values are single bits. Bits 5 and 6 are not used in this list, so bit 7
      /// (HE_SPEED) follows bit 4 (HE_TACHO).
      /// </summary>
      const int HE_MAP = (1 << 0);
      const int HE_NITRUS_FLASH = (1 << 1);
      const int HE_BRAKE_ICON = (1 << 2);
      const int HE_NOS_ICON = (1 << 3);
      const int HE_TACHO = (1 << 4);
      const int HE_SPEED = (1 << 7);
      const int HE_LAPTEXT = (1 << 8);
      const int HE_POSTEXT = (1 << 9);
      const int HE_NOS_LEVEL = (1 << 10);
      const int HE_DRIFT_BAR = (1 << 11);
      const int HE_BRAKE_BAR = (1 << 12);
      const int HE_BUSTESCAPE_MSG = (1 << 13);
      const int HE_FLASH = (1 << 14);
      const int HE_SOFTKEYS = (1 << 15);
      const int HE_TUT_COUNT = (1 << 16);
      const int HE_COP_TIMER = (1 << 17);
      /// <summary>
      /// HE_ALL is ~0, which sets every bit of the int. This includes the unused bits and any bits
      /// above 17.
      /// </summary>
      const int HE_ALL = ~0;


      bool m_carWasWrecked;

      // speed boxes
      const int SPEED_BOX_EDGE = 9;
      /// <summary>
      /// The speed box fill types run 0 to 2: none, clear and flash.
      /// </summary>
      const int SPEEDBOX_FILLTYPE_NONE = 0;
      const int SPEEDBOX_FILLTYPE_CLEAR = 1;
      const int SPEEDBOX_FILLTYPE_FLASH = 2;

      // style points
      const int STYLEPOINTS_SCORE_CLEAN_LAP = 500;
      /// <summary>
      /// Style point awards are plain scores, not fixed-point. The high-speed limit is the only
      /// pre-scaled value among them. STYLEPOINTS_NO_BRAKES_MAX_TIME is 0.
      /// </summary>
      const int MAX_STYLEPOINTS_SCORE_LAP_WINNER = 24000;
      const int STYLEPOINTS_SCORE_NO_BRAKES = 200;
      const int STYLEPOINTS_SCORE_NEAR_MISS = 350;
      const int STYLEPOINTS_SCORE_NUDGE = 200;
      const int STYLEPOINTS_SCORE_SSTREAM_BOOST = 300;
      const int STYLEPOINTS_SCORE_HIGH_SPEED = 1000;
      const int STYLEPOINTS_NO_BRAKES_MAX_TIME = 0;
      const int STYLEPOINTS_MIN_SLIPSTREAM_TIME = 1500;
      const int STYLEPOINTS_HIGH_SPEED_LIMIT = 573440;
      /// <summary>
      /// The style point goals are bits 1, 2 and 4. m_stylePointGoalsNotReached is an int and can
      /// hold any combination of them.
      /// </summary>
      const int STYLEPOINTS_GOAL_CLEAN_LAP = 1 << 0;
      const int STYLEPOINTS_GOAL_LAP_WINNER = 1 << 1;
      const int STYLEPOINTS_GOAL_NO_BRAKES = 1 << 2;
      /// <summary>
      /// The message queue holds 15 entries, and one message is rendered at a time. Fade in, hold
      /// and fade out together add up to 300 + 1000 + 300 = 1600.
      /// </summary>
      const int MAX_MESSAGE_QUEUE_SIZE = 15;
      const int MAX_NUM_MESSAGES_RENDER = 1;
      const int MESSAGE_HOLD_TIME = (1000);
      const int MESSAGE_FADE_IN_TIME = (300);
      const int MESSAGE_FADE_OUT_TIME = (300);
      const int BOUNTY_SCORE_DISPLAY_TIME = (1000);
      const int BOUNTY_SCORE_SLIDE_DISTANCE = (100);
      TrackObject m_chasedownTarget;
      int m_stylePointGoalsNotReached;
      int m_stylePoints;
      int m_cumulativeBrakeTime;
      TrackObject m_nearMissTarget;
      TrackObject m_hornSoundSource;
      int m_hornSoundId;
      /// <summary>
      /// The drift mini-game has two SignalFilters, one for random influence and one for parameter
      /// crossfade, plus timers for the delay, the game itself and the period after it.
      /// </summary>
      SignalFilter m_driftRandomInfluenceFilter;
      SignalFilter m_driftParameterCrossfadeFilter;
      int m_driftRandomInfluenceTimer;
      int m_driftMiniGameDelayTimer;
      int m_driftMiniGameTimer;
      int m_driftPostMiniGameTimer;
      bool m_inFishTailingZone;
      int m_driftExtremeAngleTimer;
      int m_currentDriftScoreF;
      int m_driftMiniGameNeedlePosF;
      int m_driftMiniGameNeedleMomentumDir;
      int m_driftStartSteeringValueF;
      int m_shakeTriggerTimer;

      // speedbreaker

      bool m_speedBreakActivated;
      /// <summary>
      /// The speedbreaker fields hold the on/off state, the hit-car and close-call results, a
      /// display timer and a fixed-point level measured against SPEEDBREAKER_GAUGE_MAX.
      /// </summary>
      bool m_speedBreakHitCar;
      bool m_speedBreakCloseCall;
      int m_speedBreakDisplayTime;
      int m_speedBreakLevelF;
      /// <summary>
      /// m_eventResult takes the EVENT_RESULT_* values and starts at 0, which is EVENT_RESULT_NONE.
      /// </summary>
      int m_eventResult;

      // results
      int m_resultReward;
      /// <summary>
      /// The results are stored as a reward, a string id and an array of StatEntry rows, with a
      /// separate title and stats for a new record.
      /// </summary>
      int m_resultStringID;
      StatEntry[] m_resultStats;
      int m_newRecordTitleStringId;
      StatEntry[] m_newRecordStats;

      // tutorial
      int m_tutorialStateTimer;
      /// <summary>
      /// m_tutorialEnemy is a TrackObject reference and starts as null.
      /// </summary>
      TrackObject m_tutorialEnemy;

      /// The current tutorial message
      int m_tutorialMessage;
      /// <summary>
      /// The message y is fixed-point, as its suffix shows. m_tutorialMessageState takes the
      /// TUTE_MESSAGE_STATE_* values.
      /// </summary>
      int m_tutorialMessageYF;
      int m_tutorialMessageState;
      int m_tutorialMessageNext;
      int m_tutorialGoalsReached;
      bool m_tutorialStateGoalsReached;
      int m_tutorialState;
      bool m_tutorialBoostUsed;

      /// <summary>
      /// m_endTimer and m_pointerDragged start at 0 and false.
      /// </summary>
      int m_endTimer;
      bool m_pointerDragged;
      #region The rest of the fields


      //***********************************************************************************************************
      //***********************************************************************************************************
      //RENDERING ALTERNATIVES
      //***********************************************************************************************************
      //***********************************************************************************************************
      // Rendering to transforms supplied by the caller via setPOVTransformsToScreenSpace(). By default these are
      // VIEWPORT_WIDTH/VIEWPORT_HEIGHT and VIEWPORT_CENTRE_X/VIEWPORT_CENTRE_Y to match the
      // viewport but called may override them.
      //***********************************************************************************************************
      //***********************************************************************************************************
      int VIEWPORT_WIDTH;
      /// <summary>
      /// ASPECT_RATIO is an int, not a float. The capitalised viewport names are mutable instance
      /// fields, not constants.
      /// </summary>
      int VIEWPORT_HEIGHT;
      int VIEWPORT_CENTRE_X;
      int ASPECT_RATIO;
      int m_resetMusicTimer;
      /// <summary>
      /// Because m_state starts at STATE_NONE (-1), a state of 0 means loading has actually been
      /// entered rather than being the default.
      /// </summary>
      int m_state = STATE_NONE;
      int m_afterFadeState;
      bool m_firstTimeBossBeaten;
      bool m_bossUnlocked;
      int m_eventStartSectorsUnlocked;
      int m_eventStartCarsUnlocked;
      int m_eventCarsUnlocked;
      /// <summary>
      /// m_menuState and m_menuNextState take the MENU_STATE_* values, and both start at 0, which
      /// is MENU_STATE_NONE.
      /// </summary>
      int m_menuState;
      int m_menuNextState;
      /// <summary>
      /// m_postRaceScreenState takes the POST_RACE_STATE_* values, 0 to 6.
      /// </summary>
      int m_postRaceScreenList;
      int m_postRaceScreen;
      int m_postRaceScreenState;
      bool m_postRaceScreenRenderWorld;
      short[] m_menuMain;
      int[] m_menuMainIcons;
      short[] m_menuOptions;
      int[] m_menuOptionsIcons;
      /// <summary>
      /// m_steeringFlags is public and holds STEERING_* bits.
      /// </summary>
      public int m_steeringFlags;
      /// <summary>
      /// There are three fixed-point corner ratings (interpolated, from and to) plus an int for the
      /// previous rating.
      /// </summary>
      int m_interpCornerRatingF;
      int m_fromCornerRatingF;
      int m_toCornerRatingF;
      int m_prevCornerRating;
      World m_world;
      Camera m_trackCamera;
      Transform m_trackCameraTransform;
      /// <summary>
      /// m_trackCameraRotateFractionF is fixed-point. The pre-rotate and world-to-screen transforms
      /// are kept separate from the main camera transform.
      /// </summary>
      int m_trackCameraRotateFractionF;
      // transform used to apply screen rotation
      Transform m_trackCameraPreRotateTransform;
      Transform m_trackCameraWorldToScreenTransform;
      Group m_trackGroup;
      Fog m_trackFog;
      Group[] m_trackSectionGroups;
      Node m_skyDomeNode;

      /// <summary>
      /// There is one master texture, plus per-car textures with a parallel int array of indices.
      /// </summary>
      Image2D m_masterTexture;
      Image2D[] m_carTextures;

      int[] m_carTextureIndices;

      /// <summary>
      /// MENU_MAIN_NUM_ICONS is an instance field set to 3, the same count as the imgIcons array,
      /// which is created with three slots.
      /// </summary>
      int MENU_MAIN_NUM_ICONS = 3;
      int m_driftScoreThisRace;
      /// <summary>
      /// s_tempTransform is static, so all SceneGame instances share one Transform object.
      /// </summary>
      static Transform s_tempTransform = new Transform();
      /// <summary>
      /// Despite their prefix, the s_tempInt4_* arrays are instance fields, so each scene object
      /// has its own set of six four-int arrays.
      /// </summary>
      int[] s_tempInt4_1 = { 0, 0, 0, 0 };
      int[] s_tempInt4_2 = { 0, 0, 0, 0 };
      int[] s_tempInt4_3 = { 0, 0, 0, 0 };
      int[] s_tempInt4_4 = { 0, 0, 0, 0 };
      int[] s_tempInt4_5 = { 0, 0, 0, 0 };
      int[] s_tempInt4_6 = { 0, 0, 0, 0 };
      /// <summary>
      /// The FOV and intro rev speed are each held in a SignalFilter. The three camera animation
      /// ids are plain ints.
      /// </summary>
      private SignalFilter m_fovFilter;
      private SignalFilter m_introRevSpeedFilter;
      int m_introCameraAnim;
      int m_successCameraAnim;
      int m_failureCameraAnim;

      int m_introRevingTimer;
      const int STEERING_BOUND = (65536);
      /// <summary>
      /// CAMERA_TIMER_NUMERATOR (7000) is an unscaled int, like the time constants above.
      /// </summary>
      const int CAMERA_TIMER_NUMERATOR = (7000);

      /// <summary>
      /// m_numTrackSections and m_trackFlags are bytes, so each holds values from 0 to 255.
      /// </summary>
      int m_eventType;
      byte m_numTrackSections;
      int TRACK_VIEWPORT_HEIGHT;
      byte m_trackFlags;
      int m_trackStartLineDistF;
      int m_trackStartLineSection;
      int m_trackFinishLineDistF;
      int m_trackFinishLineSection;
      int m_cameraBehindOffsetF;
      /// <summary>
      /// There are three speed camera arrays: indexes, speeds and speeds in track order.
      /// </summary>
      int[] m_speedCameraIndexes;
      int[] m_speedCameraSpeeds;
      int[] m_speedCameraSpeedsTrackOrder;

      int m_speedCamerasPassed;
      int m_playerCarMovementDirF;

      /// <summary>
      /// m_prevLookFromXYZF is an int array of fixed-point coordinates. The current and target
      /// camera angles are fixed-point radians.
      /// </summary>
      int[] m_prevLookFromXYZF;
      int m_cameraAngleRadF;
      int m_cameraTargetAngleRadF;

      int m_playerCarFacingDirF;
      int m_playerWheelSteer;
      /// <summary>
      /// m_carBoostAnimPlayer animates boost. The smoke, tyre mark and dust nodes are held
      /// separately.
      /// </summary>
      AnimPlayer3D m_carBoostAnimPlayer;
      Node m_smokeMesh;
      Node m_tyreMarkMesh;
      bool m_driftBoosting;
      Node m_dustMesh;

      /// <summary>
      /// There are four separate volume ints for skid (low and high) and tyre (asphalt and gutter).
      /// </summary>
      int m_skidLowVolume;
      int m_skidHighVolume;

      int m_tireAsphaltVolume;
      int m_tireGutterVolume;
      /// <summary>
      /// The nitro speed lines and air burst share one AnimPlayer3D. The slipstream pre and burst
      /// nodes each have their own.
      /// </summary>
      Node m_nitroSpeedLinesNode;
      Node m_nitroAirburstNode;
      AnimPlayer3D m_nitroAnimPlayer3D;

      Node m_slipstreamNodePre;
      Node m_slipstreamNodeBurst;
      AnimPlayer3D m_slipstreamPreAnimPlayer3D;
      AnimPlayer3D m_slipstreamBurstAnimPlayer3D;
      int m_sparkTimer;


      /// <summary>
      /// There are two TrackCollisionPolygon fields, one for each car of a collision test.
      /// </summary>
      TrackCollisionPolygon m_carCollisionBB1;
      TrackCollisionPolygon m_carCollisionBB2;
      /// <summary>
      /// multiplayers is a public array of TrackObject.
      /// </summary>
      public TrackObject[] multiplayers;
      int[] m_cameraShakeOffset;

      // player status
      TrackObject m_playerCar;
      /// <summary>
      /// Cars are referenced from separate arrays in track order and in race order, alongside the
      /// full m_trackObjects array.
      /// </summary>
      TrackObject[] m_trackObjects;
      TrackObject[] m_carsTrackOrder;
      TrackObject[] m_carsRaceOrder;


      // collisions
      int[][] m_collisionPairs;
      /// <summary>
      /// The collision pairs are kept in two generations, current and previous.
      /// m_currentCollisionPairIdx is a plain int.
      /// </summary>
      int[][] m_prevCollisionPairs;

      int m_currentCollisionPairIdx;

      // slipstreaming
      TrackObject m_attackerAhead;
      /// <summary>
      /// The slipstream candidates are held as attacker and racer references, ahead and behind.
      /// </summary>
      TrackObject m_attackerBehind;
      TrackObject m_racerAhead;
      TrackObject m_racerBehind;

      /// <summary>
      /// m_boostGaugeLevelF is fixed-point, on the same scale as BOOST_GAUGE_MAX.
      /// </summary>
      int m_boostGaugeLevelF;

      bool m_playerIsBoosting;


      /// <summary>
      /// The FOV animation is described by a target, a duration, the current time, the current FOV
      /// and the previous FOV.
      /// </summary>
      bool m_fovAnimating;

      int m_targetFOV;
      int m_fovAnimDuration;
      int m_fovAnimCurrentTime;
      int m_currentCameraFOV;

      int m_previousFOV;
      int m_bestLapTime;
      /// <summary>
      /// The flip speed thresholds are 7.5 for a normal flip, 5 when drifting and 6.25 for a
      /// T-bone.
      /// </summary>
      const int SMALLEST_FLIP_SPEED = (int)((7.5f) * G.FX_BASE_F);
      const int SMALLEST_DRIFT_FLIP_SPEED = (int)((5f) * G.FX_BASE_F);
      const int SMALLEST_TBONE_FLIP_SPEED = (int)((6.25f) * G.FX_BASE_F);

      // race data
      sbyte m_raceMaxLaps;
      /// <summary>
      /// m_raceMaxLaps is an sbyte, so it holds values from -128 to 127.
      /// </summary>
      int m_biggestDriftScore;
      int m_lapDisplayTime;
      int m_lastLapTime;
      /// <summary>
      /// m_trackRailSpline is a NonUniformSpline. The bounding rectangles and the object reference
      /// arrays follow it.
      /// </summary>
      NonUniformSpline m_trackRailSpline;
      BoundingRectangle[] m_trackBoundingBoxes;
      int[] m_objectRefXs;
      int[] m_objectRefZs;
      short[] m_objectRefRotations;
      short[] m_objectRefSections;
      byte[] m_objectRefTypes;
      bool[] m_objectRefSpawned;

      /// <summary>
      /// m_bustedTimer goes with BUSTED_INTERVAL.
      /// </summary>
      int m_bustedTimer;
      int m_raceTimer;
      int m_playerCarSteeringAngleF;
      int m_playerCarSteeringOffsetF;
      int m_playerCarDriftingAngleCurrentF;
      int m_playerCarSteeringIncF;
      int m_playerCarSteeringMaxF;
      int m_playerCarSteeringRecentreIncF;
      int m_playerCarMotionTime;

      // Gears
      int[] m_playerCarLowRevSpeedsF;
      /// <summary>
      /// The low rev speed and rev divisor arrays are both fixed-point, as their suffixes show.
      /// </summary>
      int[] m_playerCarRevDivsF;

      /// <summary>
      /// The slipstream fields are a TrackObject target, a timer, a duration and a state that takes
      /// the SLIPSTREAM_* values.
      /// </summary>
      int m_playerCarLateralDriftF;
      TrackObject m_slipstreamTarget;
      int m_slipstreamTimer;
      int m_slipstreamDuration;
      int m_slipstreamState;

      /// <summary>
      /// START_X (-10) is a mutable instance field despite its capitalised name. curX starts at 0.
      /// </summary>
      int curX = 0;
      int START_X = -10;
      int scrollState = 0;
      Image[] imgIcons = new Image[3];
      List<int> menuItems = new List<int>();
      /// <summary>
      /// The readonly modifier fixes only the array reference. The ten text ids in it can still be
      /// overwritten.
      /// </summary>
      readonly short[] m_loadingStatLabels =
                {
                  ResourceMap.TEXT_RESULT_STATS_TOTALCHASES,
                  ResourceMap.TEXT_RESULT_STATS_LIVEDTOBUSTED,
                  ResourceMap.TEXT_RESULT_STATS_COPSTOOKOUT,
                  ResourceMap.TEXT_RESULT_STATS_BIGFUCKOFF,
                  ResourceMap.TEXT_RESULT_STATS_HOTPURSUIT,
                  ResourceMap.TEXT_RESULT_STATS_TOUGHBRAKE,
                  ResourceMap.TEXT_RESULT_STATS_HEAVYHITTER,
                  ResourceMap.TEXT_RESULT_STATS_DRIFTALOVER,
                  ResourceMap.TEXT_RESULT_STATS_MASTERDRIFTER,
                  ResourceMap.TEXT_RESULT_STATS_SUPERSHALLOW,
      };


      dravonix.SDKStringIM[] m_loadingStatValues;
      /// <summary>
      /// m_loadingStatLabelsLength is a separate int that starts at 0. It is not tied to the length
      /// of either array.
      /// </summary>
      int m_loadingStatLabelsLength;

      #endregion

      //PUBLIC VARIABLES
      public float m_tiltDrivingDegrees;
      /// <summary>
      /// The tilt fields are public floats in degrees.
      /// </summary>
      public float m_tiltFastDegrees;
   }


}
