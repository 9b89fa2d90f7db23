using System;

/// <summary>
/// Fixed-point helpers for FInt: sign, absolute value and square roots, all in integer
/// arithmetic so that every peer gets the same bits.
/// </summary>
public static class FPoint
{
	/// <summary>-1, 0 or 1.</summary>
	public static FInt Sign(FInt f)
	{
		return Math.Sign(f.RawValue);
	}

	public static FInt Abs(FInt f)
	{
		return f.RawValue < 0 ? f.Inverse : f;
	}

	/// <summary>
	/// The square root rounded down to 1/4096: Newton's method on the raw value, run until it
	/// stops falling. Zero and negative numbers give zero.
	/// </summary>
	public static FInt Sqrt(FInt f)
	{
		if (f.RawValue <= 0)
		{
			return FInt.ZeroF;
		}
		ulong n = (ulong)f.RawValue << FInt.SHIFT_AMOUNT;
		ulong x = 1UL << ((64 - System.Numerics.BitOperations.LeadingZeroCount(n)) / 2 + 1);
		while (true)
		{
			ulong y = (x + n / x) >> 1;
			if (y >= x)
			{
				return FInt.Create((long)x, false);
			}
			x = y;
		}
	}

	/// <summary>The same root as Sqrt.</summary>
	public static FInt Sqrt2(FInt f)
	{
		return Sqrt(f);
	}
}
