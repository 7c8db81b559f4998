/*
 * Float, double and int helpers for abs, min, max, square root and trigonometry. Most work by
 * plain comparisons. The square root runs ten Newton steps through
 * GlobalMembersJMath.Math_sqrtPolish, and tan and the double sin and cos use truncated Taylor
 * series. The float sin and cos instead round-trip through integer fixed point into MathExt.Fsin
 * and MathExt.Fcos. Only the double sin and cos bring the angle into one turn first, and tan has
 * no reduction, so it is close only near zero. Because this class is itself named Math, the
 * platform library is reached as global::System.Math.
 */
using System;

namespace midp
{
    public sealed class Math
    {
        public const float E = 2.7182817f;
        public const float PI = 3.1415927f;

        public static int abs(int a)
        {
            // int.MinValue has no positive counterpart: under unchecked arithmetic -a wraps back
            // to the same value, so that input comes out unchanged and negative.
            if (a > -a)
                return a;

            return -a;
        }

        public static float abs(float a)
        {
            // A NaN fails the comparison and goes to -a, which is still NaN; -0.0f also fails it
            // and comes back as +0.0f.
            if (a > -a)
                return a;

            return -a;
        }

        public static float max(float a, float b)
        {
            // Whenever the comparison fails, b is returned: on a tie, or when either side is NaN.
            // The same holds for every max and min overload below.
            if (a > b)
                return a;

            return b;
        }

        public static double max(double a, double b)
        {
            if (a > b)
                return a;

            return b;
        }

        public static int max(int a, int b)
        {
            if (a > b)
                return a;

            return b;
        }

        public static float min(float a, float b)
        {
            if (a < b)
                return a;

            return b;
        }

        public static double min(double a, double b)
        {
            if (a < b)
                return a;

            return b;
        }

        public static int min(int a, int b)
        {
            if (a < b)
                return a;

            return b;
        }

        public static float sqrt(float a)
        {
            // 0 and 1 are their own roots and skip the loop; any other a starts from the guess n =
            // 1.
            if (a == 0 || a == 1)
                return a;

            float n = 1;

            // Ten fixed steps with no convergence test: for a = 4 the guess runs 2.5, 2.05,
            // 2.0006, then holds at 2 within float precision.
            for (int i = 0; i < 10; i++)
                n = GlobalMembersJMath.Math_sqrtPolish(a, n);

            return n;
        }

        public static float tan(float a)
        {
            // Maclaurin series of tan cut after the x^9 term, with coefficients 1/3, 2/15, 17/315
            // and 62/2835. a3 holds a^3, a^5, a^7 and a^9 in turn. Without range reduction, a =
            // 0.5 gives 0.5462977 against 0.5463025.
            float tan = a;
            float a2 = a * a;
            float a3 = a * a2;
            tan += 0.33333334f * a3;
            a3 *= a2;
            tan += 0.13333334f * a3;
            a3 *= a2;
            tan += 0.053968254f * a3;
            a3 *= a2;
            tan += 0.021869488f * a3;
            
            return tan;
        }
        
        public static double tan(double a)
        {
            // The same five terms in double precision.
            double tan = a;
            double a2 = a * a;
            double a3 = a * a2;
            tan += 0.3333333333333333 * a3;
            a3 *= a2;
            tan += 0.13333333333333333 * a3;
            a3 *= a2;
            tan += 0.05396825396825397 * a3;
            a3 *= a2;
            tan += 0.021869488536155203 * a3;
            
            return tan;
        }
        
        public static float cos(float a)
        {
            // The angle is scaled by G.FX_BASE_F and truncated toward zero by the int cast, so any
            // part smaller than one step of that scale is lost before MathExt.Fcos sees it. The
            // result is divided by the same scale.
            int one = G.FX_BASE_F;
            int a_fixed = (int) (one*a);
            float cos = (float) MathExt.Fcos(a_fixed)/one;
            return cos;
        }

        public static double cos(double angle) 
        {
            // Zero skips the series.
            if (angle == 0.0) return 1.0;

            // remove multiples of 2*PI (optional)
            double b = global::System.Math.Round(angle / (2*global::System.Math.PI));
            // b is the nearest whole number of turns, so a ends in [-pi, pi]; for example, angle 7
            // gives b = 1 and a = 0.7168.
            double a = angle - (2*global::System.Math.PI)*b;

            // cos(x) = 1 - 1/2! * x^2 + 1/4! * x^4 - 1/6! * x^6 ...
            double cos = 1.0;
            double xpow = a*a;
            // f2 holds the current term's size. Each step multiplies it by x^2/((2k-1)(2k)), so
            // x^4/4! comes from x^2/2! without computing any factorial.
            double f2 = xpow / 2.0;
            cos -= f2;                          //    subtract 1/2!*x^2

            f2 *= xpow / (3*4);
            cos += f2;                          //  + 1/4!*x^4

            f2 *= xpow / (5*6);
            cos -= f2;                          //  - 1/6!*x^6

            f2 *= xpow / (7*8);
            cos += f2;                          //  + 1/8!*x^8

            f2 *= xpow / (9*10);
            cos -= f2;                          // - 1/10!*x^10

            f2 *= xpow / (11*12);
            cos += f2;                          // + 1/12!*x^12

            f2 *= xpow / (13*14);
            cos -= f2;                          // - 1/14!*x^14

            // The series stops at x^14; at a = pi the first dropped term, pi^16/16!, is about
            // 4e-6.
            return cos;
        }
        
        public static float sin(float a)
        {
            // The same fixed-point round trip as cos(float), through MathExt.Fsin.
            int one = G.FX_BASE_F;
            int a_fixed = (int) (one*a);
            float sin = (float) MathExt.Fsin(a_fixed)/one;
            return sin;
        }

        public static double sin(double angle) 
        {
            // Inside (-0.2, 0.2) the angle itself is returned; the dropped x^3/6 term is at most
            // about 0.0013 there.
            if ((angle > -0.2) && (angle < 0.2))
                return angle;

            // remove multiples of 2*PI (optional)
            double b = global::System.Math.Round(angle / (2*global::System.Math.PI));
            double a = angle - (2*global::System.Math.PI)*b;

            // sin(x) = x - x^3/3! + x^5/5! - x^7/7! + x^9/9! - ...
            double sin = a;
            double xpow = a*a;
            // f1 starts at x^3/3! and is multiplied by x^2/((2k)(2k+1)) at each step, the same
            // recurrence that f2 follows in cos.
            double f1 = a * xpow / (2*3);
            sin -= f1;                          //    subtract  x^3/3!

            f1 *= xpow / (4*5);
            sin += f1;                          //  + x^5/5!

            f1 *= xpow / (6*7);
            sin -= f1;                          //  - x^7/7!

            f1 *= xpow / (8*9);
            sin += f1;                          //  + x^9/9!

            f1 *= xpow / (10*11);
            sin -= f1;                          // - x^11/11!

            f1 *= xpow / (12*13);
            sin += f1;                          // + x^13/13!
            
            return sin;
        }

        internal static float Atan2(int y, int x)
        {
            // Both ints widen to double. The result is in radians within [-pi, pi], 0 for (0, 0),
            // and is narrowed to float.
            return (float)global::System.Math.Atan2(y, x);
        }
    }
}
