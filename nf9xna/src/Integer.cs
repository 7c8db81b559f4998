/*
 * The part of Java's Integer the game uses: the hex text of an int for its debug output.
 */
public static class Integer
{
    /// <summary>
    /// Lowercase hex of the unsigned 32-bit value, without leading zeros: -1 gives "ffffffff".
    /// </summary>
    public static string toHexString(int value)
    {
        return ((uint)value).ToString("x");
    }
}
