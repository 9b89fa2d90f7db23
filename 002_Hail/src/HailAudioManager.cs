/*
 * Plays the purchase sound from the audio bank whenever the successful purchase game event fires,
 * listening from Start until the object is destroyed.
 */
using UnityEngine;
using BELNEZA;
using BELNEZA.Events;

public class HailAudioManager : MonoBehaviour
{
	void Start()
	{
		GameEventsManager.Instance.RegisterListener("PRODUCT_PURCHASE_SUCCESSFUL", ProductPurchased);
	}

	void OnDestroy()
	{
		GameEventsManager.Instance.UnregisterListener("PRODUCT_PURCHASE_SUCCESSFUL", ProductPurchased);
	}

	void ProductPurchased()
	{
		AudioManager.Instance.PlayFromAudioBank("ui_purchase");
	}
}
