/// <summary>
/// Kinds of map tile. START and END sit below NORMAL (roads); ACTION and above are taps: the
/// turns UP, LEFTUP and RIGHTUP first of all.
/// </summary>
public enum MapType
{
    START = -2,
    END = -1,
    NORMAL = 0,
    ACTION = 1,
    UP = 2,
    LEFTUP = 3,
    RIGHTUP = 4,
    LEFT = 5,
    RIGHT = 6,
    DOWN = 7,
    JUMP = 8,
    SMALL = 9
}
