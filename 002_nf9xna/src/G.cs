/*
 * Game-wide constants shared by the scenes: the fixed-point base that tuning values are written
 * against ("(x) * G.FX_BASE_F").
 */
public static class G
{
    /// <summary>
    /// One in 16.16 fixed point.
    /// </summary>
    public const int FX_BASE_F = 65536;
}
