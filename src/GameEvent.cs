// Base class of everything sent through Events.
public class GameEvent
{
}
