/*
 * Holds the racing game's shared engine state in one Canvas instance and drives it frame by frame.
 * createAppEngine builds the instance, then load reads the fonts, the string table, the text
 * tables under Content/data, the two record stores and the media manager. Input callbacks add
 * pointer events and key presses to one of two banks under m_mutex; runLoop swaps the banks under
 * the same lock and hands the filled one to the current scene, then updates the scene, overlays,
 * fade, video and jukebox. paint draws the scene with the fade on top. Scene changes wait in
 * s_nextScene until the start of the next runLoop step.
 */
namespace nf9_xna;

using common;
using dravonix;
using m3g;
using midp;

public partial class AppEngine : Canvas {
    /// <summary>
    /// The instance is published before loading, so code reached from load can find it through
    /// getCanvas. The constructor only prepares fields, the 2D animation data and Graphics3D. Both
    /// the startup and engine masks are passed, so this first load also brings in the caches, the
    /// appearance library and every image tagged with either bit.
    /// </summary>
    public static void createAppEngine(MonkeyApp m) {
        AppEngine_instance = new AppEngine(m);
        // The startup load needs getCanvas(), so it runs once the instance is published.
        AppEngine_instance.load(LOAD_APPENGINE_STARTUP | LOAD_APPENGINE);
    }
    /// <summary>
    /// Sets every field to its starting state, including two pointer-queue banks of
    /// MAX_POINTER_QUEUE slots. It then reads the 2D subimage, animation and colour files through
    /// m_resourceManager and takes the Graphics3D instance, timing the whole body with timerBegin
    /// and timerEnd. Fonts, strings and tables stay empty until load runs. m_paused starts true, so
    /// runLoop does nothing until resumeGame.
    /// </summary>
    private AppEngine(MonkeyApp m) {
        m_mutex = midp.Thread.createMutex();
        m_lastFrameTime = 0;
        m_garbageCollector = new Vector();
        m_saveFileError = false;
        m_midlet = m;
        m_gameRunning = false;
        m_currentScene = null;
        m_paused = true;
        m_graphics3D = null;
        m_resourceManager = new ResourceManager();
        m_animManData = new AnimationManagerData();
        m_animationManager3D = new AnimationManager3D();
        m_mediaManager = null;
        m_videoPlayer = null;
        m_videoPlaying = false;
        m_videoSuspended = false;
        m_musicWasPlayingBeforeSuspendedVideo = false;
        m_currentVideoId = -1;
        m_videoNotification = false;
        m_videoNotificationDone = false;
        m_jukeboxWasPlayingAtVideoStart = false;
        m_userMusicWasPlayingAtVideoStart = false;
        m_mediaJukebox = null;
        s_tempInt16 = new int[16];
        m_runGarbageCollect = false;
        m_startupDone = false;
        s_gameTimer = null;
        m_paintScheduled = false;
        m_updateScheduled = false;
        m_pointerQueueBuffer = 0;
        // Only the counts for banks 0 and 1 are read or written by queuePointer and runLoop.
        m_pointerQueueIndexes = new int[20];
        m_pointerQueueEvents = new int[2][];
        // Each queue array has two banks: queuePointer fills bank m_pointerQueueBuffer while
        // runLoop reads the other. One index selects the event, x, y, pointer number and tap count
        // of a single entry across the five arrays.
        for (int index = 0; index < 2; index++) {
            m_pointerQueueEvents[index] = new int[MAX_POINTER_QUEUE];
        }
        m_pointerQueueXs = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueXs[index] = new int[MAX_POINTER_QUEUE];
        }
        m_pointerQueueYs = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueYs[index] = new int[MAX_POINTER_QUEUE];
        }
        m_pointerQueuePointerNums = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueuePointerNums[index] = new int[MAX_POINTER_QUEUE];
        }
        m_pointerQueueTapCounts = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueTapCounts[index] = new int[MAX_POINTER_QUEUE];
        }
        s_keysPressedDown = 0;
        s_commandPressedDown = 0;
        s_keyBuffer = new int[KEY_BUFFER_LENGTH];
        s_keyBufferIndex = 0;
        s_rightCommandID = 0;
        s_leftCommandID = 0;
        s_rightCommandFlashID = 0;
        s_leftCommandFlashID = 0;
        s_realSelectCommandID = 0;
        s_realCancelCommandID = 0;
        s_smsKeysActive = false;
        m_swipeDragPointNum = -1;
        m_swipeAltDragPointNum = -1;
        // Stays empty until the startup load puts one font at each FONT_* index.
        s_fonts = new object[0];
        // Both string arrays start with null slots. The startup load puts a fresh SDKStringIM into
        // each of the MAX_GETSTRING_BUFFERS slots here.
        m_sdkStringInstances = new SDKStringIM[MAX_GETSTRING_BUFFERS];
        TEMP_STRING_BUFFER = new SDKStringIM[MAX_TEMP_STRINGS];
        ACQUIRED_STRING_BUFFER = new bool[MAX_TEMP_STRINGS];
        s_wrapOffsets = new short[0];
        s_wrapChunkOffsets = new short[0][];
        s_wrapChunkStrings = new SDKStringIM[0];
        s_scrollerStringId = new int[MAX_SCROLLERS];
        // Two-element literals, one entry per scroller, matching MAX_SCROLLERS.
        s_scrollerStringWidth = [0, 0];
        s_scrollerTime = [0L, 0L];
        s_scrollerOffset = [0, 0];
        s_scrollerStringArray = new SDKStringIM[MAX_SCROLLERS];
        s_fading = false;
        s_fadeColour = 0;
        s_fadeColorReached = false;
        m_curScene = -1;
        s_nextScene = -1;
        // These defaults apply when no supported settings record exists. loadRMSAppSettings
        // overwrites both before the media manager is created.
        m_sfxVolume = 0.7f;
        m_musicVolume = 0.7f;
        IMAGE_COUNT = 0;
        s_rmsPSADone = false;
        s_rmsVibrationEnabled = false;
        s_rmsCarMarkersEnabled = false;
        s_rmsUnitsMiles = true;
        s_rmsGameExists = false;
        // resetRMSGameData replaces this with a fresh ten-flag array during the startup load.
        s_rmsEventTypeLoadHintShown = new bool[10];
        m_carNowRacingGearAccels = new int[0];
        m_carNowRacingGearMaxSpeeds = new int[0];
        m_carNowRacingGearMinSpeeds = new int[0];
        m_iconMenuState = AppEngine.IconMenuState.ICON_MENU_NONE;
        m_iconMenuDragPointer = -1;
        m_carMenuDragPointer = -1;
        m_carMenuDragOriginX = -1;
        m_carMenuDragOriginY = -1;
        m_carMenuState = AppEngine.CarMenuState.CAR_MENU_IDLE;
        m_titleMainStringId = NO_STRING;
        m_titleSubStringId = NO_STRING;
        m_windowState = AppEngine.WindowState.WINDOW_STATE_NONE;
        m_windowButton = 0;
        m_loadingTuteFixedText = NO_STRING;
        m_loadingTuteRandomIndex = -1;
        s_tempFloat4 = new float[4];
        s_tempFloat16 = new float[16];
        // Pairs with the timerEnd at the end of the constructor, which prints the elapsed
        // milliseconds under its label.
        timerBegin();
        // Only the outer array of MAX_WRAP_CHUNKS (4) slots is created here; its inner arrays stay
        // null in this constructor.
        s_wrapChunkOffsets = new short[4][];
        // constructAnimationManager prepares m_animManData first. The subimage, animation and
        // colour files are then read into it, all through the same resource manager.
        AnimationManager.constructAnimationManager(m_animManData);
        AnimationManager.loadSubimageFile(m_animManData, m_resourceManager);
        AnimationManager.loadAnimFile(m_animManData, m_resourceManager);
        AnimationManager.loadColorsFile(m_animManData, m_resourceManager);
        // M3G keeps one Graphics3D per application, so getInstance hands back that shared object
        // rather than building a new renderer.
        m_graphics3D = m3g.Graphics3D.getInstance();
        loadAnimManager3D();
        timerEnd("AppEngine()");
    }
    private ThreadMutex getMutex() => m_mutex;
    /// <summary>
    /// Marks career events cleared by their position in a flat numbering across sectors, and can
    /// raise the style points. The loop walks NUM_CAREER_SECTORS_WITH_BONUS (4) sectors, so
    /// s_rmsEventsCleared needs at least four. Events whose flat index is below uptoEvent become
    /// true and all later ones false, so a lower value also un-clears events. With eight events per
    /// sector and uptoEvent 10, sector 0 is fully cleared, sector 1 has events 0 and 1 cleared, and
    /// the rest are false.
    /// </summary>
    public void cheatProgression(int uptoEvent, bool unlockTier4Cars) {
        int flatEventIndex = 0;
        for (int sectorIndex = 0; sectorIndex != NUM_CAREER_SECTORS_WITH_BONUS; sectorIndex++) {
            bool[] sectorEventsCleared = s_rmsEventsCleared[sectorIndex];
            for (int numEvents = sectorEventsCleared.Length, i = 0; i != numEvents; i++) {
                sectorEventsCleared[i] = flatEventIndex++ < uptoEvent;
            }
        }
        // Style points rise to the highest lock requirement among the first getNumCarsBuyable
        // cars. Math.max keeps any larger existing total.
        if (unlockTier4Cars) {
            int numCarsBuyable = getNumCarsBuyable();
            for (int i = 0; i != numCarsBuyable; i++) {
                s_rmsCareerStylePoints = Math.max(s_rmsCareerStylePoints, m_carLockStylepoints[i]);
            }
        }
    }
    /// <summary>
    /// Writes an opponent appearance into event 0 of the fifth sector read from sectors.txt. n must
    /// be below that event's opponent count from the file.
    /// </summary>
    public void setMultiplayerOpponent(int n, int appearance) => m_sectorArray[4].eventArray[0].opponentArray[n] = appearance;
    /// <summary>
    /// Stops the loop thread first. It then drops the scene, app and appearance references,
    /// disposes the media manager and each temp string, and empties the font and string arrays. The
    /// mutex is disposed last.
    /// </summary>
    public void Dispose() {
        stopThread();
        if (m_currentScene != null) {
            m_currentScene = null;
        }
        m_midlet = null;
        if (m_mediaManager != null) {
            m_mediaManager.Dispose();
            m_mediaManager = null;
        }
        if (s_fonts != null) {
            s_fonts = new object[0];
        }
        for (int index = 0; index < m_appLibrary.Length; index++) {
            m_appLibrary[index] = null;
        }
        for (int i = 0; i < TEMP_STRING_BUFFER.Length; i++) {
            TEMP_STRING_BUFFER[i].Dispose();
        }
        TEMP_STRING_BUFFER = new SDKStringIM[0];
        s_wrapChunkStrings = new SDKStringIM[0];
        m_mutex.Dispose();
    }

    /// <summary>
    /// resetRMSGameData stores this in s_rmsActiveCarIndex to mean no car is active.
    /// </summary>
    public readonly sbyte NULL_VALUE = -1;

    #region Miscellaneous

    private Vector m_garbageCollector = new();
    private ResourceManager m_resourceManager = new ();
    private AnimationManagerData m_animManData = new();
    private AnimationManager3D m_animationManager3D = new();
    private QuadEffectManager m_quadEffectManager = new();
    private JRandom m_randomInstance = new();
    private SDKStringIM m_aboutVersion = new();

    #endregion

    /// <summary>
    /// stopThread calls setDone on this when it is an AppEngineThread, then drops the reference in
    /// either case.
    /// </summary>
    private Thread m_gameThread;

    #region Constants & Enums

    public const int ENGLISH = 0;
    public const int FRENCH = 1;
    public const int ITALIAN = 2;
    public const int GERMAN = 3;
    public const int SPANISH = 4;

    #endregion

    #region Storage

    /// <summary>
    /// These are the names of the two record stores. writeRecord keeps one record per store, so
    /// settings and game data are saved and read separately.
    /// </summary>
    public const string RMS_SETTINGS = "gamesett";
    public const string RMS_DATA = "gamedata";

    #endregion

    /// <summary>
    /// Persisted as the last int of the settings record.
    /// </summary>
    private int s_rmsNumTimesCallToActionShown;
    public static SDKStringIM[] strings;

    /// <summary>
    /// These are negative soft-key codes. toGameKey has no case for them, so keyPressed returns
    /// early and keyReleased leaves the held mask unchanged when they arrive.
    /// </summary>
    public const int KEYCODE_LSOFTKEY = -6;
    public const int KEYCODE_RSOFTKEY = -7;
    public const int KEYCODE_BACKKEY = -8;
    public const int KEYCODE_VOLUME_UP = -9;
    public const int KEYCODE_VOLUME_DOWN = -10;

    public const int DEBUG_OUTPUT_STD = 0;
    public const int DEBUG_OUTPUT_FILE = 1;
    // DEBUG_MSG_* flagging values.
    public const int DEBUG_MSG_SYSTEM = 1 << 1;
    public const int DEBUG_MSG_GAME = 1 << 2;
    /// <summary>
    /// Sets the low 24 bits, so it includes DEBUG_MSG_SYSTEM (2) and DEBUG_MSG_GAME (4).
    /// </summary>
    public const int DEBUG_MSG_ALL = 0x00FFFFFF;
    public const int DEBUG_MSG_DEFAULT = DEBUG_MSG_SYSTEM;

    // Sync Object used to wait on painting and key events
    private readonly ThreadMutex m_mutex;
    private int m_lastFrameTime;

    private bool m_saveFileError;
    private Timer s_gameTimer;
    /// <summary>
    /// Declared volatile so a write from one thread is seen by readers on another without taking
    /// m_mutex.
    /// </summary>
    public volatile bool m_paintScheduled;
    public volatile bool m_updateScheduled;
    /// <summary>
    /// While this is null, runLoop returns before draining any input, and paint draws only the
    /// fade.
    /// </summary>
    private Scene m_currentScene;
    private Graphics3D m_graphics3D;
    private MediaManager m_mediaManager;
    private JukeboxBGM m_mediaJukebox;
    /// <summary>
    /// runLoop copies the key buffer into this array under the lock. processKeys then reads that
    /// snapshot while the callbacks go on filling s_keyBuffer. Its 16 slots cover the at most
    /// KEY_BUFFER_LENGTH (8) presses one step can gather.
    /// </summary>
    private int[] s_tempInt16;
    private bool m_runGarbageCollect;
    /// <summary>
    /// Set true at the end of the startup branch of load, once the media manager and jukebox exist.
    /// </summary>
    private bool m_startupDone;

    #region Pointers\Keys

    // pointerqueue arrays
    private const int MAX_POINTER_QUEUE = 50;
    /// <summary>
    /// The bank the input callbacks fill while runLoop hands the other to the scene; it is reset
    /// to 0 in the constructor.
    /// </summary>
    private int m_pointerQueueBuffer; // bank (0 or 1) the input callbacks are filling

    private int[] m_pointerQueueIndexes; // number of events queued in each bank
    private int[][] m_pointerQueueEvents; // event array of processed pointer queue values
    private int[][] m_pointerQueueXs; // x coord array of processed pointer queue values 
    private int[][] m_pointerQueueYs; // y coord array of processed pointer queue values 
    private int[][] m_pointerQueuePointerNums; // which pointer was used in multitouch events
    private int[][] m_pointerQueueTapCounts; // how many taps in the last .5 seconds?

    // keypad keys
    private const int KEY_BUFFER_LENGTH = 8;

    /// <summary>
    /// Bitmask of the KEY_* values currently held: keyPressed ORs a bit in, keyReleased clears it,
    /// and runLoop passes a snapshot to the scene. Presses beyond KEY_BUFFER_LENGTH in one step are
    /// dropped from s_keyBuffer, but their bit still enters this mask.
    /// </summary>
    private int s_keysPressedDown;
    /// <summary>
    /// clearCommandKeys clears this together with the left and right command flash IDs.
    /// </summary>
    private int s_commandPressedDown;
    /// <summary>
    /// Holds presses in arrival order since the previous runLoop step, each a single KEY_* value.
    /// s_keyBufferIndex counts them, and runLoop resets it to 0 under the lock.
    /// </summary>
    private int[] s_keyBuffer;
    private int s_keyBufferIndex;

    // Handling of key-presses that would be caused by key-press sequences on certain types of keyboard
    private int s_rightCommandID;
    private int s_leftCommandID;
    private int s_rightCommandFlashID;
    private int s_leftCommandFlashID;
    private int s_realSelectCommandID;
    private int s_realCancelCommandID;
    private bool s_smsKeysActive;

    // adding swipe drag gesture
    public const int NO_SWIPE_DRAG = -1;
    public const int DEFAULT_SWIPE_LENGTH = 20;
    public const int DEFAULT_TOLERANCE_F = 0x00008000;
    public const int NO_SWIPE = 0,
        SWIPE_LEFT = 1,
        SWIPE_RIGHT = 2,
        SWIPE_UP = 3,
        SWIPE_DOWN = 4;

    /// <summary>
    /// Both drag pointer numbers start at NO_SWIPE_DRAG (-1), set by the initializer and again by
    /// the constructor. The press, drag and timer values start at 0.
    /// </summary>
    int m_swipeDragPointNum = NO_SWIPE_DRAG,
        m_swipeAltDragPointNum = NO_SWIPE_DRAG,
        m_swipePressPointX, m_swipePressPointY,
        m_swipeDragPointX, m_swipeDragPointY,
        m_swipeDragTimer;
    #endregion

    #region Fonts

    // The font constants should match the order they are added to the array in loadFonts.

    // Scene-specific but required to soft-lock fonts in graphics engine
    private const sbyte FONT_SMALL_GREY = 0;
    private const sbyte FONT_SMALL_WHITE = 1;
    private const sbyte FONT_SMALL_ORANGE = 2;
    private const sbyte FONT_LARGE_NUMBERS = 3;
    private const sbyte FONT_TACHO = 4;
    private const sbyte FONT_MED_ORANGE = 5;
    private const sbyte FONT_MED_GREY = 6;
    private const sbyte FONT_MED_BLUEGREY = 7;
    private const sbyte FONT_MED_GREY_ALLCAPS = 8;
    private const sbyte FONT_MED_BLUEGREY_ALLCAPS = 9;
    private const sbyte FONT_LARGE_BLUEGREY = 10;
    private const sbyte FONT_LARGE_WHITE = 11;
    private const sbyte FONT_LARGE_WHITE_TRANS = 12;
    private const sbyte FONT_SMALL_ORANGE_UPPER = 13;
    private const sbyte FONT_SMALL_WHITE_ALLCAPS = 14;
    /// <summary>
    /// This is the count of the fifteen indexes above. load reads font0.txt through font14.txt in
    /// that order, so FONT_* value i is the font from file i.
    /// </summary>
    private const sbyte NUM_FONTS = 15;

    // Fonts by usage
    public const int FONT_PLACEHOLDER = FONT_SMALL_WHITE;
    public const int FONT_CONFIRM = FONT_SMALL_WHITE;
    public const int FONT_SUB_TITLE = FONT_MED_BLUEGREY_ALLCAPS;
    public const int FONT_MENU_TITLE = FONT_LARGE_BLUEGREY;
    public const int FONT_MENU_ICON_DESC = FONT_SMALL_WHITE_ALLCAPS;
    public const int FONT_MENU_ITEM_NORMAL = FONT_SMALL_GREY;
    public const int FONT_MENU_ITEM_SELECTED = FONT_SMALL_WHITE;
    public const int FONT_HELPABOUT_PAGE_LABEL = FONT_SMALL_WHITE;
    public const int FONT_STAT = FONT_SMALL_WHITE;
    public const int FONT_LOADING_TITLE = FONT_SMALL_WHITE_ALLCAPS;
    public const int FONT_LOADING = FONT_SMALL_WHITE;
    public const int FONT_INTRO_MSGS = FONT_SMALL_WHITE;
    public const int FONT_GAME_TITLE = FONT_MED_ORANGE;
    public const int FONT_TRACK_STATS = FONT_SMALL_WHITE;
    public const int FONT_LAPPOS = FONT_SMALL_ORANGE_UPPER;
    public const int FONT_MPH = FONT_SMALL_ORANGE_UPPER;
    /// <summary>
    /// Several uses share one font through these aliases; this one is index 4, FONT_TACHO.
    /// </summary>
    public const int FONT_MPH_SPEED = FONT_TACHO;
    public const int FONT_BONUS_NUMBERS = FONT_LARGE_NUMBERS;
    public const int FONT_BOUNTY_HUD = FONT_SMALL_WHITE;
    public const int FONT_HIGHWAY_BATTLE_HUD = FONT_MED_ORANGE;
    public const int FONT_LAP_KO_HUD = FONT_SMALL_ORANGE;
    public const int FONT_COP_TAKEOUT_HUD = FONT_SMALL_ORANGE_UPPER;
    public const int FONT_HUD_MSG_TITLE = FONT_LARGE_WHITE_TRANS;
    public const int FONT_HUD_MSG_BODY = FONT_LARGE_WHITE;
    public const int FONT_UPLOAD = FONT_SMALL_WHITE;
    public const int FONT_TUTORIAL = FONT_SMALL_WHITE;
    public const int FONT_UPSELL = FONT_SMALL_WHITE;
    public const int FONT_UPSELL_BUTTONS = FONT_MED_GREY;
    public const int FONT_ABOUT_BUTTONS = FONT_MED_GREY;
    public const int FONT_ABOUT_BUTTONS_SMALL = FONT_SMALL_GREY;
    public const int FONT_TITLE = FONT_LARGE_WHITE;

    /// <summary>
    /// Dispose empties this again.
    /// </summary>
    private object[] s_fonts = [];

    #endregion

    #region Strings

    private int s_numLanguages;

    // The size of this array determines how many property strings are buffered for
    // use in state updating & drawing
    private const int MAX_GETSTRING_BUFFERS = 10;
    private int m_getStringInstance;
    private SDKStringIM[] m_sdkStringInstances = new SDKStringIM[MAX_GETSTRING_BUFFERS];

    // This temp string buffer is used to store user-generated string data, like
    // internally generated properties, input state to be displayed, etc.
    // It is grouped into storage arrays and actual strings due to the read-only property of strings in midp
    private const int MILLISECONDS_IN_SECOND = 1000;
    private const int SECONDS_IN_MINUTE = 60;
    private const int MINUTES_IN_HOUR = 60;
    private const int MAX_TIME_DECIMALS = 3;
    /// <summary>
    /// Sizes TEMP_STRING_BUFFER and ACQUIRED_STRING_BUFFER alike, 25 slots each.
    /// </summary>
    private const int MAX_TEMP_STRINGS = 25;
    private const int INT_APPENDER_SIZE = 12;

    private SDKStringIM[] TEMP_STRING_BUFFER = new SDKStringIM[MAX_TEMP_STRINGS];
    private bool[] ACQUIRED_STRING_BUFFER;
    private int s_nextFreeString;

    private SDKStringIM s_intAppender = new();

    private SDKStringIM m_windowCurPageString;
    private SDKStringIM m_windowNumPageString;

    private SDKStringIM s_wrapString = new();
    private const short WRAP_CHAR = 124; // This is the ASCII character '|'
    private const int MAX_WRAP_OFFSETS = 255;
    private const int MAX_WRAP_CHUNKS = 4;
    private const int MAX_WRAP_CHUNK_OFFSETS = 10;
    private short[] s_wrapOffsets = new short[MAX_WRAP_OFFSETS];
    private short[][] s_wrapChunkOffsets = new short[MAX_WRAP_CHUNKS][];
    private SDKStringIM[] s_wrapChunkStrings = [];

    // the maximum number of scrollers is the number of pointer nums
    private const int MAX_SCROLLERS = 2;
    public const int SCROLLER_INITIAL_PAUSE = 1500;
    public const int SCROLLER_PIXELS_PER_SECOND = 20;
    public const int SCROLLER_PIXEL_MARGIN = 20;
    private int[] s_scrollerStringId = new int[MAX_SCROLLERS];
    private int[] s_scrollerStringWidth = new int[MAX_SCROLLERS];
    private long[] s_scrollerTime = new long[MAX_SCROLLERS];
    private int[] s_scrollerOffset = new int[MAX_SCROLLERS];
    private SDKStringIM[] s_scrollerStringArray = new SDKStringIM[MAX_SCROLLERS];
    #endregion

    // Fading and scene switching
    private bool s_fading;
    /// <summary>
    /// updateFade moves the grey level in the low byte of s_fadeColour by s_fadeDir times a step
    /// derived from s_fadeStep. It sets s_fadeColorReached once the level hits 0 or 255. paint
    /// draws the fade only while s_fading is set.
    /// </summary>
    private int s_fadeColour;
    private int s_fadeDir;
    private int s_fadeStep;
    private bool s_fadeColorReached;
    /// <summary>
    /// runLoop updates the title, window and loading overlays itself only while this is not 1.
    /// </summary>
    private int m_curScene;
    /// <summary>
    /// -1 means no change is queued. runLoop takes the queued scene and s_nextSceneState at the
    /// start of its next step.
    /// </summary>
    private int s_nextScene;
    private int s_nextSceneState;

    #region Gameplay Params

    public const int WINDOW_SPEAK_ANIM_TIME = 4000;

    /// <summary>
    /// Both volumes are saved as floats in the settings record. The music value reaches the media
    /// manager scaled by 0.75.
    /// </summary>
    private float m_sfxVolume = 0.7f;
    private float m_musicVolume = 0.7f;

    // Video
    private MoviePlayer m_videoPlayer = null;
    /// <summary>
    /// runLoop stops m_videoPlayer when a queued pointer release, or a BACK or FIRE press, arrives
    /// while isVideoPlaying reports true.
    /// </summary>
    private bool m_videoPlaying = false;
    private bool m_videoSuspended = false;
    private bool m_musicWasPlayingBeforeSuspendedVideo = false;

    private int m_currentVideoId = -1;

    private bool m_videoNotification = false;
    private bool m_videoNotificationDone = false;

    private bool m_jukeboxWasPlayingAtVideoStart = false;
    private bool m_userMusicWasPlayingAtVideoStart = false;

    // This is the maximum number of image IDs that can be managed in the system, as file serialisation must include max() 
    public short IMAGE_COUNT = 0;

    // Vibration durations
    public const int VIBRATION_SHORT = 250;
    public const int VIBRATION_MEDIUM = 400;
    public const int VIBRATION_LONG = 600;

    // RMS Options
    private int s_rmsLastVersion;
    /// <summary>
    /// Written by every settings save, but read only from records of version 58 or later.
    /// </summary>
    private bool s_rmsTrackingEnabled;
    /// <summary>
    /// These four flags follow the version and the tracking flag in the settings record, in this
    /// order.
    /// </summary>
    private bool s_rmsPSADone = false;
    private bool s_rmsVibrationEnabled = false;
    private bool s_rmsCarMarkersEnabled = false;
    private bool s_rmsUnitsMiles = true;

    // Tuner shop settings
    private UpgradeType[] m_careerTunershopTypeArray;

    //public static AppEngine AppEngine_instance;

    // Tutorial
    private int m_rmsNumTimesTutorialStartup;
    private int m_activeCarIndexOnTutorialStart;

    // Career RMS

    private bool s_rmsGameExists = false;
    public bool rmsGameExists() { return s_rmsGameExists; }

    // First level, most detailed, mapping to CAR_XXX
    private sbyte s_rmsActiveCarIndex;
    /// <summary>
    /// A new career starts with CAREER_INITIAL_WALLET (25,000).
    /// </summary>
    private int s_rmsCareerMoney;
    private int s_rmsCareerStylePoints;

    // Events cleared in this run of the game (reset at startup)
    private sbyte s_rmsSectorUnlockedQuickRace;
    private bool[] s_rmsEventTypeLoadHintShown = new bool[10];
    /// <summary>
    /// Holds one array per sector of m_sectorArray, each as long as that sector's event list.
    /// resetRMSGameData sizes it, and loadRMSGameData keeps saved flags only where they fit.
    /// </summary>
    private bool[][] s_rmsEventsCleared;

    // Miscalleneous flags giving us info
    private short[] s_rmsCarsOwned;
    /// <summary>
    /// resetRMSGameData sizes these per-car tables to getNumCars, and each colour starts at the
    /// car's default from cars.txt.
    /// </summary>
    private int[] m_rmsCarColors;
    private bool[] m_rmsCarSuspensionHeightSet;
    private int[] m_rmsCarSuspensionHeightValue;

    // Career score storage
    private int[] s_rmsTrackBestLapTimes;
    /// <summary>
    /// The lap, race and style-point records have m_numTracks entries. The drift event scores have
    /// one entry per event of the sector at index NUM_CAREER_SECTORS.
    /// </summary>
    private int[] s_rmsTrackBestRaceTimes;
    private int[] s_rmsTrackBiggestStylepoints;
    private int[] s_rmsTrackBiggestDriftEventScores;

    // Other result storage
    private bool m_rmsRaceInProgress; // Racing or loading

    private sbyte s_careerNumCarsOwned;
    private short[] s_carsNotOwned;

    // Quick race params
    private sbyte m_nextRaceNumLaps;

    // Properties for the current race

    private int m_currentTrack;

    /// <summary>
    /// The environment tables come from the 'environment' rows of tracks.txt, numbered in file
    /// order.
    /// </summary>
    private sbyte m_numEnvironments;

    private short[] m_environmentResIDs;
    private short[] m_environmentMapResIDs;
    private short[] m_environmentSkyDomeMeshResIDs;
    private short[] m_environmentSkyDomeTextureResIDs;
    private int[] m_environmentFogColors;

    // Track properties

    private sbyte m_numTracks;
    private short[] m_trackEnvironments;
    private short[] m_trackDataResIDs;
    private sbyte[] m_trackFlags;
    private int[] m_trackDistances;
    private int m_lastTrackLength;

    // Params for the car we're using right now
    private int m_currentRaceType;

    private sbyte m_currentRaceSectorIndex;
    private sbyte m_currentRaceEventIndex;

    /// <summary>
    /// The gear arrays below start empty, and unloadSceneGame empties them again.
    /// </summary>
    private int m_carNowRacingParamTyres;
    private int m_carNowRacingParamSteeringInc,
        m_carNowRacingParamSteeringRecentreInc,
        m_carNowRacingParamSteeringMax;

    private int m_carNowRacingParamRollOffset,
        m_carNowRacingParamRollSlope, m_carNowRacingParamRollSteer;

    private int[] m_carNowRacingGearAccels = new int[0],
        m_carNowRacingGearMaxSpeeds = new int[0],
        m_carNowRacingGearMinSpeeds = new int[0];

    private int m_carNowRacingNitroExtra = 0;


    #endregion

    #region Icon/Car Menus

    // Icon menu

    private IconMenuState m_iconMenuState = IconMenuState.ICON_MENU_NONE;
    private short[] m_iconMenu;
    private int m_iconMenuDragPointer = -1;

    /// <summary>
    /// Parallel tables of ICON_MENU_MAX_ITEMS (6) entries, one per icon menu slot. Slot 0 has no
    /// slide animations, marked by -1.
    /// </summary>
    public readonly int[] ICON_MENU_BUTTON_GROUPS = { 58, 59, 60, 61, 62, 63 };
    public readonly int[] ICON_MENU_BUTTON_MESHES = { 340, 342, 344, 346, 348, 350 };
    public readonly int[] ICON_MENU_ICON_MESHES = { 341, 343, 345, 347, 349, 351 };
    public readonly int[] ICON_MENU_SLIDE_ON_ANIMS = { -1, 107, 109, 111, 113, 115 };
    public readonly int[] ICON_MENU_SLIDE_OFF_ANIMS = { -1, 108, 110, 112, 114, 116 };
    public const int ICON_MENU_MAX_ITEMS = 6;

    // Drag menu engine


    private int m_carMenuDragPointer = -1;
    private int m_carMenuDragOriginX = -1;
    private int m_carMenuDragOriginY = -1;
    private int m_carMenuOffsetCurrent = 0;
    private int m_carMenuOffsetDest = 0;
    private CarMenuState m_carMenuState = CarMenuState.CAR_MENU_IDLE;
    private short[] m_carMenu;
    private bool m_carSelectEnabled;
    /// <summary>
    /// These are two separate code sets: select states (0 and 1) and menu events (0 to 3).
    /// CAR_MENU_SELECT_ACTIVATED and CAR_MENU_EVENT_NONE share the value 0.
    /// </summary>
    public const int CAR_MENU_SELECT_ACTIVATED = 0,
        CAR_MENU_SELECT_DEACTIVATED = 1,
        CAR_MENU_EVENT_NONE = 0,
        CAR_MENU_EVENT_SELECT = 1,
        CAR_MENU_EVENT_BACK = 2,
        CAR_MENU_EVENT_SLIDE = 3;
    #endregion

    #region Windowing System

    // Metrics of the otherwise standard apparatus text
    private const int MENU_WIDTH = 130;
    private const int MENU_LEADING = 14;
    private const int MENU_BORDER_HEIGHT = 3;
    private const int MENU_BORDER_WIDTH = 3;
    private const int MENU_PADDING_WIDTH = 4;
    private const int MENU_PADDING_HEIGHT = 4;

    /// <summary>
    /// The width inside the borders is 130 - 2 * 3 = 124, and the selection bar is one pixel
    /// narrower at 123.
    /// </summary>
    private const int MENU_INNER_WIDTH = MENU_WIDTH - (2 * MENU_BORDER_WIDTH);
    private const int MENU_SELECT_WIDTH = MENU_INNER_WIDTH - 1;
    private const int MENU_SELECT_BORDER_RIGHT = 10;

    // Menu item data layout
    private const int MI_LENGTH = 0;
    private const int MI_TOGGLABLE = 1;
    private const int MI_TOGGLED = 2;
    private const int MI_LOCKED = 3;
    private const int MI_SELECTION = 4;
    private const int MI_OFFSET = 5;
    private const int MI_HEIGHT = 6;
    private const int MI_SCROLL_DIRECTION = 7;
    /// <summary>
    /// The slots above are the header positions of a menu's short array; item entries start here at
    /// index 8.
    /// </summary>
    private const int MI_ITEM0 = 8;
    private const int MENU_ITEM_TOGGLE_PADDING = 5;

    // Offsets for title elements of all menus
    public const int MENU_TITLE_LEFT_MARGIN = 70;
    public const int MENU_TITLE_TOP_MARGIN = 2;
    public const int MENU_TITLE_BOTTOM_MARGIN = 2;
    public const int WINDOW_TITLE_PADDING = 2;
    public const int WINDOW_PADDING = 2;
    public const int WINDOW_BOTTOM_MARGIN = 13;
    public const int WINDOW_TEXT_SIDE_MARGIN = 90;
    public const int WINDOW_TEXT_TOP_MARGIN = 13;
    public const int WINDOW_TEXT_BOTTOM_MARGIN = 13;
    public const int WINDOW_PAGE_LABEL_PADDING = 13;

    // User input window
    // Normal (not full screen) window states

    // Used for the game to tell the windowing system what buttons to display
    public const int WINDOW_BUTTON_NONE = 0;
    public const int WINDOW_BUTTON_YES = 1;
    public const int WINDOW_BUTTON_NO = 2;

    private int m_windowCurPage = 0;
    private int m_windowNumPages = 0;
    private int m_windowNumLinesPerPage = 0;
    private int m_windowTextX;
    private int m_windowTextY;
    private int m_windowTextWidth;
    private int m_windowTextHeight;
    private int m_windowTextAnchor;
    private int m_windowBodyStringX;
    private int m_windowBodyStringY;
    private int m_windowPageStringX;
    private int m_windowPageStringY;
    private int m_windowButton = WINDOW_BUTTON_NONE;

    // Window title
    private int m_titleMainStringId;
    private int m_titleSubStringId;

    // SMS Window sub-system

    // Cutscene to be played after any window's contents are read

    private CutsceneStep[] m_windowSmsCutscene;
    private int m_windowSmsCurStepIndex;
    private int m_windowSmsAnimTimer;
    private bool m_windowSmsPlayStepsOnlyOnce;
    private int m_windowSmsAnimX;
    private int m_windowSmsAnimY;
    private AnimPlayer m_windowSmsAnimPlayer = new();

    private WindowState m_windowState = WindowState.WINDOW_STATE_NONE;

    // Window tables
    public const int WINDOW_PARAM_NONE = 0;
    /// <summary>
    /// The flags below are single bits that combine: WINDOW_PARAM_WRAP_STRING |
    /// WINDOW_PARAM_MULTI_PAGE | WINDOW_PARAM_PAGE_NUM is 7.
    /// </summary>
    public const int WINDOW_PARAM_WRAP_STRING = 1 << 0;
    public const int WINDOW_PARAM_MULTI_PAGE = 1 << 1;
    public const int WINDOW_PARAM_PAGE_NUM = 1 << 2;
    public const int WINDOW_PARAM_BUTTON_YES = 1 << 3;
    public const int WINDOW_PARAM_BUTTON_NO = 1 << 4;
    public const int WINDOW_PARAM_PADLOCK = 1 << 5;
    public const int WINDOW_PARAM_FADE_BG = 1 << 6;
    public const int SOFTKEYBAR_HEIGHT = 56;

    #endregion

    #region Tutorial System

    private int m_postTutorialState;

    // Tutorial
    public const int TUTE_TYPE_PAUSE_MENU = 0;

    public const int TUTE_INDEX_QUAD = 0;
    public const int TUTE_INDEX_TEXT = 1;
    public const int TUTE_INDEX_NUM = 2;
    public const int MAX_LOADING_TUTE_TIME = 4000;
    public const int MAX_LOADING_TRANSITION_TIME = 1000;
    public const int TUTE_TEXT_WIDTH = 200;
    /// <summary>
    /// Equals the number of rows in LOADING_TUTES (13).
    /// </summary>
    public const int TUTE_RANDOM_MESSAGE_NUM = 13;

    // Stats shown on the loading screen per event type
    public readonly short[] LOADING_STATS_SPRINT = { 34, 32 };
    public readonly short[] LOADING_STATS_CIRCUIT = { 33, 34, 32 };
    public readonly short[] LOADING_STATS_KO = { 33, 34, 32 };
    public readonly short[] LOADING_STATS_CAMERA = { 368, 32 };
    public readonly short[] LOADING_STATS_BOUNTY = { 369, 32 };
    public readonly short[] LOADING_STATS_TAKEOUT = { 36, 32 };
    public readonly short[] LOADING_STATS_BOSS = { 36, 32 };
    public readonly short[] LOADING_STATS_BATTLE = { 36, 32 };
    public readonly short[] LOADING_STATS_TUTORIAL = { 36 };

    // Loading Tutorial text system
    public readonly int[,] LOADING_TUTES = {
        { 386, 509 },
        { 383, 473 },
        { 384, 478 },
        { 379, 506 },
        { 380, 507 },
        { 381, 508 },
        { 382, 508 },
        { 385, 481 },
        { 385, 482 },
        { 387, 476 },
        { 387, 477 },
        { 388, 474 },
        { 389, 474 },
    };

    private int m_loadingTuteFixedText;
    private int m_loadingTuteRandomIndex = -1;
    private int m_loadingTuteTime = 0;
    private int m_loadingTransitionTime = 0;

    // Load masks
    public const sbyte LOAD_APPENGINE_STARTUP = 1 << 0;
    /// <summary>
    /// These masks are single bits tested with &amp; in load and matched against the mask column of
    /// IMAGE_IDS, so several can be passed at once. createAppEngine passes 1 | 2 = 3.
    /// </summary>
    public const sbyte LOAD_APPENGINE = 1 << 1;
    public const sbyte LOAD_SCENEMENU = 1 << 2;
    public const sbyte LOAD_SCENEGAME = 1 << 3;
    // Scene unload masks
    public const long UNLOAD_SCENEGAME = -7L;

    // Miscellaneous

    // Increment this number each time new items are added to the RMS data store.  Need to decrement this 
    // any time you want to switch off the newly added code (for testing)

    // We check against this, needs to be changed each time the data save file has a new feature installed!!!!!

    private const int SETTINGS_VERSION = 58;

    // If a different version is read from the device's storage then it tries to load the file using that version's rules
    // as opposed to the current version.

    // We check against this, the minimum version data savefile that we can support.
    private const int MINIMUM_SUPPORTED_SETTINGS_VERSION = 57;

    /// <summary>
    /// Version 57 records have no tracking flag. loadRMSAppSettings reads the flag only from
    /// version 58 on, while every save writes the version-58 layout.
    /// </summary>
    private const int SETTINGS_VERSION_FOR_TRACKING = 58;

    // Sound groups

    public const int SOUND_GROUP_BGM = 0;
    public const int SOUND_GROUP_UI = 1;
    public const int SOUND_GROUP_FX = 2;
    public const int SOUND_GROUP_ENGINE = 3;
    public const int SOUND_GROUP_COLLISIONS = 4;
    public const int SOUND_GROUP_ROAD = 5;
    public const int SOUND_GROUP_POLICE_0 = 6;
    public const int SOUND_GROUP_POLICE_1 = 7;
    public const int SOUND_GROUP_POLICE_2 = 8;
    public const int SOUND_GROUP_POLICE_3 = 9;
    public const int SOUND_GROUP_CIV_HORN = 10;
    public const int SOUND_GROUP_CIV_WHOOSH = 11;
    /// <summary>
    /// The MediaManager is created with this many groups, numbered 0 to 11.
    /// </summary>
    public const int SOUND_GROUP_COUNT = 12;

    #endregion

    #region DEFAULTS

    // Default game settings

    // Default number of laps for Quick Race option is 3

    private const sbyte QUICKRACE_NUM_LAPS = 3;

    // Default starting cash level for career mode is 25,000
    private const int CAREER_INITIAL_WALLET = 25000;

    #endregion

    #region Constants

    // Constants for type tuner shop. First we differentiate between Performance and Visual upgrades.

    // Second level, there's nothing in here but a few constants setting our array index in the order we want to set variables from other data structures
    public const int ACC_TYPE_PERF = 0;
    public const int ACC_TYPE_VISUALS = 1;
    public const int ACC_TYPE_NUM = 2;

    public const int ACC_PERF_ENGINE = 0;
    public const int ACC_PERF_TRANSMISSION = 1;
    public const int ACC_PERF_TYRES = 2;
    public const int ACC_PERF_NITRO = 3;

    public const int TUNERSHOP_PERF_NUM_ACC = 4;

    public const int ACC_VIS_BODYKIT = 0;
    public const int ACC_VIS_PAINTJOB = 1;
    public const int ACC_VIS_SPOILER = 2;
    public const int ACC_VIS_SUSHEIGHT = 3;
    public const int ACC_VIS_VINYLS = 4;
    public const int ACC_VIS_WHEELS = 5;

    public const int TUNERSHOP_VIS_NUM_ACC = 6;

    public const sbyte MAX_CARS = 40;

    // Race types
    public const int RACE_TYPE_TUTORIAL = 0;
    public const int RACE_TYPE_QUICK = 1;
    public const int RACE_TYPE_CAREER = 2;
    public const int RACE_TYPE_MULTIPLAYER = 3;

    public const int APPS_PER_CAR = 4;

    // Career layout
    public const int NUM_CAREER_SECTORS = 3;
    /// <summary>
    /// Three sectors of eight events make 24. The fourth sector, counted with the bonus, is also
    /// walked by cheatProgression, and its event count sizes the drift score records.
    /// </summary>
    public const int NUM_CAREER_SECTORS_WITH_BONUS = 4;
    public const int NUM_EVENTS_PER_CAREER_SECTOR = 8;
    public const int NUM_CAREER_EVENTS = 24;

    /// <summary>
    /// Eight single-bit values, from 1 to 128.
    /// </summary>
    public const int LEVEL_1 = 1 << 0;
    public const int LEVEL_2 = 1 << 1;
    public const int LEVEL_3 = 1 << 2;
    public const int LEVEL_4 = 1 << 3;
    public const int LEVEL_5 = 1 << 4;
    public const int LEVEL_6 = 1 << 5;
    public const int LEVEL_7 = 1 << 6;
    public const int LEVEL_8 = 1 << 7;

    public const int ALREADY_CLEARED_SCALE_F = 0x00004000;

    /// <summary>
    /// Four rows of eight, matching NUM_CAREER_SECTORS_WITH_BONUS by NUM_EVENTS_PER_CAREER_SECTOR.
    /// </summary>
    public readonly int[,] CAREER_PROGRESSION = {
        { 0, 1, 2, 4, 8, 16, 32, 64 },
        { 0, 1, 2, 4, 8, 8, 8, 112 },
        { 0, 1, 1, 1, 14, 16, 32, 64 },
        { 0, 1, 2, 4, 8, 0, 0, 0 }
    };

    #endregion

    #region Tutorial Text

    public const int TIMES_TO_SHOW_CALL_TO_ACTION = 3;
    public const int NUM_TUTORIAL_STARTUPS = 1;

    public const int NUM_DRIFT_SECTORS = 1;
    public const int NUM_TUTORIAL_SECTORS = 1;
    public const int NUM_MULTIPLAYER_SECTORS = 1;

    #endregion

    private const int MAX_CASH = 99999999;

    #region Game Data

    // Splines
    private int[][] m_splineBoundingBoxes;
    /// <summary>
    /// Holds one bounding box and one node list per 'spline' row of splines.txt.
    /// getSplineBoundingBox and getSplineNodes index them in file order.
    /// </summary>
    private int[][][] m_splineNodes;

    // Cars
    private short[] m_carMakes;
    /// <summary>
    /// These per-car tables are parallel and indexed by row of cars.txt. The short fields are
    /// truncated from the parsed int.
    /// </summary>
    private short[] m_carDescriptions;
    private short[] m_carSectors;
    private short[] m_carMeshChassisResIDs;
    private short[] m_carMeshLODResIDs;
    private short[] m_carTextureResIDs;
    private short[] m_carTextureBodykitResIDs;
    private short[] m_carLockSector;
    private short[] m_carLockEvent;
    private int[] m_carLockStylepoints;
    private int[] m_carPrices;
    private int[] m_carUpgradeScales;
    private int[] m_carFlags;
    private int[] m_carDefaultColor;
    private int[] m_carDefaultWheelMeshId;
    private int[] m_carChassisYMin;
    private int[] m_carChassisYMax;
    private int[] m_carChassisBodykitYMin;
    private int[] m_carChassisBodykitYMax;
    private int[] m_carParamTyres;
    private int[] m_carParamSteeringInc;
    private int[] m_carParamSteeringRecentreInc;
    private int[] m_carParamSteeringMax;
    private int[] m_carParamRollOffset;
    private int[] m_carParamRollSlope;
    private int[] m_carParamRollSteer;
    private sbyte[] m_carNumGears;
    private int[][] m_carGearAccels;
    private int[][] m_carGearMaxSpeeds;
    private int[][] m_carGearMinSpeeds;
    private int[] m_carEngineSoundHi;
    private int[] m_carEngineSoundMed;
    private int[] m_carEngineSoundLo;

    // Objects
    private short[] m_objectCarTypes;
    private short[] m_objectMeshIds;
    private short[] m_objectFlags;
    private short[] m_objectCosts;
    private int[] m_objectWeights;
    private int[] m_objectHealthMultipliers;
    private int[] m_objectColors;

    // Sectors
    private Sector[] m_sectorArray;

    /// <summary>
    /// Dispose clears every entry.
    /// </summary>
    private Appearance[] m_appLibrary;

    #endregion

    #region Scoping Effect System

    // Scene types
    public const int SCOPE_NORMAL = 1 << 0;
    // Scope post render applied to all normal scenes
    public const int SCOPE_POST_RENDER = 1 << 1;
    // Scene types that set screen pipe to write to window, not frame buffer
    public const int SCOPE_WINDOW = 1 << 2;
    // Underneath or over the nitro fill gauge
    public const int SCOPE_NITRO_UNDER = 1 << 3;
    public const int SCOPE_NITRO_OVER = 1 << 4;
    public const int SCOPE_LOADING = 1 << 5;
    public const int SCOPE_MAP = 1 << 6;
    public const int SCOPE_LOADING_PRE = 1 << 7;
    public const int SCOPE_LOADING_POST_PRE = 1 << 8;
    // filter modify screenpipe
    public const int SCOPE_HUD_SPEEDBREAKERFILL = 1 << 9;
    // activate filter blend to texture
    public const int SCOPE_MENU_GRADIENT = 1 << 10;
    public const int SCOPE_MENU_ON_TEXT = 1 << 11;
    public const int SCOPE_MENU_CAR_SELECT_FRAME = 1 << 12;
    public const int SCOPE_MENU_SOUND_METER = 1 << 13;

    private PostEffects s_postEffects = new();

    #endregion

    private float[] s_tempFloat4;
    private float[] s_tempFloat16;
    private Transform s_tempTransform = new();
    private Transform s_tempTransform2 = new();

    #region Loop

    // Game keys handed to Scene.processKeys, as bits of the held-keys mask and as buffered presses.
    public const int KEY_UP = 1;
    public const int KEY_DOWN = 2;
    public const int KEY_LEFT = 4;
    public const int KEY_RIGHT = 8;
    public const int KEY_FIRE = 16;
    public const int KEY_BACK = 32;

    /// <summary>
    /// stopThread and endGame clear this. Once it is false, runLoop destroys the app that owns this
    /// engine on its next step.
    /// </summary>
    public bool m_gameRunning;
    /// <summary>
    /// Starts true, so runLoop does nothing until resumeGame. pauseGame and resumeGame return at
    /// once when it already has the value they set.
    /// </summary>
    public bool m_paused;
    public MonkeyApp m_midlet;

    public static AppEngine getCanvas() => AppEngine_instance;
    public MediaManager getMediaManager() => m_mediaManager;
    public QuadEffectManager getQuadEffectManager() => m_quadEffectManager;
    public ResourceManager getResourceManager() => m_resourceManager;
    public AnimationManager3D getAnimationManager3D() => m_animationManager3D;
    public Graphics3D getGraphics3D() => m_graphics3D;
    /// <summary>
    /// Shifting right by one halves the width and drops any remainder: both 480 and 481 give 240.
    /// </summary>
    public int getHalfWidth() => getWidth() >> 1;

    /// <summary>
    /// One step of the game: a queued scene change is performed first, then the pointer events and
    /// key presses gathered since the last step go to the scene, which is updated, followed by the
    /// menus, fades and media. SceneGame steps the window, title and loading screen itself.
    /// </summary>
    public void runLoop(int milliseconds) {
        // Once a game started by its MonkeyApp has ended, the app is destroyed.
        if (!m_gameRunning && m_midlet != null && m_midlet.m_engine == this) {
            m_midlet.destroyApp(true);
            return;
        }
        // The scene ID is cleared before the change is made, so a change queued from inside
        // performChangeScene stays queued for the next step. This runs ahead of the pause check,
        // so a queued change happens even while paused.
        if (s_nextScene != -1) {
            int sceneID = s_nextScene;
            s_nextScene = -1;
            performChangeScene(sceneID, s_nextSceneState);
        }
        // While paused or without a scene, nothing is drained. Pointer events keep collecting in
        // the current bank up to MAX_POINTER_QUEUE, and key presses up to KEY_BUFFER_LENGTH.
        if (m_paused || m_currentScene == null) {
            return;
        }
        // Caps the step at MAX_FRAMETIME, so one long gap, such as after a resume, does not
        // advance the scene by the whole stall.
        int timeStep = Math.min(milliseconds, MAX_FRAMETIME);

        // The filled bank is swapped out under the lock, so the callbacks go on filling the other.
        m_mutex.@lock();
        // The bank toggles between 0 and 1. The new fill bank's count is zeroed here, so the
        // callbacks start it empty, while 'bank' belongs to this step. If bank 0 held five events,
        // the callbacks now write to bank 1 from index 0.
        int bank = m_pointerQueueBuffer;
        m_pointerQueueBuffer = bank ^ 1;
        m_pointerQueueIndexes[bank ^ 1] = 0;
        int keysDown = s_keysPressedDown;
        int keyCount = s_keyBufferIndex;
        // Copies at most KEY_BUFFER_LENGTH entries into the 16-slot scratch array. The held mask
        // above is a snapshot taken under the same lock.
        int[] keys = s_tempInt16;
        for (int i = 0; i < keyCount; i++) {
            keys[i] = s_keyBuffer[i];
        }
        s_keyBufferIndex = 0;
        m_mutex.unlock();

        if (isVideoPlaying()) {
            // Any release or back/fire press leaves the video, which has no player of its own here.
            for (int i = 0; i < m_pointerQueueIndexes[bank]; i++) {
                // Message 2 is the release queued by pointerReleased.
                if (m_pointerQueueEvents[bank][i] == 2) {
                    m_videoPlayer.stop();
                }
            }
            for (int i = 0; i < keyCount; i++) {
                // Buffered entries are single KEY_* bits, so this test matches a BACK or FIRE
                // press.
                if ((keys[i] & (KEY_BACK | KEY_FIRE)) != 0) {
                    m_videoPlayer.stop();
                }
            }
        } else {
            // Each event goes, in queue order, to the icon menu, then the swipe tracker, then the
            // scene.
            for (int i = 0; i < m_pointerQueueIndexes[bank]; i++) {
                iconMenuPointer(m_pointerQueueEvents[bank][i], m_pointerQueueXs[bank][i], m_pointerQueueYs[bank][i], m_pointerQueuePointerNums[bank][i]);
                swipePointer(m_pointerQueueEvents[bank][i], m_pointerQueueXs[bank][i], m_pointerQueueYs[bank][i], m_pointerQueuePointerNums[bank][i]);
                m_currentScene.processPointer(m_pointerQueueEvents[bank][i], m_pointerQueueXs[bank][i], m_pointerQueueYs[bank][i],
                    m_pointerQueuePointerNums[bank][i], m_pointerQueueTapCounts[bank][i]);
            }
            // The scene gets the held mask, the copied presses and their count. Entries past
            // keyCount in the scratch array are left over from earlier steps.
            m_currentScene.processKeys(keysDown, keys, keyCount);
        }
        // Empties the bank just read, so it is clean when runLoop next hands it to the callbacks.
        m_pointerQueueIndexes[bank] = 0;

        // The scene update and every overlay update below use the capped step.
        m_currentScene.update(timeStep);
        if (m_curScene != 1) {
            updateTitle(timeStep);
            updateWindow(timeStep);
            updateLoading(timeStep);
        }
        updateIconMenu(timeStep);
        updateCarMenu(timeStep);
        updateFade(timeStep);
        updateVideo(timeStep);
        // Null until the startup load creates the jukebox.
        if (m_mediaJukebox != null) {
            m_mediaJukebox.update();
        }
    }

    /// <summary>
    /// Reached through Game1's repaint/serviceRepaints: the scene draws itself with its title,
    /// window and menus, then the fade goes over everything.
    /// </summary>
    protected override void paint(Graphics g) {
        // Set first, so drawing done through SDKUtils during render goes to this frame's Graphics.
        SDKUtils.setGraphics(g);
        if (m_currentScene != null) {
            m_currentScene.render(g);
        }
        // Drawn after the scene so the fade covers it.
        if (s_fading) {
            renderFade(g);
        }
    }

    /// <summary>
    /// Moves the fade one step and stops once the level reaches 0 or 255. Nothing happens when no
    /// fade is running or the target is already reached. The level is the low byte of s_fadeColour,
    /// and delta is s_fadeStep * timeStep * 255 / (1000 &lt;&lt; 16), at least 1. With s_fadeStep
    /// 65536 and a 100 ms step, delta is 1671168000 / 65536000 = 25, so a fade down from 255
    /// reaches 230.
    /// </summary>
    private void updateFade(int timeStep) {
        if (!s_fading || s_fadeColorReached) {
            return;
        }
        // s_fadeStep is the share of the full 0..255 range covered per second, in 16.16.
        int level = s_fadeColour & 0xFF;
        // The product is formed as a long because larger steps push it past the int range. The
        // floor of 1 keeps very short steps from stalling the fade.
        int delta = Math.max(1, (int)(((long)s_fadeStep * timeStep * 255) / (1000L << 16)));
        level += s_fadeDir * delta;
        // Any overshoot is clamped, and the reached flag makes later calls return at the first
        // check.
        if (level <= 0 || level >= 255) {
            level = Math.max(0, Math.min(255, level));
            s_fadeColorReached = true;
        }
        // The same level goes into red, green and blue, which gives grey: level 128 gives
        // 0x808080.
        s_fadeColour = (level << 16) | (level << 8) | level;
    }

    /// <summary>
    /// Because m_gameRunning is now false, runLoop also destroys the owning app on its next step.
    /// </summary>
    public void stopThread() {
        m_gameRunning = false;
        if (m_gameThread is AppEngineThread thread) {
            thread.setDone();
        }
        m_gameThread = null;
    }

    /// <summary>
    /// Suspends the scene, the jukebox and the media manager, in that order. A second call while
    /// paused does nothing.
    /// </summary>
    public void pauseGame() {
        if (m_paused) {
            return;
        }
        m_paused = true;
        if (m_currentScene != null) {
            m_currentScene.pause();
        }
        if (m_mediaJukebox != null) {
            m_mediaJukebox.suspend();
        }
        if (m_mediaManager != null) {
            m_mediaManager.suspend();
        }
    }

    /// <summary>
    /// Resumes in the reverse order of pauseGame: the media manager, then the jukebox only when it
    /// has tracks, then the scene.
    /// </summary>
    public void resumeGame() {
        if (!m_paused) {
            return;
        }
        m_paused = false;
        if (m_mediaManager != null) {
            m_mediaManager.resume();
        }
        if (m_mediaJukebox != null && m_mediaJukebox.getTrackCount() > 0) {
            m_mediaJukebox.resume();
        }
        if (m_currentScene != null) {
            m_currentScene.resume();
        }
    }

    /// <summary>
    /// Both record stores are written before the running flag is cleared.
    /// </summary>
    public void endGame() {
        saveRMSAppSettings();
        saveRMSGameData();
        // runLoop destroys the app on its next step.
        m_gameRunning = false;
    }

    #endregion

    #region Input

    /// <summary>
    /// Maps an XNA Keys value to one KEY_* bit. Arrows or WASD give the directions, Enter or Space
    /// give FIRE, and Backspace (Keys.Back) gives BACK. Every other code gives 0.
    /// </summary>
    private static int toGameKey(int keyCode) {
        switch ((Microsoft.Xna.Framework.Input.Keys)keyCode) {
            case Microsoft.Xna.Framework.Input.Keys.Up:
            case Microsoft.Xna.Framework.Input.Keys.W:
                return KEY_UP;
            case Microsoft.Xna.Framework.Input.Keys.Down:
            case Microsoft.Xna.Framework.Input.Keys.S:
                return KEY_DOWN;
            case Microsoft.Xna.Framework.Input.Keys.Left:
            case Microsoft.Xna.Framework.Input.Keys.A:
                return KEY_LEFT;
            case Microsoft.Xna.Framework.Input.Keys.Right:
            case Microsoft.Xna.Framework.Input.Keys.D:
                return KEY_RIGHT;
            case Microsoft.Xna.Framework.Input.Keys.Enter:
            case Microsoft.Xna.Framework.Input.Keys.Space:
                return KEY_FIRE;
            case Microsoft.Xna.Framework.Input.Keys.Back:
                return KEY_BACK;
        }
        return 0;
    }

    /// <summary>
    /// Unmapped keys are ignored before the lock is taken. A mapped press sets its held bit and is
    /// buffered while fewer than KEY_BUFFER_LENGTH presses are waiting, so a ninth press in one
    /// step keeps only its held bit.
    /// </summary>
    internal override void keyPressed(int keyCode) {
        int key = toGameKey(keyCode);
        if (key == 0) {
            return;
        }
        m_mutex.@lock();
        s_keysPressedDown |= key;
        if (s_keyBufferIndex < KEY_BUFFER_LENGTH) {
            s_keyBuffer[s_keyBufferIndex++] = key;
        }
        m_mutex.unlock();
    }

    /// <summary>
    /// An unmapped code gives 0, and ~0 has every bit set, so the mask is left unchanged.
    /// </summary>
    internal override void keyReleased(int keyCode) {
        m_mutex.@lock();
        s_keysPressedDown &= ~toGameKey(keyCode);
        m_mutex.unlock();
    }

    /// <summary>
    /// Messages 1, 2 and 3 stand for press, release and drag. runLoop reads 2 as a release while a
    /// video plays.
    /// </summary>
    public override void pointerPressed(int x, int y, int pointerNum, int tapCount) => queuePointer(1, x, y, pointerNum, tapCount);
    public override void pointerReleased(int x, int y, int pointerNum, int tapCount) => queuePointer(2, x, y, pointerNum, tapCount);
    public override void pointerDragged(int x, int y, int pointerNum, int tapCount) => queuePointer(3, x, y, pointerNum, tapCount);

    /// <summary>
    /// Adds a Scene.PointerEvent message to the bank being filled; once the bank is full further
    /// events of that step are dropped.
    /// </summary>
    private void queuePointer(int message, int x, int y, int pointerNum, int tapCount) {
        m_mutex.@lock();
        int bank = m_pointerQueueBuffer;
        int index = m_pointerQueueIndexes[bank];
        // When the bank already holds MAX_POINTER_QUEUE (50) entries, the event is dropped. The
        // count grows only after all five values are stored.
        if (index < MAX_POINTER_QUEUE) {
            m_pointerQueueEvents[bank][index] = message;
            m_pointerQueueXs[bank][index] = x;
            m_pointerQueueYs[bank][index] = y;
            m_pointerQueuePointerNums[bank][index] = pointerNum;
            m_pointerQueueTapCounts[bank][index] = tapCount;
            m_pointerQueueIndexes[bank] = index + 1;
        }
        m_mutex.unlock();
    }

    /// <summary>
    /// Empties both the held mask and the buffered presses. A key still held down is not in the
    /// mask again until keyPressed reports it anew.
    /// </summary>
    public void clearKeysPressedDown() {
        s_keysPressedDown = 0;
        s_keyBufferIndex = 0;
    }

    public void clearCommandKeys() {
        s_commandPressedDown = 0;
        s_rightCommandFlashID = 0;
        s_leftCommandFlashID = 0;
    }

    #endregion

    #region Loading

    // Shared interface sounds every scene plays (group SOUND_GROUP_UI) and the music tracks of the
    // jukebox (group SOUND_GROUP_BGM), as media event IDs.
    private static readonly int[] UI_SOUND_EVENTS = { 4, 5, 6, 7 };
    /// <summary>
    /// Both transition sounds are in UI_SOUND_EVENTS, so loadSounds loads them and unloadSounds
    /// frees them.
    /// </summary>
    private const int SOUND_TRANS_IN = 6;
    private const int SOUND_TRANS_OUT = 7;
    private static readonly int[] BGM_TRACK_EVENTS = { 0, 1, 2, 3 };
    // The quad table of every overlay group (soft keys, windows, title, menus, HUD).
    private const int QUAD_TABLE_RES_ID = 404;

    /// <summary>
    /// A stack of start times for nested timing, 16 deep. Deeper calls still move s_timerDepth but
    /// record and print nothing.
    /// </summary>
    private static readonly long[] s_timerStarts = new long[16];
    private static int s_timerDepth;

    public static void timerBegin() {
        if (s_timerDepth < s_timerStarts.Length) {
            s_timerStarts[s_timerDepth] = midp.System.currentTimeMillis();
        }
        s_timerDepth++;
    }

    /// <summary>
    /// Pops one level and prints the time since the matching timerBegin. Nested calls print the
    /// inner timing first: begin, begin, end, end uses slots 0 and 1, then 1 and 0. An unmatched
    /// call at depth 0 goes to -1, prints nothing and is set back to 0.
    /// </summary>
    public static void timerEnd(string label) {
        s_timerDepth--;
        if (s_timerDepth >= 0 && s_timerDepth < s_timerStarts.Length) {
            midp.System.println(label + ": " + (midp.System.currentTimeMillis() - s_timerStarts[s_timerDepth]) + " ms");
        }
        s_timerDepth = Math.max(0, s_timerDepth);
    }

    /// <summary>
    /// Loads what the mask names. LOAD_APPENGINE_STARTUP: fonts in FONT_* order, the string table,
    /// the string buffers, the game tables, the saved stores and the media manager.
    /// LOAD_APPENGINE: the caches and the appearance library. Images of IMAGE_IDS whose mask
    /// shares a bit with loadMask are loaded as well.
    /// </summary>
    private void load(int loadMask) {
        timerBegin();
        if ((loadMask & LOAD_APPENGINE_STARTUP) != 0) {
            // Reads font0.txt to font14.txt, so file i becomes FONT_* index i.
            s_fonts = new object[NUM_FONTS];
            for (int i = 0; i < NUM_FONTS; i++) {
                s_fonts[i] = SDKFont.load("font" + i + ".txt");
            }
            SDKUtils.loadStringTable("strings.txt");
            for (int i = 0; i < MAX_GETSTRING_BUFFERS; i++) {
                m_sdkStringInstances[i] = new SDKStringIM();
            }
            initTempStringBuffers();
            initWraps();
            m_windowCurPageString = new SDKStringIM();
            m_windowNumPageString = new SDKStringIM();
            resetScrollers();

            // The order of these calls matters. loadUpgrades sizes each carLevelArray with
            // getNumCars after the cars are read, and loadSectors sets m_numTracks. All of these
            // tables must exist before loadRMSGameData, whose reset sizes the saved progress from
            // them.
            loadCars();
            loadUpgrades();
            loadSectors();
            loadSplines();
            loadTracks();
            loadObjects();

            // Settings are read before the media manager exists, so its volumes use the saved
            // values.
            loadRMSAppSettings();
            loadRMSGameData();

            m_mediaManager = new MediaManager(SOUND_GROUP_COUNT);
            m_mediaManager.setMusicGroup(SOUND_GROUP_BGM);
            m_mediaManager.setVolume(1.0f);
            m_mediaManager.setSFXVolume(m_sfxVolume);
            // Music plays at three quarters of the stored value, so 0.7 becomes 0.525.
            m_mediaManager.setMusicVolume(0.75f * m_musicVolume);
            m_mediaJukebox = new JukeboxBGM(m_mediaManager, SOUND_GROUP_BGM);
            m_startupDone = true;
        }
        if ((loadMask & LOAD_APPENGINE) != 0) {
            // The quad table is read before the cache and the appearance library are set up.
            m_quadEffectManager.loadQuadData(ResourceManager.loadBinaryFile(QUAD_TABLE_RES_ID));
            initCache();
            initAppearanceLibrary();
        }
        // IMAGE_IDS holds id and mask pairs and ends at an id of -1. With loadMask 3, an image
        // whose mask is 2 loads and one whose mask is 4 does not. Each loaded image adds one to
        // IMAGE_COUNT.
        for (int i = 0; IMAGE_IDS[i] != -1; i += 2) {
            if ((IMAGE_IDS[i + 1] & loadMask) != 0) {
                AnimationManager.loadImage(m_resourceManager, (int)IMAGE_IDS[i]);
                IMAGE_COUNT++;
            }
        }
        timerEnd("AppEngine.load");
    }

    /// <summary>
    /// Drops the images of IMAGE_IDS whose mask shares a bit with unloadMask; UNLOAD_SCENEGAME keeps
    /// those of LOAD_APPENGINE and LOAD_SCENEMENU.
    /// </summary>
    public void unloadImages(ulong unloadMask) {
        // Walks the same id and mask pairs as load. With unloadMask 8, images tagged 8 or 10 are
        // removed and one tagged 2 stays; each match lowers IMAGE_COUNT by one.
        for (int i = 0; IMAGE_IDS[i] != -1; i += 2) {
            if (((ulong)IMAGE_IDS[i + 1] & unloadMask) != 0) {
                m_animManData.images.Remove((int)IMAGE_IDS[i]);
                IMAGE_COUNT--;
            }
        }
    }

    /// <summary>
    /// Releases what the race scene loaded into the engine: its images and the race car's tables.
    /// </summary>
    public void unloadSceneGame() {
        // UNLOAD_SCENEGAME is -7, which is ~6: every bit set except LOAD_APPENGINE (2) and
        // LOAD_SCENEMENU (4). The unchecked cast keeps the bits, giving 0xFFFFFFFFFFFFFFF9. An
        // image whose mask has any other bit, such as LOAD_SCENEGAME (8), is dropped even if it
        // also carries one of the two kept bits.
        unloadImages(unchecked((ulong)UNLOAD_SCENEGAME));
        // The raced car's gear tables go back to empty arrays.
        m_carNowRacingGearAccels = new int[0];
        m_carNowRacingGearMaxSpeeds = new int[0];
        m_carNowRacingGearMinSpeeds = new int[0];
    }

    /// <summary>
    /// (Re)reads the clip table of the 3D animations.
    /// </summary>
    public void loadAnimManager3D() {
        m_animationManager3D = new AnimationManager3D();
    }

    /// <summary>
    /// Loads the UI sounds on every call. It adds the four music tracks only while the jukebox has
    /// none, so repeated calls do not add them twice, and then resumes the jukebox.
    /// </summary>
    public void loadSounds() {
        for (int i = 0; i < UI_SOUND_EVENTS.Length; i++) {
            m_mediaManager.loadMedia(SOUND_GROUP_UI, UI_SOUND_EVENTS[i], 1);
        }
        if (m_mediaJukebox.getTrackCount() == 0) {
            for (int i = 0; i < BGM_TRACK_EVENTS.Length; i++) {
                m_mediaJukebox.addTrack(BGM_TRACK_EVENTS[i]);
            }
        }
        m_mediaJukebox.resume();
    }

    /// <summary>
    /// Suspends the jukebox and frees the UI sounds. The jukebox keeps its tracks for the next
    /// loadSounds.
    /// </summary>
    public void unloadSounds() {
        m_mediaJukebox.suspend();
        for (int i = 0; i < UI_SOUND_EVENTS.Length; i++) {
            m_mediaManager.freeMedia(SOUND_GROUP_UI, UI_SOUND_EVENTS[i]);
        }
    }

    public void playTransInSound() => m_mediaManager.playMedia(SOUND_GROUP_UI, SOUND_TRANS_IN, 100);
    public void playTransOutSound() => m_mediaManager.playMedia(SOUND_GROUP_UI, SOUND_TRANS_OUT, 100);

    /// <summary>
    /// Reads a table of Content/data: one entry per line of whitespace-separated values, '#' lines
    /// and blank lines skipped.
    /// </summary>
    private static string[][] readDataFile(string name) {
        global::System.Collections.Generic.List<string[]> lines = new();
        // The file is opened through TitleContainer, so a missing file throws and stops the load.
        using (global::System.IO.StreamReader reader = new(Microsoft.Xna.Framework.TitleContainer.OpenStream("Content/data/" + name))) {
            string line;
            while ((line = reader.ReadLine()) != null) {
                // Trimming comes first, so indented '#' lines are skipped too. A null separator
                // list splits on any whitespace, and RemoveEmptyEntries drops the gaps, so
                // '12\t0x1F   7' gives three fields.
                line = line.Trim();
                if (line.Length != 0 && line[0] != '#') {
                    lines.Add(line.Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }
        return lines.ToArray();
    }

    /// <summary>
    /// Values starting with a lowercase '0x' are read as unsigned hex and then reinterpreted as
    /// int, so '0xFF000000' gives -16777216. All other values go through int.Parse, which accepts a
    /// leading minus and throws on anything else.
    /// </summary>
    private static int parseInt(string value) {
        if (value.StartsWith("0x")) {
            return (int)uint.Parse(value.Substring(2), global::System.Globalization.NumberStyles.HexNumber);
        }
        return int.Parse(value);
    }

    /// <summary>
    /// Each row of cars.txt is one car, numbered by row. A row has 29 fixed fields in the
    /// assignment order below, then a gear count, then accel, max speed and min speed for each gear
    /// in turn. A four-gear car therefore has 30 + 12 = 42 fields, and a shorter row throws when an
    /// index runs past its end.
    /// </summary>
    private void loadCars() {
        string[][] rows = readDataFile("cars.txt");
        int n = rows.Length;
        m_carMakes = new short[n]; m_carDescriptions = new short[n]; m_carSectors = new short[n];
        m_carMeshChassisResIDs = new short[n]; m_carMeshLODResIDs = new short[n];
        m_carTextureResIDs = new short[n]; m_carTextureBodykitResIDs = new short[n];
        m_carLockSector = new short[n]; m_carLockEvent = new short[n]; m_carLockStylepoints = new int[n];
        m_carPrices = new int[n]; m_carUpgradeScales = new int[n]; m_carFlags = new int[n];
        m_carDefaultColor = new int[n]; m_carDefaultWheelMeshId = new int[n];
        m_carChassisYMin = new int[n]; m_carChassisYMax = new int[n];
        m_carChassisBodykitYMin = new int[n]; m_carChassisBodykitYMax = new int[n];
        m_carParamTyres = new int[n]; m_carParamSteeringInc = new int[n]; m_carParamSteeringRecentreInc = new int[n];
        m_carParamSteeringMax = new int[n]; m_carParamRollOffset = new int[n]; m_carParamRollSlope = new int[n];
        m_carParamRollSteer = new int[n]; m_carEngineSoundHi = new int[n]; m_carEngineSoundMed = new int[n];
        m_carEngineSoundLo = new int[n]; m_carNumGears = new sbyte[n];
        m_carGearAccels = new int[n][]; m_carGearMaxSpeeds = new int[n][]; m_carGearMinSpeeds = new int[n][];
        for (int i = 0; i < n; i++) {
            string[] r = rows[i];
            int f = 0;
            m_carMakes[i] = (short)parseInt(r[f++]);
            m_carDescriptions[i] = (short)parseInt(r[f++]);
            m_carSectors[i] = (short)parseInt(r[f++]);
            m_carMeshChassisResIDs[i] = (short)parseInt(r[f++]);
            m_carMeshLODResIDs[i] = (short)parseInt(r[f++]);
            m_carTextureResIDs[i] = (short)parseInt(r[f++]);
            m_carTextureBodykitResIDs[i] = (short)parseInt(r[f++]);
            m_carLockSector[i] = (short)parseInt(r[f++]);
            m_carLockEvent[i] = (short)parseInt(r[f++]);
            m_carLockStylepoints[i] = parseInt(r[f++]);
            m_carPrices[i] = parseInt(r[f++]);
            m_carUpgradeScales[i] = parseInt(r[f++]);
            m_carFlags[i] = parseInt(r[f++]);
            m_carDefaultColor[i] = parseInt(r[f++]);
            m_carDefaultWheelMeshId[i] = parseInt(r[f++]);
            m_carChassisYMin[i] = parseInt(r[f++]);
            m_carChassisYMax[i] = parseInt(r[f++]);
            m_carChassisBodykitYMin[i] = parseInt(r[f++]);
            m_carChassisBodykitYMax[i] = parseInt(r[f++]);
            m_carParamTyres[i] = parseInt(r[f++]);
            m_carParamSteeringInc[i] = parseInt(r[f++]);
            m_carParamSteeringRecentreInc[i] = parseInt(r[f++]);
            m_carParamSteeringMax[i] = parseInt(r[f++]);
            m_carParamRollOffset[i] = parseInt(r[f++]);
            m_carParamRollSlope[i] = parseInt(r[f++]);
            m_carParamRollSteer[i] = parseInt(r[f++]);
            m_carEngineSoundHi[i] = parseInt(r[f++]);
            m_carEngineSoundMed[i] = parseInt(r[f++]);
            m_carEngineSoundLo[i] = parseInt(r[f++]);
            // The gear count also sizes this car's three per-gear arrays.
            int gears = parseInt(r[f++]);
            m_carNumGears[i] = (sbyte)gears;
            m_carGearAccels[i] = new int[gears];
            m_carGearMaxSpeeds[i] = new int[gears];
            m_carGearMinSpeeds[i] = new int[gears];
            for (int g = 0; g < gears; g++) {
                m_carGearAccels[i][g] = parseInt(r[f++]);
                m_carGearMaxSpeeds[i][g] = parseInt(r[f++]);
                m_carGearMinSpeeds[i][g] = parseInt(r[f++]);
            }
        }
    }

    /// <summary>
    /// Reads a hierarchy of types, groups and items. A 'type' row opens a new type; a 'group' row
    /// (name, purchase sound) opens a group in the current type; an 'item' row (price, adjustment,
    /// mesh) adds an item to the current group. The file must start with a type row, and items must
    /// follow a group. After every row the current arrays are rebuilt from the lists, so they are
    /// complete once the last row is read.
    /// </summary>
    private void loadUpgrades() {
        global::System.Collections.Generic.List<UpgradeType> types = new();
        global::System.Collections.Generic.List<UpgradeGroup> groups = null;
        global::System.Collections.Generic.List<UpgradeItem> items = null;
        int numCars = getNumCars();
        foreach (string[] r in readDataFile("upgrades.txt")) {
            switch (r[0]) {
                case "type":
                    types.Add(new UpgradeType());
                    groups = new();
                    break;
                case "group":
                    UpgradeGroup group = new UpgradeGroup();
                    group.nameId = (short)parseInt(r[1]);
                    group.sfxPurchase = parseInt(r[2]);
                    // One upgrade level per car.
                    group.carLevelArray = new int[numCars];
                    groups.Add(group);
                    items = new();
                    break;
                case "item":
                    UpgradeItem item = new UpgradeItem();
                    item.price = parseInt(r[1]);
                    item.adjustmentF = parseInt(r[2]);
                    item.meshId = parseInt(r[3]);
                    items.Add(item);
                    break;
            }
            if (r[0] != "type" && groups.Count != 0) {
                groups[groups.Count - 1].itemArray = items.ToArray();
            }
            UpgradeType type = types[types.Count - 1];
            type.groupArray = groups.ToArray();
        }
        m_careerTunershopTypeArray = types.ToArray();
        // Each type then gets a menu with one item per group, named by the group's nameId.
        foreach (UpgradeType type in m_careerTunershopTypeArray) {
            type.menu = menuMake(type.groupArray.Length);
            foreach (UpgradeGroup group in type.groupArray) {
                menuAppendItem(type.menu, group.nameId);
            }
        }
    }

    /// <summary>
    /// A 'sector' row carries 14 values and starts a new sector. Every other row is an event of the
    /// latest sector: 21 fixed values, an opponent count, then appearance, colour and spoiler index
    /// for each opponent, so two opponents make 1 + 22 + 6 = 29 fields. The file must start with a
    /// sector row, and a sector needs at least one event row for its eventArray to be set.
    /// </summary>
    private void loadSectors() {
        global::System.Collections.Generic.List<Sector> sectors = new();
        global::System.Collections.Generic.List<Event> events = null;
        foreach (string[] r in readDataFile("sectors.txt")) {
            int f = 1;
            if (r[0] == "sector") {
                Sector s = new Sector();
                s.nameId = (short)parseInt(r[f++]);
                s.mapMinimarkerGroup = (short)parseInt(r[f++]);
                s.mapGroup = (short)parseInt(r[f++]);
                s.mapTransFlashAnim = (short)parseInt(r[f++]);
                s.mapTransSectorOutAnim = (short)parseInt(r[f++]);
                s.mapTransEventInAnim = (short)parseInt(r[f++]);
                s.mapStartPointIncompleteGroup = (short)parseInt(r[f++]);
                s.mapStartPointClearedGroup = (short)parseInt(r[f++]);
                s.mapStartPointPulseAnim = (short)parseInt(r[f++]);
                s.mapStartPointRotateAnim = (short)parseInt(r[f++]);
                s.mapTouchX = parseInt(r[f++]);
                s.mapTouchY = parseInt(r[f++]);
                s.mapTouchW = parseInt(r[f++]);
                s.mapTouchH = parseInt(r[f++]);
                sectors.Add(s);
                events = new();
                continue;
            }
            Event e = new Event();
            e.titleId = (short)parseInt(r[f++]);
            e.type = (byte)parseInt(r[f++]);
            e.trackId = (byte)parseInt(r[f++]);
            e.laps = (byte)parseInt(r[f++]);
            e.purse = parseInt(r[f++]);
            e.hotCarDamageLimit = parseInt(r[f++]);
            e.hotCarPlayerCar = parseInt(r[f++]);
            e.hotCarPlayerCarColor = parseInt(r[f++]);
            e.costTarget = parseInt(r[f++]);
            e.timerInterval = (short)parseInt(r[f++]);
            e.attackerDiffF = parseInt(r[f++]);
            e.requiredTakedowns = (short)parseInt(r[f++]);
            e.mapMiniMarker = (short)parseInt(r[f++]);
            e.mapTrackMesh = (short)parseInt(r[f++]);
            e.mapTrackStart = (short)parseInt(r[f++]);
            e.mapTrackEnd = (short)parseInt(r[f++]);
            e.diffMinF = parseInt(r[f++]);
            e.diffMaxF = parseInt(r[f++]);
            e.trafficScaleF = parseInt(r[f++]);
            e.trafficMax = (byte)parseInt(r[f++]);
            e.trafficFlags = (byte)parseInt(r[f++]);
            int opponents = parseInt(r[f++]);
            e.opponentArray = new int[opponents];
            e.opponentColorArray = new int[opponents];
            e.opponentSpoilerIndexArray = new int[opponents];
            for (int i = 0; i < opponents; i++) {
                e.opponentArray[i] = parseInt(r[f++]);
                e.opponentColorArray[i] = parseInt(r[f++]);
                e.opponentSpoilerIndexArray[i] = parseInt(r[f++]);
            }
            events.Add(e);
            // The sector's array is rebuilt after each event, so it is complete after the sector's
            // last event.
            sectors[sectors.Count - 1].eventArray = events.ToArray();
        }
        m_sectorArray = sectors.ToArray();
        m_numTracks = 0;
        foreach (Sector s in m_sectorArray) {
            foreach (Event e in s.eventArray) {
                // m_numTracks becomes the highest trackId plus one, not the number of track rows.
                // With trackIds 0, 3 and 5 it is 6, and it sizes the per-track records.
                m_numTracks = (sbyte)Math.max(m_numTracks, e.trackId + 1);
            }
        }
    }

    /// <summary>
    /// A 'spline' row's values are the bounding box of a new spline, and every row after it is one
    /// node of that spline. The node array is rebuilt after each row, so a spline without node rows
    /// gets an empty array. Node rows before the first spline row throw.
    /// </summary>
    private void loadSplines() {
        global::System.Collections.Generic.List<int[]> boxes = new();
        global::System.Collections.Generic.List<int[][]> splines = new();
        global::System.Collections.Generic.List<int[]> nodes = null;
        foreach (string[] r in readDataFile("splines.txt")) {
            int[] values = new int[r.Length - 1];
            for (int i = 0; i < values.Length; i++) {
                values[i] = parseInt(r[i + 1]);
            }
            if (r[0] == "spline") {
                boxes.Add(values);
                nodes = new();
                // This placeholder is replaced at the end of the same iteration.
                splines.Add(null);
            } else {
                nodes.Add(values);
            }
            splines[splines.Count - 1] = nodes.ToArray();
        }
        m_splineBoundingBoxes = boxes.ToArray();
        m_splineNodes = splines.ToArray();
    }

    /// <summary>
    /// Works in two passes: the first sizes the tables to the highest id plus one, and the second
    /// fills them by id. With ids 0, 2 and 5 the tables have six entries; ids 1, 3 and 4 keep car
    /// type and mesh -1, colour 0xFF000000 and zero for the rest. A repeated id keeps the values of
    /// its last row.
    /// </summary>
    private void loadObjects() {
        string[][] rows = readDataFile("objects.txt");
        int n = 0;
        foreach (string[] r in rows) {
            n = Math.max(n, parseInt(r[0]) + 1);
        }
        m_objectCarTypes = new short[n]; m_objectMeshIds = new short[n]; m_objectFlags = new short[n];
        m_objectCosts = new short[n]; m_objectWeights = new int[n]; m_objectHealthMultipliers = new int[n];
        m_objectColors = new int[n];
        for (int i = 0; i < n; i++) {
            m_objectCarTypes[i] = -1;
            m_objectMeshIds[i] = -1;
            m_objectColors[i] = unchecked((int)0xFF000000);
        }
        foreach (string[] r in rows) {
            int id = parseInt(r[0]);
            m_objectCarTypes[id] = (short)parseInt(r[1]);
            m_objectMeshIds[id] = (short)parseInt(r[2]);
            m_objectFlags[id] = (short)parseInt(r[3]);
            m_objectCosts[id] = (short)parseInt(r[4]);
            m_objectWeights[id] = parseInt(r[5]);
            m_objectHealthMultipliers[id] = parseInt(r[6]);
            m_objectColors[id] = parseInt(r[7]);
        }
    }

    /// <summary>
    /// Reads the environments ('environment resID mapResID skyDomeMeshResID skyDomeTextureResID
    /// fogColor', numbered in file order) and the tracks ('track environment dataResID flags
    /// distance', numbered in file order).
    /// </summary>
    private void loadTracks() {
        string[][] rows = readDataFile("tracks.txt");
        global::System.Collections.Generic.List<string[]> environments = new(), tracks = new();
        // Any row that does not start with 'environment' counts as a track, whatever its keyword.
        foreach (string[] r in rows) {
            (r[0] == "environment" ? environments : tracks).Add(r);
        }
        m_numEnvironments = (sbyte)environments.Count;
        m_environmentResIDs = new short[m_numEnvironments]; m_environmentMapResIDs = new short[m_numEnvironments];
        m_environmentSkyDomeMeshResIDs = new short[m_numEnvironments]; m_environmentSkyDomeTextureResIDs = new short[m_numEnvironments];
        m_environmentFogColors = new int[m_numEnvironments];
        for (int i = 0; i < m_numEnvironments; i++) {
            string[] r = environments[i];
            m_environmentResIDs[i] = (short)parseInt(r[1]);
            m_environmentMapResIDs[i] = (short)parseInt(r[2]);
            m_environmentSkyDomeMeshResIDs[i] = (short)parseInt(r[3]);
            m_environmentSkyDomeTextureResIDs[i] = (short)parseInt(r[4]);
            m_environmentFogColors[i] = parseInt(r[5]);
        }
        m_trackEnvironments = new short[tracks.Count]; m_trackDataResIDs = new short[tracks.Count];
        m_trackFlags = new sbyte[tracks.Count]; m_trackDistances = new int[tracks.Count];
        for (int i = 0; i < tracks.Count; i++) {
            string[] r = tracks[i];
            // The environment column indexes the environment tables in file order.
            m_trackEnvironments[i] = (short)parseInt(r[1]);
            m_trackDataResIDs[i] = (short)parseInt(r[2]);
            m_trackFlags[i] = (sbyte)parseInt(r[3]);
            m_trackDistances[i] = parseInt(r[4]);
        }
    }

    /// <summary>
    /// These getters use m_currentTrack directly, so it must be a valid track row.
    /// </summary>
    public int getCurrentTrackResID() => m_trackDataResIDs[m_currentTrack];
    public int getCurrentTrackFlags() => m_trackFlags[m_currentTrack];
    /// <summary>
    /// The environment getters index through the current track's environment number.
    /// </summary>
    public int getCurrentEnvironmentResID() => m_environmentResIDs[m_trackEnvironments[m_currentTrack]];
    public int getCurrentSkyDomeMeshResID() => m_environmentSkyDomeMeshResIDs[m_trackEnvironments[m_currentTrack]];

    public int[][] getSplineNodes(int id) => m_splineNodes[id];
    public int[] getSplineBoundingBox(int id) => m_splineBoundingBoxes[id];
    public int getObjectCarType(int refType) => m_objectCarTypes[refType];
    public int getObjectColor(int refType) => m_objectColors[refType];
    public int getObjectFlags(int refType) => m_objectFlags[refType];

    #endregion

    #region Record stores

    /// <summary>
    /// Opens a store and returns its first record, or null when the store or record is missing.
    /// </summary>
    private static DataInputStream openRecord(string name) {
        RecordStore rs = RecordStore.openRecordStore(name, false);
        if (rs == null) {
            return null;
        }
        // Record ID 1 is the first record of a MIDP store. The store is closed before the stream
        // is made, and the stream reads only the returned bytes.
        byte[] data = rs.getNumRecords() > 0 ? rs.getRecord(1) : null;
        rs.closeRecordStore();
        return data == null ? null : new DataInputStream(data, 0, data.Length);
    }

    /// <summary>
    /// Creates the store when it is missing, then either replaces record 1 or adds it, so each
    /// store keeps a single record.
    /// </summary>
    private static void writeRecord(string name, ByteArrayOutputStream bytes) {
        byte[] data = bytes.toUnsignedByteArray();
        RecordStore rs = RecordStore.openRecordStore(name, true);
        if (rs.getNumRecords() > 0) {
            rs.setRecord(1, data, 0, data.Length);
        } else {
            rs.addRecord(data, 0, data.Length);
        }
        rs.closeRecordStore();
    }

    /// <summary>
    /// Reads "gamesett". A missing store, or one older than MINIMUM_SUPPORTED_SETTINGS_VERSION or
    /// newer than this build, keeps the defaults; the tracking flag exists from version 58 on.
    /// </summary>
    private void loadRMSAppSettings() {
        DataInputStream dis = openRecord(RMS_SETTINGS);
        if (dis == null) {
            return;
        }
        // The layout is: int version, the tracking boolean from version 58 on, four booleans in
        // the order below, two floats and one int. An out-of-range version leaves every default in
        // place, including s_rmsLastVersion.
        int version = dis.readInt();
        if (version < MINIMUM_SUPPORTED_SETTINGS_VERSION || version > SETTINGS_VERSION) {
            return;
        }
        s_rmsLastVersion = version;
        if (version >= SETTINGS_VERSION_FOR_TRACKING) {
            s_rmsTrackingEnabled = dis.readBoolean();
        }
        s_rmsPSADone = dis.readBoolean();
        s_rmsVibrationEnabled = dis.readBoolean();
        s_rmsCarMarkersEnabled = dis.readBoolean();
        s_rmsUnitsMiles = dis.readBoolean();
        m_sfxVolume = dis.readFloat();
        m_musicVolume = dis.readFloat();
        s_rmsNumTimesCallToActionShown = dis.readInt();
    }

    /// <summary>
    /// Writes the version-58 layout with SETTINGS_VERSION first, so a version-57 record is replaced
    /// by the current layout on the next save.
    /// </summary>
    public void saveRMSAppSettings() {
        ByteArrayOutputStream bytes = new ByteArrayOutputStream();
        DataOutputStream dos = new DataOutputStream(bytes);
        dos.writeInt(SETTINGS_VERSION);
        dos.writeBoolean(s_rmsTrackingEnabled);
        dos.writeBoolean(s_rmsPSADone);
        dos.writeBoolean(s_rmsVibrationEnabled);
        dos.writeBoolean(s_rmsCarMarkersEnabled);
        dos.writeBoolean(s_rmsUnitsMiles);
        dos.writeFloat(m_sfxVolume);
        dos.writeFloat(m_musicVolume);
        dos.writeInt(s_rmsNumTimesCallToActionShown);
        writeRecord(RMS_SETTINGS, bytes);
    }

    /// <summary>
    /// Reads "gamedata" over the defaults of resetRMSGameData; a missing or unsupported store
    /// leaves the defaults. Every table is preceded by its length, and only the entries that fit
    /// the current tables are kept.
    /// </summary>
    private void loadRMSGameData() {
        // The defaults come first, so anything the record lacks or cannot fit keeps its new-game
        // value.
        resetRMSGameData();
        DataInputStream dis = openRecord(RMS_DATA);
        if (dis == null) {
            return;
        }
        int version = dis.readInt();
        if (version < MINIMUM_SUPPORTED_SETTINGS_VERSION || version > SETTINGS_VERSION) {
            return;
        }
        // Fields are read in exactly the order saveRMSGameData writes them, so a change to one
        // method must be made to the other.
        s_rmsGameExists = dis.readBoolean();
        s_rmsActiveCarIndex = dis.readByte();
        s_rmsCareerMoney = dis.readInt();
        s_rmsCareerStylePoints = dis.readInt();
        s_rmsSectorUnlockedQuickRace = dis.readByte();
        m_rmsRaceInProgress = dis.readBoolean();
        m_rmsNumTimesTutorialStartup = dis.readInt();
        m_currentRaceSectorIndex = dis.readByte();
        m_currentRaceEventIndex = dis.readByte();
        // Every counted entry is read even when it does not fit, which keeps the stream aligned. A
        // record with 12 hint flags fills the 10 slots and reads the last two without keeping
        // them; one with 8 leaves slots 8 and 9 false.
        int n = dis.readInt();
        for (int i = 0; i < n; i++) {
            bool shown = dis.readBoolean();
            if (i < s_rmsEventTypeLoadHintShown.Length) s_rmsEventTypeLoadHintShown[i] = shown;
        }
        n = dis.readInt();
        for (int s = 0; s < n; s++) {
            int m = dis.readInt();
            for (int e = 0; e < m; e++) {
                bool cleared = dis.readBoolean();
                if (s < s_rmsEventsCleared.Length && e < s_rmsEventsCleared[s].Length) s_rmsEventsCleared[s][e] = cleared;
            }
        }
        n = dis.readInt();
        // Each car block is a short, an int, a boolean and an int, and all four are read before
        // the index check.
        for (int c = 0; c < n; c++) {
            short owned = dis.readShort();
            int color = dis.readInt();
            bool heightSet = dis.readBoolean();
            int height = dis.readInt();
            if (c < getNumCars()) {
                s_rmsCarsOwned[c] = owned;
                m_rmsCarColors[c] = color;
                m_rmsCarSuspensionHeightSet[c] = heightSet;
                m_rmsCarSuspensionHeightValue[c] = height;
            }
        }
        n = dis.readInt();
        // Upgrade levels are nested by type, group and car, one byte per level. A level is stored
        // only when its position falls inside the current upgrade tables and car count.
        for (int t = 0; t < n; t++) {
            int groups = dis.readInt();
            for (int g = 0; g < groups; g++) {
                int cars = dis.readInt();
                for (int c = 0; c < cars; c++) {
                    int level = dis.readByte();
                    if (t < m_careerTunershopTypeArray.Length && g < m_careerTunershopTypeArray[t].groupArray.Length && c < getNumCars()) {
                        m_careerTunershopTypeArray[t].groupArray[g].carLevelArray[c] = level;
                    }
                }
            }
        }
        readInts(dis, s_rmsTrackBestLapTimes);
        readInts(dis, s_rmsTrackBestRaceTimes);
        readInts(dis, s_rmsTrackBiggestStylepoints);
        readInts(dis, s_rmsTrackBiggestDriftEventScores);
        // Runs after the owned table has been filled.
        countCarsOwned();
    }

    /// <summary>
    /// Reads a length-prefixed int list into values. It keeps the first values.Length entries and
    /// reads past the rest.
    /// </summary>
    private static void readInts(DataInputStream dis, int[] values) {
        int n = dis.readInt();
        for (int i = 0; i < n; i++) {
            int v = dis.readInt();
            if (i < values.Length) values[i] = v;
        }
    }

    /// <summary>
    /// Writes the length first, then each value, which is the form readInts expects.
    /// </summary>
    private static void writeInts(DataOutputStream dos, int[] values) {
        dos.writeInt(values.Length);
        for (int i = 0; i < values.Length; i++) {
            dos.writeInt(values[i]);
        }
    }

    /// <summary>
    /// Writes the current tables with their own lengths, in the order loadRMSGameData reads them.
    /// Each upgrade level is written with writeByte.
    /// </summary>
    public void saveRMSGameData() {
        ByteArrayOutputStream bytes = new ByteArrayOutputStream();
        DataOutputStream dos = new DataOutputStream(bytes);
        dos.writeInt(SETTINGS_VERSION);
        dos.writeBoolean(s_rmsGameExists);
        dos.writeByte(s_rmsActiveCarIndex);
        dos.writeInt(s_rmsCareerMoney);
        dos.writeInt(s_rmsCareerStylePoints);
        dos.writeByte(s_rmsSectorUnlockedQuickRace);
        dos.writeBoolean(m_rmsRaceInProgress);
        dos.writeInt(m_rmsNumTimesTutorialStartup);
        dos.writeByte(m_currentRaceSectorIndex);
        dos.writeByte(m_currentRaceEventIndex);
        dos.writeInt(s_rmsEventTypeLoadHintShown.Length);
        foreach (bool shown in s_rmsEventTypeLoadHintShown) {
            dos.writeBoolean(shown);
        }
        dos.writeInt(s_rmsEventsCleared.Length);
        foreach (bool[] sector in s_rmsEventsCleared) {
            dos.writeInt(sector.Length);
            foreach (bool cleared in sector) {
                dos.writeBoolean(cleared);
            }
        }
        // The car count written is getNumCars, matching the per-car arrays sized by
        // resetRMSGameData.
        dos.writeInt(getNumCars());
        for (int c = 0; c < getNumCars(); c++) {
            dos.writeShort(s_rmsCarsOwned[c]);
            dos.writeInt(m_rmsCarColors[c]);
            dos.writeBoolean(m_rmsCarSuspensionHeightSet[c]);
            dos.writeInt(m_rmsCarSuspensionHeightValue[c]);
        }
        dos.writeInt(m_careerTunershopTypeArray.Length);
        foreach (UpgradeType type in m_careerTunershopTypeArray) {
            dos.writeInt(type.groupArray.Length);
            foreach (UpgradeGroup group in type.groupArray) {
                dos.writeInt(group.carLevelArray.Length);
                foreach (int level in group.carLevelArray) {
                    dos.writeByte(level);
                }
            }
        }
        writeInts(dos, s_rmsTrackBestLapTimes);
        writeInts(dos, s_rmsTrackBestRaceTimes);
        writeInts(dos, s_rmsTrackBiggestStylepoints);
        writeInts(dos, s_rmsTrackBiggestDriftEventScores);
        writeRecord(RMS_DATA, bytes);
    }

    /// <summary>
    /// The career of a new game: the starting wallet, no car, nothing cleared, bought or recorded.
    /// The tutorial start-up count is kept, so a new career does not replay it.
    /// </summary>
    public void resetRMSGameData() {
        int numCars = getNumCars();
        s_rmsGameExists = false;
        s_rmsActiveCarIndex = NULL_VALUE;
        s_rmsCareerMoney = CAREER_INITIAL_WALLET;
        s_rmsCareerStylePoints = 0;
        s_rmsSectorUnlockedQuickRace = 0;
        m_rmsRaceInProgress = false;
        m_currentRaceSectorIndex = 0;
        m_currentRaceEventIndex = 0;
        s_rmsEventTypeLoadHintShown = new bool[10];
        // The progress arrays are sized from the loaded tables, so this must run after
        // loadSectors, loadCars and loadUpgrades.
        s_rmsEventsCleared = new bool[m_sectorArray.Length][];
        for (int s = 0; s < m_sectorArray.Length; s++) {
            s_rmsEventsCleared[s] = new bool[m_sectorArray[s].eventArray.Length];
        }
        s_rmsCarsOwned = new short[numCars];
        m_rmsCarColors = new int[numCars];
        m_rmsCarSuspensionHeightSet = new bool[numCars];
        m_rmsCarSuspensionHeightValue = new int[numCars];
        for (int c = 0; c < numCars; c++) {
            // Each car starts in its default colour from cars.txt.
            m_rmsCarColors[c] = m_carDefaultColor[c];
        }
        foreach (UpgradeType type in m_careerTunershopTypeArray) {
            foreach (UpgradeGroup group in type.groupArray) {
                fillArray(group.carLevelArray, 0);
            }
        }
        s_rmsTrackBestLapTimes = new int[m_numTracks];
        s_rmsTrackBestRaceTimes = new int[m_numTracks];
        s_rmsTrackBiggestStylepoints = new int[m_numTracks];
        // The drift scores have one slot per event of the sector at index NUM_CAREER_SECTORS (3),
        // the fourth in sectors.txt.
        s_rmsTrackBiggestDriftEventScores = new int[m_sectorArray[NUM_CAREER_SECTORS].eventArray.Length];
        countCarsOwned();
    }

    #endregion
}
