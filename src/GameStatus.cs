/// <summary>
/// The game's phase, which GameUIManager moves through as a stage loads, plays and pauses.
/// </summary>
public enum GameStatus
{
    MENU,
    LOADING,
    PLAYING,
    PAUSE,
    GAMEOVER
}
