using System;
using System.Collections.Generic;
using SimpleJSON;

namespace common.pointcut
{
    /// <summary>
    /// Ad pointcuts by id, defined in Resources/Bin_unenc/Pointcut.json. There is no ad SDK: showing
    /// an ad calls the show callback at once and the trigger (true) and complete (reward type and
    /// count) callbacks in a later Update, a plain stand-in for the ad service. A pointcut that does
    /// not show calls nothing.
    /// </summary>
    public class PointcutMgr
    {
        Dictionary<string, Pointcut> pointcuts = new Dictionary<string, Pointcut>();
        List<Action> results = new List<Action>();

        public void Initialize()
        {
            pointcuts.Clear();
            results.Clear();
            foreach (KeyValuePair<string, JSONNode> e in JsonDataReader.ReadJsonFile("Bin_unenc/Pointcut", true))
            {
                var definition = new Pointcut.Definition();
                definition.reach = e.Value["reach"].AsInt;
                definition.triggerReach = e.Value["triggerReach"].AsInt;
                definition.rewardType = e.Value["rewardType"].AsInt;
                definition.rewardCount = e.Value["rewardCount"].AsInt;
                var limitations = e.Value["limitations"] as JSONClass;
                if (limitations != null)
                {
                    foreach (KeyValuePair<string, JSONNode> l in limitations)
                    {
                        definition.limitations[l.Key] = l.Value.AsInt;
                    }
                }
                pointcuts[e.Key] = new Pointcut(definition);
            }
        }

        /// <summary>
        /// Delivers the results of the ads shown before this call.
        /// </summary>
        public void Update()
        {
            var due = results;
            results = new List<Action>();
            foreach (var result in due)
            {
                result();
            }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public Pointcut GetPointcut(string id)
        {
            Pointcut pointcut;
            pointcuts.TryGetValue(id, out pointcut);
            return pointcut;
        }

        /// <summary>
        /// values gets the pointcut's limitations to update first; then the ad shows if the pointcut
        /// could show, else the entry counts. An unknown id is ignored.
        /// </summary>
        public void EnterPoint(string id, Action<Dictionary<string, ILimitation>> values, Action onShow,
            Action<bool> onTrigger, Action<int, int> onComplete)
        {
            var pointcut = GetPointcut(id);
            if (pointcut == null)
            {
                return;
            }

            values(pointcut.limitations);
            if (pointcut.CouldShow())
            {
                Show(pointcut, onShow, onTrigger, onComplete);
            }
            else
            {
                ++pointcut.reach;
            }
        }

        /// <summary>
        /// Shows the ad at once, whatever its reach and limitations, while it may still show (triggerReach).
        /// </summary>
        public void TriggerPointcut(string id, Action onShow, Action<bool> onTrigger, Action<int, int> onComplete)
        {
            var pointcut = GetPointcut(id);
            if (pointcut != null && pointcut.triggerReach < pointcut.definition.triggerReach)
            {
                Show(pointcut, onShow, onTrigger, onComplete);
            }
        }

        void Show(Pointcut pointcut, Action onShow, Action<bool> onTrigger, Action<int, int> onComplete)
        {
            pointcut.reach = 0;
            ++pointcut.triggerReach;
            onShow();
            results.Add(() =>
            {
                onTrigger(true);
                onComplete(pointcut.definition.rewardType, pointcut.definition.rewardCount);
            });
        }
    }
}
