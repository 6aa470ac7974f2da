using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Level design: which notes of a song become camera turns, narrow (small) roads and jumps, and
/// how fast the heading is corrected. Each selector takes a share of the notes that can carry
/// the feature, between a lower and an upper bound in percent: the bounds grow with the track's
/// level, and the share moves from the lower bound to the upper one over the first tracks.
/// </summary>
public static class GameLevelHelper
{
    public static bool Active;

    internal static System.Random random = new System.Random();

    /// <summary>Tracks after which the upper bound applies.</summary>
    const float tracksToUpper = 20f;

    static int Level => GameUIManager.curTrack != null ? Mathf.Max(GameUIManager.curTrack.level, 0) : 0;

    /// <summary>
    /// Seconds the heading takes to turn fully towards the next tap: longer on later tracks and
    /// higher levels.
    /// </summary>
    public static float GetAutoCorrect(int trackIndex)
    {
        return 0.5f + 1.5f * Progress(trackIndex) + 0.1f * Level;
    }

    /// <summary>
    /// Per star collected (0 to 3), the thousandths of GetAutoCorrect taken off: a checkpoint
    /// eases the run, less so on higher levels.
    /// </summary>
    public static float[] GetDeltaLevels()
    {
        float step = Mathf.Max(150 - 25 * Level, 0);
        return new float[] { 0, step, 2 * step, 3 * step };
    }

    public static List<double> GetCameraValid(List<double> notes, int trackIndex)
    {
        return SelectCamera(notes, trackIndex, 3f * Level, 6f * Level);
    }

    /// <summary>
    /// playerStep is the time the player takes over one unit of road: the narrow road's corner
    /// needs it on top of maxSmallRespect.
    /// </summary>
    public static List<double> GetSmallAtChainValid(List<double> notes, int trackIndex, float maxSmallRespect, float defaultStep, float playerStep)
    {
        return SelectSmallAtChain(notes, trackIndex, maxSmallRespect + playerStep, defaultStep, 0f, 6f * Level);
    }

    /// <summary>
    /// lower and upper give back the bounds used.
    /// </summary>
    public static List<double> GetSmallValid(List<double> notes, List<double> smallChains, int trackIndex, float maxSmallRespect, out float lower, out float upper)
    {
        lower = 0f;
        upper = 9f * Level;
        return SelectSmall(notes, smallChains, trackIndex, maxSmallRespect, lower, upper);
    }

    public static List<double> GetJumpValid(List<double> notes, List<double> smalls, int trackIndex, float minJumpRespect, out float lower, out float upper)
    {
        lower = 2f * Level;
        upper = 12f * Level;
        return SelectJump(notes, smalls, trackIndex, minJumpRespect, lower, upper);
    }

    internal static float Progress(int trackIndex)
    {
        return Mathf.Clamp01(trackIndex / tracksToUpper);
    }

    /// <summary>
    /// Camera turns start once the first sixth of the song has passed.
    /// </summary>
    internal static List<double> SelectCamera(List<double> notes, int trackIndex, float lower, float upper)
    {
        double start = notes.LastOrDefault() / 6;
        return Pick(notes.Where(n => n > start).ToList(), trackIndex, lower, upper);
    }

    /// <summary>
    /// The note after a chain of at least three quick notes, when the road to it is long enough
    /// to narrow.
    /// </summary>
    internal static List<double> SelectSmallAtChain(List<double> notes, int trackIndex, float respect, float defaultStep, float lower, float upper)
    {
        var candidates = new List<double>();
        if (notes.Count > 1)
        {
            var chainEnds = MidiUtils.GetNoteChains(notes, defaultStep).Where(c => c.Count >= 3).Select(c => c.Last()).ToList();
            for (int i = 1; i < notes.Count; i++)
            {
                if (chainEnds.Contains(notes[i - 1]) && notes[i] - notes[i - 1] >= respect)
                {
                    candidates.Add(notes[i]);
                }
            }
        }
        return Pick(candidates, trackIndex, lower, upper);
    }

    /// <summary>
    /// Other notes whose road is long enough to narrow.
    /// </summary>
    internal static List<double> SelectSmall(List<double> notes, List<double> smallChains, int trackIndex, float respect, float lower, float upper)
    {
        var candidates = new List<double>();
        for (int i = 1; i < notes.Count; i++)
        {
            if (notes[i] - notes[i - 1] >= respect && !smallChains.Contains(notes[i]))
            {
                candidates.Add(notes[i]);
            }
        }
        return Pick(candidates, trackIndex, lower, upper);
    }

    /// <summary>
    /// Notes followed by a road long enough for the jump, and that are not narrow.
    /// </summary>
    internal static List<double> SelectJump(List<double> notes, List<double> smalls, int trackIndex, float respect, float lower, float upper)
    {
        var candidates = new List<double>();
        for (int i = 1; i < notes.Count - 1; i++)
        {
            if (notes[i + 1] - notes[i] >= respect && !smalls.Contains(notes[i]) && !smalls.Contains(notes[i + 1]))
            {
                candidates.Add(notes[i]);
            }
        }
        return Pick(candidates, trackIndex, lower, upper);
    }

    /// <summary>
    /// A random share of the candidates, in time order.
    /// </summary>
    static List<double> Pick(List<double> candidates, int trackIndex, float lower, float upper)
    {
        float rate = Mathf.Clamp(Mathf.Lerp(lower, upper, Progress(trackIndex)), 0, 100) / 100f;
        int count = Mathf.RoundToInt(candidates.Count * rate);
        return candidates.OrderBy(x => random.Next()).Take(count).OrderBy(x => x).ToList();
    }
}
