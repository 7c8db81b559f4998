/*
 * Builds and runs a scene of flat, textured, screen-space quads on the m3g scene graph from a
 * binary quad data stream, and gives index-based access to them. loadQuadData must run first: it
 * reads compositing modes, images, texture regions, a group tree, meshes and keyframed animation
 * players, in that order. It scales positions and sizes, and creates the world, camera and the
 * vertex and index buffers that every quad shares. loadQuads and freeQuads then build and tear
 * down the m3g Group and Mesh nodes for a group subtree on demand, while reference counts on
 * textures and images load pixels on first use and drop them with the last user. Each mesh keeps
 * its geometry as 16.16 fixed-point values (a base position plus animated offsets, size, alpha and
 * rotation), and updateMesh copies these onto its node; a spin lock keeps every change to the node
 * tree apart from rendering.
 */
using System;
using m3g;
using nf9_xna;
using midp;

namespace nf9_xna
{
	
  public class QuadEffectManager
  {
    // QUAD OBJECT REFERENCES ========================================================
    public const int QUAD_NULL = -1;
    /// <summary>
    /// Camera scope used by the render overloads that take no scope. m3g draws a node only when its
    /// scope, here each mesh's scope from the quad data, shares a set bit with the camera's.
    /// </summary>
    public const int DEFAULT_SCOPE = 1;
    
    public const int TEXTURE_TEXT_ITEM_BACKING = 0;
    public const int TEXTURE_ICON_PADLOCK_LOCKED = 1;
    public const int TEXTURE_BUTTON_FLASH_INNER = 2;
    public const int TEXTURE_BUTTON_FLASH_OUTER = 3;
    public const int TEXTURE_GAME_PAUSE_BACKING = 4;
    public const int TEXTURE_LOAD_INTRO_TITLE = 5;
    public const int TEXTURE_LOAD_INTRO_SPLASH_FADE = 6;
    public const int TEXTURE_LOAD_INTRO_SPLASH_BG = 7;
    public const int TEXTURE_LOAD_INTRO_SPLASH_BAR = 8;
    public const int TEXTURE_LOAD_INTRO_COPLIGHT_BLUE = 9;
    public const int TEXTURE_LOAD_INTRO_COPLIGHT_RED = 10;
    public const int TEXTURE_FLASH_1 = 11;
    public const int TEXTURE_FLASH_2 = 12;
    public const int TEXTURE_FLASH_3 = 13;
    public const int TEXTURE_FLASH_4 = 14;
    public const int TEXTURE_FLASH_5 = 15;
    public const int TEXTURE_FLASH_6 = 16;
    public const int TEXTURE_POPUP_MESSAGE = 17;
    public const int TEXTURE_HUD_TACHO = 18;
    public const int TEXTURE_HUD_TACHO_NEEDLE = 19;
    public const int TEXTURE_HUD_NITRO_LOCKED = 20;
    public const int TEXTURE_HUD_NITRO_BACKING = 21;
    public const int TEXTURE_HUD_NITRO_FLASH = 22;
    public const int TEXTURE_HUD_NITRO_LOW = 23;
    public const int TEXTURE_HUD_NITRO_HI = 24;
    public const int TEXTURE_HUD_NITRO_LEVEL_1 = 25;
    public const int TEXTURE_HUD_NITRO_LEVEL_2 = 26;
    public const int TEXTURE_HUD_NITRO_LEVEL_3 = 27;
    public const int TEXTURE_HUD_NITRO_LEVEL_4 = 28;
    public const int TEXTURE_HUD_LAPPOS = 29;
    public const int TEXTURE_HUD_SPEEDBREAKER_BAR = 30;
    public const int TEXTURE_HUD_SPEEDBREAKER_FILL = 31;
    public const int TEXTURE_TUTE_STEER_1 = 32;
    public const int TEXTURE_TUTE_STEER_2 = 33;
    public const int TEXTURE_HUD_EVENT_BOUNTY_BAR = 34;
    public const int TEXTURE_HUD_EVENT_BOUNTY_TITLE = 35;
    public const int TEXTURE_HUD_EVENT_BOUNTY_INFOBANNER = 36;
    public const int TEXTURE_HUD_EVENT_CHASEDOWN_CAR_DEFEATED = 37;
    public const int TEXTURE_HUD_EVENT_CHASEDOWN_CAR_VIABLE = 38;
    public const int TEXTURE_HUD_EVENT_COPTAKEOUT_COP_DEFEATED = 39;
    public const int TEXTURE_HUD_EVENT_COPTAKEOUT_COP_VIABLE = 40;
    public const int TEXTURE_HUD_EVENT_COPTAKEOUT_TIMER = 41;
    public const int TEXTURE_HUD_EVENT_BUSTED_METER_FRAME = 42;
    public const int TEXTURE_HUD_EVENT_BUSTED_METER_FILL = 43;
    public const int TEXTURE_HUD_EVENT_BUSTED_METER_FLASH = 44;
    public const int TEXTURE_HUD_EVENT_HIGHWAYBATTLE_BAR = 45;
    public const int TEXTURE_HUD_EVENT_HIGHWAYBATTLE_MARKER_OPPONENT = 46;
    public const int TEXTURE_HUD_EVENT_HIGHWAYBATTLE_MARKER_PLAYER = 47;
    public const int TEXTURE_HUD_EVENT_HOTCAR_PROGRESS_BG = 48;
    public const int TEXTURE_HUD_EVENT_HOTCAR_PROGRESS_MARKER = 49;
    public const int TEXTURE_HUD_EVENT_HOTCAR_HEALTH_FRAME = 50;
    public const int TEXTURE_HUD_EVENT_HOTCAR_HEALTH_FILL = 51;
    public const int TEXTURE_HUD_EVENT_HOTCAR_HEALTH_FLASH = 52;
    public const int TEXTURE_HUD_EVENT_LAP_KO_CAR_FIRST_POSITION = 53;
    public const int TEXTURE_HUD_EVENT_LAP_KO_CAR_LOSING_POSITION = 54;
    public const int TEXTURE_HUD_EVENT_LAP_KO_CAR_MIDDLE_POSITIONS = 55;
    public const int TEXTURE_HUD_EVENT_LAP_KO_MARKER_PLAYER = 56;
    public const int TEXTURE_UPSELL_BACK = 57;
    public const int TEXTURE_UPSELL_BUTTON_LEFT = 58;
    public const int TEXTURE_UPSELL_BUTTON_RIGHT = 59;
    public const int TEXTURE_UPSELL_BUTTON_MID = 60;
    public const int TEXTURE_GAME_COMPLETE_BACK = 61;
    public const int TEXTURE_GAME_COMPLETE_BANNER = 62;
    public const int TEXTURE_GAME_COMPLETE_FLASH = 63;
    public const int TEXTURE_CAR_MENU_BACKING = 64;
    public const int TEXTURE_CAR_MENU_SELECT_IDLE = 65;
    public const int TEXTURE_CAR_MENU_SELECT_SELECTED = 66;
    public const int TEXTURE_CAR_MENU_SELECT_FRAME = 67;
    public const int TEXTURE_CAR_STAT_BACKING_TOP_LEFT = 68;
    public const int TEXTURE_CAR_STAT_BACKING_TOP_FILL = 69;
    public const int TEXTURE_CAR_STAT_BACKING_TOP_RIGHT = 70;
    public const int TEXTURE_CAR_STAT_BACKING_FILL_LEFT = 71;
    public const int TEXTURE_CAR_STAT_BACKING_FILL = 72;
    public const int TEXTURE_CAR_STAT_BACKING_FILL_RIGHT = 73;
    public const int TEXTURE_CAR_STAT_BACKING_BOTTOM_LEFT = 74;
    public const int TEXTURE_CAR_STAT_BACKING_BOTTOM_FILL = 75;
    public const int TEXTURE_CAR_STAT_BACKING_BOTTOM_RIGHT = 76;
    public const int TEXTURE_CAR_STAT_BAR_BACKING_FILL = 77;
    public const int TEXTURE_CAR_STAT_BAR_BACKING_TIP = 78;
    public const int TEXTURE_CAR_STAT_BAR_BASE_FILL = 79;
    public const int TEXTURE_CAR_STAT_BAR_BASE_TIP = 80;
    public const int TEXTURE_CAR_STAT_BAR_UPGRADE_CUR_FILL = 81;
    public const int TEXTURE_CAR_STAT_BAR_UPGRADE_CUR_TIP = 82;
    public const int TEXTURE_CAR_STAT_BAR_UPGRADE_NEXT_FILL = 83;
    public const int TEXTURE_CAR_STAT_BAR_UPGRADE_NEXT_TIP = 84;
    public const int TEXTURE_MAP_SCANLINE = 85;
    public const int TEXTURE_MAP_TITLE_BACKING = 86;
    public const int TEXTURE_MAP_TITLE_BACKING_DRIFT = 87;
    public const int TEXTURE_MENU_ICON_MAIN_DRIFT_EVENTS = 88;
    public const int TEXTURE_MAP_1_SECTOR_BG = 89;
    public const int TEXTURE_MAP_2_SECTOR_BG = 90;
    public const int TEXTURE_MAP_3_SECTOR_BG = 91;
    public const int TEXTURE_MAP_EVENT_BG_SUNSETHILLS = 92;
    public const int TEXTURE_MAP_EVENT_BG_PORTCRESCENT = 93;
    public const int TEXTURE_MAP_EVENT_BG_PALMHARBOR = 94;
    public const int TEXTURE_MAP_EVENT_BG_SUNSETHILLS_FLASH = 95;
    public const int TEXTURE_MAP_EVENT_BG_PORTCRESCENT_FLASH = 96;
    public const int TEXTURE_MAP_EVENT_BG_PALMHARBOR_FLASH = 97;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_LEFT_UPPER = 98;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_LEFT_LOWER = 99;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_RIGHT_UPPER = 100;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_RIGHT_LOWER = 101;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_DRIFT_UPPER = 102;
    public const int TEXTURE_MAP_EVENT_STATS_BACKING_DRIFT_LOWER = 103;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_BASE = 104;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_SELECTED = 105;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_GLOW = 106;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT_BASE = 107;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT_SELECTED = 108;
    public const int TEXTURE_MAP_EVENT_ENDPOINT_INCOMPLETE = 109;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_CLEARED_BASE = 110;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_CLEARED_SELECTED = 111;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_CLEARED_DRIFT_BASE = 112;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_CLEARED_DRIFT_SELECTED = 113;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_CLEARED_GLOW = 114;
    public const int TEXTURE_MAP_EVENT_ENDPOINT_CLEARED = 115;
    public const int TEXTURE_MAP_EVENT_STARTPOINT_LOCKED = 116;
    public const int TEXTURE_MAP_TRANS_BOX = 117;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_01 = 118;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_02 = 119;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_03 = 120;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_04 = 121;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_05 = 122;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_06 = 123;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_07 = 124;
    public const int TEXTURE_MAP_EVENT_TRACK_SUNSETHILLS_08 = 125;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_01 = 126;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_02 = 127;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_03 = 128;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_04 = 129;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_05 = 130;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_06 = 131;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_07 = 132;
    public const int TEXTURE_MAP_EVENT_TRACK_PORTCRESCENT_08 = 133;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_01 = 134;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_02 = 135;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_03 = 136;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_04 = 137;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_05 = 138;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_06 = 139;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_07 = 140;
    public const int TEXTURE_MAP_EVENT_TRACK_PALMHARBOR_08 = 141;
    public const int TEXTURE_MOTION_ARROWS = 142;
    public const int TEXTURE_MENU_PURSE_BACKING = 143;
    public const int TEXTURE_MENU_BOTTOM_BACKING_LEFT = 144;
    public const int TEXTURE_MENU_BOTTOM_BACKING_MIDDLE = 145;
    public const int TEXTURE_MENU_BOTTOM_BACKING_RIGHT = 146;
    public const int TEXTURE_MENU_BOTTOM_BACKING_FILL = 147;
    public const int TEXTURE_UPGRADE_PAINTJOB_SLIDER_BACKING = 148;
    public const int TEXTURE_UPGRADE_PAINTJOB_SLIDER_BUTTON = 149;
    public const int TEXTURE_SOFTKEY_BACK = 150;
    public const int TEXTURE_SOFTKEY_NEXT = 151;
    public const int TEXTURE_SOFTKEY_HOME = 152;
    public const int TEXTURE_SOFTKEY_PURCHASE = 153;
    public const int TEXTURE_SOFTKEY_LEAD = 154;
    public const int TEXTURE_SOFTKEY_BACKING_LEFT = 155;
    public const int TEXTURE_SOFTKEY_BACKING_RIGHT = 156;
    public const int TEXTURE_ICON_MENU_BACKING = 157;
    public const int TEXTURE_ICON_MENU_BUTTON_IDLE = 158;
    public const int TEXTURE_ICON_MENU_BUTTON_ACTIVE = 159;
    public const int TEXTURE_ICON_MENU_BUTTON_MG_IDLE = 160;
    public const int TEXTURE_ICON_MENU_BUTTON_MG_ACTIVE = 161;
    public const int TEXTURE_ICON_MENU_TEXT_ARROW = 162;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_LEFT = 163;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_FILL = 164;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_RIGHT = 165;
    public const int TEXTURE_ICON_MENU_TEXT_ARROW_MG = 166;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_MG_LEFT = 167;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_MG_FILL = 168;
    public const int TEXTURE_ICON_MENU_TEXT_BOX_MG_RIGHT = 169;
    public const int TEXTURE_MENU_ICON_MAIN_MORE_GAMES = 170;
    public const int TEXTURE_MENU_ICON_MAIN_RACE = 171;
    public const int TEXTURE_MENU_ICON_MAIN_MY_CARS = 172;
    public const int TEXTURE_MENU_ICON_MAIN_FULL_VERSION = 173;
    public const int TEXTURE_MENU_ICON_MAIN_RESET_DATA = 174;
    public const int TEXTURE_MENU_ICON_MAIN_OPTIONS = 175;
    public const int TEXTURE_MENU_ICON_MAIN_HELP = 176;
    public const int TEXTURE_MENU_ICON_MAIN_RESTART = 177;
    public const int TEXTURE_MENU_ICON_GAME_EXIT = 178;
    public const int TEXTURE_MENU_ICON_OPTION_CAR_MARKERS_OFF = 179;
    public const int TEXTURE_MENU_ICON_OPTION_CAR_MARKERS_ON = 180;
    public const int TEXTURE_MENU_ICON_OPTION_UNITS_MPH = 181;
    public const int TEXTURE_MENU_ICON_OPTION_UNITS_KPH = 182;
    public const int TEXTURE_MENU_ICON_OPTION_SOUND = 183;
    public const int TEXTURE_MENU_ICON_OPTION_PLAY_TUTORIAL = 184;
    public const int TEXTURE_MENU_ICON_OPTION_ABOUT = 185;
    public const int TEXTURE_MENU_ICON_GARAGE_SELECT_CAR = 186;
    public const int TEXTURE_MENU_ICON_GARAGE_BUY_CAR = 187;
    public const int TEXTURE_MENU_ICON_GARAGE_SELL_CAR = 188;
    public const int TEXTURE_MENU_ICON_GARAGE_UPGRADE_CAR = 189;
    public const int TEXTURE_MENU_ICON_UPGRADE_TYPE_PERF = 190;
    public const int TEXTURE_MENU_ICON_UPGRADE_TYPE_VISUALS = 191;
    public const int TEXTURE_MENU_ICON_UPGRADE_PERF_TOPSPEED = 192;
    public const int TEXTURE_MENU_ICON_UPGRADE_PERF_ACCEL = 193;
    public const int TEXTURE_MENU_ICON_UPGRADE_PERF_HANDLING = 194;
    public const int TEXTURE_MENU_ICON_UPGRADE_PERF_NITRO = 195;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_BODYKIT_BUY = 196;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_BODYKIT_SELL = 197;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_PAINTJOB = 198;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_SPOILER = 199;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_SUS_HEIGHT = 200;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_VINYLS = 201;
    public const int TEXTURE_MENU_ICON_UPGRADE_VISUAL_WHEELS = 202;
    public const int TEXTURE_WINDOW_BACKING = 203;
    public const int TEXTURE_WINDOW_BUTTON_POSITIVE = 204;
    public const int TEXTURE_WINDOW_BUTTON_NEGATIVE = 205;
    public const int TEXTURE_WINDOW_ICON_PADLOCK = 206;
    public const int TEXTURE_WINDOW_BLACK = 207;
    public const int TEXTURE_MENU_ELEMENT_VOLUME_SLIDER = 208;
    public const int TEXTURE_MENU_ELEMENT_VOLUME_SLIDER_BACKING = 209;
    public const int TEXTURE_TITLE_BACKING_TOP = 210;
    public const int TEXTURE_TITLE_BACKING_BOTTOM = 211;
    public const int TEXTURE_TITLE_BACKING = 212;
    public const int TEXTURE_TITLE_LOGO = 213;
    public const int TEXTURE_TITLE_LOGO_LE = 214;
    public const int TEXTURE_LOADING_BACKING = 215;
    public const int TEXTURE_LOADING_TITLE = 216;
    public const int TEXTURE_LOADING_BAR_FRAME = 217;
    public const int TEXTURE_LOADING_BAR_FILL = 218;
    public const int TEXTURE_LOADING_FREE_CAMERA_01 = 219;
    public const int TEXTURE_LOADING_FREE_CAMERA_02 = 220;
    public const int TEXTURE_LOADING_FREE_CAMERA_03 = 221;
    public const int TEXTURE_LOADING_FREE_CAMERA_04 = 222;
    public const int TEXTURE_LOADING_BRAKE = 223;
    public const int TEXTURE_LOADING_DRIFT = 224;
    public const int TEXTURE_LOADING_NITRO = 225;
    public const int TEXTURE_LOADING_PAUSE = 226;
    public const int TEXTURE_LOADING_SPEEDBREAKER = 227;
    public const int TEXTURE_LOADING_STEERING_01 = 228;
    public const int TEXTURE_LOADING_STEERING_02 = 229;
    public const int TEXTURE_MENU_ICON_ACHIEVEMENTS = 230;
    public const int TEXTURE_MENU_ICON_LEADERBOARDS = 231;
    

