/*
 * Stands in for the M3G Fog. The game only passes fog objects on to Appearance.setFog and never
 * makes or reads one, so it holds nothing.
 */
namespace m3g
{
    public class Fog
    {
    }
}
