/*
 * Plain data holder of three strings for one analytics event.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;

namespace BELNEZA.Telemetry
{
	public class AnalyticsEvent
	{
		public string eventType;
		public string e_user_id;
		public string e_object;
	}


}
