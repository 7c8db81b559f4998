/*
 * Player of a 2D animation of AnimationManager. AppEngine keeps one for the SMS window; nothing
 * plays it yet.
 */
namespace nf9_xna
{
    public class AnimPlayer
    {
    }
}
