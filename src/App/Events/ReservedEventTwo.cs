namespace App.Events
{

public class ReservedEventTwo : ni.events.AbstractEvent
{
}
}
