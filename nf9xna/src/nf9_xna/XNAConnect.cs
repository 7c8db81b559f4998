/*
 * The phone's sign-in service: the gamer signed in to the online profile. No sign-in service
 * exists here, so no gamer is ever signed in and the online (LIVE) menu items stay hidden.
 */
namespace nf9_xna
{
    public static class XNAConnect
    {
        /// <summary>
        /// The signed-in gamer, or null when nobody is signed in (always, here).
        /// </summary>
        public static object getGamer()
        {
            return null;
        }
    }
}
