namespace nf9_xna
{
using System.Collections.Generic;
using dravonix;
using m3g;

using midp;
using Microsoft.Xna.Framework;
using GamerServicesDispatcher = Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

/// <summary>
/// Handles transition between menu scenes
/// </summary>
public partial class SceneMenu : Scene
{
	public const int MOVIE_INTRO = 3;
	
	private const int	STATE_PHASE_INVALID = -1;
	private const sbyte	STATE_PHASE_PRE		= 0;
	private const sbyte	STATE_PHASE_ACTIVE	= 1;
	private const sbyte	STATE_PHASE_POST	= 2;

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

	public const int STARTUP_DONE_PSA_MESSAGE				= 1;
	public const int STARTUP_DONE_CALLTOACTION				= 2;
	public const int STARTUP_DONE_TUTORIAL					= 4; // always set on first time load into safehouse

	private const int STATE_TRANSITION_TIME_LONG			= 800;
	private const int STATE_TRANSITION_TIME_SHORT			= 400;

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
	/// <summary>
	/// 16.16 fixed point: 0x00640000 / 65536 = 100.0.
	/// </summary>
	public const int CARCAM_FARCLIP						= 0x00640000; //100.0F;
	/// <summary>
	/// 16.16 fixed point: 0x310000 / 65536 = 49.0 degrees.
	/// </summary>
	public const int CAMERA_FOV_NORMAL					= 0x00310000; // 49.0F;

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
	/// <summary>
	/// Azimuth indexes reuse slots 0 to 4 of the same six-element coordinate arrays as the
	/// look-from and look-at positions.
	/// </summary>
	public const int LOOKFROM_AZIMUTH						= 0;
	public const int LOOKFROM_ELEVATION						= 1;
	public const int LOOKFROM_ZOOM							= 2;
	public const int LOOKAT_AZIMUTH							= 3;
	public const int LOOKAT_ELEVATION						= 4;
	public const int NUM_CAMERA_COORDS						= 6;

	/// <summary>
	/// Zoom limits in 16.16 fixed point: 43253 is about 0.66 and 81920 is 1.25.
	/// </summary>
	public const int MIN_ZOOM								= 43253;
	public const int MAX_ZOOM								= 81920;
	public const int MAX_VELOCITY							= 2621440;
	/// <summary>
	/// Pitch limits in 16.16 fixed point: 327680 = 5.0 and 2949120 = 45.0.
	/// </summary>
	public const int MIN_PITCH								= 327680;
	public const int MAX_PITCH								= 2949120;

	/// <summary>
	/// 16.16 fixed point: 74711 is about 1.14; the tuner shop uses 65536 = 1.0.
	/// </summary>
	private const int DEFAULT_CAMERA_DIST					= 74711;
	private const int TUNER_CAMERA_DIST						= 65536;

	private const int MAX_LEADERBOARD_ENTRIES				= 8;
	/// <summary>
	/// Bit flags; combine with | to choose which event details are drawn.
	/// </summary>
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

	public XNAUnlockFullVersion xnaUnlockFullVersion = null;
	
	//Language Strings
	private string[] MAIN_MENU_ICONS = {
			"menu_button_icon_moregames", "menu_button_icon_race", "menu_button_icon_mycars", 
			"menu_button_icon_options", "menu_button_icon_help", "menu_button_icon_leaderboards",
			"menu_button_icon_achievements", "menu_button_icon_unlock", "menu_button_icon_drift_events"
			};
	
	/// <summary>
	/// Indexes into MAIN_MENU_ICONS and MAIN_MENU_STRINGS; the icon names at 5 and 6 are
	/// leaderboards then achievements, the reverse of these constant names.
	/// </summary>
	public const int	MENU_ICON_MORE_GAMES								= 0;
	public const int	MENU_ICON_RACE										= 1;
	public const int	MENU_ICON_MY_CARS									= 2;
	public const int	MENU_ICON_OPTIONS									= 3;
	public const int	MENU_ICON_HELP										= 4;
	public const int	MENU_ICON_ACHEIVEMENTS								= 5;
	public const int	MENU_ICON_LEADERBOARDS								= 6;
	public const int	MENU_ICON_UNCLOCK									= 7;
	public const int	MENU_ICON_DRIFTMODE									= 8;

	/// <summary>
	/// Parallel to MAIN_MENU_ICONS: entry i is the string id for icon i.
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

	private int m_state = STATE_INVALID;
	private int m_nextState = STATE_INVALID;
	private int m_prevState = STATE_INVALID;
	private int m_statePhase = STATE_PHASE_INVALID;
	private int m_stateTime;

