// Stand-in for the Unity engine's UnityEngine.Serialization namespace.
using System;

namespace UnityEngine.Serialization
{
	/// <summary>Names a field's former name for old serialized data; nothing to read here.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
