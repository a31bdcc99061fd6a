/*
 * A data-less event type: listeners tell it apart only by its class.
 */
namespace App.Events
{

public class DisplaySizeChangedEvent : ni.events.AbstractEvent
{
}
}