    public const int GROUP_LOAD_INTRO = 0;
    public const int GROUP_FLASH_EFFECTS = 1;
    public const int GROUP_POPUP = 2;
    public const int GROUP_HUD = 3;
    public const int GROUP_HUD_EVENT_BOUNTY = 4;
    public const int GROUP_HUD_EVENT_HOTCAR = 5;
    public const int GROUP_HUD_EVENT_HIGHWAYBATTLE = 6;
    public const int GROUP_HUD_EVENT_LAP_KO = 7;
    public const int GROUP_HUD_EVENT_TAKEOUT = 8;
    public const int GROUP_HUD_EVENT_DRIFT = 9;
    public const int GROUP_HUD_EVENT_BUSTED_METER = 10;
    public const int GROUP_UPSELL = 11;
    public const int GROUP_GAME_COMPLETE = 12;
    public const int GROUP_SCENE_MENU = 13;
    public const int GROUP_APPENGINE = 14;
    public const int GROUP_LOADING = 15;
    public const int GROUP_LOAD_INTRO_SPLASH = 16;
    public const int GROUP_CAR_MENU = 17;
    public const int GROUP_CAR_LOCKED_ICON = 18;
    public const int GROUP_CAR_STAT = 19;
    public const int GROUP_UPGRADE_STAT = 20;
    public const int GROUP_MAP = 21;
    public const int GROUP_MOTION_SWIPE = 22;
    public const int GROUP_MENU_TEXT_BACKING = 23;
    public const int GROUP_UPGRADE_PAINTJOB = 24;
    public const int GROUP_CAR_STAT_SPEED = 25;
    public const int GROUP_CAR_STAT_ACCEL = 26;
    public const int GROUP_CAR_STAT_HANDLING = 27;
    public const int GROUP_CAR_STAT_NITRO = 28;
    public const int GROUP_UPGRADE_STAT_SPEED = 29;
    public const int GROUP_UPGRADE_STAT_ACCEL = 30;
    public const int GROUP_UPGRADE_STAT_HANDLING = 31;
    public const int GROUP_UPGRADE_STAT_NITRO = 32;
    public const int GROUP_MAP_SECTOR = 33;
    public const int GROUP_MAP_EVENT = 34;
    public const int GROUP_MAP_SCANLINE = 35;
    public const int GROUP_MAP_TRANS = 36;
    public const int GROUP_MAP_SECTOR_MARKER_SUNSETHILLS = 37;
    public const int GROUP_MAP_SECTOR_MARKER_PORTCRESCENT = 38;
    public const int GROUP_MAP_SECTOR_MARKER_PALMHARBOR = 39;
    public const int GROUP_MAP_EVENT_STARTPOINT_INCOMPLETE = 40;
    public const int GROUP_MAP_EVENT_STARTPOINT_CLEARED = 41;
    public const int GROUP_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT = 42;
    public const int GROUP_MAP_EVENT_STARTPOINT_CLEARED_DRIFT = 43;
    public const int GROUP_MAP_EVENT_SUNSETHILLS = 44;
    public const int GROUP_MAP_EVENT_PORTCRESCENT = 45;
    public const int GROUP_MAP_EVENT_PALMHARBOR = 46;
    public const int GROUP_MAP_EVENT_DRIFTMODE = 47;
    public const int GROUP_COST_BACKING = 48;
    public const int GROUP_CAR_COST_BACKING = 49;
    public const int GROUP_SOFTKEYS = 50;
    public const int GROUP_ICON_MENU = 51;
    public const int GROUP_WINDOW = 52;
    public const int GROUP_LEADERBOARD = 53;
    public const int GROUP_VOLUMES = 54;
    public const int GROUP_TITLE = 55;
    public const int GROUP_TOUCH_FLASH = 56;
    public const int GROUP_ICON_MENU_TEXT = 57;
    public const int GROUP_ICON_MENU_BUTTON_1 = 58;
    public const int GROUP_ICON_MENU_BUTTON_2 = 59;
    public const int GROUP_ICON_MENU_BUTTON_3 = 60;
    public const int GROUP_ICON_MENU_BUTTON_4 = 61;
    public const int GROUP_ICON_MENU_BUTTON_5 = 62;
    public const int GROUP_ICON_MENU_BUTTON_6 = 63;
    public const int GROUP_ICON_MENU_TEXT_ARROW = 64;
    public const int GROUP_ICON_MENU_TEXT_BOX = 65;
    public const int GROUP_ICON_MENU_TEXT_BOX_MG = 66;
    public const int GROUP_WINDOW_BUTTON_POSITIVE = 67;
    public const int GROUP_WINDOW_BUTTON_NEGATIVE = 68;
    public const int GROUP_TITLE_LOGO = 69;
    public const int GROUP_TITLE_BACKING_NO_SUB = 70;
    public const int GROUP_LOADING_SCREEN = 71;
    public const int GROUP_ABOUT_BUTTONS = 72;
    // the main menu's button tag and back button are the icon menu's text and the softkeys
    public const int GROUP_MAIN_MENU_BUTTONTAG = GROUP_ICON_MENU_TEXT;
    public const int GROUP_BTN_BACK = GROUP_SOFTKEYS;

