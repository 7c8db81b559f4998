/*
 * The range decoder: it reads a range-coded byte stream (its first byte is always 0) and keeps
 * Range and Code, which BitDecoder narrows one bit at a time, taking in a byte whenever Range falls
 * below 2^24.
 */
namespace SevenZip.Compression.RangeCoder
{
  class Decoder
  {
    public const uint kTopValue = (1 << 24);
    public uint Range;
    public uint Code;
    public System.IO.Stream Stream;

    public void Init(System.IO.Stream stream)
    {
      Stream = stream;
      Code = 0;
      Range = 0xFFFFFFFF;
      for (int i = 0; i < 5; i++)
        Code = (Code << 8) | (byte)Stream.ReadByte();
    }

    public void Normalize()
    {
      while (Range < kTopValue)
      {
        Code = (Code << 8) | (byte)Stream.ReadByte();
        Range <<= 8;
      }
    }
  }
}
