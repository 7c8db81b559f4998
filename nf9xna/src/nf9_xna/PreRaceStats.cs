/*
 * An empty class: its constructor and init(eventType) do nothing.
 */
namespace nf9_xna
{
    public class PreRaceStats
    {
        public void init(int eventType)
        {
        }

        public PreRaceStats()
        {
        }
    }
}
