/*
 * Flashing effects of the intro. SceneMenu declares one but never creates or plays it.
 */
namespace nf9_xna
{
    public class FlashingEffects
    {
    }
}
