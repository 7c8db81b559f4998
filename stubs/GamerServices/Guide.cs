/*
 * Stands in for the phone's Microsoft.Xna.Framework.GamerServices.Guide, which MonoGame does not
 * serve. IsTrialMode answers as the app store answers an unpaid copy: always trial. Only the tests
 * (given this assembly's internals below) may set s_testPaid to play a paid copy. ShowMarketplace
 * keeps the request in s_marketplaceRequests and returns: there is no store here.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("nf9xna.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        internal static bool s_testPaid;
        internal static int s_marketplaceRequests;

        public static bool IsTrialMode
        {
            get { return !s_testPaid; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            s_marketplaceRequests++;
        }
    }
}