	private int m_viewCarIdx;

	private int m_confirmType = CONFIRM_INVALID;
	private int m_confirmTypeBlankBg = CONFIRM_INVALID;

	/// <summary>
	/// Static bit set of STARTUP_DONE_ flags, so shown start-up screens stay done across menu scene
	/// instances.
	/// </summary>
	private static int m_startupStatesDone;

	// loading
	private int m_loadingState = -1;
	private int m_initialState;

	private FlashingEffects m_introFlashingEffects;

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

	private global::System.Threading.Thread m_loadingThread;
	private int m_loadingThreadState;

	private bool m_introQuadsLoaded;

	private midp.Vector m_garbageCollector						= new midp.Vector();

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
	/// Five entries, matching NUM_SMOOTH_LOAD_QUADS.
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
	 

	int UPGRADE_MIN_VALUE_TOP_SPEED = 0;
	int UPGRADE_MAX_VALUE_TOP_SPEED = 0;
	int UPGRADE_MIN_VALUE_ACCELERATION = 0;
	int UPGRADE_MAX_VALUE_ACCELERATION = 0;
	int UPGRADE_MIN_VALUE_HANDLING = 0;
	int UPGRADE_MAX_VALUE_HANDLING = 0;
	int UPGRADE_MAX_VALUE_NITRO = KEY_VOL_DOWN;

	private int	m_freeLookFirstPointerId						= -1;

	private int	m_carStatsState,
		m_carStatsTypeIndex;

	private const int	MENU_ITEM_Y												= 436;
	private const int	MENU_ITEM_WIDTH											= 106;
	private const int	MENU_ITEM_HEIGHT										= 75;
	private const int	MENU_SCROLL_SPEED										= 50;

	private const int	GRADIENT_OFFSET											= 0;
	private const int	MENU_ICON_SPACING											= 16;

	private int scrollState;

	private int START_X;
	private int curX;

	private midp.Image[] imgIcons;
	private List<int> menuItems;
	private midp.Image menu_gradient;
	
	private int MENU_MAIN_NUM_ICONS;
	private int curNumIcons;
	
	private int itemSelected							= -1;
	private int itemToProcess							= -1;

	private int MENU_BACKER_Y_POS;
	public static global::System.Threading.Thread cyleNorThread				= null;
					 
	private int m_tunershopUpgradeType,
				m_tunershopPaintJobPressedSlider = -1;
	private m3g.Mesh[] m_tunershopPaintJobScale;

	// hacks to allow sys render in during tunershop tutorial
	private int m_tunershopSusHeightDragStartY = -1,
				m_tunershopSusHeightDragStartValue = -1;
	private int m_tunershopLastValue;

	// tunershop purchase sfx
	private int m_tunershopPurchaseSfxIndex = -1;
	private int m_tunershopPurchaseSfxTime;
	private const int PURCHASE_SFX_DELAY = 500;

	public const int ROTATE_MENU_ICON_VCENTER			= 40;


	/// <summary>
	/// One selected event index per sector; -1 means none.
	/// </summary>
	private int[] m_sectorSelectedEventIndex 						= new int[4];

	private const int GAME_COMPLETE_BANNER_TOP						= 16;
	private const int GAME_COMPLETE_BANNER_ANCHOR					= 9;
	/// <summary>
	/// 16.16 fixed point: 58982400 / 65536 = 900.
	/// </summary>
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

