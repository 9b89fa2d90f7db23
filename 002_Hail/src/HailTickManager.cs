/*
 * Relays simulation TICK events from AIEventManager to registered callbacks, passing a fixed step
 * of 1/30 whatever the frame rate. Awake publishes the instance and Start subscribes. OnDestroy
 * drops every subscriber at once.
 */
using BELNEZA.Simulation;
using UnityEngine;

public class HailTickManager : MonoBehaviour, IAIEventListener
{
  public static HailTickManager Instance { get; private set; }

  public delegate void TickUpdate(float dt);

  private event TickUpdate TickUpdateEvents;

  void Awake()
  {
    Instance = this;
  }

  // Use this for initialization
  void Start()
  {
    AIEventManager.Instance.RegisterForAllEvents(this);
  }

  public void RegisterTickUpdate(TickUpdate e)
  {
    TickUpdateEvents += e;
  }

  public void UnregisterTickUpdate(TickUpdate e)
  {
    TickUpdateEvents -= e;
  }

  public void OnDestroy()
  {
    TickUpdateEvents = null;
  }

  /// <summary>
  /// Null events and other event types are ignored.
  /// </summary>
  public void OnAIEvent(AIEvent e)
  {
    if ( e == null )
    {
      return;
    }

    switch ( e.EventType )
    {
      case AIEvent.AIEventTypes.TICK:
        if ( TickUpdateEvents != null )
        {
          TickUpdateEvents(1f / 30f);
        }
        break;
      default:
        break;
    }
  }
}
