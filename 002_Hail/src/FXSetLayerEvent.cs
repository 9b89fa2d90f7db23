/*
 * When started, puts its track's prefab instance on the configured layer through the Keystone
 * helper, passing includeChildren along.
 */
using UnityEngine;

[System.Serializable]
[FXEventAttribute(typeof(FXParticleTrack))]
[FXEventAttribute(typeof(FXTrailEvent))]
public class FXSetLayerEvent : FXEvent
{
	public int layer = 0;
	public bool includeChildren = true;
	
	public FXSetLayerEvent()
	{
	}
	
	public override void StartEvent()
	{
		// Does nothing if there is no parent track or no prefab instance.
		if(parentTrack != null && parentTrack.PrefabInstance != null) {
			BELNEZA.Keystone.Utils.SetLayer(parentTrack.PrefabInstance.transform, layer, includeChildren);
		}
	}
}
