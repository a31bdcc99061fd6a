namespace App.Events
{

public class ReservedEventThree : ni.events.AbstractEvent
{
}
}
