/*
 * String IDs of the loading screen's career stat labels. The string table holds no text for these
 * stats, so each names the empty string.
 */
public static class ResourceMap
{
	public const short TEXT_RESULT_STATS_TOTALCHASES = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_LIVEDTOBUSTED = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_COPSTOOKOUT = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_BIGFUCKOFF = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_HOTPURSUIT = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_TOUGHBRAKE = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_HEAVYHITTER = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_DRIFTALOVER = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_MASTERDRIFTER = IStringConstants.STRING_NULL;
	public const short TEXT_RESULT_STATS_SUPERSHALLOW = IStringConstants.STRING_NULL;
}
