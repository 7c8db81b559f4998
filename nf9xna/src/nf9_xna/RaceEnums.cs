/*
 * The race scene's enumerations: object types on the track, the tutorial's states, its messages,
 * the traffic flags of an event, the result flags and the achievements. Their values are the ints
 * the scene stores and switches on.
 */
namespace nf9_xna
{
	/// <summary>
	/// What a TrackObject is. LEFT_COP and RIGHT_COP are cops, drawn with the light on their side
	/// enlarged.
	/// </summary>
	public enum GameObjectType
	{
		PLAYER_CAR = 0,
		OPPONENT_CAR = 1,
		CIVILIAN_CAR = 2,
		LEFT_COP = 3,
		RIGHT_COP = 4
	}

	/// <summary>
	/// The tutorial's states, the values of m_tutorialState that updateTutorial switches on (1 is
	/// the initial pause).
	/// </summary>
	public enum GameState
	{
		STATE_TUTORIAL_INTRO = 2,
		STATE_TUTORIAL_COLLIDING = 3,
		STATE_TUTORIAL_BOOSTING = 4,
		STATE_TUTORIAL_DRIFTING = 5,
		STATE_TUTORIAL_STYLING = 6,
		STATE_TUTORIAL_BOOSTING2 = 7,
		STATE_SRP1 = 8,
		STATE_SRP2 = 9,
		STATE_SRP3 = 10,
		STATE_YELLOW_LIGHT = 11
	}

	/// <summary>
	/// The tutorial's messages as string IDs, each the string that asks for the state's goal:
	/// colliding asks to brake, boosting to steer both ways, styling to speedbreak, SRP1 to drift,
	/// SRP2 to slipstream and SRP3 to use nitro.
	/// </summary>
	public enum TextString
	{
		TEXT_TUTORIAL_INTRO = IStringConstants.STRING_IPHONE_TUTORIAL_START,
		TEXT_TUTORIAL_COLLIDING = IStringConstants.STRING_IPHONE_TUTORIAL_BRAKE,
		TEXT_TUTORIAL_BOOSTING = IStringConstants.STRING_IPHONE_TUTORIAL_STEER,
		TEXT_TUTORIAL_DRIFTING = IStringConstants.STRING_IPHONE_TUTORIAL_TRAFFIC,
		TEXT_TUTORIAL_STYLING_PROMPT = IStringConstants.STRING_IPHONE_TUTORIAL_SPEEDBREAK_1,
		TEXT_TUTORIAL_BOOST_PROPERLY = IStringConstants.STRING_IPHONE_TUTORIAL_SPEEDBREAK_2,
		TEXT_TUTORIAL_SRP1 = IStringConstants.STRING_IPHONE_TUTORIAL_DRIFT,
		TEXT_TUTORIAL_SRP2 = IStringConstants.STRING_IPHONE_TUTORIAL_SLIPSTREAM,
		TEXT_TUTORIAL_SRP3 = IStringConstants.STRING_IPHONE_TUTORIAL_NITRO_1,
		TEXT_TUTORIAL_YELLOW_LIGHT = IStringConstants.STRING_IPHONE_TUTORIAL_FINISH
	}

	/// <summary>
	/// Bits of an event's traffic flags (Event.trafficFlags, SceneGame.m_trafficFlags).
	/// </summary>
	public enum TrackEvent
	{
		TRAFFIC_FLAG_OPPONENTS_ACTIVE = 1,
		TRAFFIC_FLAG_COPS_ACTIVE = 2
	}

	/// <summary>
	/// Results kept in m_eventResult; a won event has the value of EVENT_RESULT_SUCCESS.
	/// </summary>
	public enum WinFlags
	{
		WIN_FLAG_EVENT_TIME_ALL_OPPONENTS_BEATEN = 1
	}

	/// <summary>
	/// Achievement numbers, bits of SceneGame's award mask; 5 is the finished game.
	/// </summary>
	public enum Achievement
	{
		ACHIEVEMENT_TRACKTUTORIAL = 0,
		ACHIEVEMENT_GAME_FINISHED = 5
	}
}
