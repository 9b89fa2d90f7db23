/*
 * Caches the user's settings and a list of completed FTE ids, both refreshed from
 * UserSettingsService replies. GetSettings and BatchUpdateFTE route every reply through
 * SettingsCallback. SettingsCallback replaces the cached settings and rebuilds the id list from
 * settings.FTE, then invokes the caller's callback. AddIdToCompletedFTEs appends one id locally
 * and then sends the whole list in a single batch request.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;

public class SettingsManager : ClientListener
{
	static SettingsManager _instance;
	public static SettingsManager Instance
	{
		get { return _instance;  }
	}

	private UserSettings _settings = new UserSettings();
	private List<string> _completedFteIds = new List<string>();

	public UserSettings Settings
	{
		get{ return _settings;  }
	}

	/// <summary>
	/// Empties only the FTE id list; the cached settings object is kept.
	/// </summary>
	public void Clear()
	{
		_completedFteIds.Clear();
	}

	public override void Awake()
	{
		_instance = this;
		base.Awake();
	}

	public void SettingsCallback( ResponseError err, UserSettings settings, System.Action<ResponseError, UserSettings> callback )
	{
		// On error the cache is left untouched, and the callback gets the error with null
		// settings.
		if ( err != null )
		{
			if ( callback != null )
			{
				callback( err, null );
			}
			return;
		}

		_settings = settings;

		// When FTE is null, the previous id list is kept rather than cleared.
		if ( _settings.FTE != null )
		{
			_completedFteIds.Clear();
			for ( int i = 0; i < _settings.FTE.Count; i++ )
			{
				_completedFteIds.Add( _settings.FTE[i] );
			}
		}

		if ( callback != null )
		{
			callback( null, _settings );
		}
	}

	public void AddIdToCompletedFTEs( string id )
	{
		_completedFteIds.Add( id );
		BatchUpdateFTE(
			delegate( ResponseError err, UserSettings settings )
			{
			}
		);
	}

	public void BatchUpdateFTE( System.Action<ResponseError, UserSettings> callback)
	{
		ClientManager.Instance.UserSettingsService.BatchUpdateFTE( _completedFteIds,
			delegate( ResponseError err, UserSettings settings )
			{
				SettingsCallback( err, settings, callback );
			}
		);
	}

	public List<string> GetCompletedFteIds()
	{
		// Returns the live list, so edits by a caller change what the next batch update sends.
		return _completedFteIds;
	}

	public void SaveOptions()
	{
		ClientManager.Instance.UserSettingsService.SaveOptions( _settings );
	}

	public void GetSettings( System.Action<ResponseError, UserSettings> callback)
	{
		ClientManager.Instance.UserSettingsService.GetSettings(
			delegate( ResponseError err, UserSettings settings )
			{
				SettingsCallback( err, settings, callback );
			}
		);
	}
	
	public void CompleteRateMyApp()
	{
		ClientManager.Instance.UserSettingsService.CompleteRateMyApp( _settings );
	}

}
