/*
 * Fetches the user's stats from the server and hands them to the callback. On error it passes
 * null, and otherwise it passes the response's stat field.
 */
using System;
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
	public class UserStatService
	{
		public UserStatService ()
		{
		}

		public void UpdateStats(Action<ResponseError, UserStat> callback)
		{

			ClientManager.Instance.Client.At("/stats")
				.Get<OZResponseWrapper<UserStat>>((err, res) => {
					if (err != null)
					{
						callback(err, null);
						return;
					}
					
					callback(null, res.stat);
				});
		}
	}
}
