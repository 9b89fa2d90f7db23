/*
 * Holds family entries with display text and icons, and localizes the name and description through
 * LocalizationManager. Both sprite getters load the same prefab, named after ID under
 * UI_Bundle/PropertyIcons, from AssetManager with permanent storage and read an Image sprite from
 * it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Client.Gamedata {
    public class FamilyWrapper : BaseGameData<FamilyData, string>
    {
    }

    public class FamilyData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("class")]
        public string FamilyClass;

        [JsonProperty("callout")]
        public string Callout;

        [JsonProperty("fid")]
        public string FriendlyName;

        [JsonProperty("showmod")]
        public bool ShowModifierIcon;

        [JsonProperty("icon")]
        public List<string> Icon;

        [JsonProperty("desc")]
        public string Description;

        public string GetLocalizedName() {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

        public string GetLocalizedDescription() {
            return LocalizationManager.Instance.Localize(Description);
        }

        /// <summary>
        /// Takes the sprite from the Image on the prefab root. Returns null when the prefab cannot
        /// be loaded.
        /// </summary>
        public Sprite GetIcon() {

            GameObject prefab = AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + ID + ".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;

            // Comparing as GameObject uses Unity's overloaded equality, which also treats
            // destroyed objects as null.
            if(prefab == (GameObject)null) {
                return null;
            }

            return prefab.GetComponent<Image>().sprite;
        }

        /// <summary>
        /// Takes the sprite from the Image on the child named modifier. Returns null if the prefab
        /// or that child is absent. ShowModifierIcon is not checked here.
        /// </summary>
        public Sprite GetModifier() {

            GameObject prefab = AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + ID + ".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;

            if(prefab == (GameObject)null) {
                return null;
            }

            Transform go = prefab.transform.Find("modifier");

            if(go == (Transform)null) {
                return null;
            }

            return go.GetComponent<Image>().sprite;
        }
    }
}