    /// <summary>
    /// Positions in the mesh table that loadQuadData reads. Its scaling and offset rules compare
    /// the loop index against these values, so this numbering must match the order of meshes in the
    /// data.
    /// </summary>
    public const int MESH_LOAD_INTRO_TITLE = 0;
    public const int MESH_LOAD_INTRO_SPLASH_FADE = 1;
    public const int MESH_LOAD_INTRO_SPLASH_BG = 2;
    public const int MESH_LOAD_INTRO_SPLASH_BAR = 3;
    public const int MESH_LOAD_INTRO_COPLIGHT_BLUE = 4;
    public const int MESH_LOAD_INTRO_COPLIGHT_RED = 5;
    public const int MESH_FLASH_EFFECT_01_LRGE = 6;
    public const int MESH_FLASH_EFFECT_02_LRGE = 7;
    public const int MESH_FLASH_EFFECT_03_LRGE = 8;
    public const int MESH_FLASH_EFFECT_04_LRGE = 9;
    public const int MESH_FLASH_EFFECT_05_LRGE = 10;
    public const int MESH_FLASH_EFFECT_06_LRGE = 11;
    public const int MESH_FLASH_EFFECT_01 = 12;
    public const int MESH_FLASH_EFFECT_02 = 13;
    public const int MESH_FLASH_EFFECT_03 = 14;
    public const int MESH_FLASH_EFFECT_04 = 15;
    public const int MESH_FLASH_EFFECT_05 = 16;
    public const int MESH_FLASH_EFFECT_06 = 17;
    public const int MESH_FLASH_EFFECT_01_HALF = 18;
    public const int MESH_FLASH_EFFECT_02_HALF = 19;
    public const int MESH_FLASH_EFFECT_03_HALF = 20;
    public const int MESH_FLASH_EFFECT_04_HALF = 21;
    public const int MESH_FLASH_EFFECT_05_HALF = 22;
    public const int MESH_FLASH_EFFECT_06_HALF = 23;
    public const int MESH_POPUP_TITLE = 24;
    public const int MESH_POPUP_MESSAGE = 25;
    public const int MESH_HUD_TACHO = 26;
    public const int MESH_HUD_TACHO_NEEDLE = 27;
    public const int MESH_HUD_NITRO_LOCKED = 28;
    public const int MESH_HUD_NITRO_BACKING = 29;
    public const int MESH_HUD_NITRO_FLASH = 30;
    public const int MESH_HUD_NITRO_LOW = 31;
    public const int MESH_HUD_NITRO_HI = 32;
    public const int MESH_HUD_NITRO_OVER = 33;
    public const int MESH_HUD_LAPPOS = 34;
    public const int MESH_HUD_SPEEDBREAKER_BAR = 35;
    public const int MESH_HUD_SPEEDBREAKER_FILL = 36;
    public const int MESH_TUTE_STEER_1 = 37;
    public const int MESH_TUTE_STEER_2 = 38;
    public const int MESH_TUTE_STEER_3 = 39;
    public const int MESH_HUD_EVENT_BOUNTY_BAR = 40;
    public const int MESH_HUD_EVENT_BOUNTY_TITLE = 41;
    public const int MESH_HUD_EVENT_BOUNTY_INFOBANNER = 42;
    public const int MESH_HUD_EVENT_HOTCAR_PROGRESS_BG = 43;
    public const int MESH_HUD_EVENT_HOTCAR_PROGRESS_MARKER = 44;
    public const int MESH_HUD_EVENT_HOTCAR_HEALTH_FRAME = 45;
    public const int MESH_HUD_EVENT_HOTCAR_HEALTH_FILL = 46;
    public const int MESH_HUD_EVENT_HOTCAR_HEALTH_FLASH = 47;
    public const int MESH_HUD_EVENT_HIGHWAYBATTLE_BAR = 48;
    public const int MESH_HUD_EVENT_HIGHWAYBATTLE_MARKER_OPPONENT = 49;
    public const int MESH_HUD_EVENT_HIGHWAYBATTLE_MARKER_PLAYER = 50;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_FIRST_POSITION = 51;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_MIDDLE_POSITIONS_1 = 52;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_MIDDLE_POSITIONS_2 = 53;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_MIDDLE_POSITIONS_3 = 54;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_MIDDLE_POSITIONS_4 = 55;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_LOSING_POSITION_1 = 56;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_LOSING_POSITION_2 = 57;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_LOSING_POSITION_3 = 58;
    public const int MESH_HUD_EVENT_LAP_KO_CAR_LOSING_POSITION_4 = 59;
    public const int MESH_HUD_EVENT_LAP_KO_MARKER_PLAYER = 60;
    public const int MESH_HUD_EVENT_TAKEOUT_DEFEATED = 61;
    public const int MESH_HUD_EVENT_TAKEOUT_VIABLE = 62;
    public const int MESH_HUD_EVENT_TAKEOUT_TIMER = 63;
    public const int MESH_HUD_EVENT_DRIFT_BACKING = 64;
    public const int MESH_HUD_EVENT_BUSTED_METER_FRAME = 65;
    public const int MESH_HUD_EVENT_BUSTED_METER_FILL = 66;
    public const int MESH_HUD_EVENT_BUSTED_METER_FLASH = 67;
    public const int MESH_UPSELL_BACK = 68;
    public const int MESH_UPSELL_BUTTON_LEFT_LEFT = 69;
    public const int MESH_UPSELL_BUTTON_LEFT_MID = 70;
    public const int MESH_UPSELL_BUTTON_LEFT_RIGHT = 71;
    public const int MESH_UPSELL_BUTTON_RIGHT_LEFT = 72;
    public const int MESH_UPSELL_BUTTON_RIGHT_MID = 73;
    public const int MESH_UPSELL_BUTTON_RIGHT_RIGHT = 74;
    public const int MESH_UPSELL_BUTTON_FLASH_RIGHT_INNER = 75;
    public const int MESH_UPSELL_BUTTON_FLASH_RIGHT_OUTTER = 76;
    public const int MESH_UPSELL_BUTTON_FLASH_LEFT_INNER = 77;
    public const int MESH_UPSELL_BUTTON_FLASH_LEFT_OUTTER = 78;
    public const int MESH_GAME_COMPLETE_BACK = 79;
    public const int MESH_GAME_COMPLETE_BANNER = 80;
    public const int MESH_GAME_COMPLETE_FLASH = 81;
    public const int MESH_CAR_MENU_SELECT_IDLE = 82;
    public const int MESH_CAR_MENU_SELECT_SELECTED = 83;
    public const int MESH_CAR_MENU_BACKING = 84;
    public const int MESH_CAR_MENU_SELECT_FRAME = 85;
    public const int MESH_CAR_MENU_SELECT_FLASH_INNER = 86;
    public const int MESH_CAR_MENU_SELECT_FLASH_OUTER = 87;
    public const int MESH_CAR_LOCKED_ICON = 88;
    public const int MESH_CAR_STAT_BACKING_TOP_LEFT = 89;
    public const int MESH_CAR_STAT_BACKING_TOP_FILL = 90;
    public const int MESH_CAR_STAT_BACKING_TOP_RIGHT = 91;
    public const int MESH_CAR_STAT_BACKING_FILL_LEFT = 92;
    public const int MESH_CAR_STAT_BACKING_FILL = 93;
    public const int MESH_CAR_STAT_BACKING_FILL_RIGHT = 94;
    public const int MESH_CAR_STAT_BACKING_BOTTOM_LEFT = 95;
    public const int MESH_CAR_STAT_BACKING_BOTTOM_FILL = 96;
    public const int MESH_CAR_STAT_BACKING_BOTTOM_RIGHT = 97;
    public const int MESH_CAR_STAT_SPEED_BACKING_FILL = 98;
    public const int MESH_CAR_STAT_SPEED_BACKING_TIP = 99;
    public const int MESH_CAR_STAT_SPEED_BASE_FILL = 100;
    public const int MESH_CAR_STAT_SPEED_BASE_TIP = 101;
    public const int MESH_CAR_STAT_SPEED_CUR_FILL = 102;
    public const int MESH_CAR_STAT_SPEED_CUR_TIP = 103;
    public const int MESH_CAR_STAT_ACCEL_BACKING_FILL = 104;
    public const int MESH_CAR_STAT_ACCEL_BACKING_TIP = 105;
    public const int MESH_CAR_STAT_ACCEL_BASE_FILL = 106;
    public const int MESH_CAR_STAT_ACCEL_BASE_TIP = 107;
    public const int MESH_CAR_STAT_ACCEL_CUR_FILL = 108;
    public const int MESH_CAR_STAT_ACCEL_CUR_TIP = 109;
    public const int MESH_CAR_STAT_HANDLING_BACKING_FILL = 110;
    public const int MESH_CAR_STAT_HANDLING_BACKING_TIP = 111;
    public const int MESH_CAR_STAT_HANDLING_BASE_FILL = 112;
    public const int MESH_CAR_STAT_HANDLING_BASE_TIP = 113;
    public const int MESH_CAR_STAT_HANDLING_CUR_FILL = 114;
    public const int MESH_CAR_STAT_HANDLING_CUR_TIP = 115;
    public const int MESH_CAR_STAT_NITRO_BACKING_FILL = 116;
    public const int MESH_CAR_STAT_NITRO_BACKING_TIP = 117;
    public const int MESH_CAR_STAT_NITRO_BASE_FILL = 118;
    public const int MESH_CAR_STAT_NITRO_BASE_TIP = 119;
    public const int MESH_CAR_STAT_NITRO_CUR_FILL = 120;
    public const int MESH_CAR_STAT_NITRO_CUR_TIP = 121;
    public const int MESH_UPGRADE_STAT_BACKING_TOP_LEFT = 122;
    public const int MESH_UPGRADE_STAT_BACKING_TOP_FILL = 123;
    public const int MESH_UPGRADE_STAT_BACKING_TOP_RIGHT = 124;
    public const int MESH_UPGRADE_STAT_BACKING_FILL_LEFT = 125;
    public const int MESH_UPGRADE_STAT_BACKING_FILL = 126;
    public const int MESH_UPGRADE_STAT_BACKING_FILL_RIGHT = 127;
    public const int MESH_UPGRADE_STAT_BACKING_BOTTOM_LEFT = 128;
    public const int MESH_UPGRADE_STAT_BACKING_BOTTOM_FILL = 129;
    public const int MESH_UPGRADE_STAT_BACKING_BOTTOM_RIGHT = 130;
    public const int MESH_UPGRADE_STAT_SPEED_BACKING_FILL = 131;
    public const int MESH_UPGRADE_STAT_SPEED_BACKING_TIP = 132;
    public const int MESH_UPGRADE_STAT_SPEED_BASE_FILL = 133;
    public const int MESH_UPGRADE_STAT_SPEED_BASE_TIP = 134;
    public const int MESH_UPGRADE_STAT_SPEED_CUR_FILL = 135;
    public const int MESH_UPGRADE_STAT_SPEED_CUR_TIP = 136;
    public const int MESH_UPGRADE_STAT_SPEED_NEXT_FILL = 137;
    public const int MESH_UPGRADE_STAT_SPEED_NEXT_TIP = 138;
    public const int MESH_UPGRADE_STAT_ACCEL_BACKING_FILL = 139;
    public const int MESH_UPGRADE_STAT_ACCEL_BACKING_TIP = 140;
    public const int MESH_UPGRADE_STAT_ACCEL_BASE_FILL = 141;
    public const int MESH_UPGRADE_STAT_ACCEL_BASE_TIP = 142;
    public const int MESH_UPGRADE_STAT_ACCEL_CUR_FILL = 143;
    public const int MESH_UPGRADE_STAT_ACCEL_CUR_TIP = 144;
    public const int MESH_UPGRADE_STAT_ACCEL_NEXT_FILL = 145;
    public const int MESH_UPGRADE_STAT_ACCEL_NEXT_TIP = 146;
    public const int MESH_UPGRADE_STAT_HANDLING_BACKING_FILL = 147;
    public const int MESH_UPGRADE_STAT_HANDLING_BACKING_TIP = 148;
    public const int MESH_UPGRADE_STAT_HANDLING_BASE_FILL = 149;
    public const int MESH_UPGRADE_STAT_HANDLING_BASE_TIP = 150;
    public const int MESH_UPGRADE_STAT_HANDLING_CUR_FILL = 151;
    public const int MESH_UPGRADE_STAT_HANDLING_CUR_TIP = 152;
    public const int MESH_UPGRADE_STAT_HANDLING_NEXT_FILL = 153;
    public const int MESH_UPGRADE_STAT_HANDLING_NEXT_TIP = 154;
    public const int MESH_UPGRADE_STAT_NITRO_BACKING_FILL = 155;
    public const int MESH_UPGRADE_STAT_NITRO_BACKING_TIP = 156;
    public const int MESH_UPGRADE_STAT_NITRO_BASE_FILL = 157;
    public const int MESH_UPGRADE_STAT_NITRO_BASE_TIP = 158;
    public const int MESH_UPGRADE_STAT_NITRO_CUR_FILL = 159;
    public const int MESH_UPGRADE_STAT_NITRO_CUR_TIP = 160;
    public const int MESH_UPGRADE_STAT_NITRO_NEXT_FILL = 161;
    public const int MESH_UPGRADE_STAT_NITRO_NEXT_TIP = 162;
    public const int MESH_MAP_SECTOR_BG = 163;
    public const int MESH_MAP_SECTOR_TITLE_BACKING = 164;
    public const int MESH_SECTOR_2_LOCK = 165;
    public const int MESH_SECTOR_3_LOCK = 166;
    public const int MESH_MAP_SECTOR_ACTIVE_PULSE = 167;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_01 = 168;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_02 = 169;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_03 = 170;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_04 = 171;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_05 = 172;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_06 = 173;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_07 = 174;
    public const int MESH_MAP_SECTOR_MARKER_SUNSETHILLS_08 = 175;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_01 = 176;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_02 = 177;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_03 = 178;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_04 = 179;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_05 = 180;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_06 = 181;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_07 = 182;
    public const int MESH_MAP_SECTOR_MARKER_PORTCRESCENT_08 = 183;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_01 = 184;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_02 = 185;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_03 = 186;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_04 = 187;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_05 = 188;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_06 = 189;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_07 = 190;
    public const int MESH_MAP_SECTOR_MARKER_PALMHARBOR_08 = 191;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_BASE = 192;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_SELECTED = 193;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_GLOW = 194;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_BASE = 195;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_SELECTED = 196;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_GLOW = 197;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT_BASE = 198;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT_SELECTED = 199;
    public const int MESH_MAP_EVENT_STARTPOINT_INCOMPLETE_DRIFT_GLOW = 200;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_DRIFT_BASE = 201;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_DRIFT_SELECTED = 202;
    public const int MESH_MAP_EVENT_STARTPOINT_CLEARED_DRIFT_GLOW = 203;
    public const int MESH_MAP_EVENT_BG_SUNSETHILLS = 204;
    public const int MESH_MAP_TITLE_BACKING_SUNSETHILLS = 205;
    public const int MESH_MAP_EVENT_STATS_BACKING_SUNSETHILLS_UPPER = 206;
    public const int MESH_MAP_EVENT_STATS_BACKING_SUNSETHILLS_LOWER = 207;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_01 = 208;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_02 = 209;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_03 = 210;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_04 = 211;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_05 = 212;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_06 = 213;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_07 = 214;
    public const int MESH_MAP_EVENT_TRACK_SUNSETHILLS_08 = 215;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_01 = 216;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_02 = 217;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_03 = 218;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_04 = 219;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_05 = 220;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_06 = 221;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_07 = 222;
    public const int MESH_MAP_EVENT_MARKER_SUNSETHILLS_08 = 223;
    public const int MESH_MAP_EVENT_FINISH_SUNSETHILLS_04 = 224;
    public const int MESH_MAP_EVENT_FINISH_SUNSETHILLS_05 = 225;
    public const int MESH_MAP_EVENT_FINISH_SUNSETHILLS_06 = 226;
    public const int MESH_MAP_EVENT_BG_PORTCRESCENT = 227;
    public const int MESH_MAP_TITLE_BACKING_PORTCRESCENT = 228;
    public const int MESH_MAP_EVENT_STATS_BACKING_PORTCRESCENT_UPPER = 229;
    public const int MESH_MAP_EVENT_STATS_BACKING_PORTCRESCENT_LOWER = 230;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_01 = 231;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_02 = 232;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_03 = 233;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_04 = 234;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_05 = 235;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_06 = 236;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_07 = 237;
    public const int MESH_MAP_EVENT_TRACK_PORTCRESCENT_08 = 238;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_01 = 239;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_02 = 240;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_03 = 241;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_04 = 242;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_05 = 243;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_06 = 244;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_07 = 245;
    public const int MESH_MAP_EVENT_MARKER_PORTCRESCENT_08 = 246;
    public const int MESH_MAP_EVENT_FINISH_PORTCRESCENT_01 = 247;
    public const int MESH_MAP_EVENT_FINISH_PORTCRESCENT_03 = 248;
    public const int MESH_MAP_EVENT_FINISH_PORTCRESCENT_04 = 249;
    public const int MESH_MAP_EVENT_BG_PALMHARBOR = 250;
    public const int MESH_MAP_TITLE_BACKING_PALMHARBOR = 251;
    public const int MESH_MAP_EVENT_STATS_BACKING_PALMHARBOR_UPPER = 252;
    public const int MESH_MAP_EVENT_STATS_BACKING_PALMHARBOR_LOWER = 253;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_01 = 254;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_02 = 255;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_03 = 256;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_04 = 257;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_05 = 258;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_06 = 259;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_07 = 260;
    public const int MESH_MAP_EVENT_TRACK_PALMHARBOR_08 = 261;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_01 = 262;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_02 = 263;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_03 = 264;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_04 = 265;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_05 = 266;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_06 = 267;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_07 = 268;
    public const int MESH_MAP_EVENT_MARKER_PALMHARBOR_08 = 269;
    public const int MESH_MAP_EVENT_FINISH_PALMHARBOR_01 = 270;
    public const int MESH_MAP_EVENT_FINISH_PALMHARBOR_07 = 271;
    public const int MESH_MAP_EVENT_BG_DRIFTMODE = 272;
    public const int MESH_MAP_EVENT_TITLE_DRIFTMODE = 273;
    public const int MESH_MAP_EVENT_TITLE_DRIFTMODE_ICON = 274;
    public const int MESH_MAP_EVENT_STATS_BACKING_DRIFTMODE_UPPER = 275;
    public const int MESH_MAP_EVENT_STATS_BACKING_DRIFTMODE_LOWER = 276;
    public const int MESH_MAP_EVENT_MARKER_DRIFTMODE_01 = 277;
    public const int MESH_MAP_EVENT_MARKER_DRIFTMODE_02 = 278;
    public const int MESH_MAP_EVENT_MARKER_DRIFTMODE_03 = 279;
    public const int MESH_MAP_EVENT_MARKER_DRIFTMODE_04 = 280;
    public const int MESH_MAP_EVENT_MARKER_DRIFTMODE_05 = 281;
    public const int MESH_MAP_SCANLINE_LARGE = 282;
    public const int MESH_MAP_SCANLINE_SMALL = 283;
    public const int MESH_MAP_TRANS_GARAGE_BG = 284;
    public const int MESH_MAP_TRANS_BG = 285;
    public const int MESH_MAP_TRANS_BOX = 286;
    public const int MESH_MAP_TRANS_SUNSETHILLS_FLASH = 287;
    public const int MESH_MAP_TRANS_PORTCRESCENT_FLASH = 288;
    public const int MESH_MAP_TRANS_PALMHARBOR_FLASH = 289;
    public const int MESH_MOTION_SWIPE_UP = 290;
    public const int MESH_MOTION_SWIPE_DOWN = 291;
    public const int MESH_PURSE_BACKING = 292;
    public const int MESH_COST_BACKING_END_LEFT = 293;
    public const int MESH_COST_BACKING_FILL_LEFT = 294;
    public const int MESH_COST_BACKING_MIDDLE = 295;
    public const int MESH_COST_BACKING_FILL_RIGHT = 296;
    public const int MESH_COST_BACKING_END_RIGHT = 297;
    public const int MESH_CAR_COST_BACKING_END_LEFT = 298;
    public const int MESH_CAR_COST_BACKING_FILL_LEFT = 299;
    public const int MESH_CAR_COST_BACKING_MIDDLE = 300;
    public const int MESH_CAR_COST_BACKING_FILL_RIGHT = 301;
    public const int MESH_CAR_COST_BACKING_END_RIGHT = 302;
    public const int MESH_UPGRADE_PAINTJOB_H_SLIDER_BACKING = 303;
    public const int MESH_UPGRADE_PAINTJOB_H_SLIDER_BUTTON = 304;
    public const int MESH_UPGRADE_PAINTJOB_S_SLIDER_BACKING = 305;
    public const int MESH_UPGRADE_PAINTJOB_S_SLIDER_BUTTON = 306;
    public const int MESH_UPGRADE_PAINTJOB_V_SLIDER_BACKING = 307;
    public const int MESH_UPGRADE_PAINTJOB_V_SLIDER_BUTTON = 308;
    public const int MESH_SOFTKEY_BACK_BACKING = 309;
    public const int MESH_SOFTKEY_BACK = 310;
    public const int MESH_SOFTKEY_BACK_FLASH_INNER = 311;
    public const int MESH_SOFTKEY_BACK_FLASH_OUTER = 312;
    public const int MESH_SOFTKEY_NEXT_BACKING = 313;
    public const int MESH_SOFTKEY_NEXT = 314;
    public const int MESH_SOFTKEY_NEXT_FLASH_INNER = 315;
    public const int MESH_SOFTKEY_NEXT_FLASH_OUTER = 316;
    public const int MESH_SOFTKEY_HOME_BACKING = 317;
    public const int MESH_SOFTKEY_HOME = 318;
    public const int MESH_SOFTKEY_HOME_FLASH_INNER = 319;
    public const int MESH_SOFTKEY_HOME_FLASH_OUTER = 320;
    public const int MESH_SOFTKEY_PURCHASE_BACKING = 321;
    public const int MESH_SOFTKEY_PURCHASE = 322;
    public const int MESH_SOFTKEY_PURCHASE_FLASH_INNER = 323;
    public const int MESH_SOFTKEY_PURCHASE_FLASH_OUTER = 324;
    public const int MESH_SOFTKEY_LEAD_BACKING = 325;
    public const int MESH_SOFTKEY_LEAD = 326;
    public const int MESH_SOFTKEY_LEAD_FLASH_INNER = 327;
    public const int MESH_SOFTKEY_LEAD_FLASH_OUTER = 328;
    public const int MESH_ICON_MENU_BACKING = 329;
    public const int MESH_ICON_MENU_BUTTON_SELECTED = 330;
    public const int MESH_ICON_MENU_BUTTON_MG_SELECTED = 331;
    public const int MESH_ICON_MENU_TEXT_ARROW = 332;
    public const int MESH_ICON_MENU_TEXT_ARROW_MG = 333;
    public const int MESH_ICON_MENU_TEXT_BOX_LEFT = 334;
    public const int MESH_ICON_MENU_TEXT_BOX_FILL = 335;
    public const int MESH_ICON_MENU_TEXT_BOX_RIGHT = 336;
    public const int MESH_ICON_MENU_TEXT_BOX_MG_LEFT = 337;
    public const int MESH_ICON_MENU_TEXT_BOX_MG_FILL = 338;
    public const int MESH_ICON_MENU_TEXT_BOX_MG_RIGHT = 339;
    public const int MESH_ICON_MENU_BUTTON_1_BUTTON = 340;
    public const int MESH_ICON_MENU_BUTTON_1_ICON = 341;
    public const int MESH_ICON_MENU_BUTTON_2_BUTTON = 342;
    public const int MESH_ICON_MENU_BUTTON_2_ICON = 343;
    public const int MESH_ICON_MENU_BUTTON_3_BUTTON = 344;
    public const int MESH_ICON_MENU_BUTTON_3_ICON = 345;
    public const int MESH_ICON_MENU_BUTTON_4_BUTTON = 346;
    public const int MESH_ICON_MENU_BUTTON_4_ICON = 347;
    public const int MESH_ICON_MENU_BUTTON_5_BUTTON = 348;
    public const int MESH_ICON_MENU_BUTTON_5_ICON = 349;
    public const int MESH_ICON_MENU_BUTTON_6_BUTTON = 350;
    public const int MESH_ICON_MENU_BUTTON_6_ICON = 351;
    public const int MESH_WINDOW_FADE = 352;
    public const int MESH_WINDOW_BACKING = 353;
    public const int MESH_WINDOW_ICON_PADLOCK = 354;
    public const int MESH_WINDOW_BUTTON_POSITIVE = 355;
    public const int MESH_WINDOW_POSITIVE_FLASH_INNER = 356;
    public const int MESH_WINDOW_POSITIVE_FLASH_OUTER = 357;
    public const int MESH_WINDOW_BUTTON_NEGATIVE = 358;
    public const int MESH_WINDOW_NEGATIVE_FLASH_INNER = 359;
    public const int MESH_WINDOW_NEGATIVE_FLASH_OUTER = 360;
    public const int MESH_LEADERBOARD_BACK = 361;
    public const int MESH_MUSIC_VOLUME_BACKING = 362;
    public const int MESH_MUSIC_VOLUME_FADED = 363;
    public const int MESH_MUSIC_VOLUME_ACTIVE = 364;
    public const int MESH_SFX_VOLUME_BACKING = 365;
    public const int MESH_SFX_VOLUME_FADED = 366;
    public const int MESH_SFX_VOLUME_ACTIVE = 367;
    public const int MESH_TITLE_BACKING_WITH_SUB = 368;
    public const int MESH_TITLE_LOGO = 369;
    public const int MESH_TITLE_LOGO_LE = 370;
    public const int MESH_TITLE_BACKING_NO_SUB_TOP = 371;
    public const int MESH_TITLE_BACKING_NO_SUB_BOTTOM = 372;
    public const int MESH_TOUCH_FLASH_INNER = 373;
    public const int MESH_TOUCH_FLASH_OUTER = 374;
    public const int MESH_LOADING_BACKING = 375;
    public const int MESH_LOADING_TITLE = 376;
    public const int MESH_LOADING_BAR_FILL = 377;
    public const int MESH_LOADING_BAR_FRAME = 378;
    public const int MESH_LOADING_FREE_CAMERA_01 = 379;
    public const int MESH_LOADING_FREE_CAMERA_02 = 380;
    public const int MESH_LOADING_FREE_CAMERA_03 = 381;
    public const int MESH_LOADING_FREE_CAMERA_04 = 382;
    public const int MESH_LOADING_BRAKE = 383;
    public const int MESH_LOADING_DRIFT = 384;
    public const int MESH_LOADING_NITRO = 385;
    public const int MESH_LOADING_PAUSE = 386;
    public const int MESH_LOADING_SPEEDBREAKER = 387;
    public const int MESH_LOADING_STEERING_01 = 388;
    public const int MESH_LOADING_STEERING_02 = 389;
    public const int MESH_ABOUT_BUTTON_ABOUT_LEFT = 390;
    public const int MESH_ABOUT_BUTTON_ABOUT_MID = 391;
    public const int MESH_ABOUT_BUTTON_ABOUT_RIGHT = 392;
    public const int MESH_ABOUT_BUTTON_FLASH_ABOUT_INNER = 393;
    public const int MESH_ABOUT_BUTTON_FLASH_ABOUT_OUTTER = 394;
    public const int MESH_ABOUT_BUTTON_EULA_LEFT = 395;
    public const int MESH_ABOUT_BUTTON_EULA_MID = 396;
    public const int MESH_ABOUT_BUTTON_EULA_RIGHT = 397;
    public const int MESH_ABOUT_BUTTON_FLASH_EULA_INNER = 398;
    public const int MESH_ABOUT_BUTTON_FLASH_EULA_OUTTER = 399;
    public const int MESH_ABOUT_BUTTON_PP_LEFT = 400;
    public const int MESH_ABOUT_BUTTON_PP_MID = 401;
    public const int MESH_ABOUT_BUTTON_PP_RIGHT = 402;
    public const int MESH_ABOUT_BUTTON_FLASH_PP_INNER = 403;
    public const int MESH_ABOUT_BUTTON_FLASH_PP_OUTTER = 404;
    public const int MESH_ABOUT_BUTTON_TOS_LEFT = 405;
    public const int MESH_ABOUT_BUTTON_TOS_MID = 406;
    public const int MESH_ABOUT_BUTTON_TOS_RIGHT = 407;
    public const int MESH_ABOUT_BUTTON_FLASH_TOS_INNER = 408;
    public const int MESH_ABOUT_BUTTON_FLASH_TOS_OUTTER = 409;
    public const int MESH_ABOUT_BUTTON_OPTOUT_LEFT = 410;
    public const int MESH_ABOUT_BUTTON_OPTOUT_MID = 411;
    public const int MESH_ABOUT_BUTTON_OPTOUT_RIGHT = 412;
    public const int MESH_ABOUT_BUTTON_FLASH_OPTOUT_INNER = 413;
    public const int MESH_ABOUT_BUTTON_FLASH_OPTOUT_OUTTER = 414;
    
