/*
 * IDs of the race scene's shared resources: the player's cop crash animations (3D clips of the
 * animation rig) and the rival portraits of the lap knockout HUD (2D sprites).
 */
public static class RGlobal
{
	// The rig's crash clips: three per side, the fourth variant plays the first again.
	public const int ANIM_PLAYER_LEFTCOPCRASH_1 = 1;
	public const int ANIM_PLAYER_LEFTCOPCRASH_2 = 2;
	public const int ANIM_PLAYER_LEFTCOPCRASH_3 = 3;
	public const int ANIM_PLAYER_LEFTCOPCRASH_4 = 1;
	public const int ANIM_PLAYER_RIGHTCOPCRASH_1 = 4;
	public const int ANIM_PLAYER_RIGHTCOPCRASH_2 = 5;
	public const int ANIM_PLAYER_RIGHTCOPCRASH_3 = 6;
	public const int ANIM_PLAYER_RIGHTCOPCRASH_4 = 4;

	public const int SPR_RIVALPROFILE_BIG_RC_AHEAD = 0;
	public const int SPR_RIVALPROFILE_BIG_RC_1 = 1;
	public const int SPR_RIVALPROFILE_BIG_RC_2 = 2;
	public const int SPR_RIVALPROFILE_BIG_RC_3 = 3;
	public const int SPR_RIVALPROFILE_SMALL_RC_AHEAD = 4;
	public const int SPR_RIVALPROFILE_SMALL_RC_1 = 5;
	public const int SPR_RIVALPROFILE_SMALL_RC_2 = 6;
	public const int SPR_RIVALPROFILE_SMALL_RC_3 = 7;
}
