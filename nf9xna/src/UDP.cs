/*
 * Static network race state shared by the game, with all opponent data held in parallel fixed-size
 * arrays indexed by player slot (0 to 7). Position updates, ping, ready and thread methods take
 * race values as parameters but do no work, so the arrays change only when other code writes to
 * them. Only currentTimeMillis returns a live value, which it takes from the midp clock.
 */
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

public class UDP
{
    public static UDP myUDP = null;
    public const int PORT = 5010;

    public static int spline_pos;
    public static int lateral_pos;

    /// <summary>
    /// Starts at -1, outside the 0 to 7 slot range used by the per-player arrays; host_addr and
    /// host_port also start at -1.
    /// </summary>
    public static int nw_id = -1;
    public static int nw_opponents = 0;
    public static long calibration = 0;
    public static long next_race = 0;
    public static int next_track = 0;
    public static uint my_address = 0;
    public static uint my_broadcastaddress = 0;

    public static int host_addr = -1;
    public static int host_port = -1;
    public static int[] host_addrs = new int[8];

    /// <summary>
    /// Parallel arrays with one entry per slot, so index i in every nw_ array describes the same
    /// racer, for at most 8 racers.
    /// </summary>
    public static int[] nw_positions = new int[8];
    public static int[] nw_speeds = new int[8];
    public static int[] nw_laterals = new int[8];
    public static int[] nw_rotations = new int[8];
    public static long[] nw_timestamps = new long[8];
    public static int[] nw_flags = new int[8];
    public static int[] nw_anims = new int[8];
    public static string[] nw_names = new string[8];

    /// <summary>
    /// A second set of position, lateral, rotation and timestamp values per slot, alongside the
    /// first set above.
    /// </summary>
    public static int[] nw_positions2 = new int[8];
    public static int[] nw_laterals2 = new int[8];
    public static int[] nw_rotations2 = new int[8];
    public static long[] nw_timestamps2 = new long[8];

    public static int[] nw_confirmed = new int[8];

    public static int[] nw_appearances = new int[8];
    public static int[] nw_colors = new int[8];
    /// <summary>
    /// Each string holds 8 '\0' characters, one per slot; strings are immutable, so changing one
    /// slot's value means building a new string.
    /// </summary>
    public static string nw_laps = new string( new char[8] );
    public static string nw_wheels = new string( new char[8] );
    public static string nw_spoilers = new string( new char[8] );
    public static string nw_vinyls = new string( new char[8] );
    public static string nw_bodykits = new string( new char[8] );
    public static string nw_susheights = new string( new char[8] );

    public static bool server = false;
    /// <summary>
    /// One 256-byte buffer shared by every caller, since it is static.
    /// </summary>
    public static byte[] buffer = new byte[256];

    public static bool sendServerUpdates = false;

    public static bool enableServerThread = false;

    public static void sendReady() { }

    public static void sendReady( int appearance, int color, int wheel, int spoiler, int vinyl, int bodykit, int susheight ) { }

    public static void startMeUp() { }

    public static void shutMeDown() { }

    public static void sendPing() { }

    public static void sendPositionUpdate( int pos, int speed, int lat, int yaw, int flags, int anim, long time, sbyte laps ) { }

    public static object PosixThreadMainRoutine2( object data ) { return null; }

    public static void processNetworkData( int addr, string data, int length ) { }

    public static void processUDP( int addr, int port, byte[] data, int size ) { }

    public void Dispose() { }

    /// <summary>
    /// Gives network timestamps the same millisecond clock as midp.System.
    /// </summary>
    public static long currentTimeMillis()
    {
        return midp.System.currentTimeMillis();
    }

    public void run() { }
    public void send( int address, int port, byte data, int size ) { }
    public void reset() { }
}
