/*
 * Attribute that can be placed once on a class to give it a label, a category and an integer
 * parameter. Both stat constructors store the stat number in Parameter and set the category to
 * STAT. The label-only constructor leaves Category at its enum default and Parameter at zero.
 */
using System;

namespace BELNEZA.Simulation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class AICommandsAttribute : Attribute
    {
        public string Label = String.Empty;
        public int Parameter = 0;
        public AICommandCategory Category;

        public AICommandsAttribute(string label)
        {
            this.Label = label;
        }

        public AICommandsAttribute(string label, AICommandCategory category)
        {
            this.Label = label;
            this.Category = category;
        }

        public AICommandsAttribute(string label, StatTypes statType)
        {
            this.Label = label;
            this.Parameter = (int)statType;
            this.Category = AICommandCategory.STAT;
        }

        /// <summary>
        /// Takes the stat as a plain int, so a number with no matching StatTypes member is stored
        /// unchanged.
        /// </summary>
        public AICommandsAttribute(string label, int statType)
        {
            this.Label = label;
            this.Parameter = statType;
            this.Category = AICommandCategory.STAT;
        }

        public string GetLabel()
        {
            return Label;
        }
    }
}
