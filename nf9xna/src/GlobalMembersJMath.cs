/// <summary>
/// Float e and pi, plus one Newton square-root step: the mean of n and a/n, so a = 4, n = 1 gives
/// 2.5.
/// </summary>
public static class GlobalMembersJMath
{
   public const float E = 2.7182817f;
   public const float PI = 3.1415927f;
   public static float Math_sqrtPolish(float a, float n)
   {
       return (n + a / n) * 0.5f;
   }
   
   public static double Math_sqrtPolish(double a, double n)
   {
       return (n + a / n) * 0.5;
   }
}