    public const int ANIM_LOAD_INTRO_START = 0;
    public const int ANIM_LOAD_INTRO_LOAD_BAR = 1;
    public const int ANIM_LOAD_INTRO_COP_LIGHTS = 2;
    public const int ANIM_FLASH_EFFECT_01_LRGE = 3;
    public const int ANIM_FLASH_EFFECT_02_LRGE = 4;
    public const int ANIM_FLASH_EFFECT_03_LRGE = 5;
    public const int ANIM_FLASH_EFFECT_04_LRGE = 6;
    public const int ANIM_FLASH_EFFECT_05_LRGE = 7;
    public const int ANIM_FLASH_EFFECT_06_LRGE = 8;
    public const int ANIM_FLASH_EFFECT_01 = 9;
    public const int ANIM_FLASH_EFFECT_02 = 10;
    public const int ANIM_FLASH_EFFECT_03 = 11;
    public const int ANIM_FLASH_EFFECT_04 = 12;
    public const int ANIM_FLASH_EFFECT_05 = 13;
    public const int ANIM_FLASH_EFFECT_06 = 14;
    public const int ANIM_FLASH_EFFECT_01_HALF = 15;
    public const int ANIM_FLASH_EFFECT_02_HALF = 16;
    public const int ANIM_FLASH_EFFECT_03_HALF = 17;
    public const int ANIM_FLASH_EFFECT_04_HALF = 18;
    public const int ANIM_FLASH_EFFECT_05_HALF = 19;
    public const int ANIM_FLASH_EFFECT_06_HALF = 20;
    public const int ANIM_POPUP_MESSAGE = 21;
    public const int ANIM_WINDOW_TITLE = 22;
    public const int ANIM_HUD_TACHO = 23;
    public const int ANIM_TUTE_STEER = 24;
    public const int ANIM_BOUNTY_INFO_BANNER_SLIDE = 25;
    public const int ANIM_HUD_EVENT_HOTCAR_PROGRESS = 26;
    public const int ANIM_HUD_EVENT_HOTCAR_FLASH = 27;
    public const int ANIM_HIGHWAY_BATTLE_PLAYER_MARKER_SLIDE = 28;
    public const int ANIM_HIGHWAY_BATTLE_OPPONENT_MARKER_SLIDE = 29;
    public const int ANIM_HUD_EVENT_BUSTED_METER_TRANS_IN = 30;
    public const int ANIM_HUD_EVENT_BUSTED_METER_FLASH = 31;
    public const int ANIM_UPSELL_RIGHT_FLASH = 32;
    public const int ANIM_UPSELL_LEFT_FLASH = 33;
    public const int ANIM_GAME_COMPLETE_FLASH = 34;
    public const int ANIM_CAR_MENU_TRANS_IN = 35;
    public const int ANIM_CAR_MENU_SELECT_TRANS_IN = 36;
    public const int ANIM_CAR_MENU_SELECT_FLASH = 37;
    public const int ANIM_CAR_LOCKED_ICON_FADE_IN = 38;
    public const int ANIM_CAR_STAT_SPEED_BACKING = 39;
    public const int ANIM_CAR_STAT_SPEED_BASE = 40;
    public const int ANIM_CAR_STAT_SPEED_CUR = 41;
    public const int ANIM_CAR_STAT_ACCEL_BACKING = 42;
    public const int ANIM_CAR_STAT_ACCEL_BASE = 43;
    public const int ANIM_CAR_STAT_ACCEL_CUR = 44;
    public const int ANIM_CAR_STAT_HANDLING_BACKING = 45;
    public const int ANIM_CAR_STAT_HANDLING_BASE = 46;
    public const int ANIM_CAR_STAT_HANDLING_CUR = 47;
    public const int ANIM_CAR_STAT_NITRO_BACKING = 48;
    public const int ANIM_CAR_STAT_NITRO_BASE = 49;
    public const int ANIM_CAR_STAT_NITRO_CUR = 50;
    public const int ANIM_CAR_STAT_BACKING_TRANS_IN = 51;
    public const int ANIM_UPGRADE_STAT_SPEED_BACKING = 52;
    public const int ANIM_UPGRADE_STAT_SPEED_BASE = 53;
    public const int ANIM_UPGRADE_STAT_SPEED_CUR = 54;
    public const int ANIM_UPGRADE_STAT_SPEED_NEXT = 55;
    public const int ANIM_UPGRADE_STAT_SPEED_NEXT_FLASH = 56;
    public const int ANIM_UPGRADE_STAT_ACCEL_BACKING = 57;
    public const int ANIM_UPGRADE_STAT_ACCEL_BASE = 58;
    public const int ANIM_UPGRADE_STAT_ACCEL_CUR = 59;
    public const int ANIM_UPGRADE_STAT_ACCEL_NEXT = 60;
    public const int ANIM_UPGRADE_STAT_ACCEL_NEXT_FLASH = 61;
    public const int ANIM_UPGRADE_STAT_HANDLING_BACKING = 62;
    public const int ANIM_UPGRADE_STAT_HANDLING_BASE = 63;
    public const int ANIM_UPGRADE_STAT_HANDLING_CUR = 64;
    public const int ANIM_UPGRADE_STAT_HANDLING_NEXT = 65;
    public const int ANIM_UPGRADE_STAT_HANDLING_NEXT_FLASH = 66;
    public const int ANIM_UPGRADE_STAT_NITRO_BACKING = 67;
    public const int ANIM_UPGRADE_STAT_NITRO_BASE = 68;
    public const int ANIM_UPGRADE_STAT_NITRO_CUR = 69;
    public const int ANIM_UPGRADE_STAT_NITRO_NEXT = 70;
    public const int ANIM_UPGRADE_STAT_NITRO_NEXT_FLASH = 71;
    public const int ANIM_UPGRADE_STAT_BACKING_TRANS_IN = 72;
    public const int ANIM_SECTOR_LOCKS_FADE_IN = 73;
    public const int ANIM_MAP_SECTOR_ACTIVE_PULSE = 74;
    public const int ANIM_MAP_EVENT_ENDPOINTS_PULSE = 75;
    public const int ANIM_MAP_EVENT_ENDPOINTS_PULSE_DRIFT = 76;
    public const int ANIM_MAP_EVENT_ENDPOINTS_ROTATION = 77;
    public const int ANIM_MAP_EVENT_ENDPOINTS_ROTATION_DRIFT = 78;
    public const int ANIM_MAP_SCANLINE_LARGE = 79;
    public const int ANIM_MAP_SCANLINE_SMALL = 80;
    public const int ANIM_MAP_TRANS_IN = 81;
    public const int ANIM_MAP_TRANS_SUNSETHILLS_FLASH = 82;
    public const int ANIM_MAP_TRANS_SUNSETHILLS_TRANS_OUT = 83;
    public const int ANIM_MAP_TRANS_SUNSETHILLS_TRANS_IN = 84;
    public const int ANIM_MAP_TRANS_PORTCRESCENT_FLASH = 85;
    public const int ANIM_MAP_TRANS_PORTCRESCENT_TRANS_OUT = 86;
    public const int ANIM_MAP_TRANS_PORTCRESCENT_TRANS_IN = 87;
    public const int ANIM_MAP_TRANS_PALMHARBOR_FLASH = 88;
    public const int ANIM_MAP_TRANS_PALMHARBOR_TRANS_OUT = 89;
    public const int ANIM_MAP_TRANS_PALMHARBOR_TRANS_IN = 90;
    public const int ANIM_MAP_EVENT_TRACK = 91;
    public const int ANIM_MOTION_SWIPE = 92;
    public const int ANIM_MENU_TEXT_BACKING_FADE_IN = 93;
    public const int ANIM_UPGRADE_PAINTJOB_TRANS_IN = 94;
    public const int ANIM_SOFTKEY_BACK = 95;
    public const int ANIM_SOFTKEY_BACK_FLASH = 96;
    public const int ANIM_SOFTKEY_NEXT = 97;
    public const int ANIM_SOFTKEY_NEXT_FLASH = 98;
    public const int ANIM_SOFTKEY_HOME = 99;
    public const int ANIM_SOFTKEY_HOME_FLASH = 100;
    public const int ANIM_SOFTKEY_PURCHASE = 101;
    public const int ANIM_SOFTKEY_PURCHASE_FLASH = 102;
    public const int ANIM_SOFTKEY_LEAD = 103;
    public const int ANIM_SOFTKEY_LEAD_FLASH = 104;
    public const int ANIM_ICON_MENU_TEXT_BOX_WIDTH = 105;
    public const int ANIM_ICON_MENU_TRANS_IN = 106;
    public const int ANIM_ICON_MENU_2_BUTTON_SLIDE_ON = 107;
    public const int ANIM_ICON_MENU_2_BUTTON_SLIDE_OFF = 108;
    public const int ANIM_ICON_MENU_3_BUTTON_SLIDE_ON = 109;
    public const int ANIM_ICON_MENU_3_BUTTON_SLIDE_OFF = 110;
    public const int ANIM_ICON_MENU_4_BUTTON_SLIDE_ON = 111;
    public const int ANIM_ICON_MENU_4_BUTTON_SLIDE_OFF = 112;
    public const int ANIM_ICON_MENU_5_BUTTON_SLIDE_ON = 113;
    public const int ANIM_ICON_MENU_5_BUTTON_SLIDE_OFF = 114;
    public const int ANIM_ICON_MENU_6_BUTTON_SLIDE_ON = 115;
    public const int ANIM_ICON_MENU_6_BUTTON_SLIDE_OFF = 116;
    public const int ANIM_WINDOW_POSITIVE_FLASH = 117;
    public const int ANIM_WINDOW_NEGATIVE_FLASH = 118;
    public const int ANIM_WINDOW_FADE_IN = 119;
    public const int ANIM_LEADERBOARD_FADEIN = 120;
    public const int ANIM_LEADERBOARD_FADEOUT = 121;
    public const int ANIM_VOLUMES_FADE = 122;
    public const int ANIM_TITLE_TRANS_IN = 123;
    public const int ANIM_TOUCH_FLASH = 124;
    public const int ANIM_ABOUT_BUTTON_ABOUT_FLASH = 125;
    public const int ANIM_ABOUT_BUTTON_EULA_FLASH = 126;
    public const int ANIM_ABOUT_BUTTON_PP_FLASH = 127;
    public const int ANIM_ABOUT_BUTTON_TOS_FLASH = 128;
    public const int ANIM_ABOUT_BUTTON_OPTOUT_FLASH = 129;
    public const int ANIM_ABOUT_BUTTONS_FADE = 130;

