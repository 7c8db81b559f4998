/*
 * One adaptive bit model: Prob is the chance of a 0 in 1/2048ths, starting at one half. Each
 * decoded bit moves it 1/32 of the way towards the bit just seen.
 */
namespace SevenZip.Compression.RangeCoder
{
  struct BitDecoder
  {
    public const int kNumBitModelTotalBits = 11;
    public const uint kBitModelTotal = (1 << kNumBitModelTotalBits);
    const int kNumMoveBits = 5;

    uint Prob;

    public void Init() { Prob = kBitModelTotal >> 1; }

    public uint Decode(Decoder rangeDecoder)
    {
      uint newBound = (rangeDecoder.Range >> kNumBitModelTotalBits) * Prob;
      uint bit;
      if (rangeDecoder.Code < newBound)
      {
        rangeDecoder.Range = newBound;
        Prob += (kBitModelTotal - Prob) >> kNumMoveBits;
        bit = 0;
      }
      else
      {
        rangeDecoder.Range -= newBound;
        rangeDecoder.Code -= newBound;
        Prob -= Prob >> kNumMoveBits;
        bit = 1;
      }
      rangeDecoder.Normalize();
      return bit;
    }
  }
}
