/// <summary>
/// A pair of fixed-point numbers: a position offset or a direction in the simulation.
/// </summary>
public struct FIntVector2
{
	public FInt X;
	public FInt Y;

	public FIntVector2(int x, int y)
	{
		X = x;
		Y = y;
	}

	public static FInt LengthSquared(FIntVector2 v)
	{
		return v.X * v.X + v.Y * v.Y;
	}

	public static FInt Length(FIntVector2 v)
	{
		return FPoint.Sqrt(LengthSquared(v));
	}

	public static FInt Dot(FIntVector2 a, FIntVector2 b)
	{
		return a.X * b.X + a.Y * b.Y;
	}

	/// <summary>Scales to length one; a zero vector stays zero.</summary>
	public void Normalize()
	{
		FInt length = Length(this);
		if (length.RawValue == 0)
		{
			return;
		}
		X /= length;
		Y /= length;
	}
}
