/*
 * For each consumable in the list, reads its type and logs it as unhandled; a null list returns
 * immediately.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
    public class FXUIHelper
    {
        public static void PlayTopBarFlyFX(List<IConsumable> consumables)
        {
            if (consumables == null)
            {
                return;
            }

            for (int i = 0; i < consumables.Count; ++i)
            {
                Consumables.Types type = consumables[i].ConsumableType();
                // handlers for specific types can be plugged in here
                Debug.Log("Unhandled fly fx consumable type: " + type);
            }
        }
    }
}
