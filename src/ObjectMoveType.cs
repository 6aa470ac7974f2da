/// <summary>
/// Two movement kinds, STAR and CIRCLE, with the implicit values 0 and 1.
/// </summary>
public enum ObjectMoveType
{
    STAR,
    CIRCLE
}