    // play properties of the car stat panel (AnimPlayerQuad.PLAY_*): the panel fades from where it
    // is; the next-upgrade bar flashes over and over
    public const int ANIM_SECTION_UPGRADE_STATS = 0;
    public const int ANIM_SECTION_UPGRADE_STATS_BAR_TEMP = AnimPlayerQuad.PLAY_LOOP | AnimPlayerQuad.PLAY_RESTART;
    

    // ===============================================================================
    private volatile int m_threadLock;
    
    /// <summary>
    /// Root of the node tree, created on the first loadQuadData together with the camera. Root
    /// groups and raw children are added to it, and every change to it or below it is made under
    /// threadLock.
    /// </summary>
    private World m_world;
    private Camera m_worldCamera;
    
    /// <summary>
    /// Sized by the count in the data and indexed by each texture's blendMode when a mesh's
    /// Appearance is made or its texture is swapped.
    /// </summary>
    private CompositingMode[] m_compositingModeArray;
    /// <summary>
    /// Image entries, indexed by a texture's imageIndex. Each keeps a refCount of the Texture2D
    /// objects built on it, and its pixels stay loaded while that count is above zero.
    /// </summary>
    private QuadImage[] m_imageArray;
    /// <summary>
    /// Texture regions, indexed by a mesh's textureIndex; refCount counts the built meshes that use
    /// each one.
    /// </summary>
    private QuadTexture[] m_textureArray;
    /// <summary>
    /// Group entries; each one's group node stays null until loadQuads builds it and goes back to
    /// null in freeQuads.
    /// </summary>
    private QuadGroup[] m_groupArray;
    /// <summary>
    /// Mesh entries, kept for as long as the data is loaded. Their nodes come and go, but base
    /// position and attributes persist, so values set while a mesh is unbuilt are applied when
    /// loadMesh next calls updateMesh.
    /// </summary>
    private QuadMesh[] m_meshArray;

    /// <summary>
    /// Animation players in the order the data lists them; the public anim methods index this array
    /// directly.
    /// </summary>
    private AnimPlayerQuad[] m_animArray;
    
    /// <summary>
    /// Shared by every quad; culling is off, so a quad draws whichever way it faces.
    /// </summary>
    private PolygonMode m_polyMode;
    /// <summary>
    /// Unit square corners shared by every quad's vertex buffer. Each quad's size comes from its
    /// node's scale, not from its own positions.
    /// </summary>
    private VertexArray m_commonPosVertexArray;
    /// <summary>
    /// One triangle strip over those four corners, shared by every mesh.
    /// </summary>
    private IndexBuffer m_indexBuffer;
    
    
    /// <summary>
    /// A spin lock between the render thread and loading code. It yields until it sets the flag
    /// itself, in one atomic step. It does not re-enter, so code that already holds it must not
    /// call a method that locks again.
    /// </summary>
    private void threadLock()
    {
      while (global::System.Threading.Interlocked.Exchange(ref m_threadLock, 1) != 0)
      {
        midp.Thread.@yield();
      }
    }
    
    private void threadUnlock()
    {
      // Release is a single write of 0 to the volatile flag, which lets a thread spinning in
      // threadLock claim it. Nothing checks that the caller is the holder.
      m_threadLock = 0;
    }
      
    
    /// <summary>
    /// Shared corner array; it is null until loadQuadData has run.
    /// </summary>
    public VertexArray getPositionVertexArray()
    {
      return m_commonPosVertexArray;
    }
      
    /// <summary>
    /// Shared strip; it is likewise null until loadQuadData has run.
    /// </summary>
    public IndexBuffer getIndexBufferArray()
    {
      return m_indexBuffer;
    }
    

    /// <summary>
    /// Scale factors read only by loadQuadData as it converts mesh positions and sizes. Changing
    /// them later leaves meshes that were already read unchanged.
    /// </summary>
    float m_scaleX = 1.6666666f;
    float m_scaleY = 1.5f;
    
