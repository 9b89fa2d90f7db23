/*
 * Serializable data for baked animations: a component holding a list of clips, each with a length,
 * a frame count and per-frame mesh, footstep flag and bone poses. HailKeyframeManager reads
 * KeyFrameList from loaded prefabs.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HailKeyframeInfo : MonoBehaviour
{
  public List<KeyframeInfo> KeyFrameList = new List<KeyframeInfo>();

  [System.Serializable]
  public class KeyframeInfo
  {
    public string id = string.Empty;
    public float animLength;
    public int totalFrames;
    public List<FrameInfo> frameInfo = new List<FrameInfo>();
  }

  [System.Serializable]
  public class BoneInfo
  {
    public string id;
    public Transform boneTransform;
    public Vector3 pos = Vector3.zero;
    public Vector3 rot = Vector3.zero;
  }

  [System.Serializable]
  public class FrameInfo
  {
    public Mesh mesh;
    public bool playFootstep;
    public List<BoneInfo> boneList = new List<BoneInfo>();
  }
}
