using UnityEngine;

namespace common
{
    /// <summary>
    /// Settings asset loaded from Resources by the type's name; without one a new instance with the
    /// default values is used.
    /// </summary>
    public class ScriptableConfig<T> : ScriptableObject where T : ScriptableConfig<T>
    {
        static T instance_;

        public static T instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = Resources.Load<T>(typeof(T).Name);
                    if (instance_ == null)
                    {
                        instance_ = ScriptableObject.CreateInstance<T>();
                    }
                }
                return instance_;
            }
        }
    }
}
