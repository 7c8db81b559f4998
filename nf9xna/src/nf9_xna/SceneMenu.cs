namespace nf9_xna
{
using System.Collections.Generic;
using dravonix;
using m3g;

using midp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

/// <summary>
/// Handles transition between menu scenes
/// </summary>
public partial class SceneMenu : Scene
{
	public const int MOVIE_INTRO = 3;
	
	/// <summary>
	/// Phase of m_state. update reacts to POST by waiting for the fade and then calling
	/// stateTransitionIn, and to PRE by calling stateActive and setupSoftkeys;
	/// processPointerOptionsSound ignores every touch unless the phase is ACTIVE.
	/// </summary>
	private const int	STATE_PHASE_INVALID = -1;
	private const sbyte	STATE_PHASE_PRE		= 0;
	private const sbyte	STATE_PHASE_ACTIVE	= 1;
	private const sbyte	STATE_PHASE_POST	= 2;

	/// <summary>
	/// Menu state ids held in m_state, m_nextState and m_prevState. update depends on their numeric
	/// order: states up to STATE_INTRO (INVALID included) keep the loader polled, states from
	/// STATE_INITIAL_BUY_CAR_SMS on (except GAME_COMPLETE) update the car view, and STATE_OPTIONS
	/// through STATE_CAREER_TUNERSHOP_WHEELS update the title. Inserting or renumbering a state
	/// moves it in or out of those ranges.
	/// </summary>
	public const int STATE_INVALID							= -1;
	public const int STATE_LOADING							= 0;
	public const int STATE_CYLENOR							= 1;
	public const int STATE_INTRO							= 2;
	public const int STATE_FILESAVEERROR					= 3;
	public const int STATE_CONFIRM_BLANK_BG					= 4;
	public const int STATE_PSA_MESSAGE						= 5;
	public const int STATE_CALLTOACTION						= 6;
	public const int STATE_INITIAL_BUY_CAR_SMS				= 7;
	public const int STATE_INITIAL_BUY_CAR					= 8;
	public const int STATE_NEW_CAREER_TRANSITION			= 9;
	public const int STATE_SAFEHOUSE_INTRO					= 10;
	public const int STATE_SAFEHOUSE_DRIFT_INTRO			= 11;
	public const int STATE_SAFEHOUSE_DRIFT_FINISHED			= 12;
	public const int STATE_MAINMENU							= 13;
	/// <summary>
	/// Second name for the main menu state; both compare equal, so code using either name matches
	/// the same state.
	/// </summary>
	public const int STATE_MAIN_MENU							= STATE_MAINMENU;
	public const int STATE_OPTIONS							= 14;
	public const int STATE_OPTIONS_SOUND					= 15;
	public const int STATE_MOREGAMES						= 16;
	public const int STATE_HELP								= 17;
	public const int STATE_ABOUT							= 18;
	public const int STATE_ABOUT_MENU						= 19;
	public const int STATE_ABOUT_BROWSER					= 20;
	public const int STATE_EXITGAME							= 21;
	public const int STATE_CAREER_GARAGE					= 22;
	public const int STATE_CAREER_BUY_CAR					= 23;
	public const int STATE_CAREER_SELL_CAR					= 24;
	public const int STATE_CAREER_CHOOSE_CAR				= 25;
	public const int STATE_CAREER_VIEW_CAR					= 26;
	public const int STATE_CAREER_TUNERSHOP					= 27;
	public const int STATE_CAREER_TUNERSHOP_TYPEMENU		= 28;
	public const int STATE_CAREER_TUNERSHOP_PERFORMANCE		= 29;
	public const int STATE_CAREER_TUNERSHOP_BODYKIT			= 30;
	public const int STATE_CAREER_TUNERSHOP_PAINTJOB		= 31;
	public const int STATE_CAREER_TUNERSHOP_SPOILER			= 32;
	public const int STATE_CAREER_TUNERSHOP_SUSHEIGHT		= 33;
	public const int STATE_CAREER_TUNERSHOP_VINYLS			= 34;
	public const int STATE_CAREER_TUNERSHOP_WHEELS			= 35;
	public const int STATE_CAREER_SECTORSELECT				= 36;
	public const int STATE_CAREER_EVENTSELECT				= 37;
	public const int STATE_CAREER_EVENTSELECTPLAYMOVIE		= 38;
	public const int STATE_CAREER_BOSSBEATEN				= 39;
	public const int STATE_CAREER_BOSSUNLOCKED				= 40;
	public const int STATE_START_GAME						= 41;
	public const int STATE_MULTIPLAYER_CARSELECT			= 42;
	public const int STATE_MULTIPLAYER_WAIT					= 43;
	public const int STATE_UPSELL							= 44;
	public const int STATE_LEADERBOARD						= 45;
	public const int STATE_GAME_COMPLETE					= 46;
	public const int STATE_LEADERBOARDS						= 47;
	public const int STATE_ACHIEVEMENTS						= 48;
	public const int STATE_PURCHASE_FULL_VERSION			= 49;

	/// <summary>
	/// Values of m_confirmType. While a confirm window is waiting, update and processKeys hand its
	/// answer to processActionConfirm.
	/// </summary>
	public const int CONFIRM_INVALID						= -1;
	public const int CONFIRM_NEWCAREER						= 0;
	public const int CONFIRM_RACEAGAIN						= 1;
	public const int CONFIRM_BUYUPGRADE_PERF				= 2;
	public const int CONFIRM_BUYUPGRADE_BODYKIT				= 3;
	public const int CONFIRM_BUYUPGRADE_PAINT				= 4;
	public const int CONFIRM_BUYUPGRADE_SUSHEIGHT			= 5;
	public const int CONFIRM_BUYUPGRADE_VISUAL				= 6;
	public const int CONFIRM_NO_MONEY						= 7;
	public const int CONFIRM_EXIT							= 8;
	public const int CONFIRM_BUYCAR							= 9;
	public const int CONFIRM_BUY_INITIAL					= 10;
	public const int CONFIRM_SELLCAR						= 11;
	public const int CONFIRM_FILESAVEERROR					= 12;
	public const int CONFIRM_CONTINUE						= 13;
	public const int CONFIRM_DEMO_ONLY						= 14;
	public const int CONFIRM_SELL_BODYKIT					= 15;
	public const int CONFIRM_PLAYTUTORIAL					= 16;
	public const int CONFIRM_TRADEIN_CAR					= 17;
	public const int CONFIRM_OPTOUT							= 18;

	/// <summary>
	/// Bit flags ORed into the static m_startupStatesDone, so each needs its own power of two.
	/// nextStartupState skips a screen once its bit is set.
	/// </summary>
	public const int STARTUP_DONE_PSA_MESSAGE				= 1;
	public const int STARTUP_DONE_CALLTOACTION				= 2;
	public const int STARTUP_DONE_TUTORIAL					= 4; // always set on first time load into safehouse

	private const int STATE_TRANSITION_TIME_LONG			= 800;
	private const int STATE_TRANSITION_TIME_SHORT			= 400;

	/// <summary>
	/// Durations compared with m_stateTime, which update grows by timeStep each frame; for example
	/// STATE_CYLENOR moves on once 3000 has built up.
	/// </summary>
	private const int STATE_TIME_LOGO						= 5 * 1000;
	private const int STATE_TIME_PSA						= 6 * 1000;
	private const int STATE_TIME_CYLENOR						= 3 * 1000;
	private const int STATE_TIME_CALLTOACTION				= 3 * 1000;
	private const int STATE_TIME_NEW_CAREER					= 4 * 1000;

	/// <summary>
	/// This Constant holds the Value indicating the start of the indexes that hold the Chunks of the Scene's ImageCache.
	/// <para>This is in order to seperate the the menus and allow certain Chunks to be unloaded at certain times.</para>
	/// </summary>
	public const int CHUNK_TITLE				= 0;
	/// <summary>
	/// This Constant holds the Value indicating the start of the indexes that hold the Chunks of the Scene's ImageCache.
	/// <para>This is in order to seperate the the menus and allow certain Chunks to be unloaded at certain times.</para>
	/// </summary>
	public const int CHUNK_CONFIRM				= 1;

	// loading states
	public const int LOADING_STATE_INIT					= 0;
	/// <summary>
	/// Steps of the loader in run, which handles one step per pass and then increments
	/// m_loadingState. They must stay consecutive from INIT to FINISHED, because progress is
	/// m_loadingState * 100 / LOADING_STATE_FINISHED: after the QUADS step the state is 5 and
	/// progress 500 / 9 = 55, and only FINISHED gives exactly 100, which is what updateLoading
	/// waits for.
	/// </summary>
	public const int LOADING_STATE_APPENGINE			= 1;
	public const int LOADING_STATE_APPENGINE_ANIMS		= 2;
	public const int LOADING_STATE_ANIMS				= 3;
	public const int LOADING_STATE_QUADS				= 4;
	public const int LOADING_STATE_PRECACHE				= 5;
	public const int LOADING_STATE_3D					= 6;
	public const int LOADING_STATE_MAP_QUADS			= 7;
	public const int LOADING_STATE_SOUNDS				= 8;
	public const int LOADING_STATE_FINISHED				= 9;

	/**
	 * Car/Tunershop Stats Constants
	 */

	public const int STAT_BAR_PADDING					= 8;
	public const int STAT_BAR_HORIZONTAL_LENGTH			= 35;

	/**
	 * Render code constants
	 */
	public const int MARGIN_VERTICAL					= 28;
	public const int MARGIN_HPADDING					= 6;
	public const int MARGIN_VPADDING					= 2;
	public const int MARGIN_STRIPEHEIGHT				= 17;
	public const int MARGIN_TITLEVPADDING				= 2;
	public const int MARGIN_STATBAR_WIDTH				= 60;
	public const int MARGIN_CORNERPADDING				= 1;

	/**
	 * 3D constants
	 */
	public const int CARCAM_NEARCLIP					= 0x00004CCC; //  0.3F;
	public const int CARCAM_FARCLIP						= 0x00640000; //100.0F;
	public const int CAMERA_FOV_NORMAL					= 0x00310000; // 49.0F;

	/// <summary>
	/// The PRECACHE step indexes SMOOTH_LOAD_QUADS with a counter that runs up to this value, so it
	/// must not exceed that array's five entries.
	/// </summary>
	public const int NUM_SMOOTH_LOAD_QUADS					= 5;

	// loading thread state
	private const int LOADINGTHREAD_STATE_IDLE				= 0;
	private const int LOADINGTHREAD_STATE_WAIT				= 1;
	private const int LOADINGTHREAD_STATE_QUIT				= 2;

	/*
	 * Freelook constants
	 */
	public const int LOOKFROM_X								= 0;
	public const int LOOKFROM_Y								= 1;
	public const int LOOKFROM_Z								= 2;
	public const int LOOKAT_X								= 3;
	public const int LOOKAT_Y								= 4;
	public const int LOOKAT_Z								= 5;
	public const int LOOKFROM_AZIMUTH						= 0;
	public const int LOOKFROM_ELEVATION						= 1;
	public const int LOOKFROM_ZOOM							= 2;
	public const int LOOKAT_AZIMUTH							= 3;
	public const int LOOKAT_ELEVATION						= 4;
	public const int NUM_CAMERA_COORDS						= 6;

	public const int MIN_ZOOM								= 43253;
	public const int MAX_ZOOM								= 81920;
	public const int MAX_VELOCITY							= 2621440;
	public const int MIN_PITCH								= 327680;
	public const int MAX_PITCH								= 2949120;

	private const int DEFAULT_CAMERA_DIST					= 74711;
	private const int TUNER_CAMERA_DIST						= 65536;

	/// <summary>
	/// One bit per field, so any set of fields combines with OR into a single int mask.
	/// </summary>
	private const int MAX_LEADERBOARD_ENTRIES				= 8;
	private const int RENDER_TITLE							= (1 << 0);
	private const int RENDER_EVENT_TYPE						= (1 << 1);
	private const int RENDER_LENGTH							= (1 << 2);
	private const int RENDER_NUM_LAPS						= (1 << 3);
	private const int RENDER_BEST_TIME						= (1 << 4);
	private const int RENDER_BEST_RACE_TIME					= (1 << 5);
	private const int RENDER_FASTEST_LAP					= (1 << 6);
	private const int RENDER_CASH_REWARD					= (1 << 7);
	private const int RENDER_REQ_TAKEDOWNS					= (1 << 8);
	private const int RENDER_TARGET_BOUNTY					= (1 << 9);
	private const int RENDER_BEST_BOUNTY					= (1 << 10);
	private const int RENDER_TARGET_DRIFT					= (1 << 11);
	private const int RENDER_BEST_DRIFT						= (1 << 12);

	private const int PAGE_TITLE_PADDING_LEFT				= 8;
	private const int COST_BACKING_NO_STRING				= -1;
	private const int COST_BACKING_LOCKED					= -2;
	private const int COST_NONE								= -3;

	private const int FREE_LOOK_TOP							= 150;
	private const int FREE_LOOK_BOTTOM						= 83;
	private const int CAR_SELECT_STATS_LENGTH				= 4;

	private const int STAT_PURSE_LABEL_X					= 24;
	private const int STAT_PURSE_CASH_X						= 135;
	private const int STAT_COST_Y							= 6;
	
	private const int MAP_SECTOR_TITLE_TEXT_X				= 10;
	private const int MAP_SECTOR_TITLE_TEXT_Y				= 439;

	private bool m_pointer0Pressed;
	private bool m_pointer0WasPressed;
	private int m_pointer0PosX;
	private int m_pointer0PosY;
	private bool m_pointer1Pressed;
	private bool m_pointer1WasPressed;
	private int m_pointer1PosX;
	private int m_pointer1PosY;
	private int m_pointerCurrentX;
	private int m_pointerCurrentY;
	private int m_pointer0TapCount;
	private float m_previousDistance;

	private WebView m_webView;

	/// <summary>
	/// Menus built by AppEngine.menuMake and filled with menuAppendItem; each *Icons array runs
	/// parallel to the items of its menu.
	/// </summary>
	private short[] m_menuMain;
	private int[] m_menuMainIcons;
	private short[] m_menuOptions;
	private int[] m_menuOptionsIcons;
	private short[] m_menuGarage;
	private int[] m_menuGarageIcons;
	private short[] m_menuCarChoose;
	private short[] m_menuCarSelect;
	private short[] m_menuCarBuy;
	private short[] m_menuTunershop;
	private int[] m_menuTunershopIcons;

	/// <summary>
	/// Created at most once, in start, when a trial-mode run returns to event select or the
	/// purchase screen.
	/// </summary>
	public XNAUnlockFullVersion xnaUnlockFullVersion = null;
	
	//Language Strings
	private string[] MAIN_MENU_ICONS = {
			"menu_button_icon_moregames", "menu_button_icon_race", "menu_button_icon_mycars", 
			"menu_button_icon_options", "menu_button_icon_help", "menu_button_icon_leaderboards",
			"menu_button_icon_achievements", "menu_button_icon_unlock", "menu_button_icon_drift_events"
			};
	
	public const int	MENU_ICON_MORE_GAMES								= 0;
	public const int	MENU_ICON_RACE										= 1;
	public const int	MENU_ICON_MY_CARS									= 2;
	public const int	MENU_ICON_OPTIONS									= 3;
	public const int	MENU_ICON_HELP										= 4;
	public const int	MENU_ICON_ACHIEVEMENTS								= 5;
	public const int	MENU_ICON_LEADERBOARDS								= 6;
	public const int	MENU_ICON_UNCLOCK									= 7;
	public const int	MENU_ICON_DRIFTMODE									= 8;

	/// <summary>
	/// String ids of the main menu items. processMainMenuItem turns an item index into its id here
	/// and selects the m_menuMain entry carrying that id; processKeys goes back the other way with
	/// Array.IndexOf, which gives -1 for an id not listed.
	/// </summary>
	private int[] MAIN_MENU_STRINGS = { 169, 86,
										84, 181,
										157, 616,
										617, 618,
										544 };
	
	public const string t1													= "You are host server";
	public const string t2													= "You are host server, start by pressing OK";
	public const string t3													= "You are a client, please wait";

	private const float HEIGHT_SCALE										= 1.5f;

	/// <summary>
	/// All three start at STATE_INVALID; start decides whether the scene begins at STATE_LOADING or
	/// goes through the start-up screens.
	/// </summary>
	private int m_state = STATE_INVALID;
	private int m_nextState = STATE_INVALID;
	private int m_prevState = STATE_INVALID;
	private int m_statePhase = STATE_PHASE_INVALID;
	private int m_stateTime;

	private int m_viewCarIdx;

	private int m_confirmType = CONFIRM_INVALID;
	private int m_confirmTypeBlankBg = CONFIRM_INVALID;

	/// <summary>
	/// Static, so the PSA and call-to-action flags outlive a single SceneMenu and those screens
	/// show once per run of the program.
	/// </summary>
	private static int m_startupStatesDone;

	// loading
	private int m_loadingState = -1;
	/// <summary>
	/// The state doneLoading moves to when loading ends inside STATE_LOADING. m_loadingState starts
	/// at -1, which update treats as not finished.
	/// </summary>
	private int m_initialState;

	private FlashingEffects m_introFlashingEffects;

	/// <summary>
	/// Loaded by the loader thread in the 3D step.
	/// </summary>
	private SceneMenuGarage m_carGarage														= new SceneMenuGarage();

	private int m_carPriceOffset;
	private bool m_noMoreCarsToPurchase;
	
	private bool m_fireKeyEnabled;

	private m3g.Camera m_carCamera;
	private m3g.Transform m_carCameraTransform;
	private m3g.Transform m_carCameraTransformPreRotate;
	private m3g.Background m_carBackground;
	private int CARSELECT_LEFT;
	private int CARSELECT_TOP;
	private int CARSELECT_WIDTH;
	private int CARSELECT_HEIGHT;
	private int CARSELECT_WIDTH_3D;
	private int CARSELECT_HEIGHT_3D;
	private int ASPECT_RATIO;

	private int m_numSmoothQuadsLoaded;

	/// <summary>
	/// Created by updateLoading and nulled after it reports 100; loadingDone needs it null as well
	/// as the state FINISHED.
	/// </summary>
	private global::System.Threading.Thread m_loadingThread;
	private int m_loadingThreadState;

	private bool m_introQuadsLoaded;

	private midp.Vector m_garbageCollector						= new midp.Vector();

	/// <summary>
	/// Reusable text buffers for the menus; m_stringBufferUnknownCash is filled once, in
	/// initLanguageDependantValues.
	/// </summary>
	private dravonix.SDKStringIM m_stringBufferEventNum			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferLaps				= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferBestTime			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferBestRaceTime		= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferFastestLap			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferLength				= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferCarPrice			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferCashReward			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferReqTakedowns		= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferTargetBounty		= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferBestBounty			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferTotalCash			= new dravonix.SDKStringIM();
	private dravonix.SDKStringIM m_stringBufferUnknownCash		= new dravonix.SDKStringIM();

	/// <summary>
	/// Quad groups the PRECACHE step loads in this order, each by its index into this array.
	/// </summary>
	private readonly int[]	SMOOTH_LOAD_QUADS												= {
		44,				45,
		46,				33,				36
	};

	private MoreGamesTask m_moreGamesTask;
	private midp.Timer m_moreGamesTimer;

	private BrowserTask m_browserTask;
	private midp.Timer m_browserTimer;

	private bool m_smsDismissed;

	// camera coords

	private int[]	m_cameraCoords									= new int[NUM_CAMERA_COORDS];
	/// <summary>
	/// Each array has NUM_CAMERA_COORDS entries indexed by the LOOKFROM/LOOKAT constants.
	/// </summary>
	private int[]	m_cameraCoordsDest								= new int[NUM_CAMERA_COORDS];
	private int[]	m_cameraInterpFromCoords						= new int[NUM_CAMERA_COORDS];
	private int[]	m_cameraInterpToCoords							= new int[NUM_CAMERA_COORDS];

	private int	m_initialRotateAzimuthF							= 0;
	private int	m_cameraRotateFromHeight						= 0;
	private int	m_cameraRotateToHeight							= 0;
	private int	m_interpolateAroundParaAF						= 0;
	private int	m_interpolateAroundParaBF						= 0;

	private int	m_freeLookVelocityCurrent						= 0;
	private int	m_freeLookVelocityDest							= 0;

	private int	m_cameraDist									= DEFAULT_CAMERA_DIST;

	private CameraState m_camState								= CameraState.CAM_STATE_FIXED;
	private CameraState m_camNextState							= CameraState.CAM_STATE_FIXED;
	private int	m_camStateTime									= 0;
	private int	m_camInterpolationDuration						= 0;

	private int	m_lastFixedCamera								= 0;
	private int m_leaderboardCurPage;
	private int m_leaderboardMaxPages;

	private bool m_showingSms;
	 

	/// <summary>
	/// Ranges of the stat bars, filled by initValues: the minima are reset there to int.MaxValue
	/// before the scan, and the maxima grow from these zeros.
	/// </summary>
	int UPGRADE_MIN_VALUE_TOP_SPEED = 0;
	int UPGRADE_MAX_VALUE_TOP_SPEED = 0;
	int UPGRADE_MIN_VALUE_ACCELERATION = 0;
	int UPGRADE_MAX_VALUE_ACCELERATION = 0;
	int UPGRADE_MIN_VALUE_HANDLING = 0;
	int UPGRADE_MAX_VALUE_HANDLING = 0;
	int UPGRADE_MAX_VALUE_NITRO = NITRO_MAX_VALUE_START;

	private int	m_freeLookFirstPointerId						= -1;

	private int	m_carStatsState,
		m_carStatsTypeIndex;

	private const int	MENU_ITEM_Y												= 436;
	private const int	MENU_ITEM_WIDTH											= 106;
	private const int	MENU_ITEM_HEIGHT										= 75;
	private const int	MENU_SCROLL_SPEED										= 50;

	private const int	GRADIENT_OFFSET											= 0;
	private const int	MENU_ICON_SPACING											= 16;

	/// <summary>
	/// One of the SCROLL_STATE_* values; while it is not NONE, processMainMenu ignores touches on
	/// the strip.
	/// </summary>
	private int scrollState;

	/// <summary>
	/// curX is the strip's offset from START_X: 0 when the strip is in place, and -SCROLL_X_SPACING
	/// * curNumIcons when it has scrolled fully out.
	/// </summary>
	private int START_X;
	private int curX;

	private midp.Image[] imgIcons;
	private List<int> menuItems;
	private midp.Image menu_gradient;
	
	private int MENU_MAIN_NUM_ICONS;
	private int curNumIcons;
	
	/// <summary>
	/// Menu item values, -1 meaning none: itemSelected is the highlighted icon, itemToProcess the
	/// one to act on once the scroll-out ends.
	/// </summary>
	private int itemSelected							= -1;
	private int itemToProcess							= -1;

	private int MENU_BACKER_Y_POS;
	public static global::System.Threading.Thread cyleNorThread				= null;
					 
	/// <summary>
	/// Picks the tuner shop type whose menu getStateMenu returns in the type and performance
	/// states.
	/// </summary>
	private int m_tunershopUpgradeType,
				m_tunershopPaintJobPressedSlider = -1;
	private m3g.Mesh[] m_tunershopPaintJobScale;

	// hacks to allow sys render in during tunershop tutorial
	private int m_tunershopSusHeightDragStartY = -1,
				m_tunershopSusHeightDragStartValue = -1;
	/// <summary>
	/// The sound index is -1 when none is due; otherwise update counts the time down by timeStep
	/// and plays the sound once it reaches zero or below.
	/// </summary>
	private int m_tunershopLastValue;

	// tunershop purchase sfx
	private int m_tunershopPurchaseSfxIndex = -1;
	private int m_tunershopPurchaseSfxTime;
	private const int PURCHASE_SFX_DELAY = 500;

	public const int ROTATE_MENU_ICON_VCENTER			= 40;


	/// <summary>
	/// Four entries, all set to -1 by the constructor.
	/// </summary>
	private int[] m_sectorSelectedEventIndex 						= new int[4];

	private const int GAME_COMPLETE_BANNER_TOP						= 16;
	private const int GAME_COMPLETE_BANNER_ANCHOR					= 9;
	private const int GAME_COMPLETE_BANNER_SPEED_F					= 58982400;

	private const int	GAME_COMPLETE_POST_INITIAL_FLASH_TIME		= 1000;
	private const int	GAME_COMPLETE_POST_BANNER_FLASH_TIME		= 1000;

	private const int	GAME_COMPLETE_FINAL_DELAY					= 700;
	
	private const int	GAME_COMPLETE_FONT							= 11;
	private const int	GAME_COMPLETE_LINE_WIDTH					= 566;
	private const int	GAME_COMPLETE_TEXT_X						= 483;
	private const int	GAME_COMPLETE_TEXT_Y						= 30;

	private int m_gameCompleteState									= 0;
	private int m_gameCompleteTimer									= 0;

	private const int	GAME_COMPLETE_STATE_INITIAL_FLASH			= 0;
	private const int	GAME_COMPLETE_STATE_BANNER_FLASH			= 1;
	private const int	GAME_COMPLETE_STATE_BANNER_IN				= 2;
	private const int	GAME_COMPLETE_STATE_FINAL					= 3;

	private bool m_carSelectOwned;

	private int[] s_tempInt2 = new int[2];

	private bool m_carWasDragged;

	/// <summary>
	/// Indices of the paint job's colour bars; Dispose walks TSHOP_COLOR_BAR_NUM of them, so
	/// m_tunershopPaintJobScale must hold at least three meshes when it is not null.
	/// </summary>
	private const int	TSHOP_COLOR_BAR_NONE										= -1;
	private const int TSHOP_COLOR_BAR_H											= 0;
	private const int TSHOP_COLOR_BAR_S											= 1;
	private const int TSHOP_COLOR_BAR_V											= 2;
	private const int TSHOP_COLOR_BAR_NUM										= 3;

	public const int CAR_STATS													= 4;

	private const int CAR_STATS_STATE_NONE										= 0;
	private const int CAR_STATS_STATE_TRANS_IN									= 1;
	private const int CAR_STATS_STATE_ACTIVE									= 2;
	private const int CAR_STATS_STATE_TRANS_OUT									= 3;

	private const int CAR_STAT_NO_UPGRADES_INDEX								= 0;
	private const int CAR_STAT_UPGRADES_INDEX									= 1;
	private const int CAR_STAT_NUM_INDICES										= 2;

	private const int CAR_STAT_BAR_BACKING_INDEX								= 0;
	private const int CAR_STAT_BAR_BASE_INDEX									= 1;
	private const int CAR_STAT_BAR_CUR_INDEX									= 2;
	private const int CAR_STAT_BAR_NEXT_INDEX									= 3;
	private const int CAR_STAT_BAR_NEXT_FLASH_INDEX								= 4;
	private const int CAR_STAT_BAR_NUM_INDICES									= 5;

	/// <summary>
	/// True in every state but NONE, so the stats count as visible while they fade in and out too.
	/// </summary>
	private bool carStatsVisible()
	{
		return (m_carStatsState != CAR_STATS_STATE_NONE);
	}

	// freelook patch
	private const int CARCAM_SHIFT = 3; // integer shift from fov angle to viewport shift -- affects horizontal centering of car
	
	const int	SCROLL_STATE_NONE											= 0;
	const int	SCROLL_STATE_SCROLL_ON										= 1;
	const int	SCROLL_STATE_SCROLL_OFF										= 2;

	private const int CAM_ANIM_NORMAL												= 0;
	private const int CAM_ANIM_CARSELECT											= 1;
	private const int CAM_ANIM_WALL													= 2;
	private const int CAM_ANIM_TSHOP_ENGINE											= 3;
	private const int CAM_ANIM_TSHOP_TRANSMISSION									= 4;
	private const int CAM_ANIM_TSHOP_TYRES											= 5;
	private const int CAM_ANIM_TSHOP_NITRO											= 6;
	private const int CAM_ANIM_TSHOP_SPOILER										= 7;
	private const int CAM_ANIM_TSHOP_SPOILER_HATCHBACK								= 8;
	private const int CAM_ANIM_TSHOP_VINYLS											= 9;
	private const int CAM_ANIM_TSHOP_WHEELS											= 10;
	private const int CAM_ANIM_NUM													= 11;
	private const int CARCAMERA_ANIMS_LENGTH										= 6;

	private const int TSHOP_SUSHEIGHT_NO_DRAG										= -1;


	/// <summary>
	/// The timerBegin/timerEnd pair reports the value setup under the label "SceneMenu()".
	/// Afterwards every selected-event slot is set to -1 and the UDP race fields are reset.
	/// </summary>
	public SceneMenu(AppEngine engine) : base(engine)
	{
		AppEngine.timerBegin();
		initValues();
		initLanguageDependantValues();
		AppEngine.timerEnd("SceneMenu()");
		
		AppEngine.fillArray(m_sectorSelectedEventIndex, -1);
		
		UDP.next_race = 0L;
		UDP.nw_id = -1;
		
		m_webView = new WebView();
	}

	/// <summary>
	/// Drops the camera and background references. Before the menu quad group is freed, the paint
	/// job scale meshes are removed from the quad manager one by one as raw children.
	/// </summary>
	public override void  Dispose()
	{
		m_carCamera = null;
		m_carCameraTransform = null;
		m_carCameraTransformPreRotate = null;
		m_carBackground = null;
		
		QuadEffectManager qem = m_engine.getQuadEffectManager();
		
		// hacky - may want to refactor into hook functions per car/menu
		if (m_tunershopPaintJobScale != null)
		{
			for (int i = 0; i != TSHOP_COLOR_BAR_NUM; ++i)
			{
				Mesh qemChild = m_tunershopPaintJobScale[i];
				qem.removeRawChild(qemChild);
			}
		}
		
		qem.freeQuads(QuadEffectManager.GROUP_SCENE_MENU);
	}
	
	/// <summary>
	/// Works only in the ACTIVE phase. For an event of value 2, a touch on a softkey whose command
	/// id has bit 0 set goes back; any other touch goes to the volume bars.
	/// </summary>
	private void processPointerOptionsSound(int _event, int x, int y, int pointerNum)
	{
		if (m_statePhase != STATE_PHASE_ACTIVE)
		{
			return;
		}

		if (_event == 2)
		{
			int commandTouched = m_engine.getSoftKeyCommandIDAt(x, y);
			if ((commandTouched & 1) != 0)
			{
				processMenuBack();
				return;
			}
		}
		processPointerVolumes(_event, x, y, pointerNum);
	}

	/**
	 * Loads in the main menu images.
	 */
	public void loadMainMenuImages()
	{
		// Loads the shared menu images first, then one image for each main menu icon name.
		loadGlobalMenuImages();
		
		imgIcons										= new midp.Image[MAIN_MENU_ICONS.Length];
		
		for (int i = 0; i < imgIcons.Length; i++)
		{
			imgIcons[i]									= midp.Image.createImage(MAIN_MENU_ICONS[i]);
		}
	}

	/// <summary>
	/// Saves settings and game data, then resets the loader to its first step with progress 0. With
	/// no initial state the scene runs the start-up screens, beginning with STATE_CYLENOR, while
	/// update polls the loader in the background; otherwise it sits in STATE_LOADING until
	/// doneLoading moves on to initialState.
	/// </summary>
	public override void start(int initialState)
	{
		AppEngine.timerBegin();

		m_engine.saveRMSAppSettings();
		m_engine.saveRMSGameData();

		m_loadingState = LOADING_STATE_INIT;
		m_loadingProgress = 0;
		m_initialState = initialState;

		m_engine.setFadeStep(394758);
		if (m_initialState == STATE_INVALID)
		{
			stateTransitionOut(STATE_CYLENOR);
		}
		else
		{
			// The unlock helper is created only once, and only when returning to event select or to
			// the purchase screen (after a trial career race) in trial mode, so repeated entries
			// reuse the same instance.
			if ((m_initialState == STATE_CAREER_EVENTSELECT || m_initialState == STATE_PURCHASE_FULL_VERSION) && Game1.IsTrialMode && xnaUnlockFullVersion == null)
			{
				xnaUnlockFullVersion = new XNAUnlockFullVersion(m_engine);
				xnaUnlockFullVersion.Initialize();
			}

			m_state = STATE_LOADING;
			m_engine.initLoadingCycling();
		}

		AppEngine.timerEnd("SceneMenu::start()");
	}
	
	/// <summary>
	/// Returns the current menu state id.
	/// </summary>
	public int getState()
	{
		return m_state;
	}
	
	/// <summary>
	/// Loads the engine's sounds, then the menu's media. The same ids must also appear in
	/// unloadSounds. Setting the volume to its current value applies it once the clips are loaded,
	/// and setSoundPositions then resets their 3D placement.
	/// </summary>
	private void loadSounds()
	{
		m_engine.loadSounds();
		
		MediaManager mm								= m_engine.getMediaManager();
		
		mm.loadMedia(1, 8, 1);
		mm.loadMedia(1, 9, 1);
		mm.loadMedia(1, 10, 1);
		
		mm.loadMedia(1, 13, 1);
		mm.loadMedia(1, 11, 1);
		mm.loadMedia(1, 12, 1);
		
		mm.loadMedia(1, 21, 1);
		mm.loadMedia(1, 22, 1);
		mm.loadMedia(1, 24, 1);
		mm.loadMedia(1, 25, 1);
		
		mm.loadMedia(1, 26, 1);

		mm.loadMedia(1, 27, 1);
		mm.loadMedia(1, 28, 1);
		mm.loadMedia(1, 29, 1);

		mm.loadMedia(1, 30, 1);
		mm.loadMedia(1, 31, 1);
		mm.loadMedia(1, 32, 1);
		
		mm.setVolume(mm.getVolume());
		setSoundPositions();
	}
	
	/// <summary>
	/// Places the first twelve media slots at the origin with no velocity, and the listener at the
	/// origin facing +z with +y up.
	/// </summary>
	private void setSoundPositions()
	{
		MediaManager mm								= m_engine.getMediaManager();
		
		for (int i = 0; i < 12; i++)
		{
			mm.setMediaPositionAndVelocity(i, -1, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
		}

		midp.Manager.setListenerPosition(0.0f, 0.0f, 0.0f);
		midp.Manager.setListenerOrientation(0.0f, 0.0f, 1.0f, 0, 1, 0);
	}
	
	/// <summary>
	/// Frees the engine's sounds and exactly the media loadSounds loaded.
	/// </summary>
	private void unloadSounds()
	{
		m_engine.unloadSounds();
		
		MediaManager mm								= m_engine.getMediaManager();
		
		mm.freeMedia(1, 8);
		mm.freeMedia(1, 9);
		mm.freeMedia(1, 10);
		
		mm.freeMedia(1, 13);
		mm.freeMedia(1, 11);
		mm.freeMedia(1, 12);
		
		mm.freeMedia(1, 21);
		mm.freeMedia(1, 22);
		mm.freeMedia(1, 24);
		mm.freeMedia(1, 25);
		
		mm.freeMedia(1, 26);
		
		mm.freeMedia(1, 27);
		mm.freeMedia(1, 28);
		mm.freeMedia(1, 29);
		
		mm.freeMedia(1, 30);
		mm.freeMedia(1, 31);
		mm.freeMedia(1, 32);
	}

	/// <summary>
	/// Main-thread side of the loader. The thread starts only when no fade or video is running, so
	/// if one is, the start is retried on a later frame; while the thread runs, each call sleeps 1
	/// to give it time. Progress reaches 100 only once run has reached FINISHED. doneLoading then
	/// sets it back to 0, so this branch fires once per load, and the thread reference is dropped
	/// before a full collection.
	/// </summary>
	public void updateLoading(int timeStep)
	{
		if (m_loadingThread == null)
		{
			if (!m_engine.isFading() && !m_engine.isVideoPlaying())
			{
				m_loadingThread = new global::System.Threading.Thread(run);

				m_loadingThreadState = LOADINGTHREAD_STATE_IDLE;
				m_loadingThread.Start();
			}
		}
		else
		{
			midp.Thread.sleep(1);
		}

		if (m_loadingProgress == 100)
		{
			doneLoading();

			m_loadingThread = null;

            global::System.GC.Collect();
		}
	}

	// Names the handlers read, pointed at the declared states and confirm types.
	public const int STATE_CAREER_TUNERSHOP_PAINT				= STATE_CAREER_TUNERSHOP_PAINTJOB;
	private const int CONFIRM_DEFAULT							= CONFIRM_INVALID;
	private const int CONFIRM_EXIT_GAME_TRIAL					= CONFIRM_FILESAVEERROR;
	private const int CONFIRM_EXIT_GAME_SAFE					= CONFIRM_EXIT;
	private const int CONFIRM_PURCHASE							= CONFIRM_BUYUPGRADE_PERF;
	private const int CONFIRM_PURCHASE_BODYKIT					= CONFIRM_BUYUPGRADE_BODYKIT;
	private const int CONFIRM_PURCHASE_COLOR					= CONFIRM_BUYUPGRADE_PAINT;
	private const int CONFIRM_PURCHASE_SUSHEIGHT				= CONFIRM_BUYUPGRADE_SUSHEIGHT;
	private const int CONFIRM_PURCHASE_SPOILER					= CONFIRM_BUYUPGRADE_VISUAL;
	private const int CONFIRM_PURCHASE_CAR						= CONFIRM_BUYCAR;
	private const int CONFIRM_PURCHASE_INSUFFICIENT				= CONFIRM_BUY_INITIAL;
	private const int CONFIRM_LOSE_PROGRESS						= CONFIRM_CONTINUE;
	private const int CONFIRM_REMOVE_BODYKIT					= CONFIRM_SELL_BODYKIT;
	private const int CONFIRM_REPLAY_RACE						= CONFIRM_RACEAGAIN;
	private const int CONFIRM_SELL_CAR_AND_BUY_CAR				= CONFIRM_TRADEIN_CAR;
	private const int CONFIRM_TRACKING							= CONFIRM_OPTOUT;

	// race types handed to AppEngine.setRaceParameters: 0 tutorial, 1 quick race, 2 career, 3 multiplayer
	private const int RACE_LOAD_TRIAL_CONTINUE					= 1;
	private const int RACE_LOAD_CAREER_CONTINUE					= 2;

	// sectors of the career map; the bonus sector holds the drift events
	private const byte SECTOR_DESERT							= 1;
	private const byte SECTOR_BAY								= 2;
	private const int SECTOR_BONUS_BOSS							= 3;

	// main menu: icon counts and the scrolling of the icon strip
	private const int NUM_MENU_ICONS							= 6;
	private const int NUM_MENU_ICONS_CHEAT						= 7;
	private const int NUM_MENU_ICONS_VISIBLE					= 6;
	private const int NUM_MENU_ICONS_AFTER_ADD					= 7;
	private const int SCROLL_X_SPACING							= 122;
	private const int SCROLL_CENTER								= 0;
	private const int SCROLLING_STOP							= SCROLL_STATE_NONE;

	// quad table ids (QuadEffectManager)
	private const int ANIM_MAP_TRANS_MENU						= QuadEffectManager.ANIM_MAP_TRANS_IN;
	private const int CAM_STATE_GARAGE_TO_MAP					= CAM_ANIM_WALL;
	private const int GROUP_MENU_BARS							= QuadEffectManager.GROUP_ICON_MENU;
	private const int GROUP_MAP_BUTTONS							= QuadEffectManager.GROUP_MAP_SECTOR;
	private const int QUAD_BACK_MENU							= QuadEffectManager.MESH_ICON_MENU_BACKING;
	private const int QUAD_SELECT_HIGHLIGHT						= QuadEffectManager.MESH_ICON_MENU_BUTTON_SELECTED;
	private const int QUAD_MAP_BACK								= QuadEffectManager.MESH_MAP_SECTOR_BG;
	private const int QUAD_MAP_BACK_2							= QuadEffectManager.MESH_MAP_TRANS_BG;
	private const int QUAD_MAP_SECTOR_DESERT_UNKNOWN			= QuadEffectManager.MESH_SECTOR_2_LOCK;
	private const int QUAD_MAP_SECTOR_BAY_UNKNOWN				= QuadEffectManager.MESH_SECTOR_3_LOCK;
	private const int QUAD_MAP_CHOOSE_TRACK_TEXT				= QuadEffectManager.MESH_MAP_SECTOR_ACTIVE_PULSE;
	private const int SPRITE_MAP_SELECTPOINT					= QuadEffectManager.TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_BASE;
	private const int SPRITE_MAP_STARTPOINT_LOCKED				= QuadEffectManager.TEXTURE_MAP_EVENT_STARTPOINT_LOCKED;
	private const int CHOOSE_TRACK_TEXT_Y_OFFSET				= 30;

	// car stat bars: rows of CAR_STAT_BAR_GROUPS and the performance upgrade groups
	private const int CAR_STAT_SPEED							= 0;
	private const int CAR_STAT_ACCELERATION						= 1;
	private const int CAR_STAT_HANDLING							= 2;
	private const int CAR_STAT_BRAKES							= 3;
	private const int CAR_STAT_STATE_INCOMPLETE					= CAR_STATS_STATE_NONE;
	private const int CAR_STAT_STATE_FADE_IN					= CAR_STATS_STATE_TRANS_IN;
	private const int CAR_STAT_STATE_COMPLETE					= CAR_STATS_STATE_ACTIVE;
	private const int CAR_STAT_STATE_FADE_OUT					= CAR_STATS_STATE_TRANS_OUT;
	private const int CAR_STAT_TYPE_INDEX_PERFORMANCE			= CAR_STAT_NO_UPGRADES_INDEX;
	private const int CAR_STAT_TYPE_INDEX_UPGRADE				= CAR_STAT_UPGRADES_INDEX;
	private const int CAR_STAT_TYPE_TEMP_INDEX					= CAR_STAT_BAR_NEXT_FLASH_INDEX;
	/// <summary>
	/// The labels end left of the bars (CAR_STAT_X_OFFSET), on the bar rows of updateCarStats.
	/// </summary>
	private const int CAR_STAT_TEXT_X							= 170 - STAT_BAR_PADDING;
	private const int CAR_STAT_TEXT_Y_SPEED						= -33;
	private const int CAR_STAT_TEXT_Y_ACCEL						= -10;
	private const int CAR_STAT_TEXT_Y_HANDLE					= 13;
	private const int CAR_STAT_TEXT_Y_BRAKES					= 36;
	private const int STR_MAINMENU_SELECT_CAR					= 228;
	private const int STR_MAINMENU_YOUR_CAR						= 84;
	// text: font and anchors of the string calls (LEFT 1, HCENTER 2, RIGHT 4, TOP 8, VCENTER 16)
	private const int TEXT_SIZE_SMALL							= AppEngine.FONT_STAT;
	private const int TEXT_JUSTIFY_RIGHT						= 4;
	private const int TEXT_JUSTIFY_VCENTER						= 16;

	// tuner shop: upgrade types, groups of the style type and levels
	private const int TUNERSHOP_GROUP_PERFORMANCE				= 0;
	private const int TUNERSHOP_GROUP_STYLE						= 1;
	private const int TUNERSHOP_GROUP_STYLE_BODYKIT				= 0;
	private const int TUNERSHOP_GROUP_STYLE_COLOR				= 1;
	private const int TUNERSHOP_GROUP_STYLE_SUSHEIGHT			= 3;
	private const int TUNERSHOP_GROUP_STYLE_VINYLS				= 4;
	private const int TUNERSHOP_GROUP_STYLE_WHEELS				= 5;
	private const int TUNERSHOP_LEVEL_NONE						= 0;
	private const int TUNERSHOP_LEVEL_BODYKIT					= 1;
	private const int TUNERSHOP_UPGRADE_INCREMENT				= 1;
	private const int TUNERSHOP_MAX_BAR_FIXED					= UnsafeMath.ONE_FIXED;
	/// <summary>
	/// Nitro has no stat bar; its top value starts at zero like the others.
	/// </summary>
	private const int NITRO_MAX_VALUE_START								= 0;

	private const int MAIN_MENU_BACK_SOUND						= 5;
	private const int ROTATE_SPEED_F							= 10;	// radians (16.16) per ms, about one turn in 40 s
	private const int DEG_TO_RAD_F								= 1144;	// pi / 180 in 16.16

	/// <summary>
	/// The running menu loader, so Game1 can drop it when the player leaves during loading.
	/// </summary>
	public static global::System.Threading.Thread eaLogoThread				= null;
	/// <summary>
	/// Percentage from 0 to 100, written by the loader thread and read by updateLoading.
	/// </summary>
	private int m_loadingProgress;
	private XNAUnlockFullVersion.Button btnUnlock;
	protected midp.Image imgButtonMoreGamesOn;
	protected midp.Image imgButtonMoreGamesOff;
	protected midp.Image imgMainMenuArrow;
	/// <summary>
	/// The backing mesh id of the volume bar being dragged, or -1 when no drag is on.
	/// </summary>
	private int m_volumePressedBar = -1;

	/// <summary>
	/// The stat ranges of the bars: the lowest stock value and the highest fully upgraded value of
	/// any car, and the menus that do not depend on the language.
	/// </summary>
	private void initValues()
	{
		// For each car the stock top speed is the max speed of its last gear, acceleration is that
		// of gear 0 and handling is its steering increment; the minima keep the lowest stock value
		// and the maxima the highest value scaled by the best career accessory adjustment. With no
		// cars the minima stay at int.MaxValue. For example, stock top speeds 100 and 120 leave
		// UPGRADE_MIN_VALUE_TOP_SPEED at 100.
		UPGRADE_MIN_VALUE_TOP_SPEED = int.MaxValue;
		UPGRADE_MIN_VALUE_ACCELERATION = int.MaxValue;
		UPGRADE_MIN_VALUE_HANDLING = int.MaxValue;
		for (int i = 0; i < m_engine.getNumCars(); i++)
		{
			int topSpeed = m_engine.getCarGearMaxSpeed(i, (sbyte) (m_engine.getCarNumGears(i) - 1));
			int accel = m_engine.getCarGearAccel(i, 0);
			int handling = m_engine.getCarParamSteeringInc(i);
			UPGRADE_MIN_VALUE_TOP_SPEED = midp.Math.min(UPGRADE_MIN_VALUE_TOP_SPEED, topSpeed);
			UPGRADE_MIN_VALUE_ACCELERATION = midp.Math.min(UPGRADE_MIN_VALUE_ACCELERATION, accel);
			UPGRADE_MIN_VALUE_HANDLING = midp.Math.min(UPGRADE_MIN_VALUE_HANDLING, handling);
			UPGRADE_MAX_VALUE_TOP_SPEED = midp.Math.max(UPGRADE_MAX_VALUE_TOP_SPEED, MathExt.Fmul(topSpeed, m_engine.getMaxCareerAccessoryAdjustment(CAR_STAT_SPEED)));
			UPGRADE_MAX_VALUE_ACCELERATION = midp.Math.max(UPGRADE_MAX_VALUE_ACCELERATION, MathExt.Fmul(accel, m_engine.getMaxCareerAccessoryAdjustment(CAR_STAT_ACCELERATION)));
			UPGRADE_MAX_VALUE_HANDLING = midp.Math.max(UPGRADE_MAX_VALUE_HANDLING, MathExt.Fmul(handling, m_engine.getMaxCareerAccessoryAdjustment(CAR_STAT_HANDLING)));
		}
		// The main menu gets room for every listed string plus two; the tuner shop menu gets three
		// items with their icons.
		m_menuMain = AppEngine.menuMake(MAIN_MENU_STRINGS.Length + 2);
		m_menuTunershop = AppEngine.menuMake(3);
		m_menuTunershopIcons = new int[3];
		AppEngine.menuAppendItem(m_menuTunershop, 251, m_menuTunershopIcons, 190);
		AppEngine.menuAppendItem(m_menuTunershop, 252, m_menuTunershopIcons, 191);
		AppEngine.menuAppendItem(m_menuTunershop, 566, m_menuTunershopIcons, 176);
	}

	/// <summary>
	/// The strings the menus show without rebuilding them: the cash of a car not yet known.
	/// </summary>
	private void initLanguageDependantValues()
	{
		// Text shown in place of a cash value not yet known.
		m_engine.copyString(m_stringBufferUnknownCash, "???");
	}

	/// <summary>
	/// The menu loader thread: walks the loading states, one step each pass, until FINISHED sets
	/// the progress to 100. While the scene is paused it waits; quit ends it at once.
	/// </summary>
	private void run()
	{
		// Each pass does the work of the current step, then advances the step and recomputes
		// progress. While WAIT it skips the step without advancing.
		eaLogoThread = m_loadingThread;
		QuadEffectManager qem = m_engine.getQuadEffectManager();
		while (m_loadingState != LOADING_STATE_FINISHED && m_loadingThreadState != LOADINGTHREAD_STATE_QUIT)
		{
			if (m_loadingThreadState == LOADINGTHREAD_STATE_WAIT)
			{
				midp.Thread.sleep(10);
				continue;
			}
			switch (m_loadingState)
			{
			case LOADING_STATE_INIT:
				m_numSmoothQuadsLoaded = 0;
				break;
			case LOADING_STATE_APPENGINE:
			// Both engine steps load the same group.
			case LOADING_STATE_APPENGINE_ANIMS:
				// the engine's own quads and images stay loaded across scenes
				qem.loadQuads(QuadEffectManager.GROUP_APPENGINE);
				break;
			case LOADING_STATE_ANIMS:
				loadMainMenuImages();
				imgButtonMoreGamesOn = midp.Image.createImage("menu_button_moregames_on");
				imgButtonMoreGamesOff = midp.Image.createImage("menu_button_moregames_off");
				imgMainMenuArrow = midp.Image.createImage("menu_arrow_main");
				menu_gradient = midp.Image.createImage("menu_gradient");
				break;
			case LOADING_STATE_QUADS:
				qem.loadQuads(QuadEffectManager.GROUP_SCENE_MENU);
				break;
			case LOADING_STATE_PRECACHE:
				// All five smooth-load groups load within this single step; the counter is reset
				// by the INIT step.
				while (m_numSmoothQuadsLoaded < NUM_SMOOTH_LOAD_QUADS)
				{
					qem.loadQuads(SMOOTH_LOAD_QUADS[m_numSmoothQuadsLoaded++]);
				}
				break;
			case LOADING_STATE_3D:
				m_carGarage.load();
				initializeCarSelect();
				initStateCarSelect();
				break;
			case LOADING_STATE_MAP_QUADS:
				qem.loadQuads(QuadEffectManager.GROUP_MAP);
				break;
			case LOADING_STATE_SOUNDS:
				loadSounds();
				break;
			}
			m_loadingState++;
			m_loadingProgress = (m_loadingState * 100) / LOADING_STATE_FINISHED;
		}
		eaLogoThread = null;
	}

	/// <summary>
	/// Loading is over: the loading screen goes on to the state start asked for, the start-up
	/// screens go on by their own timers.
	/// </summary>
	private void doneLoading()
	{
		// Sets the step explicitly and clears progress so updateLoading does not call this twice.
		// Only STATE_LOADING moves on here; during the start-up screens, INTRO waits for
		// loadingDone instead.
		m_loadingProgress = 0;
		m_loadingState = LOADING_STATE_FINISHED;
		if (m_state == STATE_LOADING)
		{
			stateTransitionOut(m_initialState);
		}
	}

	private bool loadingDone()
	{
		// Needs both conditions because run reaches FINISHED before updateLoading has dropped the
		// thread reference.
		return m_loadingState == LOADING_STATE_FINISHED && m_loadingThread == null;
	}

	/// <summary>
	/// After the logo, the intro and the one-time PSA and call-to-action screens: a new career when
	/// there is no saved game or it has no car, else the main menu.
	/// </summary>
	private void nextStartupState()
	{
		// Checks in priority order, and the PSA and call-to-action states call it again when they
		// finish, so the screens chain. For example, a first start with no save goes INTRO, then
		// PSA, then call to action if the engine asks for it, then STATE_NEW_CAREER_TRANSITION; a
		// save whose active car index is -1 counts as no save.
		if ((m_startupStatesDone & STARTUP_DONE_PSA_MESSAGE) == 0 && !m_engine.getPSADone())
		{
			stateTransitionOut(STATE_PSA_MESSAGE);
		}
		else if ((m_startupStatesDone & STARTUP_DONE_CALLTOACTION) == 0 && m_engine.shouldShowCallToAction())
		{
			stateTransitionOut(STATE_CALLTOACTION);
		}
		else if (!m_engine.rmsGameExists() || m_engine.rmsGetActiveCarIndex() == -1)
		{
			stateTransitionOut(STATE_NEW_CAREER_TRANSITION);
		}
		else
		{
			stateTransitionOut(STATE_MAINMENU);
		}
	}

	public override void update(int timeStep)
	{
		QuadEffectManager qem = m_engine.getQuadEffectManager();
		// Polls the loader during STATE_LOADING, and also during the start-up screens (states up
		// to STATE_INTRO) while the loader is unfinished or its thread is still held.
		if (m_state == STATE_LOADING || ((m_loadingState != LOADING_STATE_FINISHED || m_loadingThread != null) && m_state <= STATE_INTRO))
		{
			updateLoading(timeStep);
			m_engine.updateLoading(timeStep);
		}
		if (m_tunershopPurchaseSfxIndex != -1)
		{
			m_tunershopPurchaseSfxTime -= timeStep;
			if (m_tunershopPurchaseSfxTime <= 0)
			{
				m_engine.getMediaManager().playMedia(1, m_tunershopPurchaseSfxIndex, 100);
				m_tunershopPurchaseSfxIndex = -1;
			}
		}

		// phases: PRE waits for the fade or transition out to end, then the next state comes in;
		// a state that comes in is active at once
		if (m_statePhase == STATE_PHASE_POST)
		{
			// Moves on once no fade is running or the fade colour is reached; the return means
			// nothing else in the scene updates on that frame.
			if (!m_engine.isFading() || m_engine.fadeColourReached())
			{
				stateTransitionIn();
			}
			return;
		}
		if (m_statePhase == STATE_PHASE_PRE)
		{
			stateActive();
			setupSoftkeys();
		}
		m_stateTime += timeStep;

		// The car view updates only once initializeCarSelect has produced the camera.
		if (m_state >= STATE_INITIAL_BUY_CAR_SMS && m_state != STATE_GAME_COMPLETE && m_carCamera != null)
		{
			updateCarSelect(timeStep);
			updateCarStats(timeStep);
		}
		// While a confirm is open, only the window updates. A pressed button counts once the
		// window reports it is no longer enabled, and only YES counts as yes.
		if (waitingForConfirm())
		{
			m_engine.updateWindow(timeStep);
			int pressed = m_engine.getWindowButtonPressed();
			if (pressed != AppEngine.WINDOW_BUTTON_NONE && !m_engine.isWindowEnabled())
			{
				m_engine.clearWindowButtonPressed();
				processActionConfirm(true, pressed == AppEngine.WINDOW_BUTTON_YES);
			}
			return;
		}
		if (m_showingSms)
		{
			m_engine.updateWindow(timeStep);
			// After the SMS is dismissed and its window has closed, the initial SMS leads to
			// buying the first car and any other SMS leads back to the main menu.
			if (m_smsDismissed && !m_engine.isWindowEnabled())
			{
				m_showingSms = false;
				switch (m_state)
				{
				case STATE_INITIAL_BUY_CAR_SMS:
					stateTransitionOut(STATE_INITIAL_BUY_CAR);
					break;
				default:
					stateTransitionOut(STATE_MAINMENU);
					break;
				}
			}
			return;
		}

		switch (m_state)
		{
		case STATE_CYLENOR:
			if (m_stateTime >= STATE_TIME_CYLENOR)
			{
				stateTransitionOut(STATE_INTRO);
			}
			break;
		case STATE_INTRO:
			qem.updateAnim(QuadEffectManager.ANIM_LOAD_INTRO_START, timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_LOAD_INTRO_COP_LIGHTS, timeStep);
			// The intro lasts at least STATE_TIME_LOGO, and longer if loading has not finished by
			// then.
			if (m_stateTime >= STATE_TIME_LOGO && loadingDone())
			{
				nextStartupState();
			}
			break;
		case STATE_PSA_MESSAGE:
			if (m_stateTime >= STATE_TIME_PSA)
			{
				m_startupStatesDone |= STARTUP_DONE_PSA_MESSAGE;
				m_engine.setPSADone();
				nextStartupState();
			}
			break;
		case STATE_CALLTOACTION:
			if (m_stateTime >= STATE_TIME_CALLTOACTION)
			{
				m_startupStatesDone |= STARTUP_DONE_CALLTOACTION;
				m_engine.callToActionShown();
				nextStartupState();
			}
			break;
		case STATE_NEW_CAREER_TRANSITION:
			// Also waits for any video to end; the new career starts before the state changes.
			if (m_stateTime >= STATE_TIME_NEW_CAREER && !m_engine.isVideoPlaying())
			{
				startNewCareer();
				stateTransitionOut(STATE_INITIAL_BUY_CAR_SMS);
			}
			break;
		case STATE_MAINMENU:
			updateMainMenu(timeStep);
			break;
		case STATE_MOREGAMES:
			// no store here: the marketplace call returns at once, the task reports no error
			m_moreGamesTask = new MoreGamesTask();
			m_moreGamesTask.run();
			m_moreGamesTask = null;
			stateTransitionOut(STATE_MAINMENU);
			break;
		case STATE_ABOUT_BROWSER:
			// The browser task runs once, then is dropped; the state returns to the about menu
			// once the web view is no longer active.
			if (m_browserTask != null)
			{
				m_browserTask.run();
				m_browserTask = null;
			}
			if (!m_webView.isActive())
			{
				stateTransitionOut(STATE_ABOUT_MENU);
			}
			break;
		case STATE_HELP:
		case STATE_ABOUT:
		case STATE_ABOUT_MENU:
		case STATE_ACHIEVEMENTS:
		case STATE_LEADERBOARDS:
			m_engine.updateWindow(timeStep);
			m_engine.updateTitle(timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_TOUCH_FLASH, timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_ABOUT_BUTTONS_FADE, timeStep);
			break;
		case STATE_OPTIONS_SOUND:
			qem.updateAnim(QuadEffectManager.ANIM_VOLUMES_FADE, timeStep);
			break;
		case STATE_CAREER_SECTORSELECT:
		case STATE_CAREER_EVENTSELECT:
			qem.updateAnim(ANIM_MAP_TRANS_MENU, timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_MAP_SECTOR_ACTIVE_PULSE, timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_MAP_EVENT_ENDPOINTS_PULSE, timeStep);
			qem.updateAnim(QuadEffectManager.ANIM_MAP_EVENT_TRACK, timeStep);
			// Each career sector, bonus sectors included, has its own map transition animations.
			for (int i = 0; i < m_engine.getNumSectorsInCareerIncludingBonuses(); i++)
			{
				common.Sector sector = m_engine.getSector(i);
				qem.updateAnim(sector.mapTransFlashAnim, timeStep);
				qem.updateAnim(sector.mapTransSectorOutAnim, timeStep);
				qem.updateAnim(sector.mapTransEventInAnim, timeStep);
			}
			break;
		case STATE_UPSELL:
			{
				// a button acts when its flash ends: the right one opens the store, the left one
				// goes back to the main menu
				bool rightFlash = qem.isAnimating(QuadEffectManager.ANIM_UPSELL_RIGHT_FLASH);
				bool leftFlash = qem.isAnimating(QuadEffectManager.ANIM_UPSELL_LEFT_FLASH);
				qem.updateAnim(QuadEffectManager.ANIM_UPSELL_RIGHT_FLASH, timeStep);
				qem.updateAnim(QuadEffectManager.ANIM_UPSELL_LEFT_FLASH, timeStep);
				// The flags are read before this frame's update, so a button acts only on the
				// frame its flash stops, not while it runs or when no flash had run.
				if (rightFlash && !qem.isAnimating(QuadEffectManager.ANIM_UPSELL_RIGHT_FLASH))
				{
					Guide.ShowMarketplace(PlayerIndex.One);
				}
				else if (leftFlash && !qem.isAnimating(QuadEffectManager.ANIM_UPSELL_LEFT_FLASH))
				{
					stateTransitionOut(STATE_MAINMENU);
				}
			}
			break;
		case STATE_LEADERBOARD:
			qem.updateAnim(QuadEffectManager.ANIM_TOUCH_FLASH, timeStep);
			break;
		case STATE_GAME_COMPLETE:
			updateGameComplete(timeStep);
			break;
		case STATE_CAREER_EVENTSELECTPLAYMOVIE:
			// the chosen event loads once the screen has faded out
			if (m_engine.fadeColourReached())
			{
				startRace();
			}
			break;
		case STATE_START_GAME:
			// Asks for the scene change on every update spent in this state.
			m_engine.changeScene(1);
			break;
		case STATE_EXITGAME:
			if (m_engine.fadeColourReached())
			{
				Game1.exitGame = true;
			}
			break;
		}
		// Title updates cover the options, help, about, garage and tuner shop states by id range.
		if (m_state >= STATE_OPTIONS && m_state <= STATE_CAREER_TUNERSHOP_WHEELS)
		{
			m_engine.updateTitle(timeStep);
		}
	}

	/// <summary>
	/// Advances the icon strip of the main menu: scrolling in, and scrolling out before the item
	/// released on is processed.
	/// </summary>
	private void updateMainMenu(int timeStep)
	{
		// The strip moves a fixed MENU_SCROLL_SPEED per update, whatever timeStep is. Scrolling in
		// from -300 reaches 0 in six updates; scrolling out with six icons ends at -732 after
		// fifteen updates, and only then is the stored item processed.
		if (scrollState == SCROLL_STATE_SCROLL_ON)
		{
			curX = midp.Math.min(curX + MENU_SCROLL_SPEED, 0);
			if (curX == 0)
			{
				scrollState = SCROLL_STATE_NONE;
			}
		}
		else if (scrollState == SCROLL_STATE_SCROLL_OFF)
		{
			int endPos = -SCROLL_X_SPACING * curNumIcons;
			curX = midp.Math.max(curX - MENU_SCROLL_SPEED, endPos);
			if (curX == endPos)
			{
				scrollState = SCROLL_STATE_NONE;
				processMainMenuItem(itemToProcess);
			}
		}
	}

	/// <summary>
	/// Acts on a main menu item: its string is the item of m_menuMain that processMenuSelect acts
	/// on; achievements and leaderboards open their own states.
	/// </summary>
	private void processMainMenuItem(int item)
	{
		// Clears the selection and puts the strip back at 0 before acting. Achievements and
		// leaderboards are checked before the item is used as an index; a negative item only
		// resets.
		itemSelected = -1;
		itemToProcess = -1;
		curX = 0;
		if (item == MENU_ACHIEVEMENTS)
		{
			stateTransitionOut(STATE_ACHIEVEMENTS);
		}
		else if (item == MENU_LEADERBOARDS)
		{
			stateTransitionOut(STATE_LEADERBOARDS);
		}
		else if (item >= 0)
		{
			// Selects the menu entry with this item's string id, so processMenuSelect acts on it
			// as if it had been chosen by keys.
			AppEngine.menuSelectFromString(m_menuMain, (short) MAIN_MENU_STRINGS[item]);
			processMenuSelect();
		}
	}

	/// <summary>
	/// Touches on the main menu's icon strip: a press or drag highlights the icon under the finger,
	/// a release on it scrolls the strip out and then acts on it. Icons sit SCROLL_X_SPACING apart
	/// from START_X on the row MENU_ITEM_Y, each MENU_ITEM_WIDTH by MENU_ITEM_HEIGHT.
	/// </summary>
	private void processMainMenu(int message, int x, int y)
	{
		// In trial mode the unlock button gets every event, even while the strip scrolls.
		if (Game1.IsTrialMode && btnUnlock != null)
		{
			btnUnlock.handleInput(message, x, y);
		}
		if (scrollState != SCROLL_STATE_NONE || menuItems == null)
		{
			return;
		}
		// A release clears the highlight first, so lifting the finger off every icon leaves none
		// highlighted.
		if (message == (int) PointerEvent.POINTER_EVENT_RELEASED)
		{
			itemSelected = -1;
		}
		// Icon i sits at START_X + curX + (i - 1) * SCROLL_X_SPACING, starting at index 1. Its hit
		// box runs 53 either side of that x and from y 399 to 473 (MENU_ITEM_Y plus or minus 37).
		int n = midp.Math.min(menuItems.Count, MENU_MAIN_NUM_ICONS);
		int pos = curX + START_X;
		for (int i = 1; i < n; i++)
		{
			if (x >= pos - (MENU_ITEM_WIDTH >> 1) && x <= pos + (MENU_ITEM_WIDTH >> 1)
				&& y >= MENU_ITEM_Y - (MENU_ITEM_HEIGHT >> 1) && y <= MENU_ITEM_Y + (MENU_ITEM_HEIGHT >> 1))
			{
				if (message == (int) PointerEvent.POINTER_EVENT_RELEASED)
				{
					scrollState = SCROLL_STATE_SCROLL_OFF;
					itemToProcess = menuItems[i];
					playSoundSelect();
					m_engine.playTransOutSound();
				}
				else if (itemSelected != menuItems[i] || message == (int) PointerEvent.POINTER_EVENT_PRESSED)
				{
					itemSelected = menuItems[i];
					playSoundNavigate();
				}
			}
			pos += SCROLL_X_SPACING;
		}
	}

	/// <summary>
	/// Keys: back answers no to a confirm, dismisses an SMS, or goes back as processMenuBack says;
	/// fire answers yes or selects; left and right move the selection of the state's menu.
	/// </summary>
	public override void processKeys(int keysPressedDown, int[] keyBuffer, int keyBufferCount)
	{
		// Handles the buffered keys in order. A state transition abandons the rest of the buffer,
		// and an open SMS or confirm window takes every key.
		for (int i = 0; i < keyBufferCount; i++)
		{
			int key = keyBuffer[i];
			if (inStateTransition())
			{
				return;
			}
			if (m_showingSms)
			{
				// Only the first fire or back dismisses the SMS; later keys wait for update to
				// close it.
				if (!m_smsDismissed && (key == AppEngine.KEY_FIRE || key == AppEngine.KEY_BACK))
				{
					m_smsDismissed = true;
					m_engine.nextPage();
				}
				continue;
			}
			if (waitingForConfirm())
			{
				// Fire answers yes, back answers no, after the window is cleared.
				if (key == AppEngine.KEY_FIRE || key == AppEngine.KEY_BACK)
				{
					m_engine.clearWindow(true);
					processActionConfirm(true, key == AppEngine.KEY_FIRE);
				}
				continue;
			}
			switch (key)
			{
			case AppEngine.KEY_BACK:
				if (m_state == STATE_MAINMENU)
				{
					m_engine.getMediaManager().playMedia(1, MAIN_MENU_BACK_SOUND, 100);
					confirm(CONFIRM_EXIT);
				}
				else if (m_state == STATE_PURCHASE_FULL_VERSION || m_state == STATE_UPSELL)
				{
					stateTransitionOut(STATE_MAINMENU);
				}
				else
				{
					processMenuBack();
				}
				break;
			case AppEngine.KEY_FIRE:
				if (m_state == STATE_HELP || m_state == STATE_ABOUT)
				{
					m_engine.nextPage();
				}
				else
				{
					playSoundSelect();
					processMenuSelect();
				}
				break;
			case AppEngine.KEY_LEFT:
			case AppEngine.KEY_RIGHT:
				{
					short[] menu = getStateMenu();
					// The car-choosing screens page through cars by their own left/right handlers
					// instead of a menu selection.
					if (m_state == STATE_CAREER_BUY_CAR || m_state == STATE_INITIAL_BUY_CAR || m_state == STATE_CAREER_SELL_CAR
						|| m_state == STATE_CAREER_CHOOSE_CAR || m_state == STATE_MULTIPLAYER_CARSELECT)
					{
						if (key == AppEngine.KEY_LEFT)
						{
							processMenuLeft();
						}
						else
						{
							processMenuRight();
						}
					}
					else if (menu != null)
					{
						playSoundNavigate();
						if (key == AppEngine.KEY_LEFT)
						{
							AppEngine.menuSelectPrev(menu);
						}
						else
						{
							AppEngine.menuSelectNext(menu);
						}
						if (m_state == STATE_MAINMENU)
						{
							// Keeps the touch highlight in step with the key selection; an id
							// missing from MAIN_MENU_STRINGS gives -1, no highlight.
							itemSelected = global::System.Array.IndexOf(MAIN_MENU_STRINGS, (int) AppEngine.menuGetSelectedItem(menu));
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// The menu that the select of the current state reads.
	/// </summary>
	private short[] getStateMenu()
	{
		// States with no menu return null, so left and right do nothing there.
		switch (m_state)
		{
		case STATE_MAINMENU:
			return m_menuMain;
		case STATE_OPTIONS:
			return m_menuOptions;
		case STATE_CAREER_GARAGE:
			return m_menuGarage;
		case STATE_CAREER_TUNERSHOP:
			return m_menuTunershop;
		case STATE_CAREER_TUNERSHOP_TYPEMENU:
		case STATE_CAREER_TUNERSHOP_PERFORMANCE:
			return m_engine.getTunershopType(m_tunershopUpgradeType).menu;
		}
		return null;
	}

	/// <summary>
	/// Touching or dragging along a volume bar sets that volume to the touched fraction of the bar:
	/// music on the first bar, sound effects on the second.
	/// </summary>
	private void processPointerVolumes(int _event, int x, int y, int pointerNum)
	{
		// A press picks the bar under the finger. Drags and the release keep changing that bar
		// even off it, and a press elsewhere ends any drag.
		QuadEffectManager qem = m_engine.getQuadEffectManager();
		if (_event == (int) PointerEvent.POINTER_EVENT_PRESSED)
		{
			m_volumePressedBar = -1;
			if (qem.isPointWithinMesh(QuadEffectManager.MESH_MUSIC_VOLUME_BACKING, x, y))
			{
				m_volumePressedBar = QuadEffectManager.MESH_MUSIC_VOLUME_BACKING;
			}
			else if (qem.isPointWithinMesh(QuadEffectManager.MESH_SFX_VOLUME_BACKING, x, y))
			{
				m_volumePressedBar = QuadEffectManager.MESH_SFX_VOLUME_BACKING;
			}
		}
		if (m_volumePressedBar == -1)
		{
			return;
		}
		int left = qem.getMeshLeft(m_volumePressedBar);
		int width = qem.getMeshWidth(m_volumePressedBar);
		// The touch is clamped to the bar and taken as a fraction of its width: with left 100 and
		// width 200, x 250 gives 0.75, x 50 gives 0 and x 400 gives 1.
		float volume = midp.Math.max(0, midp.Math.min(width, x - left)) / (float) width;
		if (m_volumePressedBar == QuadEffectManager.MESH_MUSIC_VOLUME_BACKING)
		{
			m_engine.setMusicVolume(volume);
		}
		else
		{
			m_engine.setSoundVolume(volume);
			// Only the effects bar plays a sample, on release, so the new level can be heard.
			if (_event == (int) PointerEvent.POINTER_EVENT_RELEASED)
			{
				playSoundNavigate();
			}
		}
		setVolumeBars();
		if (_event == (int) PointerEvent.POINTER_EVENT_RELEASED)
		{
			m_volumePressedBar = -1;
		}
	}

	/// <summary>
	/// Each active bar covers its backing as far as the volume reaches, from the left.
	/// </summary>
	private void setVolumeBars()
	{
		// Redraws both bars from the engine's current volumes, so they show what was actually set.
		QuadEffectManager qem = m_engine.getQuadEffectManager();
		setVolumeBar(qem, QuadEffectManager.MESH_MUSIC_VOLUME_BACKING, QuadEffectManager.MESH_MUSIC_VOLUME_ACTIVE, m_engine.getMusicVolume());
		setVolumeBar(qem, QuadEffectManager.MESH_SFX_VOLUME_BACKING, QuadEffectManager.MESH_SFX_VOLUME_ACTIVE, m_engine.getSFXVolume());
	}

	/// <summary>
	/// The active bar takes the backing's left, top and height, and its width times the volume,
	/// truncated: a 200-wide backing at 0.5 gives 100. Each value is passed shifted left 16 bits.
	/// </summary>
	private void setVolumeBar(QuadEffectManager qem, int backing, int active, float volume)
	{
		int width = (int) (qem.getMeshWidth(backing) * volume);
		qem.setMeshBounds(active, qem.getMeshLeft(backing) << 16, qem.getMeshTop(backing) << 16,
			width << 16, qem.getMeshHeight(backing) << 16, 0x01 | 0x08);
	}
}
}
