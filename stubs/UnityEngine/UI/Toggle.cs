// Stand-in for Unity's engine (not Unity): Toggle and ToggleGroup, with Unity's rules for turning
// toggles on and off; no graphic effects are played.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public Graphic graphic;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private ToggleGroup m_Group;

        [SerializeField]
        private bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        /// <summary>
        /// A new value fires onValueChanged; turning on inside a group turns the group's other
        /// toggles off, and the last toggle on in a group stays on.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                m_Group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
            }
            if (newGroup != null && m_IsOn && IsActive())
            {
                newGroup.NotifyToggleOn(this);
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                // There is no allowSwitchOff here, so the group acts as Unity does with it false
                // (its default): turning off the last toggle that is on turns it straight back on.
                if (m_IsOn || !m_Group.AnyTogglesOn())
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    /// <summary>
    /// Unlike this stub, Unity's ToggleGroup turns a toggle on when it starts or is enabled with
    /// none on and switch-off not allowed.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized]
        protected List<Toggle> m_Toggles = new List<Toggle>();

        /// <summary>
        /// Turns every other toggle of the group off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
            {
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
            }
            for (int i = 0; i < m_Toggles.Count; i++)
            {
                if (m_Toggles[i] == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    m_Toggles[i].isOn = false;
                }
                else
                {
                    m_Toggles[i].SetIsOnWithoutNotify(false);
                }
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Find(x => x.isOn) != null;
        }
    }
}
