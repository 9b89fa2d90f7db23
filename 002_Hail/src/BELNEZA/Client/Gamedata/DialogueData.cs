/*
 * Stores dialogue lines, each with a speaker, portraits, background, effects and line speed, and
 * returns all lines sharing one ID ordered by their seq value. GetDialogueSequence relies on
 * DialogueData.CompareTo for that ordering.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class DialogueWrapper : BaseGameData<DialogueData, string>
    {
        public List<DialogueData> GetDialogueSequence(string id) {
            List<DialogueData> dlg = FindMultipleByPK(id);
            // Sorts in place by Sequence, ascending. List.Sort is not stable, so lines with equal
            // Sequence may come back in any order.
            dlg.Sort();
            return dlg;
        }
    }

    public class DialogueData : IComparable<DialogueData> 
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("dialogue")]
        public string Dialogue;

        [JsonProperty("background")]
        public string Background;

        [JsonProperty("seq")]
        public int Sequence;

        [JsonProperty("speaker")]
        public string Speaker;

        [JsonProperty("port_left_back")]
        public string PortraitLeftBack;

        [JsonProperty("port_left_front")]
        public string PortraitLeftFront;

        [JsonProperty("port_right_front")]
        public string PortraitRightFront;

        [JsonProperty("port_right_back")]
        public string PortraitRightBack;

        [JsonProperty("line_speed")]
        public float LineSpeed;

        [JsonProperty("effect")]
        public string Effect;

        [JsonProperty("slide_transitions")]
        public List<string> SlideTransitions;

        [JsonProperty("override_name")]
        public string OverrideName;

        /// <summary>
        /// A null other counts as smaller, so nulls sort first. Example: Sequence 3 against 5 gives
        /// -2, which places 3 before 5.
        /// </summary>
        public int CompareTo(DialogueData other) {
            if(other == null) {
                return 1;
            }

            return (this.Sequence - other.Sequence);
        }
    }
}
