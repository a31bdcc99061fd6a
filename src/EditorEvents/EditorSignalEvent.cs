/*
 * Event type with no payload, built with AbstractEvent's base constructor.
 */
using UnityEngine;

namespace EditorEvents
{
    public class EditorSignalEvent : ni.events.AbstractEvent
    {
        public EditorSignalEvent() : base() { }
    }
}
