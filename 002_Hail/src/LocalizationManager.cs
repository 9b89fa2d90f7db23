using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;

/// <summary>
/// Turns text ids into the player's language from the localization table; an id with no text
/// comes back as it is.
/// </summary>
public partial class LocalizationManager : MonoBehaviour, ILocalizationProvider
{
	public static LocalizationManager Instance { get; private set; }

	public bool Initialized
	{
		get { return Table != null; }
	}

	private LocalizationWrapper Table
	{
		get { return GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null ? GamedataManager.Instance.Gamedata.Localization : null; }
	}

	void Awake()
	{
		Instance = this;
	}

	public string Localize(string id)
	{
		LocalizationData data = Table != null ? Table.FindByPK(id) : null;
		return data != null ? data.Text : id;
	}
}