	private bool carStatsVisible()
	{
		// Stats count as visible during both transitions as well as when fully shown.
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


	public SceneMenu(AppEngine engine) : base(engine)
	{
		AppEngine.timerBegin();
		// Values are initialised before the language dependent ones.
		initValues();
		initLanguageDependantValues();
		AppEngine.timerEnd("SceneMenu()");
		
		// -1 marks no event selected in any of the four sectors.
		AppEngine.fillArray(m_sectorSelectedEventIndex, -1);
		
		// Resets the network race schedule and id whenever a menu scene is created.
		UDP.next_race = 0L;
		UDP.nw_id = -1;
		
		m_webView = new WebView();
	}

	public override void  Dispose()
	{
		// Dropping the car camera objects lets them be collected once the scene is disposed.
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
		
		qem.freeQuads(13);
	}
	
	private void processPointerOptionsSound(int _event, int x, int y, int pointerNum)
	{
		// Pointer input is ignored while the state is still transitioning in or out.
		if (m_statePhase != STATE_PHASE_ACTIVE)
		{
			return;
		}

		// On event 2 a touch on a soft key with bit 0 set leaves the sound options; any other
		// touch goes to the volume controls.
		if (_event == 2)
		{
			int commandTouchedL = m_engine.getSoftKeyCommandIDAt(x, y);
			if ((commandTouchedL & 1) != 0)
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
		loadGlobalMenuImages();
		
		// One image per entry of MAIN_MENU_ICONS, in the same order, so an icon index addresses
		// both arrays.
		imgIcons										= new midp.Image[MAIN_MENU_ICONS.Length];
		
		for (int i = 0; i < imgIcons.Length; i++)
		{
			imgIcons[i]									= midp.Image.createImage(MAIN_MENU_ICONS[i]);
		}
	}

	public override void start(int initialState)
	{
		AppEngine.timerBegin();

		// Settings and game data are saved on every entry to the menu scene, before any loading
		// begins, so progress made in the previous scene is persisted even if loading fails.
		m_engine.saveRMSAppSettings();
		m_engine.saveRMSGameData();

		// Loading restarts from the first step with zero progress on each start, so a second start
		// reloads everything.
		m_loadingState = LOADING_STATE_INIT;
		m_loadingProgress = 0;
		m_initialState = initialState;

		m_engine.setFadeStep(394758);
		// With no requested state the scene begins at the start-up sequence; otherwise it goes
		// straight to the loading screen and enters the requested state afterwards.
		if (m_initialState == STATE_INVALID)
		{
			stateTransitionOut(STATE_CYLENOR);
		}
		else
		{
			// The unlock helper is created only once, and only when returning to event select in
			// trial mode, so repeated entries reuse the same instance.
			if (m_initialState == STATE_CAREER_EVENTSELECT && Game1.IsTrialMode && xnaUnlockFullVersion == null)
			{
				xnaUnlockFullVersion = new XNAUnlockFullVersion(m_engine);
				xnaUnlockFullVersion.Initialize();
			}

			m_state = STATE_LOADING;
			m_engine.initLoadingCycling();
		}

		AppEngine.timerEnd("SceneMenu::start()");
	}
	
	public int getState()
	{
		return m_state;
	}
	
	private void loadSounds()
	{
		m_engine.loadSounds();
		
		MediaManager mm								= m_engine.getMediaManager();
		
		// Each clip loaded here has a matching free in unloadSounds; add or remove entries in both
		// places together.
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
		
		// Setting the volume to its current value applies it to the newly loaded clips.
		mm.setVolume(mm.getVolume());
		setSoundPositions();
	}
	
	private void setSoundPositions()
	{
		MediaManager mm								= m_engine.getMediaManager();
		
		// Resets position and velocity of the first 12 media slots so menu sounds play
		// non-positioned, at the listener.
		for (int i = 0; i < 12; i++)
		{
			mm.setMediaPositionAndVelocity(i, -1, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
		}

		midp.Manager.setListenerPosition(0.0f, 0.0f, 0.0f);
		// Listener faces +Z with +Y up, matching the zeroed source positions above.
		midp.Manager.setListenerOrientation(0.0f, 0.0f, 1.0f, 0, 1, 0);
	}
	
	private void unloadSounds()
	{
		m_engine.unloadSounds();
		
		MediaManager mm								= m_engine.getMediaManager();
		
		// Must release exactly the clips loaded in loadSounds, or media stays resident after the
		// menu is left.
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

	public void updateLoading(int timeStep)
	{
		if (m_loadingThread == null)
		{
			if (!m_engine.isFading() && !m_engine.isVideoPlaying())
			{
				// The loading thread is created only once no fade and no video is running, so
				// content loading never competes with a transition or intro movie; until then each
				// update just polls.
				m_loadingThread = new global::System.Threading.Thread(run);

				// The state is set to idle before Start so the new thread never reads a stale wait
				// or quit value left by a previous pass.
				m_loadingThreadState = LOADINGTHREAD_STATE_IDLE;
				m_loadingThread.Start();
			}
		}
		else
		{
			// While the background loader runs, the update thread yields for a millisecond each
			// tick so the loader gets processor time.
			midp.Thread.sleep(1);
		}

		// Progress reaching exactly 100 is the only completion signal; the thread reference is
		// cleared afterwards, so a later call with progress below 100 would start a fresh loader.
		if (m_loadingProgress == 100)
		{
			doneLoading();

			// Clearing the reference lets the next loading pass create a new thread, since a
			// started thread cannot be restarted.
			m_loadingThread = null;

            // A full collection after loading reclaims the temporary allocations made while
            // loading before the menu starts running.
            global::System.GC.Collect();
		}
	}
}
}
