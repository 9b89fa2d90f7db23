using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The battle camera: set up on the stage with its idle sequence, it plays a named sequence for
/// its length, calls back and goes back to idling.
/// </summary>
public partial class SuperCamManager : MonoBehaviour
{
	/// <summary>The camera object the sequences move.</summary>
	public class SuperCamera : MonoBehaviour
	{
		public Camera Cam;
	}

	public static SuperCamManager Instance { get; private set; }

	public SuperCamera MainCamera { get; private set; }

	public bool PlayingIdle { get; private set; }

	string _idleSequenceID;
	Coroutine _playing;

	void Awake()
	{
		Instance = this;
	}

	public static void InitializeCamera(Transform stage, string idleSequenceID)
	{
		GameObject go = new GameObject("SuperCam");
		go.transform.SetParent(stage, false);
		// With no level scene to frame it, the camera looks straight down on the 18 x 32 board
		// (the local side at the bottom) from where its 60 degree view just covers it.
		go.transform.localPosition = new Vector3(0f, 16f / Mathf.Tan(30f * Mathf.Deg2Rad), 0f);
		go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		Instance.MainCamera = go.AddComponent<SuperCamera>();
		Instance.MainCamera.Cam = go.AddComponent<Camera>();
		Instance._idleSequenceID = idleSequenceID;
		PlaySequence(idleSequenceID, null);
	}

	public static void PlaySequence(string id, Action<SuperCamSequence> onFinished)
	{
		if (Instance._playing != null) {
			Instance.StopCoroutine(Instance._playing);
		}
		Instance._playing = Instance.StartCoroutine(Instance.Play(Instance.FindSequence(id), onFinished));
	}

	SuperCamSequence FindSequence(string id)
	{
		SuperCamSequence[] sequences = FindObjectsOfType<SuperCamSequence>();
		for (int i = 0; i < sequences.Length; i++) {
			if (sequences[i].ID == id) {
				return sequences[i];
			}
		}
		SuperCamSequence sequence = new GameObject(id ?? "SuperCamSequence").AddComponent<SuperCamSequence>();
		sequence.ID = id;
		sequence.IsIdle = id == _idleSequenceID;
		return sequence;
	}

	IEnumerator Play(SuperCamSequence sequence, Action<SuperCamSequence> onFinished)
	{
		PlayingIdle = sequence.IsIdle;
		if (!sequence.IsIdle && sequence.Length > 0f) {
			yield return new WaitForSeconds(sequence.Length);
		}
		PlayingIdle = true;
		_playing = null;
		if (onFinished != null) {
			onFinished(sequence);
		}
	}
}
