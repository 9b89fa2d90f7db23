namespace OZ.GameplayCommon
{
	/// <summary>
	/// Kinds named by the hazard and property tables; no row or code names a value yet.
	/// </summary>
	public enum HazardTypes
	{
	}

	public enum ModTypes
	{
	}

	public enum PropertyTypes
	{
	}
}
