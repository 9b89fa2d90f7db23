using System;

/// <summary>
/// Something that happens on an effect's track at a time after the track starts.
/// </summary>
[Serializable]
public class FXEvent
{
	public float time;
	[NonSerialized] public FXTrack parentTrack;
	[NonSerialized] public bool started;

	public virtual void StartEvent()
	{
	}
}

/// <summary>Names a track type the event may be placed on.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class FXEventAttribute : Attribute
{
	public readonly Type trackType;

	public FXEventAttribute(Type trackType)
	{
		this.trackType = trackType;
	}
}
