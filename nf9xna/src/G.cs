/*
 * Game-wide constants shared by the scenes: the fixed-point base that tuning values are written
 * against ("(x) * G.FX_BASE_F"), and the nitro meter textures.
 */
public static class G
{
    /// <summary>
    /// One in 16.16 fixed point.
    /// </summary>
    public const int FX_BASE_F = 65536;

    /// <summary>
    /// The nitro meter's textures in the quad table (QuadEffectManager.TEXTURE_HUD_NITRO_*).
    /// </summary>
    public const int TEX_NITRO_METER_BG = 21;
    public const int TEX_NITRO_METER_OUTLINE = 23;
    public const int TEX_NITRO_METER_HIGHLIGHT = 22;
    public const int TEX_NITRO_METER = 24;
}
