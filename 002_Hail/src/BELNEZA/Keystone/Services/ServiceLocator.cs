using System;
using System.Collections.Generic;

namespace BELNEZA.Keystone.Services
{
	/// <summary>
	/// One registered instance per service type. Get gives null for a type that is not registered.
	/// </summary>
	public static class ServiceLocator
	{
		private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

		public static void Register<T>(T service)
		{
			_services[typeof(T)] = service;
		}

		public static T Get<T>()
		{
			object service;
			return _services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
		}

		public static bool IsRegistered<T>()
		{
			return _services.ContainsKey(typeof(T));
		}

		/// <summary>Removes the registration only while it still points at the given instance.</summary>
		public static void Unregister<T>(T service)
		{
			object current;
			if (_services.TryGetValue(typeof(T), out current) && Equals(current, service))
			{
				_services.Remove(typeof(T));
			}
		}
	}
}