    // CONSTRUCTOR
    public QuadEffectManager()
    {
      // Every table starts as an empty array. The world, camera, polygon mode and shared buffers
      // stay null until loadQuadData, so render, loadQuads and the raw child methods need that
      // call first.
      m_threadLock = 0;

      m_world = null;
      m_worldCamera = null;
      
      m_compositingModeArray = new CompositingMode[0];
      m_imageArray = new QuadImage[0];
      m_textureArray = new QuadTexture[0];
      m_groupArray = new QuadGroup[0];
      m_meshArray = new QuadMesh[0];
      
      m_animArray = new AnimPlayerQuad[0];
      
      m_polyMode = null;
      m_commonPosVertexArray = null;
      m_indexBuffer = null;
    }
    
    
    /// <summary>
    /// Clears every animation player slot, walking the array from the end. The other tables and the
    /// node tree are left as they are.
    /// </summary>
    public void Dispose()
    {
		if(m_animArray!=null)
		{
			for(int i = m_animArray.Length - 1; i != -1; --i) 
			{
				m_animArray[i] = null;
			}
      }
    }
    
    
    /// <summary>
    /// Reads the whole quad table from the stream in a fixed order, each section sized by a count
    /// read first. Later sections index earlier ones (meshes point at textures, animations at
    /// meshes), so the sections cannot be reordered. No group or mesh nodes are built here: it only
    /// fills the tables and, when they are still null, creates the world, camera and shared
    /// buffers.
    /// </summary>
    public void loadQuadData(midp.InputStream inStream)
    {
      // The current canvas size feeds the anchor offsets and the fill-to-edge width rule below.
      AppEngine cv = AppEngine.getCanvas();
      
      int screenWidth = cv.getWidth();
      int screenHeight = cv.getHeight();
      
      // Canvas size as 16.16 fixed point, so it adds straight onto base positions; for example,
      // 800 becomes 52428800.
      int top_ScreenWidthF = screenWidth<<16;
      int top_ScreenHeightF = screenHeight<<16;
      
      DataInputStream quadData = new DataInputStream(inStream);
      
      
      // COMPOSITING MODES
      int compModeCount = quadData.readByte();
      
      // The stream gives only the count. Each mode takes its blending from
      // ResourceManager.QUAD_BLENDING by position, so that table needs at least this many entries.
      m_compositingModeArray = new CompositingMode[compModeCount];
      
      for (int i=0; i!=compModeCount; ++i)
      {
        CompositingMode a_compMode = new CompositingMode();
        // With no alpha threshold and no depth test or depth write, quads never hide each other
        // through depth; overlap is settled by layer and drawing order.
        a_compMode.setAlphaThresholdx(0);
        a_compMode.setDepthTestEnable(false);
        a_compMode.setDepthWriteEnable(false);
        a_compMode.setBlending(ResourceManager.QUAD_BLENDING[i]);
        m_compositingModeArray[i] = a_compMode;
      }
      
      // IMAGE
      int imageCount = quadData.readShort();
      
      m_imageArray = new QuadImage[imageCount];
      
      for (int i=0; i!=imageCount; ++i)
      {
        m_imageArray[i] = new QuadImage();
        // Only the resource id is kept here, mapped through ResourceManager.QUAD_TEXTURE; the
        // pixels are loaded later in ensureTextureLoaded.
        m_imageArray[i].resId = ResourceManager.QUAD_TEXTURE[quadData.readShort()];
      }
      
      
      // TEXTURES
      int textureCount = quadData.readShort();
      
      m_textureArray = new QuadTexture[textureCount];
      
      for (int i=0; i!=textureCount; ++i)
      {
        m_textureArray[i] = new QuadTexture();
        QuadTexture t = m_textureArray[i];
        
        // Each texture takes seven shorts: the image, the compositing mode index, a filter mapped
        // through ResourceManager.QUAD_FILTER, and the region in image pixels. A width or height
        // of 0 means the full image and a negative one mirrors it, as ensureTextureLoaded shows.
        t.imageIndex = quadData.readShort();
        t.blendMode = quadData.readShort();
        t.filtering = ResourceManager.QUAD_FILTER[quadData.readShort()];
        t.texX = quadData.readShort();
        t.texY = quadData.readShort();
        t.texW = quadData.readShort();
        t.texH = quadData.readShort();
      }
      
      // GROUPS
      int groupCount = quadData.readShort();
      
      m_groupArray = new QuadGroup[groupCount];
      
      for (int i=0; i!=groupCount; ++i)
      {
        m_groupArray[i] = new QuadGroup();
        QuadGroup g = m_groupArray[i];
        
        // A parentIndex of -1 marks a root group that is attached straight to the world. A group's
        // children are contiguous runs of the group and mesh tables, given by a start and a count.
        g.parentIndex = quadData.readShort();
        
        // Any nonzero byte means visible; loadGroup applies this when it builds the node.
        g.initVisible = quadData.readByte() != 0 ? true : false;
        
        g.childGroupStart = quadData.readShort();
        g.childGroupNum = quadData.readShort();
        g.childMeshStart = quadData.readShort();
        g.childMeshNum = quadData.readShort();
      }
      
      
      // MESHES	
      float scaleXF;
      float scaleYF;
      scaleXF = m_scaleX;
      scaleYF = m_scaleY;      
      //NOTE THIS BELOW IS NECESSARY
      scaleYF = m_scaleX;
      
      // Height used for the fill-to-edge height rule and the map marker shift:
      // (int)(1.6666666*320) is 533.
      int scaledScreenHeight = (int)(scaleXF*320);
      int meshCount = quadData.readShort();
      
      m_meshArray = new QuadMesh[meshCount];
      
      for (int i=0; i!=meshCount; ++i)
      {
        m_meshArray[i] = new QuadMesh();
        QuadMesh m = m_meshArray[i];
        
        // The group whose node this mesh's node is added to; loadMesh needs that group's node
        // already built.
        m.groupIndex = quadData.readShort();
        
        int textureIndex = quadData.readShort();
        m.textureIndex = textureIndex;
        // Reads m_textureArray, so the texture section must already have been read.
        m.texturePtr = m_textureArray[textureIndex];
        
        // The scope is the bit mask matched against the camera in render; the layer goes to the
        // Appearance.
        m.scope = quadData.readShort();
        m.layer = quadData.readShort();
        
        // Positions arrive as whole pixels and are moved into 16.16 fixed point here.
        m.attribF[0] = quadData.readShort() << 16;
        m.attribF[1] = quadData.readShort() << 16;
        
        // x is scaled by scaleYF, which was set to m_scaleX above, so x and y share one factor.
        // Example: 655360 * 1.6666666 gives about 1092266, about 16.67 px.
        m.attribF[0] = (int)(scaleYF*m.attribF[0]);
        
        // A scaled x of one pixel or more gets 65535 added, so a later >>16 rounds it up: 1092266
        // becomes 1157801, which reads as 17 px rather than 16.
        if(m.attribF[0]>=65536)
          m.attribF[0] += 65535;

        // Meshes 0 to 5, the paint job sliders and the two sector locks scale y by m_scaleY. This is
        // the only place m_scaleY is used. Any other mesh added to these index ranges changes its
        // vertical placement.
        if(
            (i>=0&&i<=5)||
            (i>=MESH_UPGRADE_PAINTJOB_H_SLIDER_BACKING&&i<=MESH_UPGRADE_PAINTJOB_V_SLIDER_BUTTON) ||
            i==MESH_SECTOR_2_LOCK||i==MESH_SECTOR_3_LOCK 
          )
        {
          m.attribF[1] = (int)(m_scaleY*m.attribF[1]);
        }
        // sector markers, event tracks, markers and finish lines, drift markers and transition flashes
        else if(
            (i>=MESH_MAP_SECTOR_MARKER_SUNSETHILLS_01&&i<=MESH_MAP_SECTOR_MARKER_PALMHARBOR_08) ||
            (i>=MESH_MAP_EVENT_TRACK_SUNSETHILLS_01&&i<=MESH_MAP_EVENT_FINISH_SUNSETHILLS_06) ||
            (i>=MESH_MAP_EVENT_TRACK_PORTCRESCENT_01&&i<=MESH_MAP_EVENT_FINISH_PORTCRESCENT_04) ||
            (i>=MESH_MAP_EVENT_TRACK_PALMHARBOR_01&&i<=MESH_MAP_EVENT_FINISH_PALMHARBOR_07) ||
            (i>=MESH_MAP_EVENT_MARKER_DRIFTMODE_01&&i<=MESH_MAP_EVENT_MARKER_DRIFTMODE_05) ||
            (i>=MESH_MAP_TRANS_SUNSETHILLS_FLASH&&i<=MESH_MAP_TRANS_PALMHARBOR_FLASH)
            )
        {
          // Map markers, tracks and flashes are scaled by the general factor, then lose half of
          // what the scaled 320-unit height exceeds 480: (533 - 480) >> 1 is 26, so 26 px is taken
          // off y.
          m.attribF[1] = (int)(scaleXF*m.attribF[1])-((scaledScreenHeight-480)>>1<<16);
        }
        else
        {
          // Other meshes get 65535 added after scaling, just under one pixel, so a later >>16
          // rounds up as with x. Unlike x, this is done for values below one pixel and for
          // negative ones too.
          m.attribF[1] = (int)(scaleXF*m.attribF[1])+65535;
        }
        
        // The game complete backing is moved one pixel toward smaller x.
        if(i==MESH_GAME_COMPLETE_BACK) m.attribF[0]-=65536;
       
        if(i == MESH_MAP_TITLE_BACKING_PORTCRESCENT)
        {
          // Only MESH_MAP_TITLE_BACKING_PORTCRESCENT is pushed a further 30 px along y, after
          // scaling.
          m.attribF[1] += 30 << 16;
        }
        
        // WIDTH AND HEIGHT
        int width = quadData.readShort();
        int height = quadData.readShort();
        {
          // Paint job slider sizes use a fixed factor of 1.40625 instead of the general one, so 64
          // becomes 90.
          if(i>=MESH_UPGRADE_PAINTJOB_H_SLIDER_BACKING&&i<=MESH_UPGRADE_PAINTJOB_V_SLIDER_BUTTON)
          {
            width = (int)(width*1.40625f);
            height = (int)(height*1.40625f);
          }
          else
          {
            // Width uses scaleYF, which holds m_scaleX, so width and height are scaled by the same
            // factor.
            width = (int)(width*scaleYF);
            height = (int)(height*scaleXF);
          }
        }


        // A negative width after scaling counts back from the canvas edge. Raw -1 scales to -1.67,
        // truncates to -1, and becomes screenWidth.
        if (width<0) 
          width += screenWidth + 1;
        // Stored in 16.16 plus 65535, so a width of 17 becomes just under 18 px; the node's scale
        // uses this value directly.
        m.attribF[2] = (width << 16) + 65535;
        
        // Negative heights count back from the scaled height of 533, not from the canvas height.
        if (height<0) 
          height += scaledScreenHeight + 1;
        m.attribF[3] = (height << 16) + 65535;
        

        // ROTATION
        m.attribF[5] = quadData.readShort() << 16;

        // ALPHA
        m.attribF[4] = quadData.readInt();

        // SET BASE VALUES (FIXED POINT)
        m.baseXF = m.attribF[0];
        // The loaded position becomes the base and the x and y attributes restart at 0. From here
        // on, attribF[0] and attribF[1] are offsets added to the base, and these offsets are what
        // animations drive.
        m.attribF[0] = 0;

        m.baseYF = m.attribF[1];
        m.attribF[1] = 0;

        // ANCHOR CALCULATIONS
        int anchor = quadData.readByte();
        // Anchor bit 0x02 measures from the horizontal centre of the canvas and 0x04 from its
        // right edge; if both are set, 0x02 wins.
        if ((anchor&0x02) != 0)
        {
          m.baseXF += top_ScreenWidthF >> 1;
        }
        else if ((anchor&0x04) != 0)
        {
          m.baseXF += top_ScreenWidthF;
        }
        
        // In the same way, 0x10 measures from the vertical centre and 0x20 from the bottom edge.
        // These bits mean something different in setMeshPosition.
        if ((anchor&0x10) != 0)
        {
          m.baseYF += top_ScreenHeightF >> 1;
        }
        else if((anchor&0x20) != 0)
        {
          m.baseYF += top_ScreenHeightF;
        }

        // loadMesh applies this to the node; later visibility changes only act on a node that is
        // already built.
        m.initVisible = quadData.readByte() != 0 ? true : false;
        
        // An odd pixel size moves the base back half a pixel (1<<15); for example, a width of 17
        // shifts a centre at 100 to 99.5.
        if ((width&0x01) == 1) 
          m.baseXF -= 1<<15;
        if ((height&0x01) == 1) 
          m.baseYF -= 1<<15;
      }
      
      // ANIMATIONS
      int animCount = quadData.readShort();

      // Animations come last because their attributes point into the mesh table.
      m_animArray = new AnimPlayerQuad[animCount];

      for (int i=0; i!=animCount; ++i)
      {
        int animIndex = quadData.readShort();
        // The index read from the stream is passed to the player, while the array slot is the read
        // order i; the public methods look players up by slot.
        AnimPlayerQuad ap = new AnimPlayerQuad(this, animIndex);
        
        m_animArray[i] = ap;

        
        // ATTRIBUTES
        int numAttribsB = quadData.readByte();
        // The attribute count and the keyframe count are each a single byte.
        ap.setNumAttributes(numAttribsB);
        
        for (int k=0; k!=numAttribsB; ++k)
        {
          // Each attribute pairs a mesh from the already read table with an attribute id read as a
          // byte.
          QuadMesh meshPtr = m_meshArray[quadData.readShort()];
          int attribId = quadData.readByte();

          ap.setupAttribute(k, meshPtr, attribId);
        }

        // KEYFRAMES
        int numKeyframesB = quadData.readByte();

        ap.setNumKeyframes(numKeyframesB);

        for (int k=0; k!=numKeyframesB; ++k)
        {
          // Each keyframe is a time followed by one value per attribute, so 2 attributes over 3
          // keyframes read 3 times and 6 values.
          int time = quadData.readInt();

          ap.setKeyframeTime(k, time);

          for (int l=0; l!=numAttribsB; ++l)
          {
            ap.setAttribValue(l, k, quadData.readInt());
          }
        }
      }
      
      quadData.close();

      // The world, camera, polygon mode and shared buffers outlast later calls, because each is
      // created only while it is still null.
      if (m_world==null)
      {
        m_world = new World();

        m_worldCamera = new Camera();
        // In m3g a parallel camera takes the view height and the aspect ratio, so this views 480
        // by 800 units, and the quarter turn about z below turns that into 800 across x and 480
        // across y.
        m_worldCamera.setParallel(800f, 0.6f, -10f, 10f);
        m_worldCamera.setOrientation(90f, 0f, 0f, 1f);
        // Centred at (400, -240), the view covers x from 0 to 800 and y from 0 to -480. Because
        // updateMesh negates y, mesh positions act as pixels with y growing downward.
        m_worldCamera.setTranslation(400f, -240f, 0f);
        
        m_world.addChild(m_worldCamera);
        m_world.setActiveCamera(m_worldCamera);
        
        Background bg = new Background();
        // Neither colour nor depth is cleared, so the quads draw over whatever is already in the
        // target.
        bg.setColorClearEnable(false);
        bg.setDepthClearEnable(false);
        m_world.setBackground(bg);
      }
      
      if (m_polyMode==null)
      {
        m_polyMode = new PolygonMode();
        m_polyMode.setCulling(PolygonMode.CULL_NONE);
      }
      
      // PERFORMANCE OPTIMISATION - TRIANGLE POSITIONS (4 POINTS EVERY TIME)
      if (m_commonPosVertexArray==null)
      {
        // Four vertices of three 16-bit components. loadMesh applies a position scale of 0.5,
        // which makes this a square from -0.5 to 0.5 whose node scale equals the quad's size.
        m_commonPosVertexArray = new VertexArray(4, 3, 2);
        
        short[] positions = 
        {
          -1,-1,0, 
          1,-1,0, 
          -1,1,0, 
          1,1,0
        };
        
        // The corners are in strip order, and ensureTextureLoaded lists texture coordinates in the
        // same order.
        m_commonPosVertexArray.set(0, 4, positions);
      }

      if (m_indexBuffer==null)
      {
        // One strip of 4 implicit indices starting at 0, which gives the quad's two triangles.
        int[] stripMap = {4};
        m_indexBuffer = new TriangleStripArray(0, stripMap);
      }
    }
    
    
    /// <summary>
    /// Builds the group's node (and any missing ancestors), then every unbuilt mesh of the group,
    /// then recurses through all child groups. Parts that are already built are skipped, so calling
    /// it again on a loaded subtree changes nothing.
    /// </summary>
    public void loadQuads(int groupIndex)
    {
      QuadGroup g = m_groupArray[groupIndex];
      
      if (g.group==null)
      {
        // loadGroup also builds missing parents, so the new node can be attached at its place in
        // the tree.
        loadGroup(ref g);
      }
      
      
      // LOAD CHILD MESHES
      int startMesh = g.childMeshStart;
      // The child meshes are the run from childMeshStart to childMeshStart + childMeshNum - 1; a
      // count of 0 skips the loop.
      int endMesh = startMesh + g.childMeshNum;
      
      for (int i=startMesh; i!=endMesh; ++i)
      {
        if (m_meshArray[i].mesh==null)
        {
          loadMesh(i);
        }
      }
      
      
      // LOAD CHILD GROUPS
      int startGroup = g.childGroupStart;
      int endGroup = startGroup + g.childGroupNum;
      
      for (int i=startGroup; i!=endGroup; ++i)
      {
        loadQuads(i);
      }
    }
    
    
    /// <summary>
    /// The same walk with a budget: it counts down once for each mesh whose texture and image had
    /// no user before it, and stops building meshes at zero. Child groups are visited only while
    /// budget remains, and are then loaded in full without counting. It returns true when budget is
    /// left, meaning the subtree was fully built. A false result means calling again continues,
    /// since built meshes are skipped; running out exactly on the last mesh also returns false and
    /// leaves the child groups for the next call.
    /// </summary>
    public bool loadQuads(int groupIndex, int numTextures)
    {
      int texturesLeft = numTextures;
      
      QuadGroup g = m_groupArray[groupIndex];
      
      if (g.group==null)
      {
        loadGroup(ref g);
      }
      
      // LOAD CHILD MESHES
      int startMesh = g.childMeshStart;
      int endMesh = startMesh + g.childMeshNum;
      
      for (int i=startMesh; i!=endMesh && texturesLeft!=0; ++i)
      {
        if (m_meshArray[i].mesh==null)
        {
          loadMesh(i);

          // check whether a new texture (and image) is being loaded
          QuadTexture tp = m_meshArray[i].texturePtr;
          int imageIndex = tp.imageIndex;
          
          // After loadMesh, a count of 1 on both the texture and its image means this mesh caused
          // a new Texture2D and a fresh image load. Meshes that reuse loaded ones cost nothing, so
          // three meshes on one new texture spend 1.
          if (tp.refCount==1 && 
            m_imageArray[imageIndex].refCount==1)
            texturesLeft--;
        }
      }

      
      // LOAD CHILD GROUPS
      if (texturesLeft!=0)
      {
        int startGroup = g.childGroupStart;
        int endGroup = startGroup + g.childGroupNum;
        
        for (int i=startGroup; i!=endGroup; ++i)
        {
          loadQuads(i);  // no checking inside
        }
      }

      return texturesLeft!=0;
    }
    
    
    /// <summary>
    /// Creates the group's node with its visibility from the data and attaches it to the world or
    /// to its parent's node, building the parent first when needed. The recursion climbs to the
    /// first built ancestor or to a root. Only the attach is locked, since the new node cannot be
    /// reached from rendering before it.
    /// </summary>
    private void loadGroup(ref QuadGroup quadGroup)
    {
      quadGroup.group = new Group();
      quadGroup.group.setRenderingEnable(quadGroup.initVisible);

      if (quadGroup.parentIndex==-1)
      {
        threadLock();
        m_world.addChild(quadGroup.group);
        threadUnlock();
      }
      else
      {
        QuadGroup parentGroup = m_groupArray[quadGroup.parentIndex];

        if (parentGroup.group==null)
        {
          loadGroup(ref parentGroup);
        }

        threadLock();
        parentGroup.group.addChild(quadGroup.group);
        threadUnlock();
      }
    }
    
    
    /// <summary>
    /// Builds one quad's node. It makes sure the texture exists, counts this mesh as a user,
    /// creates an Appearance and a vertex buffer over the shared corners and strip, adds the node
    /// to its group's node, and applies the stored position, size, rotation and alpha. It needs the
    /// mesh's group already built, which loadQuads guarantees.
    /// </summary>
    private void loadMesh(int meshIndex)
    {
      float[] mEmpty = null;
      
      // GET MESH AND TEXTURE PTRS
      QuadMesh mesh = m_meshArray[meshIndex];
      QuadTexture texture = m_textureArray[mesh.textureIndex];
      
      ensureTextureLoaded(ref texture);
      
      
      // One count per built mesh; freeTexture undoes it when the mesh is freed.
      texture.refCount++;
      
      
      // SET APPEARANCE
      Appearance appear = new Appearance();
      // The texture, not the mesh, picks the compositing mode, so meshes sharing a texture blend
      // alike.
      appear.setCompositingMode(m_compositingModeArray[texture.blendMode]);
      appear.setTexture(0, texture.texture);
      appear.setLayer(mesh.layer);
      
      // SET POLYGON MODE
      appear.setPolygonMode(m_polyMode);
      
      // The image's factor of one over its longer side turns the integer texture coordinates into
      // the 0 to 1 range.
      float texMeshScale = m_imageArray[texture.imageIndex].texMeshScale;
      
      // SET VERTEX BUFFER (2 triangles per quad - lazy)
      VertexBuffer vertexBuffer = new VertexBuffer();
      
      // Opaque white as the default vertex colour.
      vertexBuffer.setDefaultColor(unchecked((int)0xFFFFFFFF));
      // A position scale of 0.5 halves the shared ±1 corners; the null bias adds nothing.
      vertexBuffer.setPositions(m_commonPosVertexArray, 0.5f, mEmpty);
      vertexBuffer.setTexCoords(0, texture.vertexArray, texMeshScale, mEmpty);  // x 2 tris
      
      mesh.vertexBuffer = vertexBuffer;
      
      
      // SET MESH (2 triangles per quad - lazy)
      Mesh meshObj = new Mesh(mesh.vertexBuffer, m_indexBuffer, appear);
      
      mesh.mesh = meshObj;
      
      meshObj.setScope(mesh.scope);
      threadLock();
      m_groupArray[mesh.groupIndex].group.addChild(meshObj);
      threadUnlock();
      meshObj.setRenderingEnable(mesh.initVisible);
      // updateMesh takes the lock itself, so it is called only after the unlock above.
      updateMesh(mesh);
    
    }
    
