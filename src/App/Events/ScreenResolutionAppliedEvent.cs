/*
 * A marker event with no data, recognised by its type only.
 */
namespace App.Events
{

public class ScreenResolutionAppliedEvent : ni.events.AbstractEvent
{
}
}
