/*
 * Holds the game's shared constants in one static class, so drawing, car assembly, track logic,
 * texture tables and online features all use the same ids. The values come in groups: anchor bit
 * flags that combine with OR, and ids for car meshes, locators, wheels and spoilers. Other groups
 * are indexes into per-car and per-object node arrays, fixed-size rig and track numbers, touch
 * event codes, and texture slots. The last are achievement and leaderboard ids. Several groups end
 * in a COUNT or NUM value that sizes arrays, and ACHIEVEMENT_KEYS must stay in step with the
 * achievement ids.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Tasks;
using nf9_xna;

namespace nf9_xna
{
	public static class GlobalConstants
	{
			internal const float VERSION_NUMBER						= 0.1f;

			/// <summary>
			/// Both axes use the same factor, 16/9.6 ≈ 1.667, so scaling keeps the aspect ratio; a
			/// length of 96 becomes 160.
			/// </summary>
			internal const float SCALE_X							= 16.0f/9.6f;
			internal const float SCALE_Y							= 16.0f/9.6f;

			internal const int SCREEN_OFFSET_Y						= 26;
			internal const int PORT_CRESCENT_MAP_TITLE_OFFSET		= 30;
			internal const int MENU_SOFTKEY_HEIGHT					= 13;
			internal const int MENU_TITLE_HEIGHT					= 40;
			internal const int STRING_BUFFER_SIZE					= 75;
			/// <summary>
			/// Used as a left-shift count, so applying it multiplies by 64: 10 becomes 640.
			/// </summary>
			internal const int SHIFT_MS_TO_SECS						= 6;

			//Anchor values for methods like drawMessageText(), drawImage()
			internal const int TOP									= 1<<3;
			/// <summary>
			/// Each basic anchor is its own bit (LEFT 1, HCENTER 2, RIGHT 4, TOP 8, VCENTER 16,
			/// BOTTOM 32, BASELINE 64), so a vertical and a horizontal flag can be ORed together
			/// and each tested with a bitwise AND.
			/// </summary>
			internal const int BOTTOM								= 1<<5;
			internal const int BASELINE								= 1<<6;
			internal const int VCENTER								= 1<<4;
			internal const int LEFT									= 1<<0;
			internal const int RIGHT								= 1<<2;
			internal const int HCENTER								= 1<<1;

			//Anchor values for mixtures of the basic ones, defined above.
			internal const int TOP_LEFT								= TOP | LEFT;
			/// <summary>
			/// For example TOP_RIGHT is 8 | 4 = 12 and VCENTER_HCENTER is 16 | 2 = 18; each mix
			/// pairs one vertical bit with one horizontal bit, so no two combinations share a
			/// value.
			/// </summary>
			internal const int TOP_RIGHT							= TOP | RIGHT;
			internal const int TOP_HCENTER							= TOP | HCENTER;
			internal const int BOTTOM_LEFT							= BOTTOM | LEFT;
			internal const int BOTTOM_RIGHT							= BOTTOM | RIGHT;
			internal const int BOTTOM_HCENTER						= BOTTOM | HCENTER;
			internal const int VCENTER_LEFT							= VCENTER | LEFT;
			internal const int VCENTER_RIGHT						= VCENTER | RIGHT;
			internal const int VCENTER_HCENTER						= VCENTER | HCENTER;
			internal const int BASELINE_LEFT						= BASELINE | LEFT;
			internal const int BASELINE_RIGHT						= BASELINE | RIGHT;
			internal const int BASELINE_HCENTER						= BASELINE | HCENTER;

			//Wheel indexes.
			internal const int WHEEL_LEFT_REAR						= 0;
			/// <summary>
			/// Wheel indexes run 0 to 3 in the same order as CARNODE_WHEEL_LEFT_REAR to
			/// CARNODE_WHEEL_LEFT_FRONT (14 to 17), so CARNODE_WHEEL_LEFT_REAR plus a wheel index
			/// gives that wheel's node: 14 + WHEEL_RIGHT_FRONT (2) = 16.
			/// </summary>
			internal const int WHEEL_RIGHT_REAR						= 1;
			internal const int WHEEL_RIGHT_FRONT					= 2;
			internal const int WHEEL_LEFT_FRONT						= 3;
				
			// Mesh IDs
			internal const int ID_MESH_BADGING						= 20;
			internal const int ID_MESH_LIGHTS						= 21;
			internal const int ID_MESH_METAL						= 22;
			internal const int ID_MESH_PLASTIC						= 23;
			internal const int ID_MESH_WINDOWS						= 24;
			internal const int ID_MESH_BODYKIT						= 25;
			internal const int ID_MESH_BODYKIT_LOD					= 126;
			internal const int ID_MESH_METAL_LOD					= 127;
			internal const int ID_MESH_VINYLS						= 128;
			internal const int ID_MESH_PLASTIC_KIT					= 129;
			internal const int ID_MESH_VINYLS_KIT					= 130;	// Not a separate mesh, but the object IDs differ
			
			// Locator IDs
			internal const int ID_LOC_BRAKELIGHT_R					= 27;
			internal const int ID_LOC_HEADLIGHT_R					= 29;
			internal const int ID_LOC_NITRO_01						= 30;	// NOTE: These two must 
			internal const int ID_LOC_NITRO_02						= 31;	//		 be consecutive.
			internal const int ID_LOC_WHEEL_FRONT_R					= 32;	// NOTE: These two must
			internal const int ID_LOC_WHEEL_REAR_R					= 34;	//		 be even/odd
			/// <summary>
			/// The two wheel locator kit ids are their plain locators plus 100: 32 becomes 132 and
			/// 34 becomes 134.
			/// </summary>
			internal const int ID_LOC_WHEEL_FRONT_R_KIT				= 132;	// Not a separate mesh, but the object IDs differ
			internal const int ID_LOC_WHEEL_REAR_R_KIT				= 134;	// Not a separate mesh, but the object IDs differ
			internal const int ID_LOC_Y_OFFSET						= 36;
			internal const int ID_BOUNDING_RECT						= 37;
			/// <summary>
			/// ID_BOUNDING_RECT_KIT, 238, is not ID_BOUNDING_RECT plus 100, unlike the wheel
			/// locator kit ids.
			/// </summary>
			internal const int ID_BOUNDING_RECT_KIT					= 238;
			
			// Wheel Type IDs
			internal const int ID_WHEEL_TYPE_00						= 54;
			/// <summary>
			/// ID_WHEEL_TYPE_01 to _16 run without gaps from 38 to 53, so type n is 37 + n (type 05
			/// is 42); ID_WHEEL_TYPE_00 is 54 and sits after that run, not before it.
			/// </summary>
			internal const int ID_WHEEL_TYPE_01						= 38;
			internal const int ID_WHEEL_TYPE_02						= 39;
			internal const int ID_WHEEL_TYPE_03						= 40;
			internal const int ID_WHEEL_TYPE_04						= 41;
			internal const int ID_WHEEL_TYPE_05						= 42;
			internal const int ID_WHEEL_TYPE_06						= 43;
			internal const int ID_WHEEL_TYPE_07						= 44;
			internal const int ID_WHEEL_TYPE_08						= 45;
			internal const int ID_WHEEL_TYPE_09						= 46;
			internal const int ID_WHEEL_TYPE_10						= 47;
			internal const int ID_WHEEL_TYPE_11						= 48;
			internal const int ID_WHEEL_TYPE_12						= 49;
			internal const int ID_WHEEL_TYPE_13						= 50;
			internal const int ID_WHEEL_TYPE_14						= 51;
			internal const int ID_WHEEL_TYPE_15						= 52;
			internal const int ID_WHEEL_TYPE_16						= 53;
			internal const int WHEEL_INDEX_QUICKRACE				= 0;	// This is a wheel that isn't normally used on the PC.
			
			// Spoiler Type IDs
			internal const int ID_SPOILER_TYPE_00					= 100;
			/// <summary>
			/// ID_SPOILER_TYPE_01 to _16 run from 138 to 153, so type n is 137 + n;
			/// ID_SPOILER_TYPE_00 is 100, outside that run.
			/// </summary>
			internal const int ID_SPOILER_TYPE_01					= 138;
			internal const int ID_SPOILER_TYPE_02					= 139;
			internal const int ID_SPOILER_TYPE_03					= 140;
			internal const int ID_SPOILER_TYPE_04					= 141;
			internal const int ID_SPOILER_TYPE_05					= 142;
			internal const int ID_SPOILER_TYPE_06					= 143;
			internal const int ID_SPOILER_TYPE_07					= 144;
			internal const int ID_SPOILER_TYPE_08					= 145;
			internal const int ID_SPOILER_TYPE_09					= 146;
			internal const int ID_SPOILER_TYPE_10					= 147;
			internal const int ID_SPOILER_TYPE_11					= 148;
			internal const int ID_SPOILER_TYPE_12					= 149;
			internal const int ID_SPOILER_TYPE_13					= 150;
			internal const int ID_SPOILER_TYPE_14					= 151;
			internal const int ID_SPOILER_TYPE_15					= 152;
			internal const int ID_SPOILER_TYPE_16					= 153;
			
			// Garage Type IDs
			internal const int ID_GARAGE_FLOOR						= 54;
			internal const int ID_GARAGE_DECAL						= 55;
			internal const int ID_GARAGE_DECAL_INVERTED				= 56;
			
			// Chop Shop Type IDs
			internal const int ID_CHOPPER_ALPHA1					= 200;
			internal const int ID_CHOPPER_ALPHA2					= 201;
			
			// CarNode indexes
			internal const int CARNODE_RENDER						= 0;
			/// <summary>
			/// CarNode indexes fill 0 to 41 with no gaps, and CARNODE_COUNT, 42, is one past the
			/// last. An array of CARNODE_COUNT slots therefore holds every node, and a new node
			/// needs the next index and a larger count.
			/// </summary>
			internal const int CARNODE_TOP							= 1;
			internal const int CARNODE_METAL_MESH_LOD				= 2;
			internal const int CARNODE_CAR							= 3;
			internal const int CARNODE_CHASSIS						= 4;
			internal const int CARNODE_CHASSIS_HEIGHT				= 5;
			internal const int CARNODE_METAL_MESH					= 6;
			internal const int CARNODE_WINDOWS_MESH					= 7;
			internal const int CARNODE_PLASTIC_MESH					= 8;
			internal const int CARNODE_PLASTIC_KIT_MESH				= 9;
			internal const int CARNODE_LIGHTS_MESH					= 10;
			internal const int CARNODE_BADGING_MESH					= 11;
			internal const int CARNODE_BODYKIT_MESH					= 12;
			internal const int CARNODE_WHEELS						= 13;
			internal const int CARNODE_WHEEL_LEFT_REAR				= 14;
			internal const int CARNODE_WHEEL_RIGHT_REAR				= 15;
			internal const int CARNODE_WHEEL_RIGHT_FRONT			= 16;
			internal const int CARNODE_WHEEL_LEFT_FRONT				= 17;
			internal const int CARNODE_SHADOW						= 18;
			internal const int CARNODE_NITROJETS					= 19;
			internal const int CARNODE_NITROJETS_LT					= 20;
			internal const int CARNODE_NITROJETS_RT					= 21;
			internal const int CARNODE_BRAKELIGHT_LT				= 22;
			internal const int CARNODE_BRAKELIGHT_RT				= 23;
			internal const int CARNODE_HEADLIGHT_LT					= 24;
			internal const int CARNODE_HEADLIGHT_RT					= 25;
			/// <summary>
			/// The parent nodes list left front before right front, the reverse of the wheel nodes
			/// above, so the wheel-index offset does not carry over: CARNODE_WHEEL_LEFT_REAR_PARENT
			/// + WHEEL_RIGHT_FRONT is 26 + 2 = 28, the left front parent.
			/// </summary>
			internal const int CARNODE_WHEEL_LEFT_REAR_PARENT		= 26;
			internal const int CARNODE_WHEEL_RIGHT_REAR_PARENT		= 27;
			internal const int CARNODE_WHEEL_LEFT_FRONT_PARENT		= 28;
			internal const int CARNODE_WHEEL_RIGHT_FRONT_PARENT		= 29;
			internal const int CARNODE_SPOILER						= 30;
			internal const int CARNODE_VINYLS						= 31;
			internal const int CARNODE_ANIMRIG						= 32;
			internal const int CARNODE_BODYKIT_MESH_LOD				= 33;
			internal const int CARNODE_HEALTHBAR					= 34;
			internal const int CARNODE_CARMARKER					= 35;
			internal const int CARNODE_SMOKE_LEFT					= 36;
			internal const int CARNODE_SMOKE_RIGHT					= 37;
			internal const int CARNODE_TYRE_MARK_LEFT				= 38;
			internal const int CARNODE_TYRE_MARK_RIGHT				= 39;
			internal const int CARNODE_DUST_LEFT					= 40;
			internal const int CARNODE_DUST_RIGHT					= 41;
			internal const int CARNODE_COUNT						= 42;

			// objectNode indexes
			internal const int OBJECTNODE_RENDER					= 0;
			/// <summary>
			/// OBJECTNODE_COUNT, 2, likewise sizes an array that holds the render and top nodes.
			/// </summary>
			internal const int OBJECTNODE_TOP						= 1;
			internal const int OBJECTNODE_COUNT						= 2;
				
			/// <summary>
			/// As int.MaxValue it is above every other int, so a comparison with &lt; against any
			/// real coordinate tells the two apart.
			/// </summary>
			internal const int COORD_BEHIND_CAMERA                  = int.MaxValue;
			internal const int CAMERA_RIG_SCALE_FACTOR				= 838;
			
			internal const int CAR_RIG_WHEELS_Y						= 340787;
			internal const int CAR_RIG_WHEELS_Z						= 98304;
			
			internal const int CAR_RIG_SCALE_FACTOR					= 8388;
			/// <summary>
			/// The two car rig scale values equal JSR184_COORD_SCALE and JSR184_COORD_SCALE_INV
			/// (8388 and 511999).
			/// </summary>
			internal const int CAR_RIG_SCALE_FACTOR_INV				= 511999;
			
			internal const int CAR_MARKER_Y                         = 163840;
			internal const int CAR_MARKER_Z                         = -32768;
			
			/// <summary>
			/// Holds the same height as CAR_MARKER_Y, 163840.
			/// </summary>
			internal const int CAR_HEALTH_Y                         = 163840;
			
			/// <summary>
			/// A shift of 0 leaves any value it is applied to unchanged.
			/// </summary>
			internal const int CARCAM_SHIFT                         = 0;

			internal const int JSR184_LIGHTS_SCALE					= 229;
			internal const int JSR184_TRACK_SCALE					= 6553;
			/// <summary>
			/// JSR184_TRACK_SCALE, JSR184_CAR_SCALE and BB_SCALE_THRESHOLD all hold 6553.
			/// </summary>
			internal const int JSR184_CAR_SCALE						= 6553;
			internal const int JSR184_COORD_SCALE					= 8388;
			internal const int JSR184_COORD_SCALE_INV				= 511999;
			
			internal const int BB_SCALE_THRESHOLD					= 6553;
			internal const int BB_ROTATION_SCALE					= 55705;
			
			internal const int TRACK_LANE_WIDTH                     = 89784;
			internal const int TRACK_AI_LANE_ZONE					= 52428;
			internal const int TRACK_OFFTRACK_WIDTH                 = 26214;
			internal const int TRACK_AI_WIDTH                       = 19660;
			/// <summary>
			/// TRACK_PLAYER_LIMIT, 115998, lies inside TRACK_LIMIT, 135658, by 19660, the same
			/// value as TRACK_AI_WIDTH.
			/// </summary>
			internal const int TRACK_PLAYER_LIMIT                   = 115998;
			internal const int TRACK_PLAYER_LIMIT_INV               = 37026;
			internal const int TRACK_LIMIT                          = 135658;
			/// <summary>
			/// The two lanes are symmetric about zero: TRACK_LEFT_LANE is the negative of
			/// TRACK_RIGHT_LANE.
			/// </summary>
			internal const int TRACK_RIGHT_LANE                     = 45875;
			internal const int TRACK_LEFT_LANE                      = -45875;
			
			internal const int TIME_DECIMAL_PLACES					= 1;
			
			internal const int DISPLAY_FACTOR_MILES					= 296;
			internal const int DISPLAY_FACTOR_KMS					= 477;
		
		// XNA Globals
			
			//  generally phone touch events
			public const int POINTER_PRESSED = 0;
			/// <summary>
			/// Touch event codes 0 to 2 are plain values, not bit flags, so they are compared with
			/// == and not with AND.
			/// </summary>
			public const int POINTER_DRAGGED = 1;
			public const int POINTER_RELEASED = 2;
        
        // Generic texture type,  used for background, and broken down.
        //  its important that Tables like SCREEN_TEXTURE_RECTS start at
        //  a SCREEN value, while the GAME_TEXTURE_RECTS start at the GAME
        //  type value.  
        //  they are also sequential from different regions to accommodate
        //  switch statements that test range rather than individual enums.

        // Background images
        public const int APP_SKYDOME = 0;
        /// <summary>
        /// Slots are numbered without gaps from 0 to 32 across the groups: background 0 to 4,
        /// garage 5 to 8, chop shop 9 to 11, normal car 12 to 14, top rim 15 to 17, flipped modes
        /// 18 to 24 and per-mesh 25 to 32.
        /// </summary>
        public const int APP_SHADOW = 1;
        public const int APP_LIGHTNING1 = 2;
        public const int APP_LIGHTNING2 = 3;
        public const int APP_RAIN = 4;

        // GARAGE
        public const int APP_REPLACE_ALLEY = 5;
        public const int APP_REPLACE_GARAGE = 6;
        public const int APP_ALPHA_GARAGE = 7;
        public const int APP_ADD_GARAGE = 8;

        // CHOP SHOP
        public const int APP_CHOPPER = 9;
        public const int APP_CHOPPER_ALPHA = 10;    // ChopAppearAlpha <- Was in APP_CHOPPER_GLOW
        public const int APP_CHOPPER_ADD = 11;    // ChopAppearGlow

        // NORMAL CAR
        public const int APP_ADD_GO = 12;
        public const int APP_ADD_HEALTH = 13;   // add this to the blend mode
        public const int APP_ADD_MARKERS = 14;

        // TOP RIM
        public const int APP_REPLACE_MASTER = 15;
        public const int APP_ADD_MASTER = 16;
        public const int APP_ALPHA_MASTER = 17;

        // RENDER MODES
        public const int APP_WHEEL_FLIPPED = 18;
        /// <summary>
        /// The flipped modes list meshes in a different order from the per-mesh slots:
        /// APP_VINYL_FLIPPED (19) comes before APP_SPOILER_FLIPPED (20), while APP_SPOILER (27)
        /// comes before APP_VINYL (28). The wheel also has one flipped slot but two plain ones, so
        /// no fixed offset maps one group onto the other.
        /// </summary>
        public const int APP_VINYL_FLIPPED = 19;
        public const int APP_SPOILER_FLIPPED = 20;
        public const int APP_CAR_CHASSIS_FLIPPED = 21;
        public const int APP_CAR_PLASTIC_FLIPPED = 22;
        public const int APP_CAR_BADGING_FLIPPED = 23;
        public const int APP_CAR_BODYKIT_FLIPPED = 24;

        // TRIS PER MESH BREAKDOWN
        public const int APP_WHEEL_01 = 25;
        public const int APP_WHEEL_02 = 26;
        public const int APP_SPOILER = 27;
        public const int APP_VINYL = 28;
        public const int APP_CAR_CHASSIS = 29;
        public const int APP_CAR_PLASTIC = 30;
        public const int APP_CAR_BADGING = 31;
        public const int APP_CAR_BODYKIT = 32;

        /// <summary>
        /// APP_NUM is one past APP_CAR_BODYKIT, so a table indexed by these slots needs 33 entries;
        /// a new slot goes before it and raises it.
        /// </summary>
        public const int APP_NUM = 33;

        //Achievements Ids
        public const int LIVE_TRIAL_BY_FIRE = 0;
        /// <summary>
        /// Achievement ids run 0 to 9 and index ACHIEVEMENT_KEYS directly, so each id must match
        /// its string's position: ACHIEVEMENT_KEYS[LIVE_RETIRED] is entry 5, "Retired".
        /// </summary>
        public const int LIVE_LEARNERS_PERMIT = 1;
        public const int LIVE_APPRENTICE_MECHANIC = 2;
        public const int LIVE_KEYS_TO_THE_CITY = 3;
        public const int LIVE_BRANCHING_OUT = 4;
        public const int LIVE_RETIRED = 5;
        public const int LIVE_AFICIONADO = 6;
        public const int LIVE_BOUNTIFUL = 7;
        public const int LIVE_OLD_AND_BUSTED = 8;
        public const int LIVE_THAT_WAS_EASY = 9;
        /// <summary>
        /// Equals both the number of LIVE_ ids and the number of ACHIEVEMENT_KEYS entries, ten; all
        /// three must change together.
        /// </summary>
        public const int NUM_ACHIEVEMENTS = 10;

        // Leaderboard ids
        public const int LEADERBOARD_Sunset_Hills_The_Big_Race_Time = 0;
        /// <summary>
        /// Each event has its Time id at an even number and its Style id at the next odd one, for
        /// example Port_Crescent_Decoy is 16 and 17. So Style = Time + 1, and Time / 2 gives the
        /// event's position from zero (16 / 2 = 8).
        /// </summary>
        public const int LEADERBOARD_Sunset_Hills_The_Big_Race_Style = 1;
        public const int LEADERBOARD_Sunset_Hills_Cruiser_Crash_Time = 2;
        public const int LEADERBOARD_Sunset_Hills_Cruiser_Crash_Style = 3;
        public const int LEADERBOARD_Sunset_Hills_Old_Cutler_Road_Time = 4;
        public const int LEADERBOARD_Sunset_Hills_Old_Cutler_Road_Style = 5;
        public const int LEADERBOARD_Sunset_Hills_Chop_Shop_Time = 6;
        public const int LEADERBOARD_Sunset_Hills_Chop_Shop_Style = 7;
        public const int LEADERBOARD_Sunset_Hills_The_Game_Time = 8;
        public const int LEADERBOARD_Sunset_Hills_The_Game_Style = 9;
        public const int LEADERBOARD_Sunset_Hills_Mint_Condition_Time = 10;
        public const int LEADERBOARD_Sunset_Hills_Mint_Condition_Style = 11;
        public const int LEADERBOARD_Sunset_Hills_The_Trap_Time = 12;
        public const int LEADERBOARD_Sunset_Hills_The_Trap_Style = 13;
        public const int LEADERBOARD_Sunset_Hills_Kingpin_Time = 14;
        public const int LEADERBOARD_Sunset_Hills_Kingpin_Style = 15;
        public const int LEADERBOARD_Port_Crescent_Decoy_Time = 16;
        public const int LEADERBOARD_Port_Crescent_Decoy_Style = 17;
        public const int LEADERBOARD_Port_Crescent_The_Big_Race_Time = 18;
        public const int LEADERBOARD_Port_Crescent_The_Big_Race_Style = 19;
        public const int LEADERBOARD_Port_Crescent_Rematch_Time = 20;
        public const int LEADERBOARD_Port_Crescent_Rematch_Style = 21;
        public const int LEADERBOARD_Port_Crescent_Versus_Time = 22;
        public const int LEADERBOARD_Port_Crescent_Versus_Style = 23;
        public const int LEADERBOARD_Port_Crescent_Cruiser_Crash_Time = 24;
        public const int LEADERBOARD_Port_Crescent_Cruiser_Crash_Style = 25;
        public const int LEADERBOARD_Port_Crescent_Menace_to_Society_Time = 26;
        public const int LEADERBOARD_Port_Crescent_Menace_to_Society_Style = 27;
        public const int LEADERBOARD_Port_Crescent_Local_Hero_Time = 28;
        public const int LEADERBOARD_Port_Crescent_Local_Hero_Style = 29;
        public const int LEADERBOARD_Port_Crescent_Road_Rage_Time = 30;
        public const int LEADERBOARD_Port_Crescent_Road_Rage_Style = 31;
        public const int LEADERBOARD_Palm_Harbor_Hornets_Nest_Time = 32;
        public const int LEADERBOARD_Palm_Harbor_Hornets_Nest_Style = 33;
        public const int LEADERBOARD_Palm_Harbor_Harbor_Race_Time = 34;
        public const int LEADERBOARD_Palm_Harbor_Harbor_Race_Style = 35;
        public const int LEADERBOARD_Palm_Harbor_Public_Enemy_4927_Time = 36;
        public const int LEADERBOARD_Palm_Harbor_Public_Enemy_4927_Style = 37;
        public const int LEADERBOARD_Palm_Harbor_Its_a_Knockout_Time = 38;
        public const int LEADERBOARD_Palm_Harbor_Its_a_Knockout_Style = 39;
        public const int LEADERBOARD_Palm_Harbor_Payback_Time = 40;
        public const int LEADERBOARD_Palm_Harbor_Payback_Style = 41;
        public const int LEADERBOARD_Palm_Harbor_Goodbye_GMAC_Time = 42;
        public const int LEADERBOARD_Palm_Harbor_Goodbye_GMAC_Style = 43;
        public const int LEADERBOARD_Palm_Harbor_Betrayed_Time = 44;
        public const int LEADERBOARD_Palm_Harbor_Betrayed_Style = 45;
        public const int LEADERBOARD_Palm_Harbor_Chasing_Chase_Time = 46;
        public const int LEADERBOARD_Palm_Harbor_Chasing_Chase_Style = 47;

        //Bounties
        public const int LEADERBOARD_Port_Crescent_Menace_to_Society_Bounty = 48;
        /// <summary>
        /// The two bounty boards come after the 48 event boards as 48 and 49, outside the Time and
        /// Style pairing.
        /// </summary>
        public const int LEADERBOARD_Palm_Harbor_Public_Enemy_4927_Bounty = 49;

        /// <summary>
        /// Strings are listed in LIVE_ id order. The field is readonly, but its elements can still
        /// be reassigned.
        /// </summary>
        public static readonly string[] ACHIEVEMENT_KEYS = { "Trial By Fire", "Learners Permit",
        "Apprentice Mechanic", "Keys to the City", "Branching Out", "Retired", "Aficionado", "Bountiful", "Old and Busted",
        "That Was Easy"};

    }
}
