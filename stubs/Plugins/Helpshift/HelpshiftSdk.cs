// Stand-in for the Helpshift SDK for Unity: there is no help desk here, so installing and asking for
// the FAQs are only logged.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static readonly HelpshiftSdk _instance = new HelpshiftSdk();

		public static HelpshiftSdk getInstance()
		{
			return _instance;
		}

		public void install()
		{
			Debug.Log("Helpshift: installed");
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			Debug.Log("Helpshift: no help desk here, the FAQs are not shown");
		}
	}
}
