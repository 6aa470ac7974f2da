using System.Collections.Generic;

/// <summary>
/// GameLevelHelper's selections with their lower and upper bounds (percent) given by the caller.
/// </summary>
public static class GameLevelHelperv2
{
    /// <summary>
    /// The random source for the selections; null takes a new one.
    /// </summary>
    public static void setup(System.Random random)
    {
        GameLevelHelper.random = random ?? new System.Random();
    }

    public static List<double> GetCameraValid(List<double> notes, int trackIndex, float lower, float upper)
    {
        return GameLevelHelper.SelectCamera(notes, trackIndex, lower, upper);
    }

    public static List<double> GetSmallAtChainValid(List<double> notes, int trackIndex, float maxSmallRespect, float defaultStep, float lower, float upper)
    {
        return GameLevelHelper.SelectSmallAtChain(notes, trackIndex, maxSmallRespect, defaultStep, lower, upper);
    }

    public static List<double> GetSmallValid(List<double> notes, List<double> smallChains, int trackIndex, float maxSmallRespect, float lower, float upper)
    {
        return GameLevelHelper.SelectSmall(notes, smallChains, trackIndex, maxSmallRespect, lower, upper);
    }

    public static List<double> GetJumpValid(List<double> notes, List<double> smalls, int trackIndex, float minJumpRespect, float lower, float upper)
    {
        return GameLevelHelper.SelectJump(notes, smalls, trackIndex, minJumpRespect, lower, upper);
    }
}
