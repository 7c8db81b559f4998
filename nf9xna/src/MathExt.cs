/*
 * The game's fixed-point math: values are 16.16 ints (65536 is one). Products and quotients go
 * through long so the fraction is kept without overflowing. Fsin, Fcos, Fatan2, Facos and
 * angleBetweenVectors3D work in radians (16.16); the Deg/Degrees helpers in degrees (16.16).
 * The line tests work in the XZ plane and answer 1 in front of the line, 0 on it, -1 behind it.
 */
public static class MathExt
{
    public static int Fmul(int aF, int bF)
    {
        return (int)((long)aF * bF >> 16);
    }

    public static int Fdiv(int aF, int bF)
    {
        return (int)(((long)aF << 16) / bF);
    }

    public static int Fsqrt(int aF)
    {
        return (int)System.Math.Sqrt((double)((long)aF << 16));
    }

    public static int Fmag2Sqr(int xF, int yF)
    {
        return Fmul(xF, xF) + Fmul(yF, yF);
    }

    public static int Fmag3Sqr(int xF, int yF, int zF)
    {
        return Fmul(xF, xF) + Fmul(yF, yF) + Fmul(zF, zF);
    }

    public static int Fmag3Sqr(int[] vF)
    {
        return Fmag3Sqr(vF[0], vF[1], vF[2]);
    }

    /// <summary>
    /// The root of the raw sum of squares is already 16.16, so no Fmul rounding is lost.
    /// </summary>
    public static int Fmag2(int xF, int yF)
    {
        return (int)System.Math.Sqrt((double)xF * xF + (double)yF * yF);
    }

    public static int Fmag3(int[] vF)
    {
        return (int)System.Math.Sqrt((double)vF[0] * vF[0] + (double)vF[1] * vF[1] + (double)vF[2] * vF[2]);
    }

    /// <summary>
    /// Scales to length one in place; a zero vector (coincident spline nodes) stays zero.
    /// </summary>
    public static void normalise3(int[] vF)
    {
        int magF = Fmag3(vF);
        if (magF == 0)
            return;

        vF[0] = Fdiv(vF[0], magF);
        vF[1] = Fdiv(vF[1], magF);
        vF[2] = Fdiv(vF[2], magF);
    }

    public static int Fsin(int angleF)
    {
        return (int)System.Math.Round(System.Math.Sin(angleF / 65536.0) * 65536);
    }

    public static int Fcos(int angleF)
    {
        return (int)System.Math.Round(System.Math.Cos(angleF / 65536.0) * 65536);
    }

    /// <summary>
    /// Angle of (xF, yF) from the +x axis, -pi..pi; (0, 0) gives 0.
    /// </summary>
    public static int Fatan2(int yF, int xF)
    {
        return (int)System.Math.Round(System.Math.Atan2(yF, xF) * 65536);
    }

    public static int Facos(int xF)
    {
        return (int)System.Math.Round(System.Math.Acos(xF / 65536.0) * 65536);
    }

    /// <summary>
    /// The cosine is clamped to -1..1, as the rounded lengths can leave it just outside.
    /// </summary>
    public static int angleBetweenVectors3D(int[] a, int[] b)
    {
        double dot = (double)a[0] * b[0] + (double)a[1] * b[1] + (double)a[2] * b[2];
        double cos = dot * 65536 / ((double)Fmag3(a) * Fmag3(b));
        return Facos((int)System.Math.Max(-65536, System.Math.Min(65536, cos)));
    }

    /// <summary>
    /// Where xF lies between the edges, 0 at edge0F to 65536 at edge1F, clamped to that range.
    /// </summary>
    public static int linearstepF(int edge0F, int edge1F, int xF)
    {
        if (xF <= edge0F)
            return 0;

        if (xF >= edge1F)
            return 65536;

        return Fdiv(xF - edge0F, edge1F - edge0F);
    }

    public static int radiansToDegreesF(int radF)
    {
        return (int)((long)radF * 180 * 65536 / 205887);
    }

    /// <summary>
    /// Brings a 16.16 angle in degrees into 0 (included) to 360 (excluded).
    /// </summary>
    public static int normaliseAngleDegreesF(int angleF)
    {
        angleF %= 360 << 16;
        if (angleF < 0)
            angleF += 360 << 16;

        return angleF;
    }

    /// <summary>
    /// Yaw about +y in degrees (16.16): the angle that turns (0, 0, 1) towards the vector,
    /// so (1, 0, 0) gives 90.
    /// </summary>
    public static int getVectorYawDeg(int xF, int yF, int zF)
    {
        return radiansToDegreesF(Fatan2(xF, zF));
    }

    /// <summary>
    /// The line's 2D direction turned a quarter clockwise: (x, y) gives (y, -x).
    /// </summary>
    public static void getLineNormal2DCW(int[] line, int[] normal)
    {
        int x = line[0];
        normal[0] = line[1];
        normal[1] = -x;
    }

    /// <summary>
    /// Side of the XZ point against the line through linePoint along lineVec: 1 left of lineVec
    /// (x right, z up), 0 on the line, -1 right of it, where getLineNormal2DCW points.
    /// </summary>
    public static int classifyPointWRTLine(int x, int z, int[] lineVec, int[] linePoint)
    {
        long side = (long)lineVec[0] * (z - linePoint[1]) - (long)lineVec[1] * (x - linePoint[0]);
        return side > 0 ? 1 : side < 0 ? -1 : 0;
    }

    /// <summary>
    /// Classifies x, z vertices ([0] and [2]) against the line through linePoint with the given
    /// normal and answers for the worst one: 1 when all are in front (the normal's side), 0 when
    /// none is behind but some touch the line, -1 when any is behind.
    /// </summary>
    public static int classifyPointsWRTLine(int[][] points, int[] lineNormal, int[] linePoint)
    {
        int result = 1;
        for (int i = 0; i < points.Length; i++)
        {
            long side = (long)lineNormal[0] * (points[i][0] - linePoint[0]) + (long)lineNormal[1] * (points[i][2] - linePoint[1]);
            if (side < 0)
                return -1;

            if (side == 0)
                result = 0;
        }

        return result;
    }
}
