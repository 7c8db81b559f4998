/*
 * Supplies Java-style System helpers and a 48-bit linear congruential Random for ported code.
 * currentTimeMillis turns DateTime ticks into milliseconds and also seeds the parameterless
 * Random. arraycopy forwards to Array.Copy, and println drops its text. Random keeps one 48-bit
 * state that setSeed scrambles and next advances, and nextInt and nextLong read their results from
 * the top bits of that state.
 */
using System;

namespace midp
{
    public sealed class System
    {
        public static long currentTimeMillis()
        {
            // The count starts from DateTime's year-one origin in local time, not the Unix epoch,
            // so results are useful only as differences or as seeds.
            return DateTime.Now.Ticks / 10000;  // 10000 ticks of 100 ns per millisecond
        }

        //         This function should not exist. Clients should use Array.Copy instead. 
        //         C# implementation of Array.Copy is far superior in a sense that it can 
        //         apply the copy as needed without creating unnecessary temp-copies in certain scenarios. 
        //         More implementations of this is needed if more unique patterns are used in the code.
        public static void arraycopy(Array src, int src_position, Array dst, int dst_position, int length)
        {
            Array.Copy(src, src_position, dst, dst_position, length);
        }

        /// <summary>
        /// sizeOfItem is ignored, because Array.Copy already counts in elements, not bytes.
        /// </summary>
        public static void arraycopy(Array src, int src_position, Array dst, int dst_position, int length, int sizeOfItem)
        {
            Array.Copy(src, src_position, dst, dst_position, length);
        }

        /// <summary>
        /// The argument is discarded, so console output from ported code goes nowhere.
        /// </summary>
        public static void println(String str)
        {
        }
    }

    public class Random
    {
        private ulong seed;

        public Random()
        {
            this.setSeed(midp.System.currentTimeMillis());
        }

        public Random (long seed)
        {
            this.setSeed (seed);
        }

        public void setSeed(long seed)
        {
            /* Mask off the upper 16 bits - gets rid of sign bits */
            this.seed = (ulong)((seed ^ 0x5DEECE66DL) & ((1L << 48) - 1));
        }

        /// <summary>
        /// The cast to int keeps the sign when bits is 32, so nextInt can be negative.
        /// </summary>
        protected int next(int bits)
        {

            /* The numbers here (25214903917L) are constants defined by Sun */
            seed = (seed * 0x5DEECE66DUL + 0xBUL) & ((1UL << 48) - 1);

            /* Shift by 48 - bits, so for bits = 1, it will be either 0 or 1 */
            return (int) (seed >> (48 - bits));
        }

        /* From the Java Specification for Random. This function returns
         * integers that have values in the entire range of possible integers
         */
        public int nextInt()
        {
            return next(32);
        }

        /* Returns a random number that has the same range as a 64-bit integer,
         * by calling next() twice.
         */
        public long nextLong()
        {
            // The second word is sign-extended before the add, so if it is -1 the result is (high
            // << 32) - 1 rather than the high word with all low bits set.
            return ( (long) this.next(32) << 32) + this.next(32);

        }

    }
}
