using UnityEngine;

/// <summary>
/// Sends a message to the components of one object (those that have no method of that name
/// ignore it).
/// </summary>
public static class Messenger
{
	public static void Broadcast(GameObject target, string message)
	{
		target.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
	}
}

public static class Messenger<T>
{
	public static void Broadcast(GameObject target, string message, ref T argument)
	{
		target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
	}
}