    /// <summary>
    /// Builds a texture's Texture2D and its texture coordinate array when they are missing, loading
    /// the image first if no texture holds it. Each Texture2D built counts once on the image. It
    /// does no locking and does not change the texture's refCount; callers do both.
    /// </summary>
    private void ensureTextureLoaded(ref QuadTexture quadTexture)
    {
      if (quadTexture.texture==null)
      {
        QuadImage imagePtr = m_imageArray[quadTexture.imageIndex];

        if (imagePtr.image==null)
        {
          ResourceManager rm = AppEngine.getCanvas().getResourceManager();
          imagePtr.image = rm.loadImage2D(imagePtr.resId, 2);

          // must set image dimensions for scaling considerations
          if (imagePtr.texMeshScale==0)
          {
            // This is computed once per image, because texMeshScale stays set after freeTexture
            // drops the pixels. texXMulti and texYMulti use integer division.
            int imgW = imagePtr.image.getWidth();
            int imgH = imagePtr.image.getHeight();
            int imgMax = midp.Math.max(imgW, imgH);

            // For example, a 256 x 128 image gives texMax 256, scale 1/256, texXMulti 1 and
            // texYMulti 2, so each pixel row spans 2 coordinate units.
            imagePtr.texMeshScale = 1.0f / imgMax;
            imagePtr.texMax = imgMax;
            imagePtr.texXMulti = imgMax / imgW;
            imagePtr.texYMulti = imgMax / imgH;
          }
        }
        
        
        Texture2D texture2D = new Texture2D(imagePtr.image);
        imagePtr.refCount++;

        // The first argument is m3g's level filter, fixed to nearest; the filter from the data is
        // the image filter.
        texture2D.setFiltering(Texture2D.FILTER_NEAREST, quadTexture.filtering);
        
        quadTexture.texture = texture2D;
        
        
        // vertex array (texture coords)
        VertexArray vertexArray = new VertexArray(4, 2, 2);
        
        // set texture coords
        int vMax = imagePtr.texMax;
        int vMulX = imagePtr.texXMulti;
        int vMulY = imagePtr.texYMulti;

        short x0 = 0;
        short x1 = 0;
        short y0 = 0;
        short y1 = 0;
        
        int texW = quadTexture.texW;
        int texH = quadTexture.texH;
        
        // A width of 0 takes the whole image, a positive width runs right from texX, and a
        // negative one swaps the ends so the region is mirrored. With the 256 x 128 image, texX 16
        // and texW 32 give x0 16 and x1 48.
        if (texW==0)
        {
          x0 = 0;
          x1 = (short)vMax;
        }
        else if (texW>0)
        {
          x0 = (short)(quadTexture.texX * vMulX);
          x1 = (short)(x0 + texW * vMulX);
        }
        else
        {
          x1 = (short)(quadTexture.texX * vMulX);
          x0 = (short)(x1 - texW * vMulX);
        }
        
        
        // Y counts down from texMax, so the row at texY 0 gets the largest coordinate. With that
        // image, texY 0 and texH 64 give y1 256 and y0 128; a negative texH swaps them and mirrors
        // vertically.
        if (texH==0)
        {
          y0 = 0;
          y1 = (short)vMax;
        }
        else if (texH>0)
        {
          y1 = (short)(vMax - quadTexture.texY * vMulY);
          y0 = (short)(y1 - texH * vMulY);
        }
        else
        {
          y0 = (short)(vMax - quadTexture.texY * vMulY);
          y1 = (short)(y0 + texH * vMulY);
        }
        
        // Listed in the same order as the shared positions, so (x0, y0) pairs with (-1, -1) and
        // (x1, y1) with (1, 1). Each value is cast to short.
        short[] texCoords = {x0,y0, x1,y0, x0,y1, x1,y1};
        vertexArray.set(0, 4, texCoords);

        quadTexture.vertexArray = vertexArray;
      }
    }    

    
    /// <summary>
    /// Attaches a node from outside the quad tables straight to the world, under the lock.
    /// freeQuads never removes it, so removal is up to removeRawChild.
    /// </summary>
    public void addRawChild(Node child)
    {
      threadLock();
      m_world.addChild(child);
      threadUnlock();
    }
    
    
    public void removeRawChild(Node child)
    {
      threadLock();
      m_world.removeChild(child);
      threadUnlock();
    }
    
    
    /// <summary>
    /// Tears down a built group subtree: child groups first, then child meshes, then the group is
    /// detached and its node cleared. Children go first because they detach from this group's node,
    /// which must still exist. An unbuilt group is skipped whole, with no recursion into it.
    /// </summary>
    public void freeQuads(int groupIndex)
    {
      QuadGroup g = m_groupArray[groupIndex];
      
      if (g.group!=null)
      {
        // FREE CHILD GROUPS
        int startGroup = g.childGroupStart;
        int endGroup = startGroup + g.childGroupNum;

        for (int i=startGroup; i!=endGroup; ++i)
        {
          freeQuads(i);
        }
        
        
        // FREE CHILD MESHES
        int startMesh = g.childMeshStart;
        int endMesh = startMesh + g.childMeshNum;

        for (int i=startMesh; i!=endMesh; ++i)
        {
          freeMesh(i);
        }
        
        // REMOVE SELF FROM PARENT
        threadLock();
        // A built group always has a built parent, because loadGroup builds parents first and
        // freeing clears children before their parent.
        if (g.parentIndex==-1)
        {
          m_world.removeChild(g.group);
        }
        else
        {
          QuadGroup parentGroup = m_groupArray[g.parentIndex];
          parentGroup.group.removeChild(g.group);
        }
        threadUnlock();
        
        // Clearing the node marks the group unbuilt, so loadQuads will build it afresh with the
        // data's visibility.
        g.group = null;
      }
    }
    
    
    /// <summary>
    /// Detaches a built mesh from its group's node, drops the node and releases one use of its
    /// texture; unbuilt meshes are ignored. The QuadMesh keeps its attributes and base position.
    /// </summary>
    private void freeMesh(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      
      if (m.mesh!=null)
      {
        QuadGroup g = m_groupArray[m.groupIndex];
        
        threadLock();
        // The group's node must still exist here; freeQuads frees meshes before it clears the
        // group.
        g.group.removeChild(m.mesh);
        threadUnlock();
        
        m.mesh = null;
        
        freeTexture(m.textureIndex);
      }
    }
    
    
    /// <summary>
    /// Releases one mesh's use of a texture. At zero, the Texture2D and its coordinates are dropped
    /// and one use of the image is released; when that also reaches zero, the image pixels are
    /// dropped. The image's scale data stays, so a reload skips recomputing it.
    /// </summary>
    private void freeTexture(int textureIndex)
    {
      QuadTexture t = m_textureArray[textureIndex];
      t.refCount--;
      
      if (t.refCount==0)
      {
        t.texture = null;
        t.vertexArray = null;
        
        QuadImage image = m_imageArray[t.imageIndex];
        image.refCount--;
        
        if (image.refCount==0)
        {
          AppEngine.getCanvas();
          image.image = null;
        }
      }
    }
    
    
    /// <summary>
    /// Pushes the stored values onto the node: position is base plus offset with y negated for the
    /// y-up world, size goes to the node's x and y scale with z scale 0, rotation is about z, and
    /// alpha goes to the alpha factor. Unbuilt meshes are left alone, so their values wait for
    /// loadMesh; modified is cleared afterwards.
    /// </summary>
    public void updateMesh(QuadMesh quadMesh)
    {
      if (quadMesh.mesh!=null)
      {
        int x = quadMesh.baseXF + quadMesh.attribF[0];
        int y = quadMesh.baseYF + quadMesh.attribF[1];
        float r = quadMesh.attribF[5];
        
        Mesh mesh = quadMesh.mesh;
        
        threadLock();
        // The rotation is passed as 16.16 degrees about the z axis, with axis length 1<<16.
        mesh.setOrientationx((int)r, 0, 0, 1<<16);
        mesh.setTranslationx(x, -y, 0);
        mesh.setScalex(quadMesh.attribF[2], quadMesh.attribF[3], 0);
        mesh.setAlphaFactorx(quadMesh.attribF[4]);
        threadUnlock();
        
        quadMesh.modified = false;
      }
    }
    
    
    /// <summary>
    /// QUAD_NULL (-1) is ignored; any other index goes to that player's update together with the
    /// time step.
    /// </summary>
    public void updateAnim(int animIndex, int timeStep)
    {
      if (animIndex!=-1)
      {
        m_animArray[animIndex].update(timeStep);
      }
    }

    
    /// <summary>
    /// Binds the canvas graphics, renders the whole world with the default scope and releases the
    /// target. Binding and releasing happen outside the lock; only the draw waits for tree changes.
    /// It needs loadQuadData first, since the camera is null until then.
    /// </summary>
    public void render(midp.Graphics g)
    {
      Graphics3D g3D = AppEngine.getCanvas().getGraphics3D();
      
      g3D.bindTarget(g, midp.JavaLib.GraphicsDevice);
      
      m_worldCamera.setScope(DEFAULT_SCOPE);
      threadLock();
      g3D.render(m_world);
      threadUnlock();
      g3D.releaseTarget();
    }
    
