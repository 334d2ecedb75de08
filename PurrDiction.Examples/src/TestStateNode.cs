/// <summary>
/// Declares a class holding only an empty nested State struct.
/// </summary>
public class TestStateNode
{
    public struct State
    {
    }
}
