namespace nf9_xna;

using common;
using dravonix;
using m3g;
using midp;

public partial class AppEngine : Canvas {
    public static void createAppEngine(MonkeyApp m) => AppEngine_instance = new AppEngine(m);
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
        // Sized 20 here, while the field comment calls it the starting index into the event
        // arrays; each entry is an offset into a 50-slot bank.
        m_pointerQueueIndexes = new int[20];
        m_pointerQueueEvents = new int[2][];
        // The touch queue is double-buffered: two banks of MAX_POINTER_QUEUE (50) slots for each
        // of event, x, y, pointer number and tap count, so one bank can be filled while the other
        // is handed to the current scene.
        for (int index = 0; index < 2; index++) {
            m_pointerQueueEvents[index] = new int[50];
        }
        m_pointerQueueXs = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueXs[index] = new int[50];
        }
        m_pointerQueueYs = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueYs[index] = new int[50];
        }
        m_pointerQueuePointerNums = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueuePointerNums[index] = new int[50];
        }
        m_pointerQueueTapCounts = new int[2][];
        for (int index = 0; index < 2; index++) {
            m_pointerQueueTapCounts[index] = new int[50];
        }
        s_keysPressedDown = 0;
        s_commandPressedDown = 0;
        s_keyBuffer = new int[8];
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
        // Fonts start as an empty array and are filled later; the FONT_* constants index into it,
        // so the load order must match them.
        s_fonts = new object[0];
        m_sdkStringInstances = new SDKStringIM[10];
        TEMP_STRING_BUFFER = new SDKStringIM[25];
        ACQUIRED_STRING_BUFFER = new bool[25];
        s_wrapOffsets = new short[0];
        s_wrapChunkOffsets = new short[0][];
        s_wrapChunkStrings = new SDKStringIM[0];
        s_scrollerStringId = new int[2];
        s_scrollerStringWidth = [0, 0];
        s_scrollerTime = [0L, 0L];
        s_scrollerOffset = [0, 0];
        s_scrollerStringArray = new SDKStringIM[2];
        s_fading = false;
        s_fadeColour = 0;
        s_fadeColorReached = false;
        m_curScene = -1;
        s_nextScene = -1;
        m_sfxVolume = 0.7f;
        m_musicVolume = 0.7f;
        IMAGE_COUNT = 0;
        s_rmsPSADone = false;
        s_rmsVibrationEnabled = false;
        s_rmsCarMarkersEnabled = false;
        s_rmsUnitsMiles = true;
        s_rmsGameExists = false;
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
        m_titleMainStringId = 176;
        m_titleSubStringId = 176;
        m_windowState = AppEngine.WindowState.WINDOW_STATE_NONE;
        m_windowButton = 0;
        m_loadingTuteFixedText = 176;
        m_loadingTuteRandomIndex = -1;
        s_tempFloat4 = new float[4];
        s_tempFloat16 = new float[16];
        // timerBegin and timerEnd bracket the whole startup load so it is measured as one span
        // labelled "AppEngine()".
        timerBegin();
        // Replaces the four-element array of nulls built from the field initializer; each chunk's
        // offsets array is still null after this and must be allocated before use.
        s_wrapChunkOffsets = new short[4][];
        // The 2D animation manager is built first, then its subimage, animation and colour files
        // are loaded in that order from the shared resource manager, before the 3D manager is
        // loaded.
        AnimationManager.constructAnimationManager(m_animManData);
        AnimationManager.loadSubimageFile(m_animManData, m_resourceManager);
        AnimationManager.loadAnimFile(m_animManData, m_resourceManager);
        AnimationManager.loadColorsFile(m_animManData, m_resourceManager);
        // The Graphics3D instance is fetched before loadAnimManager3D so the 3D load can use it.
        m_graphics3D = m3g.Graphics3D.getInstance();
        loadAnimManager3D();
        timerEnd("AppEngine()");
    }
    private ThreadMutex getMutex() => m_mutex;
    /// <summary>
    /// Debug unlock: marks the first uptoEvent events as cleared, counting in flat order across all
    /// sectors including the bonus one, and clears every event after that.
    /// </summary>
    public void cheatProgression(int uptoEvent, bool unlockTier4Cars) {
        // Running index over every event of every sector. With 8 events per sector, uptoEvent 10
        // clears all of sector 0 and the first two events of sector 1.
        int flatEventIndex = 0;
        for (int sectorIndex = 0; sectorIndex != NUM_CAREER_SECTORS_WITH_BONUS; sectorIndex++) {
            bool[] sectorEventsCleared = s_rmsEventsCleared[sectorIndex];
            for (int eventIndex = sectorEventsCleared.Length, i = 0; i != eventIndex; i++) {
                // This assigns false as well as true, so calling it with a lower uptoEvent also
                // takes back progress. uptoEvent 0 or less clears nothing.
                sectorEventsCleared[i] = flatEventIndex++ < uptoEvent;
            }
        }
        // Raises the style points to the highest unlock threshold among buyable cars so that all
        // of them unlock. The value is only raised, never lowered.
        if (unlockTier4Cars) {
            int numCarsBuyable = getNumCarsBuyable();
            for (int i = 0; i != numCarsBuyable; i++) {
                s_rmsCareerStylePoints = Math.max(s_rmsCareerStylePoints, m_carLockStylepoints[i]);
            }
        }
    }
    /// <summary>
    /// Writes the appearance into the opponent array of event 0 in sector 4, the sector used for
    /// multiplayer. n must be a valid index into that array.
    /// </summary>
    public void setMultiplayerOpponent(int n, int appearance) => m_sectorArray[4].eventArray[0].opponentArray[n] = appearance;
    /// <summary>
    /// Shutdown order: stop the game thread first so nothing touches the scene, media or strings
    /// while they are released; the mutex is disposed last.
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
            // Fonts are dropped by replacing the array, not by disposing each one.
            s_fonts = new object[0];
        }
        for (int index = 0; index < m_appLibrary.Length; index++) {
            m_appLibrary[index] = null;
        }
        // Every temp string slot is disposed. This assumes each slot holds an instance by this
        // point, because a null slot would throw here.
        for (int i = 0; i < TEMP_STRING_BUFFER.Length; i++) {
            TEMP_STRING_BUFFER[i].Dispose();
        }
        // The buffers are replaced with empty arrays instead of null, so later length checks and
        // loops still work and simply do nothing.
        TEMP_STRING_BUFFER = new SDKStringIM[0];
        s_wrapChunkStrings = new SDKStringIM[0];
        m_mutex.Dispose();
    }

    /// <summary>
    /// Marker for "no value" in signed byte data.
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

    private Thread m_gameThread;

    #region Constants & Enums

    public const int ENGLISH = 0;
    public const int FRENCH = 1;
    public const int ITALIAN = 2;
    public const int GERMAN = 3;
    public const int SPANISH = 4;

    #endregion

    #region Storage

    public const string RMS_SETTINGS = "gamesett";
    public const string RMS_DATA = "gamedata";

    #endregion

    private int s_rmsNumTimesCallToActionShown;
    public static SDKStringIM[] strings;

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
    public const int DEBUG_MSG_ALL = 0x00FFFFFF;
    public const int DEBUG_MSG_DEFAULT = DEBUG_MSG_SYSTEM;

    // Sync Object used to wait on painting and key events
    private readonly ThreadMutex m_mutex;
    private int m_lastFrameTime;

    private bool m_saveFileError;
    private Timer s_gameTimer;
    public volatile bool m_paintScheduled;
    public volatile bool m_updateScheduled;
    private Scene m_currentScene;
    private Graphics3D m_graphics3D;
    private MediaManager m_mediaManager;
    private JukeboxBGM m_mediaJukebox;
    private int[] s_tempInt16;
    private bool m_runGarbageCollect;
    private bool m_startupDone;

    #region Pointers\Keys

    // pointerqueue arrays
    private const int MAX_POINTER_QUEUE = 50;
    /// <summary>
    /// Counts queued events waiting to go to the current scene; it is reset to 0 in the
    /// constructor.
    /// </summary>
    private int m_pointerQueueBuffer; // number of events ready to be pushed to current scene	

    private int[] m_pointerQueueIndexes; // starting array index into the above arrays of events ready for the current scene
    private int[][] m_pointerQueueEvents; // event array of processed pointer queue values
    private int[][] m_pointerQueueXs; // x coord array of processed pointer queue values 
    private int[][] m_pointerQueueYs; // y coord array of processed pointer queue values 
    private int[][] m_pointerQueuePointerNums; // which pointer was used in multitouch events
    private int[][] m_pointerQueueTapCounts; // how many taps in the last .5 seconds?

    // keypad keys
    private const int KEY_BUFFER_LENGTH = 8;

    private int s_keysPressedDown;
    private int s_commandPressedDown;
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
    /// <summary>
    /// Fixed-point value with 16 fractional bits, so 0x8000 is 0.5.
    /// </summary>
    public const int DEFAULT_TOLERANCE_F = 0x00008000;
    public const int NO_SWIPE = 0,
        SWIPE_LEFT = 1,
        SWIPE_RIGHT = 2,
        SWIPE_UP = 3,
        SWIPE_DOWN = 4;

    /// <summary>
    /// -1 (NO_SWIPE_DRAG) means no pointer is dragging. There is one main and one alternate
    /// pointer, which allows two touches.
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

    private object[] s_fonts = [];

    #endregion

    #region Strings

    private int s_numLanguages;

    // The size of this array determines how many property strings are buffered for
    // use in state updating & drawing
    private const int MAX_GETSTRING_BUFFERS = 10;
    private int m_getStringInstance;
    /// <summary>
    /// Ring of reusable strings used by getString. m_getStringInstance picks the slot, so a
    /// returned string stays valid only until that many further calls have been made.
    /// </summary>
    private SDKStringIM[] m_sdkStringInstances = new SDKStringIM[MAX_GETSTRING_BUFFERS];

    // This temp string buffer is used to store user-generated string data, like
    // internally generated properties, input state to be displayed, etc.
    // It is grouped into storage arrays and actual strings due to the read-only property of strings in midp
    private const int MILLISECONDS_IN_SECOND = 1000;
    private const int SECONDS_IN_MINUTE = 60;
    private const int MINUTES_IN_HOUR = 60;
    private const int MAX_TIME_DECIMALS = 3;
    private const int MAX_TEMP_STRINGS = 25;
    /// <summary>
    /// 12 characters is enough for any 32-bit int including its minus sign, e.g. "-2147483648" is
    /// 11.
    /// </summary>
    private const int INT_APPENDER_SIZE = 12;

    private SDKStringIM[] TEMP_STRING_BUFFER = new SDKStringIM[MAX_TEMP_STRINGS];
    /// <summary>
    /// Runs in parallel with TEMP_STRING_BUFFER and marks which of the 25 slots are currently
    /// taken. Both arrays must have the same length.
    /// </summary>
    private bool[] ACQUIRED_STRING_BUFFER;
    private int s_nextFreeString;

    private SDKStringIM s_intAppender = new();

    private SDKStringIM m_windowCurPageString;
    private SDKStringIM m_windowNumPageString;

    private SDKStringIM s_wrapString = new();
    /// <summary>
    /// Text is wrapped by splitting at this marker character. Up to 255 split offsets are
    /// supported, and up to 4 chunks of 10 offsets each.
    /// </summary>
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
    private int s_fadeColour;
    private int s_fadeDir;
    private int s_fadeStep;
    private bool s_fadeColorReached;
    private int m_curScene;
    private int s_nextScene;
    private int s_nextSceneState;

    #region Gameplay Params

    public const int WINDOW_SPEAK_ANIM_TIME = 4000;

    private float m_sfxVolume = 0.7f;
    private float m_musicVolume = 0.7f;

    // Video
    private MoviePlayer m_videoPlayer = null;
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
    private bool s_rmsTrackingEnabled;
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
    private int s_rmsCareerMoney;
    private int s_rmsCareerStylePoints;

    // Events cleared in this run of the game (reset at startup)
    private sbyte s_rmsSectorUnlockedQuickRace;
    private bool[] s_rmsEventTypeLoadHintShown = new bool[10];
    private bool[][] s_rmsEventsCleared;

    // Miscalleneous flags giving us info
    private short[] s_rmsCarsOwned;
    private int[] m_rmsCarColors;
    private bool[] m_rmsCarSuspensionHeightSet;
    private int[] m_rmsCarSuspensionHeightValue;

    // Career score storage
    private int[] s_rmsTrackBestLapTimes;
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

    private int m_carNowRacingParamTyres;
    private int m_carNowRacingParamSteeringInc,
        m_carNowRacingParamSteeringRecentreInc,
        m_carNowRacingParamSteeringMax;

    private int m_carNowRacingParamRollOffset,
        m_carNowRacingParamRollSlope, m_carNowRacingParamRollSteer;

    /// <summary>
    /// These start empty and are filled from the per-car gear tables (m_carGearAccels and so on)
    /// when a car is set up for a race.
    /// </summary>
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

    public readonly int[] ICON_MENU_BUTTON_GROUPS = { 58, 59, 60, 61, 62, 63 };
    public readonly int[] ICON_MENU_BUTTON_MESHES = { 340, 342, 344, 346, 348, 350 };
    public readonly int[] ICON_MENU_ICON_MESHES = { 341, 343, 345, 347, 349, 351 };
    /// <summary>
    /// -1 in the first slot means the first icon has no slide animation. All five icon tables are
    /// indexed in parallel, up to ICON_MENU_MAX_ITEMS (6).
    /// </summary>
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
    /// 130 minus two 3-pixel borders gives an inner width of 124; the selection bar is one pixel
    /// narrower, at 123.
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
    /// Window option bits. They combine with OR, e.g. a wrapped, multi-page yes/no window.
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
    /// Tracking data appears in saves only from version 58 onward.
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
    /// The three main sectors plus one bonus sector. cheatProgression loops over all four, so
    /// s_rmsEventsCleared must have at least four rows.
    /// </summary>
    public const int NUM_CAREER_SECTORS_WITH_BONUS = 4;
    public const int NUM_EVENTS_PER_CAREER_SECTOR = 8;
    /// <summary>
    /// 3 sectors times 8 events gives 24.
    /// </summary>
    public const int NUM_CAREER_EVENTS = 24;

    public const int LEVEL_1 = 1 << 0;
    public const int LEVEL_2 = 1 << 1;
    public const int LEVEL_3 = 1 << 2;
    public const int LEVEL_4 = 1 << 3;
    public const int LEVEL_5 = 1 << 4;
    public const int LEVEL_6 = 1 << 5;
    public const int LEVEL_7 = 1 << 6;
    public const int LEVEL_8 = 1 << 7;

    /// <summary>
    /// Fixed-point value with 16 fractional bits, so 0x4000 is 0.25.
    /// </summary>
    public const int ALREADY_CLEARED_SCALE_F = 0x00004000;

    /// <summary>
    /// One row per sector and one column per event. The values are LEVEL_* bit masks, e.g. 112 is
    /// LEVEL_5 | LEVEL_6 | LEVEL_7 and 14 is LEVEL_2 | LEVEL_3 | LEVEL_4.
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

    /// <summary>
    /// Upper limit for the career wallet, the largest value that fits in eight digits.
    /// </summary>
    private const int MAX_CASH = 99999999;

    #region Game Data

    // Splines
    private int[][] m_splineBoundingBoxes;
    private int[][][] m_splineNodes;

    // Cars
    private short[] m_carMakes;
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
}
