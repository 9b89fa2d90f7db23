/*
 * Plays baked mesh animations on an actor by swapping the MeshFilter's shared mesh on each
 * simulation tick and posing named child bones from stored frame data. Initialize fetches the
 * unit's clips from HailKeyframeManager once, registers UpdateTicks with HailTickManager and
 * starts idle. PlayState and Stop then steer what UpdateTicks applies.
 */
using System.Collections.Generic;
using BELNEZA.Simulation;
using UnityEngine;
using JsonFx.Json;

[System.Serializable]
public class HailKeyframeAnimator : MonoBehaviour
{
  public enum KeyframeState
  {
    IDLE,
    RUN,
    ATTACK,
    INTRO,
    UNKNOWN
  }


  private bool isRunning;
  private int currentFrame;
	private float currentTime;
	private bool init;
  private HailActor actor;
	private MeshFilter mf;
  private KeyframeState currentKeyframeState = KeyframeState.UNKNOWN;
  /// <summary>
  /// Indexed by the KeyframeState value, because entries are added in enum order: IDLE 0, RUN 1,
  /// ATTACK 2, INTRO 3.
  /// </summary>
  private List<HailKeyframeInfo.KeyframeInfo> animInfo = new List<HailKeyframeInfo.KeyframeInfo>();

  void Start()
  {
		mf = GetComponent<MeshFilter>();
    actor = GetComponent<HailActor>();

    // Outside the menu flow a HailKeyframeManager is created here so that its Awake sets the
    // Instance that Initialize reads.
    if (!Setup.fromMenu)
    {
      //create manager
      var obj = new GameObject();
      obj.AddComponent<HailKeyframeManager>();
    }
  }

  public void OnDestroy()
  {
    HailTickManager.Instance.UnregisterTickUpdate(UpdateTicks);
  }

  public void Initialize(string id)
  {
    // The init flag makes later calls no-ops, so clips are fetched once, from the database as it
    // stands at the first call.
    if (init)
      return;

    init = true;

    
    // For example id "unit_knight" gives the prefix "an_chr_knight_" and the lookup key
    // "an_chr_knight_idle", and so on.
    var shortId = id.Replace("unit_", string.Empty);
    var animKey = "an_chr_" + shortId + "_";

    // A missing clip is stored as null so every later clip keeps the index of its state.
    if (HailKeyframeManager.Instance.KeyframeDB.ContainsKey(animKey + "idle"))
    {
      var anim = HailKeyframeManager.Instance.KeyframeDB[animKey + "idle"];
      animInfo.Add(anim);
    }
    else animInfo.Add(null);

    if (HailKeyframeManager.Instance.KeyframeDB.ContainsKey(animKey + "run"))
    {
      var anim = HailKeyframeManager.Instance.KeyframeDB[animKey + "run"];
      animInfo.Add(anim);
    }
    else animInfo.Add(null);

    if (HailKeyframeManager.Instance.KeyframeDB.ContainsKey(animKey + "attack"))
    {
      var attAnim = HailKeyframeManager.Instance.KeyframeDB[animKey + "attack"];
      animInfo.Add(attAnim);
    }
    else animInfo.Add(null);

    if (HailKeyframeManager.Instance.KeyframeDB.ContainsKey(animKey + "intro"))
    {
      var anim = HailKeyframeManager.Instance.KeyframeDB[animKey + "intro"];
      animInfo.Add(anim);
    }
    else animInfo.Add(null);

    HailTickManager.Instance.RegisterTickUpdate(UpdateTicks);

    PlayState(KeyframeState.IDLE);
  }

  public bool HasState(KeyframeState ks)
  {
    // Checks the count and that a clip was found for ks.
    int index = (int)ks;
    // UNKNOWN is index 4, past the four entries, so it reports false, as does any state before
    // Initialize fills the list.
    if ( index >= animInfo.Count )
      return false;
    return animInfo[index] != null;
  }

  public void PlayState(KeyframeState ks)
  {
    if (ks != currentKeyframeState)
    {
      currentTime = 0;
      currentKeyframeState = ks;

        isRunning = true;
    }
  }

  public void Stop()
  {
    isRunning = false;
  }

  void UpdateTicks(float dt)
  {
    if ( actor != null && actor.Agent != null )
    {
      // The program speed is treated as a percentage: 100 keeps the 1/30 step and 50 halves it to
      // 1/60.
      float pSpeed = actor.Agent.Registers.GetProgramSpeed();
      pSpeed /= 100f;
      dt *= pSpeed;
    }

    if (isRunning && animInfo.Count > 0)
    {
      if (mf == null)
        return;

      int index = (int)currentKeyframeState;
      if (index >= animInfo.Count)
        return;

      var info = animInfo[index];
      if (info == null)
        return;

      if (currentFrame >= info.frameInfo.Count)
        currentFrame = 0;

      // The mesh comes from the frame index left by the previous tick. The index is then
      // recomputed for the bone pose and footstep below.
      mf.sharedMesh = info.frameInfo[currentFrame].mesh;

      // The frame is elapsed time as a fraction of the clip times the frame count, e.g. 0.5 into a
      // 1.0-long, 30-frame clip gives frame 15.
      currentFrame = Mathf.RoundToInt(currentTime / info.animLength * (float)info.totalFrames);
      currentTime += dt;

      // Reaching totalFrames resets both frame and time to zero, which loops the clip.
      if (currentFrame >= info.totalFrames)
      {
        currentFrame = 0;
        currentTime = 0;
      }

      var boneList = info.frameInfo[currentFrame].boneList;
      for (int i = 0; i < boneList.Count; i++)
      {
        var bone = BELNEZA.Keystone.Utils.FindGameObject(boneList[i].id, gameObject);
        if (bone)
        {
          bone.transform.localPosition = boneList[i].pos;
          bone.transform.localRotation = Quaternion.Euler(boneList[i].rot);
        }
      }

      if (info.frameInfo[currentFrame].playFootstep && actor)
        actor.Playfootstep();
    }
  }
}
