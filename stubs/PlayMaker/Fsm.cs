// Stand-in for the PlayMaker plug-in's Fsm and action types (not PlayMaker): a host plays an action with its Fsm set.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public Fsm(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; private set; }

        // The owner's object: nothing here picks another GameObject.
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault) => GameObject;
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; set; }

        public bool Finished { get; set; }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public void Finish()
        {
            Finished = true;
        }
    }

    public class FsmOwnerDefault
    {
    }

    public class FsmFloat
    {
        public float Value { get; set; }
        public bool IsNone { get; set; }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }

    public class FsmBool
    {
        public bool Value { get; set; }
        public bool IsNone { get; set; }

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { Value = value };
        }
    }

    public class FsmColor
    {
        public Color Value { get; set; }

        public static implicit operator FsmColor(Color value)
        {
            return new FsmColor { Value = value };
        }
    }

    public class FsmGameObject
    {
        public GameObject Value { get; set; }

        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { Value = value };
        }
    }

    /// <summary>
    /// Only two categories exist here, while PlayMaker's ActionCategory has many more, so an action
    /// that names any other category does not compile against this stub.
    /// </summary>
    public enum ActionCategory
    {
        GameObject,
        GUI,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        /// <summary>
        /// The category is thrown away in this stub, whereas PlayMaker's attribute keeps it so that
        /// it can be read back from the attribute.
        /// </summary>
        public ActionCategoryAttribute(ActionCategory category)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }
}
