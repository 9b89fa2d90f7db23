/*
 * Generic lazy accessor that returns an existing component of type T found with FindObjectOfType.
 * If none is found, it creates a named GameObject hosting a new one, and it caches the result in a
 * static field for each T.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                // look for an existing one first, otherwise create a host object
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    _instance = go.AddComponent<T>();
                    go.name = "Singleton " + typeof(T).ToString();
                }
            }

            return _instance;
        }
    }
}
