/*
 * Base type for posted events, holding the Unity object that sent them.
 */
using System;

namespace Hail
{
    public class EventBase
    {
       public UnityEngine.Object Source {get; private set;}

       public EventBase(UnityEngine.Object source)
       {
           this.Source = source;
       }
    }
}
