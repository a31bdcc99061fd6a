using System;
using System.Collections.Generic;
using System.Globalization;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>
    /// An observable numeric variable (a game variable: resource amount, timer, layout size...).
    /// The value is read as a float whatever the stored kind (CalcVarInt keeps an int, CalcVarFloat a float).
    /// Value listeners are called after every change of the value (never when the new value equals the old one)
    /// with the old and the new value.
    /// </summary>
    public abstract class CalcVarBase
    {
        public delegate void SetValueListener(CalcVarBase calcVar, float oldValue, float newValue);

        private class ListenerEntry
        {
            public ulong myId;
            public SetValueListener myListener;
            public bool myRemoved;
        }

        private static ulong ourNextListenerId = 1;

        private readonly Str myName;
        private List<ListenerEntry> myListeners;

        /// <summary>
        /// range: the range text of the variable's data (e.g. GameResource "range"); it is accepted but does not
        /// limit the value (no caller reads it and its format is not known).
        /// </summary>
        protected CalcVarBase(Str name, string range)
        {
            myName = name ?? Str.Empty;
        }

        public Str getName()
        {
            return myName;
        }

        /// <summary>The current value.</summary>
        public abstract float getValue();

        /// <summary>The value the variable is created with and returns to on setDefaultValue().</summary>
        public abstract float getDefaultValue();

        public abstract void setValue(float value);

        public abstract void setValue(int value);

        /// <summary>Sets the value back to the default one (listeners are called if it changes).</summary>
        public abstract void setDefaultValue();

        public float asFloat()
        {
            return getValue();
        }

        public virtual void inc(float value = 1f)
        {
            setValue(getValue() + value);
        }

        public virtual void dec(float value = 1f)
        {
            setValue(getValue() - value);
        }

        /// <summary>Adds a listener called on every value change; returns the id to remove it with.</summary>
        public ulong addValueListener(SetValueListener listener)
        {
            if (myListeners == null)
            {
                myListeners = new List<ListenerEntry>();
            }

            ListenerEntry entry = new ListenerEntry();
            entry.myId = ourNextListenerId++;
            entry.myListener = listener;
            myListeners.Add(entry);
            return entry.myId;
        }

        public void removeValueListener(ulong id)
        {
            if (myListeners == null)
            {
                return;
            }

            for (int i = 0; i < myListeners.Count; i++)
            {
                if (myListeners[i].myId == id)
                {
                    myListeners[i].myRemoved = true;
                    myListeners.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls the listeners about a change. Listeners added during the call are not called this time;
        /// listeners removed during the call are not called any more.
        /// </summary>
        protected void notifyValueChanged(float oldValue, float newValue)
        {
            if (myListeners == null || myListeners.Count == 0)
            {
                return;
            }

            ListenerEntry[] listeners = myListeners.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!listeners[i].myRemoved)
                {
                    listeners[i].myListener(this, oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// A new variable from a number written as text: an integer text ("5", "-3") gives a CalcVarInt,
        /// any other number ("2.5") a CalcVarFloat. The value is also the default value.
        /// </summary>
        public static CalcVarBase createFromStringValue(Str name, string value)
        {
            string text = value == null ? string.Empty : value.Trim();

            int intValue;
            if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
            {
                return new CalcVarInt(name, intValue, intValue, string.Empty);
            }

            float floatValue;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                return new CalcVarFloat(name, floatValue, floatValue, string.Empty);
            }

            throw new FormatException("Variable " + (name == null ? "" : name.String) + ": not a number: \"" + value + "\"");
        }
    }
}
