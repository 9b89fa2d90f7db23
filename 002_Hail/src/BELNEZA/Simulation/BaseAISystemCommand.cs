/*
 * Base for simulation commands that carry a tick, a slot and an ordering index, with virtual hooks
 * that subclasses override to check, prepare and run their effect. Only TypeName, Slot, Tick and
 * Index are written to JSON. Events, the callback, the execution flag and the system reference are
 * left out, so a deserialized command has them unset until they are assigned.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
	[Serializable]
	public class BaseAISystemCommand
	{
	    [JsonProperty("type_name")] public string TypeName = "NONE";

	    [JsonIgnore] public List<AIEvent> OnEnqueueEvents;
	    [JsonIgnore] public List<AIEvent> OnExecuteEvents;

	    [JsonProperty("slot")] public int Slot;
	    [JsonIgnore] public bool AlreadyExecuted;
	    [JsonIgnore] public Action<bool> SuccessCallback;
	    [JsonProperty("tick")] public int Tick;
	    [JsonProperty("index")] public int Index;

	    [NonSerialized, JsonIgnore]
	    public AISystem _aiSystem;

	    public BaseAISystemCommand()
	    {
	    }

	    public BaseAISystemCommand(int tick, int slot, AISystem aiSystem, List<AIEvent> onEnqueueEvents, List<AIEvent> onExecuteEvents)
	    {
	        Index = AISystem.Instance.GetNextCommandIndex(1);
	        Slot = slot;
	        Tick = tick;
	        _aiSystem = aiSystem;
	        OnEnqueueEvents = onEnqueueEvents;
	        OnExecuteEvents = onExecuteEvents;
	    }

	    /// <summary>
	    /// Ordering key: the base uses Index alone, and subclasses may add an offset to it.
	    /// </summary>
	    public virtual int SortIndex
	    {
	        get
	        {
	            return Index;
	        }
	    }

        [JsonIgnore]
		public virtual bool CanBeUserGenerated
		{
		    get
		    {
		        return false;
		    }
		}

		public virtual void AddedForExecute()
		{
		}

	    public virtual bool CanExecute()
	    {
	        return true;
	    }

        public virtual void Execute()
        {
        }
	}
}
