/*
 * Decodes symbols of a fixed bit width through a binary tree of adaptive bit models, reading the
 * bits either from the top or from the bottom.
 */
namespace SevenZip.Compression.RangeCoder
{
  struct BitTreeDecoder
  {
    BitDecoder[] Models;
    int NumBitLevels;

    public BitTreeDecoder(int numBitLevels)
    {
      NumBitLevels = numBitLevels;
      // Models has 2^n entries addressed from 1, and slot 0 is never used.
      Models = new BitDecoder[1 << numBitLevels];
    }

    public void Init()
    {
      for (uint i = 1; i < (1 << NumBitLevels); i++)
        Models[i].Init();
    }

    public uint Decode(Decoder rangeDecoder)
    {
      // m walks the tree, one bit per level from the top. For n = 3 and bits 1,0,1, m goes 1, 3,
      // 6, 13, and 13 - 8 gives 5.
      uint m = 1;
      for (int bitIndex = NumBitLevels; bitIndex > 0; bitIndex--)
        m = (m << 1) + Models[m].Decode(rangeDecoder);
      return m - ((uint)1 << NumBitLevels);
    }

    public uint ReverseDecode(Decoder rangeDecoder)
    {
      // The tree walk is the same, but each bit goes in at an increasing position. Bits 1,0,1 give
      // 1 + 0 + 4 = 5.
      uint m = 1;
      uint symbol = 0;
      for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
      {
        uint bit = Models[m].Decode(rangeDecoder);
        m <<= 1;
        m += bit;
        symbol |= (bit << bitIndex);
      }
      return symbol;
    }

    public static uint ReverseDecode(BitDecoder[] Models, uint startIndex, 
        Decoder rangeDecoder, int NumBitLevels)
    {
      uint m = 1;
      uint symbol = 0;
      for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
      {
        // This walk reads a shared array from startIndex + 1 onwards.
        uint bit = Models[startIndex + m].Decode(rangeDecoder);
        m <<= 1;
        m += bit;
        symbol |= (bit << bitIndex);
      }
      return symbol;
    }
  }
}
