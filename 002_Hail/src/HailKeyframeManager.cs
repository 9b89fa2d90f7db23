/*
 * Holds a process-wide dictionary of baked animation clips keyed by clip id. Awake publishes the
 * instance. Start reads a JSON list from a Resources text asset and, for each entry marked
 * useBaked, records the file name and requests its database prefab asynchronously. When each
 * prefab arrives, its clips are merged in, so until the loads finish the dictionary may be empty
 * or partial.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Sprites;
using Newtonsoft.Json;

public class HailKeyframeManager : MonoBehaviour
{
  public static bool forceSkinnedOnly;
  public static string keyframeConfigFile = "keyframeConfig";

  [System.Serializable]
  public class KeyframeConfigInfo
  {
    [JsonProperty(PropertyName="useBaked")]
    public bool useBaked;
    /// <summary>
    /// The JSON "id" field fills file, which names the database prefab to load.
    /// </summary>
    [JsonProperty(PropertyName="id")]
    public string file = string.Empty;
  }

  private Dictionary<string, HailKeyframeInfo.KeyframeInfo> keyframeDB = new Dictionary<string, HailKeyframeInfo.KeyframeInfo>();
  /// <summary>
  /// Only the keys matter here, as a set of file names; the values added are empty strings.
  /// </summary>
  private Dictionary<string, string> useBakedMesh = new Dictionary<string, string>();
  private List<KeyframeConfigInfo> config = new List<KeyframeConfigInfo>();

  private void Awake()
  {
    Instance = this;
  }

  // Use this for initialization
  void Start()
  {
    var fileData = Resources.Load<TextAsset>(keyframeConfigFile);
    // With no config asset, or with forceSkinnedOnly set, nothing is loaded and the dictionary
    // stays empty.
    if (fileData == null || forceSkinnedOnly)
      return;

    config = JsonConvert.DeserializeObject<List<KeyframeConfigInfo>>(fileData.text);

    for (int i = 0; i < config.Count; i ++)
    {
      if (config[i].useBaked)
      {
        string file = config[i].file;
        if(!useBakedMesh.ContainsKey(file))
          useBakedMesh.Add(file, string.Empty);


        BELNEZA.AssetManager.Instance.LoadAsset( "characterskeyframe_bundle/DB/" + file + "_db.prefab" ,
          retObject => {
            var go = retObject as GameObject;
            if (go == null)
            {
              Debug.LogError("Characters Keyframe: Cannot find db for " + file);
            }
            else
            {
              var info = go.GetComponent<HailKeyframeInfo>();
              for(int j = 0; j < info.KeyFrameList.Count; j ++)
              {
                var d = info.KeyFrameList[j].id;
                // When several prefabs define the same id, the first one loaded keeps it.
                if(!keyframeDB.ContainsKey(d))
                {
                  keyframeDB.Add(d, info.KeyFrameList[j]);
                }
              }
              
            }
           }, BELNEZA.AssetManager.AssetStorage.PERMANENT, false);
      }
    }
  }

  public Dictionary<string, string> UseBakedMesh
  {
    get { return useBakedMesh; }
  }

  public Dictionary<string, HailKeyframeInfo.KeyframeInfo> KeyframeDB
  {
    get { return keyframeDB; }
  }

  public static HailKeyframeManager Instance { get; private set; }
}
