/*
 * A font of the phone API. The game draws its text with the dravonix SDK fonts, so a Font here is
 * only held (GameCanvas keeps one), never drawn with.
 */
namespace midp
{
    public class Font
    {
    }
}
