using System.Collections.Generic;

namespace common.pointcut
{
    /// <summary>
    /// One ad pointcut: its definition from the data file and its running state.
    /// </summary>
    public class Pointcut
    {
        public class Definition
        {
            public int reach;         // entries before the ad may show
            public int triggerReach;  // how often the ad may show
            public Dictionary<string, int> limitations = new Dictionary<string, int>();  // target per name, e.g. shares needed
            public int rewardType;
            public int rewardCount;
        }

        public readonly Definition definition;
        public int reach;         // entries since the ad last showed
        public int triggerReach;  // times the ad has shown
        public Dictionary<string, ILimitation> limitations = new Dictionary<string, ILimitation>();

        public Pointcut(Definition definition)
        {
            this.definition = definition;
            foreach (var name in definition.limitations.Keys)
            {
                limitations[name] = new Limitation();
            }
        }

        /// <summary>
        /// True once enough entries were made, while the ad may still show and every limitation
        /// has reached its target.
        /// </summary>
        public bool CouldShow()
        {
            if (reach < definition.reach || triggerReach >= definition.triggerReach)
            {
                return false;
            }

            foreach (var target in definition.limitations)
            {
                if (limitations[target.Key].currentValue < target.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
