/*
 * An event carrying no fields; its type alone is the message.
 */
namespace App.Events
{

public class FullScreenChangedEvent : ni.events.AbstractEvent
{
}
}
