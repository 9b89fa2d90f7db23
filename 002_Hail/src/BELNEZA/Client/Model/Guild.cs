/*
 * Guild record as sent by the server, with a typed view of its raw guild type and a lookup that
 * turns its region code into localized text.
 */
using Newtonsoft.Json;

using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	public class Guild
	{
		
		[JsonProperty( "_id" )]
		public string ID;
		[JsonProperty( "name" )]
		public string Name;
		[JsonProperty( "trophies" )]
		public string Trophies;
		[JsonProperty( "leader" )]
		public string LeaderNickname;
		/// <summary>
		/// Raw integer kept for JSON; GuildType casts it to the enum as is, so a value with no
		/// named GuildTypes member still passes through.
		/// </summary>
		[JsonProperty( "g_type" )]
		public int _guildType;
		[JsonProperty( "max_users" )]
		public int MaxUsers;
		[JsonProperty( "tot_users" )]
		public int TotalUsers;
		[JsonProperty( "message" )]
		public string Message;
		[JsonProperty( "icon" )]
		public string Icon;
		[JsonProperty( "region" )]
		public string Region;
		[JsonProperty( "min_points" )]
		public int MinPoints;
		[JsonProperty( "online_users" )]
		public int OnlineUsers;
		[JsonProperty( "global_pos" )]
		public int GlobalPosition;
		[JsonProperty( "xp" )]
		public int Xp;
		[JsonProperty( "level" )]
		public int Level;
		[JsonProperty( "w_don" )]
		public int WeeklyDonations;

		public GuildTypes GuildType
		{
			get { return (GuildTypes) _guildType; }
		}

		public string GetLocalizedRegion()
		{
			// Region is used as a primary key into the guild locations table; when it has no
			// entry, the ID_GUILD_REGION_CA tag is localized instead.
			LocalizationData data = GamedataManager.Instance.Gamedata.GuildLocations.FindByPK( Region );
			if( data == null ) return LocalizationManager.Instance.Localize( "ID_GUILD_REGION_CA" );

			return LocalizationManager.Instance.Localize( data.Text );
		}
	}
}
