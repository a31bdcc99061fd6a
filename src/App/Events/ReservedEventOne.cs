namespace App.Events
{

public class ReservedEventOne : ni.events.AbstractEvent
{
}
}
