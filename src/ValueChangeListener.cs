/*
 * Holds a value and raises OnVariableChange only when the setter receives a value that the default
 * equality comparer sees as different.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project
{
    public class ValueChangeListener<T>
    {
        private T m_value;
        public delegate void OnValueChangeDelegate(T newVal);
        public event OnValueChangeDelegate OnVariableChange;

        public T Value
        {
            get { return this.m_value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value))
                {
                    return;
                }

                // Handlers run before m_value is assigned, so reading Value inside a handler still
                // returns the old value.
                if (OnVariableChange != null)
                {
                    OnVariableChange(value);
                }
                m_value = value;
            }
        }
    }
}