    /// <summary>
    /// For a Graphics3D that the caller has already bound; binding and releasing stay with the
    /// caller.
    /// </summary>
    public void render(Graphics3D g3D)
    {
      m_worldCamera.setScope(DEFAULT_SCOPE);
      threadLock();
      g3D.render(m_world);
      threadUnlock();
    }
    
    
    
    /// <summary>
    /// Like render(Graphics), but with a scope from the caller, so only meshes whose scope shares a
    /// bit with it are drawn. The scope stays on the camera until the next render call sets it.
    /// </summary>
    public void render(midp.Graphics g, int scope)
    {
      Graphics3D g3D = AppEngine.getCanvas().getGraphics3D();
      
      g3D.bindTarget(g, midp.JavaLib.GraphicsDevice);

      m_worldCamera.setScope(scope);
      threadLock();
      g3D.render(m_world);
      threadUnlock();

      g3D.releaseTarget();
    }
    
    /// <summary>
    /// The bound-target form with a scope from the caller.
    /// </summary>
    public void render(Graphics3D g3D, int scope)
    {
      m_worldCamera.setScope(scope);
      threadLock();
      g3D.render(m_world);
      threadUnlock();
    }
    
    
    /// <summary>
    /// Returns null for QUAD_NULL instead of indexing the array.
    /// </summary>
    public AnimPlayerQuad getAnimPlayer(int animIndex)
    {
      if (animIndex!=-1)
      {
        return m_animArray[animIndex];
      }

      return null;
    }
    
    
    /// <summary>
    /// This and the pass-throughs that follow index the array directly with no -1 check, so
    /// QUAD_NULL raises an index error here, unlike in updateAnim, playAnimTo and getAnimPlayer.
    /// </summary>
    public bool isAnimating(int animIndex)
    {
      return m_animArray[animIndex].isAnimating();
    }

    
    public int getAnimLastFrameIndex(int animIndex)
    {
      return m_animArray[animIndex].getLastKeyframeIndex();
    }


    public int getAnimFrameNum(int animIndex)
    {
      return m_animArray[animIndex].getNumKeyframes();
    }

    
    public void playAnim(int animIndex, int properties)
    {
      m_animArray[animIndex].playAnim(properties);
    }
    
    
    public void playAnimReverse(int animIndex, int properties)
    {
      m_animArray[animIndex].playAnimReverse(properties);
    }
    
    
    /// <summary>
    /// QUAD_NULL is ignored.
    /// </summary>
    public void playAnimTo(int animIndex, int frameIndex)
    {
      if (animIndex!=-1)
      {
        m_animArray[animIndex].playAnimTo(frameIndex);
      }
    }
    
    
    public void playAnimAcross(int animIndex, int properties, int startIndex, int endIndex)
    {
      m_animArray[animIndex].playAnimAcross(properties, startIndex, endIndex);
    }
    
    
    public void stopAnim(int animIndex)
    {
      m_animArray[animIndex].stopAnim();
    }

    
    
    
    /// <summary>
    /// An unbuilt group counts as hidden, whatever its visibility in the data.
    /// </summary>
    public bool getGroupVisible(int groupIndex)
    {
      Group grp = m_groupArray[groupIndex].group;

      return grp==null ? false : grp.isRenderingEnabled();
    }
    
    
    /// <summary>
    /// Acts only on a built group. When a group is built later, loadGroup uses the data's initial
    /// visibility, so a value set while it was unbuilt is not kept.
    /// </summary>
    public void setGroupVisible(int groupIndex, bool visible)
    {
      if (groupIndex!=-1)
      {
        Group grp = m_groupArray[groupIndex].group;

        if (grp!=null)
        {
          grp.setRenderingEnable(visible);
        }
      }
    }

    
    /// <summary>
    /// Reads only the node, so an unbuilt mesh reports hidden, and a built mesh inside a hidden
    /// group still reports its own flag.
    /// </summary>
    public bool getMeshVisible(int meshIndex)
    {
      Mesh msh = m_meshArray[meshIndex].mesh;

      return msh==null ? false : msh.isRenderingEnabled();
    }
    
    
    /// <summary>
    /// Same rule as setGroupVisible: ignored for -1 and for unbuilt meshes, and loadMesh later uses
    /// the data's visibility.
    /// </summary>
    public void setMeshVisible(int meshIndex, bool visible)
    {
      if (meshIndex!=-1)
      {
        Mesh msh = m_meshArray[meshIndex].mesh;

        if (msh!=null)
        {
          msh.setRenderingEnable(visible);
        }
      }
    }
    
    
    public CompositingMode getCompositingMode(int compModeIndex)
    {
      return m_compositingModeArray[compModeIndex];
    }

    
    public QuadTexture getTexture(int texIndex)
    {
      return m_textureArray[texIndex];
    }

    
    public QuadGroup getGroup(int groupIndex)
    {
      return m_groupArray[groupIndex];
    }

    
    public QuadMesh getMesh(int meshIndex)
    {
      return m_meshArray[meshIndex];
    }


    /// <summary>
    /// Centre position in whole pixels; &gt;&gt;16 rounds toward negative infinity.
    /// </summary>
    public int getMeshX(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      return (m.baseXF + m.attribF[0]) >> 16;
    }
    
    public int getMeshY(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      return (m.baseYF + m.attribF[1]) >> 16;
    }


    /// <summary>
    /// The 65535 added at load still reads back as the loaded whole width, for example 17.
    /// </summary>
    public int getMeshWidth(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      return m.attribF[2] >> 16;
    }
    
    public int getMeshHeight(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      return m.attribF[3] >> 16;
    }
    
    
    /// <summary>
    /// The left edge is the centre minus half the width. A centre of 100 px and a loaded width of
    /// 17 (1179647) give 6553600 - 589823, which is 91 after &gt;&gt;16; getMeshRight gives 108 the
    /// same way.
    /// </summary>
    public int getMeshLeft(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      int res = (m.baseXF + m.attribF[0] - (m.attribF[2] >> 1));
      return res >> 16;
    }
    
    
    public int getMeshRight(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      int res = (m.baseXF + m.attribF[0] + (m.attribF[2] >> 1));
      return res >> 16;
    }
    
    
    /// <summary>
    /// The top edge subtracts half the height because y grows downward here.
    /// </summary>
    public int getMeshTop(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      int res = (m.baseYF + m.attribF[1] - (m.attribF[3] >> 1));
      return res >> 16;
    }
    
    
    public int getMeshBottom(int meshIndex)
    {
      QuadMesh m = m_meshArray[meshIndex];
      int res = (m.baseYF + m.attribF[1] + (m.attribF[3] >> 1));
      return res >> 16;
    }

    
    /// <summary>
    /// Moves every built mesh of this group, but not those of its child groups, to the same point
    /// and anchor. Unbuilt meshes keep their old base, so they do not follow when they are built
    /// later.
    /// </summary>
    public void setGroupPosition(int groupIndex, int xF, int yF, int anchor)
    {
      QuadGroup g = m_groupArray[groupIndex];
      
      int startMesh = g.childMeshStart;
      int endMesh = startMesh + g.childMeshNum;
      
      for (int i=startMesh; i!=endMesh; ++i)
      {
        if (m_meshArray[i].mesh!=null)
        {
          setMeshPosition(i, xF, yF, anchor);
        }
      }
    }
    
    
    /// <summary>
    /// Replaces the base position, so any anchor offset from loading is dropped, while the animated
    /// offsets in attribF[0] and attribF[1] still add on top. The anchor bits shift the centre by
    /// half the size: for example, 0x04 on a 40 px wide quad puts the centre 20 px before xF, so
    /// its right edge lands on xF.
    /// </summary>
    public void setMeshPosition(int meshIndex, int xF, int yF, int anchor)
    {
      QuadMesh m = m_meshArray[meshIndex];
      
      m.baseXF = xF;
      m.baseYF = yF;

      if ((anchor&0x01) != 0)
      {
        m.baseXF += m.attribF[2] >> 1;  // right
      }
      else if ((anchor&0x04) != 0)
      {
        m.baseXF -= m.attribF[2] >> 1;  // left
      }
      
      // 0x08 puts the top edge at yF and 0x20 the bottom edge, with y growing downward; with
      // neither bit set, yF is the centre.
      if ((anchor&0x08) != 0) 
      {
        m.baseYF += m.attribF[3] >> 1; // bottom
      }
      else if ((anchor&0x20) != 0)
      {
        m.baseYF -= m.attribF[3] >> 1; // top
      }
      
      updateMesh(m);
    }
    
    
    /// <summary>
    /// The size is stored before positioning because setMeshPosition's anchor offsets use the new
    /// width and height. The values are used as given, without the load-time scaling or the 65535
    /// rounding.
    /// </summary>
    public void setMeshBounds(int meshIndex, int xF, int yF, int wF, int hF, int anchor)
    {
      QuadMesh m = m_meshArray[meshIndex];
      
      m.attribF[2] = wF;
      m.attribF[3] = hF;

      setMeshPosition(meshIndex, xF, yF, anchor);
    }
    
    
    /// <summary>
    /// alphaF is 16.16, so a factor of 1.0 is 65536; the value is kept even for an unbuilt mesh.
    /// </summary>
    public void setMeshAlpha(int meshIndex, int alphaF)
    {
      QuadMesh m = m_meshArray[meshIndex];
      
      m.attribF[4] = alphaF;
      
      updateMesh(m);
    }
    
    
    /// <summary>
    /// Switches a mesh's texture region; -1 for either index, or the texture it already has, does
    /// nothing. For an unbuilt mesh only the index and pointer change, and loadMesh uses the new
    /// texture later. For a built mesh, under the lock, it releases the old texture, builds the new
    /// one if needed, swaps the texture coordinates, compositing mode and Texture2D on the existing
    /// node, and counts the new use; the Appearance keeps its layer.
    /// </summary>
    public void setMeshTexture(int meshIndex, int textureIndex)
    {
      if (meshIndex!=-1 && textureIndex!=-1)
      {
        QuadTexture t = m_textureArray[textureIndex];
        QuadMesh m = m_meshArray[meshIndex];

        if (m.textureIndex!=textureIndex)
        {
          int oldTextureIndex = m.textureIndex;
          m.textureIndex = textureIndex;
          m.texturePtr = t;
          
          if (m.mesh!=null)
          {
            threadLock();
            freeTexture(oldTextureIndex);
            // ensureTextureLoaded may load image pixels while the lock is held, so rendering waits
            // for that load.
            ensureTextureLoaded(ref t);

            float[] mEmpty = null;
            float texMeshScale = m_imageArray[t.imageIndex].texMeshScale;
            
            m.vertexBuffer.setTexCoords(0, t.vertexArray, texMeshScale, mEmpty);
            
            Appearance a = m.mesh.getAppearance(0);
            a.setCompositingMode(m_compositingModeArray[t.blendMode]);
            a.setTexture(0, t.texture);
            
            m.textureIndex = textureIndex;
            
            t.refCount++;
            threadUnlock();
          }
        }
      }
    }



    /// <summary>
    /// Padding in pixels added to each side of a mesh's box for touch tests.
    /// </summary>
    private const int FAT_FINGER_HITBOX_PADDING = 25;
    public bool isPointWithinMesh(int meshIndex, int x, int y)
    {
      return isPointWithinMesh(meshIndex, x, y, FAT_FINGER_HITBOX_PADDING, FAT_FINGER_HITBOX_PADDING);
    }
    /// <summary>
    /// Hit test in pixels against the mesh's unrotated box, grown by the padding on every side,
    /// with edges included. Unbuilt or hidden meshes never hit, and the parent group's visibility
    /// is not checked. For example, a 40 px wide mesh centred at x 100 with padding 25 grows to 90
    /// px and accepts x from 55 to 145, leaving out the sub-pixel 65535.
    /// </summary>
    public bool isPointWithinMesh(int meshIndex, int x, int y, int paddingX, int paddingY)
    {
      QuadMesh m = m_meshArray[meshIndex];
      
      if (m.mesh==null || !m.mesh.isRenderingEnabled())
      {
        return false;
      }
      
      long x2 = x<<16, y2 = y<<16;
      
      // paddingX<<17 is twice the padding in 16.16, one padding for each side.
      long w = m.attribF[2]+(paddingX<<17);
      long h = m.attribF[3]+(paddingY<<17);
      long x1 = m.baseXF + m.attribF[0]-(w>>1);
      long y1 = m.baseYF + m.attribF[1]-(h>>1);
      
      return (x1<=x2 && x2<=x1+w && y1<=y2 && y2<=y1+h);
    }

  }
}
