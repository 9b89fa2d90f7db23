/*
 * Marks a game object as an objective for a player at a given priority, announcing it through
 * Hail.EventManager with a START event from Init and a COMPLETE event when the object is
 * destroyed.
 */
using Hail;
using UnityEngine;

public class HailGameObjective : MonoBehaviour
{

    public HailGame.PlayerTags Owner { get;private set; }
    public HailActor Actor { get; private set; }
    public ObjectivePriority Priority { get; private set; }

    public void Init(HailGame.PlayerTags owner, ObjectivePriority priority)
    {
        Actor = gameObject.GetComponent<HailActor>();
        Owner = owner;
        Priority = priority;
        GameObjectiveEvent te = new GameObjectiveEvent(GameObjectiveEvent.EventTypes.START, this);
        Hail.EventManager.Instance.Post(te);

    }

    void Complete()
    {
        GameObjectiveEvent te = new GameObjectiveEvent(GameObjectiveEvent.EventTypes.COMPLETE, this);
        Hail.EventManager.Instance.Post(te);
    }

    /// <summary>
    /// Destroying the object is the only path shown that posts COMPLETE.
    /// </summary>
    void OnDestroy()
    {
        Complete();
    }


public enum ObjectivePriority
    {
        PRIMARY,
        SECONDARY
    }
}
