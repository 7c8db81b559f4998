/*
 * A second Java-style 48-bit generator that adds nextFloat and a bounded nextInt. It uses the same
 * update and seed scrambling as midp.Random but holds its state in a signed long.
 */
namespace midp
{
    public class JRandom
    {
        private long mSeed;

        public JRandom()
        {
            mSeed = 0;
            setSeed(midp.System.currentTimeMillis());
        }

        public JRandom(long seed)
        {
            mSeed = 0;
            setSeed(seed);
        }

        public void Dispose()
        {
        }

        protected int next(int bits)
        {
            mSeed = (mSeed * 25214903917L + 11) & 281474976710655;
            return (int) ((ulong) mSeed >> (48 - bits));
        }

        public float nextFloat()
        {
            // Dividing 24 random bits by 2^24 gives a float in [0, 1).
            return (float) next(24) / (float)(1 << 24);
        }

        public int nextInt()
        {
            return next(32);
        }

        public int nextInt(int n)
        {
            if ((n & -n) == n)  // i.e., n is a power of 2
                return (int) ((n * (long) next(31)) >> 31);

            int bits, val;
            // Draws that land in the incomplete top slice of the 31-bit range are rejected, which
            // the sum detects by overflowing below zero, so every remainder from 0 to n-1 is
            // equally likely.
            do
            {
                bits = next(31);
                val = bits % n;
            }
            while (bits - val + (n - 1) < 0);
            return val;
        }

        public void setSeed(long seed)
        {
            mSeed = (seed ^ 25214903917L) & 281474976710655;
        }
    }
}
