/*
 * Fixed 13-row table of integer pairs: the first value steps up by one every four rows, and the
 * second cycles 0, 128, 256, 384.
 */
namespace nf9_xna
{
    public static class GlobalMembersCarModel
    {
        public static readonly int[,] VINYL_TEX_DATA =
        {
	        {310,  0},
	        {310,128},
	        {310,256},
	        {310,384},
	        {311,  0},
	        {311,128},
	        {311,256},
	        {311,384},
	        {312,  0},
	        {312,128},
	        {312,256},
	        {312,384},
	        {313,  0}
        };
    }
}
