/*
 * Converts a list of note onset times into a road layout of PlayerState entries, and turns the
 * same notes into per-track analysis figures. The three generators share one pipeline. They drop
 * notes that follow the last kept note too closely, pad the kept times with a lead-in one second
 * earlier and a tail two seconds later, and walk the times adding a NORMAL entry and a direction
 * entry for each, where repeating the previous direction marks a jump. They then trim the padded
 * start. MidiToStepsCode chooses jumps and small roads with counters per third of the song, while
 * the v1 and v2 variants and MidiAnalysisForGameLevel look them up in time lists from
 * GameLevelHelper or GameLevelHelperv2. The generators also write into the shared
 * GameUIManager.GameConfig and set GameLevelHelper.Active, so those values persist after a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MidiToGame
{
    /// <summary>
    /// Sets the gap a jump needs: (jumpDistance + 1) / (playerSpeed * 60). At playerSpeed 0.145
    /// that is 3.85 / 8.7, about 0.44 s between a note and the next.
    /// </summary>
    public static float jumpDistance = 2.85f;

    /// <summary>
    /// Read only by the defaultSpeed initializer.
    /// </summary>
    private static float maxSpeed = 0.17f;

    /// <summary>
    /// The v1 and v2 generators overwrite this with their parameter. defaultSpeed has already been
    /// computed from the starting value when the type was initialised, so the overwrite does not
    /// change defaultSpeed.
    /// </summary>
    private static float minSpeed = 0.12f;

    /// <summary>
    /// (0.17 + 0.12) * 0.5 = 0.145. The derived step 1 / (60 * 0.145) is about 0.115 s, which is
    /// the minimum gap used by the analysis filters.
    /// </summary>
    private static float defaultSpeed = (maxSpeed + minSpeed) * 0.5f;

    /// <summary>
    /// The generator filters drop any note at or before this time, even when its gap is large
    /// enough.
    /// </summary>
    private static float noteTimeBegin = 1f;

    /// <summary>
    /// Builds the layout with in-method rules. The song is split into three sections by the star
    /// points. Each section sets how many plain steps must pass before a jump or a small road is
    /// allowed. In easy mode, a cap limits small roads and a combo of forced jumps can block
    /// further repeats.
    /// </summary>
    public static List<PlayerState> MidiToStepsCode(List<NoteData> noteData, float playerSpeed, float minSpeed)
    {
        GameLevelHelper.Active = false;
        // Section boundaries are fractions of the song's end time. Config percentages are scaled
        // by 0.01, so a pointStar of {40, 70} gives 0.4 and 0.7.
        double firstStarPoint = 0.4;
        double secondStarPoint = 0.7;
        if (GameUIManager.GameConfig != null && GameUIManager.GameConfig.pointStar != null && GameUIManager.GameConfig.pointStar.Length >= 2)
        {
            firstStarPoint = GameUIManager.GameConfig.pointStar[0] * 0.01;
            secondStarPoint = GameUIManager.GameConfig.pointStar[1] * 0.01;
        }
        // These defaults are written back into the shared config rather than into locals, so later
        // calls and other readers see them too.
        if (GameUIManager.GameConfig.smallRoadRatePerStar == null || GameUIManager.GameConfig.smallRoadRatePerStar.Length == 0)
        {
            GameUIManager.GameConfig.smallRoadRatePerStar = new int[] { 10, 6, 3 };
        }
        if (GameUIManager.GameConfig.minDistanceForSmallRoad <= 0f)
        {
            GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        }
        if (GameUIManager.GameConfig.jumpRatePerStar == null || GameUIManager.GameConfig.jumpRatePerStar.Length == 0)
        {
            GameUIManager.GameConfig.jumpRatePerStar = new int[] { 1, 1, 1 };
        }
        List<PlayerState> targetMap = new List<PlayerState>();
        // The last note's time serves as song length. progress below is a percentage of it.
        float totalTime = noteData.LastOrDefault().atTime;
        System.Random random = new System.Random();
        // Both steps are 1 / (60 * speed), so a faster speed gives a smaller step. For example,
        // 0.17 gives about 0.098 and 0.12 gives about 0.139.
        float playerStep = 1f / (60f * playerSpeed);
        float minSpeedStep = 1f / (60f * minSpeed);
        List<double> stepNotes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        // Keeps a note only when its gap to the last kept note exceeds a threshold that varies
        // with song progress. The gap is measured to the last kept note, not to the previous raw
        // note, so a dropped note never shortens the next gap.
        foreach (NoteData item in noteData)
        {
            if (stepNotes.Count > 0)
            {
                prevNote = stepNotes[stepNotes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float progress = 100f * currentNote / totalTime;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(progress);
            // Interpolates from minSpeedStep (percent 0) to playerStep (percent 100). With
            // minSpeedStep 0.139, playerStep 0.115 and percent 50, the threshold is 0.139 - 0.024
            // * 0.5 = 0.127 s.
            float msPerNote = minSpeedStep + (playerStep - minSpeedStep) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                // minStep tracks the smallest accepted gap and is only logged.
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                stepNotes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + stepNotes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\nmax: " + playerStep.ToString("0.000") + "   min: " + minSpeedStep.ToString("0.000") + "   msPerNote: " + msPerNote.ToString("0.000") + " progress: " + progress.ToString("0.0") + "   timePerNotePercent: " + timePerNotePercent);
        }
        Debug.Log(string.Join("\t", stepNotes.Select(x => x.ToString()).ToArray()));
        // Adds a lead-in time one second before the first kept note and a tail time two seconds
        // after the last one. Both become map entries, and the lead-in entry is trimmed off at the
        // end.
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + playerStep.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        // stepsSinceJump counts non-jump steps since the last jump. jumpMax is how many such steps
        // must pass before the next jump. smallOffset counts non-jump steps since the last small
        // road, and combo counts forced jumps in the current section.
        int stepsSinceJump = 0;
        int jumpMax = GameUIManager.GameConfig.jumpRatePerStar[0];
        bool isSmall = false;
        int smallOffset = 0;
        float treeLevel = GameUIManager.curTrack.level;
        float combo = 0f;
        float smallTreeMax = GameUIManager.curTrack.level - 2f;
        float smallTreeCount = 0f;
        int trackType = 0;
        float zValue = 0.4f;
        for (int i = 0; i < stepNotes.Count; i++)
        {
            // The last time has no successor. The sentinel 10000 makes its gap large, so the gap
            // alone never blocks a jump there.
            double nextNote = ((i + 1 >= stepNotes.Count) ? 10000.0 : stepNotes[i + 1]);
            // Direction entries are those at or above UP. The previous direction defaults to UP
            // when none exists yet.
            PlayerState lastRealStep = targetMap.LastOrDefault(c => c.mapType >= MapType.UP);
            MapType prevTargetStep = lastRealStep != null ? lastRealStep.mapType : MapType.UP;
            // A small road needs all of these: none already pending, not the tail time, a previous
            // direction entry that was not a jump, and enough time since it. With
            // minDistanceForSmallRoad 3 and playerStep 0.115, the required time is about 0.345 s.
            bool canBeSmall = !isSmall && i < stepNotes.Count - 1 && lastRealStep != null && !lastRealStep.isJump && GameUIManager.GameConfig.minDistanceForSmallRoad * playerStep <= stepNotes[i] - lastRealStep.atTime;
            // prevNote still holds the kept note seen at the start of the last filter iteration,
            // which is near the song's end. So this tests whether the time lies in the first 40%
            // (by default) of the song.
            if (stepNotes[i] < firstStarPoint * prevNote)
            {
                // Outside easy mode the cap is ignored. smallRoadRatePerStar[0] sets how many
                // plain steps must pass between small roads in this section.
                if (canBeSmall && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[0])
                {
                    smallOffset = 0;
                    isSmall = true;
                    smallTreeCount += 1f;
                }
                treeLevel = GameUIManager.curTrack.level;
                // The cap grows with the section reached. For level 5, it is floor(5 * 0.4 * 1) =
                // 2 while trackType is 0, and 4 once trackType is 1.
                smallTreeMax = Mathf.FloorToInt((float)GameUIManager.curTrack.level * zValue * (trackType + 1));
            }
            else if (stepNotes[i] < secondStarPoint * prevNote)
            {
                // Entering the middle section from the first resets combo and advances trackType.
                // trackType only reaches 2 if it passes through 1.
                if (trackType == 0)
                {
                    combo = 0f;
                    trackType = 1;
                }
                // Mathf.Min clamps the index, so a shorter rate array reuses its last value.
                if (canBeSmall && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(1, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
                {
                    smallOffset = 0;
                    isSmall = true;
                    smallTreeCount += 1f;
                }
                treeLevel = GameUIManager.curTrack.level + 1f;
                smallTreeMax = Mathf.FloorToInt((float)GameUIManager.curTrack.level * zValue * (trackType + 1));
            }
            else
            {
                if (trackType == 1)
                {
                    combo = 0f;
                    trackType = 2;
                }
                if (canBeSmall && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(2, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
                {
                    smallOffset = 0;
                    isSmall = true;
                    smallTreeCount += 1f;
                }
                treeLevel = GameUIManager.curTrack.level + 2f;
                smallTreeMax = Mathf.FloorToInt((float)GameUIManager.curTrack.level * zValue * (trackType + 1));
            }
            // Only these three directions are ever produced.
            List<MapType> allSteps = new List<MapType>
            {
                MapType.UP,
                MapType.LEFTUP,
                MapType.RIGHTUP
            };
            // After a left or right diagonal, the opposite diagonal is dropped, so a turn never
            // flips straight from one diagonal to the other. After UP, all three stay.
            if (prevTargetStep == MapType.UP)
            {
                allSteps.Remove(MapType.DOWN);
            }
            else if (prevTargetStep == MapType.LEFT || prevTargetStep == MapType.LEFTUP)
            {
                allSteps.Remove(MapType.RIGHT);
                allSteps.Remove(MapType.RIGHTUP);
            }
            else if (prevTargetStep == MapType.RIGHT || prevTargetStep == MapType.RIGHTUP)
            {
                allSteps.Remove(MapType.LEFT);
                allSteps.Remove(MapType.LEFTUP);
            }
            // Removing the previous direction rules out a jump. That happens in easy mode once
            // combo reaches treeLevel, before any direction exists, when the gap to the next time
            // is shorter than the jump gap, or while fewer than jumpMax plain steps have passed.
            if ((combo >= treeLevel && GameUIManager.easyMode) || lastRealStep == null || ((jumpDistance + 1f) / (playerSpeed * 60f) >= nextNote - stepNotes[i]) || stepsSinceJump < jumpMax)
            {
                allSteps.Remove(prevTargetStep);
            }
            // Picks a direction at random from what is left.
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            // A jump is not random. Whenever the previous direction survived the removal, it
            // replaces the random pick and combo grows.
            if (stepsSinceJump >= jumpMax && allSteps.Contains(prevTargetStep))
            {
                nextTargetStep = prevTargetStep;
                combo += 1f;
            }
            // Every time after the first gets a NORMAL entry that carries the pending small flag.
            // The flag is cleared at once, so the direction entry added next has it false.
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)stepNotes[i],
                    isSmall = isSmall
                });
                isSmall = false;
            }
            // At the lead-in time, the single entry is NORMAL rather than a direction. isJump is
            // true exactly when the direction repeats.
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)stepNotes[i],
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall
            });
            // After a jump, the counter restarts. The wait before the next jump is read from
            // jumpRatePerStar for the section the time falls in, clamped like the small-road
            // rates.
            if (nextTargetStep == prevTargetStep)
            {
                stepsSinceJump = 0;
                if (stepNotes[i] < firstStarPoint * prevNote)
                {
                    jumpMax = GameUIManager.GameConfig.jumpRatePerStar[0];
                }
                else if (stepNotes[i] < secondStarPoint * prevNote)
                {
                    jumpMax = GameUIManager.GameConfig.jumpRatePerStar[Mathf.Min(1, GameUIManager.GameConfig.jumpRatePerStar.Length - 1)];
                }
                else
                {
                    jumpMax = GameUIManager.GameConfig.jumpRatePerStar[Mathf.Min(2, GameUIManager.GameConfig.jumpRatePerStar.Length - 1)];
                }
            }
            else
            {
                // Only non-jump steps advance the jump and small-road counters.
                stepsSinceJump++;
                smallOffset++;
            }
        }
        // Scans up to ten leading entries and remembers the last NORMAL before the first direction
        // entry. In the layout above, entry 0 is the lead-in and entry 1 is the first real note's
        // NORMAL. So the scan normally stops at entry 2 with removeOffset 1, and the lead-in is
        // removed.
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if (targetMap[j].mapType >= MapType.UP)
            {
                break;
            }
            if (targetMap[j].mapType == MapType.NORMAL)
            {
                removeOffset = j;
            }
        }
        Debug.Log("remove: " + removeOffset + "   " + targetMap[removeOffset].atTime);
        for (int k = 0; k < removeOffset; k++)
        {
            targetMap.RemoveAt(0);
        }
        // Drops trailing NORMAL entries. The tail time ends with a direction entry, so this
        // usually removes nothing.
        for (int l = targetMap.Count - 1; l > 0; l--)
        {
            if (targetMap[l].mapType != MapType.NORMAL)
            {
                break;
            }
            targetMap.RemoveAt(targetMap.Count - 1);
        }
        Debug.Log("[Game Level] OLD Version: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count(x => x.isSmall) + "  JUMP count: " + targetMap.Count(x => x.isJump));
        return targetMap;
    }

    /// <summary>
    /// Builds the layout from precomputed time lists. For each kept time, GameLevelHelper decides
    /// whether it is a jump, a small road or a camera point. The random choice only picks among the
    /// non-repeating directions.
    /// </summary>
    public static List<PlayerState> MidiToStepsCodev1(List<NoteData> noteData, int trackIndex, float playerSpeed, float minSpeed)
    {
        MidiToGame.minSpeed = minSpeed;
        // Set before the helper queries below, which run after it.
        GameLevelHelper.Active = true;
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        float totalTime = noteData.LastOrDefault().atTime;
        // defaultStep and maxSmallRespect use the fixed defaultSpeed of 0.145, not playerSpeed.
        // Only minJumpRespect follows the player's speed.
        float defaultStep = 1f / (60f * defaultSpeed);
        float playerStep = 1f / (60f * playerSpeed);
        float minSpeedStep = 1f / (60f * minSpeed);
        List<double> stepNotes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (stepNotes.Count > 0)
            {
                prevNote = stepNotes[stepNotes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(100f * currentNote / totalTime);
            float msPerNote = minSpeedStep + (playerStep - minSpeedStep) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                stepNotes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + stepNotes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + playerStep.ToString("0.000"));
        }
        if (stepNotes.Count == 0)
        {
            // No note to step on: the map's thread reports the load as failed.
            return null;
        }
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + playerStep.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        bool isSmall = false;
        // Overwrites any configured value, so every later reader sees 3.
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        // 3 / (0.145 * 60) = 3 / 8.7, about 0.345 s.
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / ((float)defaultSpeed * 60f);
        // Each list holds note times from stepNotes. The loop below tests membership by exact
        // value.
        List<double> camValids = GameLevelHelper.GetCameraValid(stepNotes, trackIndex);
        List<double> smallChains = GameLevelHelper.GetSmallAtChainValid(stepNotes, trackIndex, maxSmallRespect, defaultStep, playerStep);
        List<double> smallValids = GameLevelHelper.GetSmallValid(stepNotes, smallChains, trackIndex, maxSmallRespect, out _, out _);
        // The jump query receives both small-road lists joined together.
        List<double> jumpValids = GameLevelHelper.GetJumpValid(stepNotes, smallChains.Concat(smallValids).ToList(), trackIndex, minJumpRespect, out _, out _);
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault(c => c.mapType >= MapType.UP);
            MapType prevTargetStep = lastRealStep != null ? lastRealStep.mapType : MapType.UP;
            double stepNote = stepNotes[i];
            // Recomputed for each time, so a small flag never carries over between times as it
            // does in MidiToStepsCode.
            isSmall = smallValids.Contains(stepNote) || smallChains.Contains(stepNote);
            List<MapType> allSteps = new List<MapType>
            {
                MapType.UP,
                MapType.LEFTUP,
                MapType.RIGHTUP
            };
            if (prevTargetStep == MapType.UP)
            {
                allSteps.Remove(MapType.DOWN);
            }
            else if (prevTargetStep == MapType.LEFT || prevTargetStep == MapType.LEFTUP)
            {
                allSteps.Remove(MapType.RIGHT);
                allSteps.Remove(MapType.RIGHTUP);
            }
            else if (prevTargetStep == MapType.RIGHT || prevTargetStep == MapType.RIGHTUP)
            {
                allSteps.Remove(MapType.LEFT);
                allSteps.Remove(MapType.LEFTUP);
            }
            // A time not in the jump list may not repeat the previous direction. A time in it is
            // forced to repeat just below.
            if (!jumpValids.Contains(stepNote))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(stepNote))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)stepNote,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            // isCamera sits on the direction entry, while isSmall ends up on the NORMAL entry.
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)stepNote,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = camValids.Contains(stepNote)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if (targetMap[j].mapType >= MapType.UP)
            {
                break;
            }
            if (targetMap[j].mapType == MapType.NORMAL)
            {
                removeOffset = j;
            }
        }
        Debug.Log("remove: " + removeOffset + "   " + targetMap[removeOffset].atTime);
        for (int k = 0; k < removeOffset; k++)
        {
            targetMap.RemoveAt(0);
        }
        for (int l = targetMap.Count - 1; l > 0; l--)
        {
            if (targetMap[l].mapType != MapType.NORMAL)
            {
                break;
            }
            targetMap.RemoveAt(targetMap.Count - 1);
        }
        Debug.Log("----[Game Level] NEWEST Level: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count(x => x.isSmall) + "  JUMP count: " + targetMap.Count(x => x.isJump) + "  CAM count: " + targetMap.Count(x => x.isCamera));
        return targetMap;
    }

    /// <summary>
    /// Follows the same steps as MidiToStepsCodev1, but asks GameLevelHelperv2 for the time lists.
    /// It passes two extra numeric arguments to each query and does not pass playerStep.
    /// </summary>
    public static List<PlayerState> MidiToStepsCodev2(List<NoteData> noteData, int trackIndex, float playerSpeed, float minSpeed)
    {
        // Runs before any GameLevelHelperv2 query below.
        GameLevelHelperv2.setup(null);
        MidiToGame.minSpeed = minSpeed;
        GameLevelHelper.Active = true;
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        float totalTime = noteData.LastOrDefault().atTime;
        float defaultStep = 1f / (60f * defaultSpeed);
        float playerStep = 1f / (60f * playerSpeed);
        float minSpeedStep = 1f / (60f * minSpeed);
        List<double> stepNotes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (stepNotes.Count > 0)
            {
                prevNote = stepNotes[stepNotes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(100f * currentNote / totalTime);
            float msPerNote = minSpeedStep + (playerStep - minSpeedStep) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                stepNotes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + stepNotes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + playerStep.ToString("0.000"));
        }
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + playerStep.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        bool isSmall = false;
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / ((float)defaultSpeed * 60f);
        // The numeric pairs are passed as they stand. 72f / 3f, 108f / 3f and 144f / 3f evaluate
        // to 24, 36 and 48.
        List<double> camValids = GameLevelHelperv2.GetCameraValid(stepNotes, trackIndex, 12f, 24f);
        List<double> smallChains = GameLevelHelperv2.GetSmallAtChainValid(stepNotes, trackIndex, maxSmallRespect, defaultStep, 0f, 72f / 3f);
        List<double> smallValids = GameLevelHelperv2.GetSmallValid(stepNotes, smallChains, trackIndex, maxSmallRespect, 0f, 108f / 3f);
        List<double> jumpValids = GameLevelHelperv2.GetJumpValid(stepNotes, smallChains.Concat(smallValids).ToList(), trackIndex, minJumpRespect, 9f, 144f / 3f);
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault(c => c.mapType >= MapType.UP);
            MapType prevTargetStep = lastRealStep != null ? lastRealStep.mapType : MapType.UP;
            double stepNote = stepNotes[i];
            isSmall = smallValids.Contains(stepNote) || smallChains.Contains(stepNote);
            List<MapType> allSteps = new List<MapType>
            {
                MapType.UP,
                MapType.LEFTUP,
                MapType.RIGHTUP
            };
            if (prevTargetStep == MapType.UP)
            {
                allSteps.Remove(MapType.DOWN);
            }
            else if (prevTargetStep == MapType.LEFT || prevTargetStep == MapType.LEFTUP)
            {
                allSteps.Remove(MapType.RIGHT);
                allSteps.Remove(MapType.RIGHTUP);
            }
            else if (prevTargetStep == MapType.RIGHT || prevTargetStep == MapType.RIGHTUP)
            {
                allSteps.Remove(MapType.LEFT);
                allSteps.Remove(MapType.LEFTUP);
            }
            if (!jumpValids.Contains(stepNote))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(stepNote))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)stepNote,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)stepNote,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = camValids.Contains(stepNote)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if (targetMap[j].mapType >= MapType.UP)
            {
                break;
            }
            if (targetMap[j].mapType == MapType.NORMAL)
            {
                removeOffset = j;
            }
        }
        Debug.Log("remove: " + removeOffset + "   " + targetMap[removeOffset].atTime);
        for (int k = 0; k < removeOffset; k++)
        {
            targetMap.RemoveAt(0);
        }
        for (int l = targetMap.Count - 1; l > 0; l--)
        {
            if (targetMap[l].mapType != MapType.NORMAL)
            {
                break;
            }
            targetMap.RemoveAt(targetMap.Count - 1);
        }
        Debug.Log("----[Game Level] NEWEST Level: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count(x => x.isSmall) + "  JUMP count: " + targetMap.Count(x => x.isJump) + "  CAM count: " + targetMap.Count(x => x.isCamera));
        return targetMap;
    }

    /// <summary>
    /// Repeats the v1 layout build for a given track, counting small-road and chain times along the
    /// way, and then returns an empty string.
    /// </summary>
    public static string MidiAnalysisForGameLevel(List<NoteData> noteData, Track track, float playerSpeed, float minSpeed)
    {
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        // This local shadows the static field with the same value, 0.145, so defaultStep is about
        // 0.115 s.
        float defaultSpeed = 0.145f;
        float defaultStep = 1f / (60f * defaultSpeed);
        float playerStep = 1f / (60f * playerSpeed);
        List<double> stepNotes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (stepNotes.Count > 0)
            {
                prevNote = stepNotes[stepNotes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            // Filters by that fixed step only. Unlike the generators, it has no one-second cutoff
            // and no threshold based on progress.
            if (currentStep > (double)defaultStep)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                stepNotes.Add(currentNote);
            }
            else
            {
                Debug.LogWarning("Note: " + stepNotes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + playerStep.ToString("0.000"));
            }
        }
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        bool isSmall = false;
        // Writes into the shared config, as the generators do.
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / (defaultSpeed * 60f);
        List<double> camValids = GameLevelHelper.GetCameraValid(stepNotes, track.index);
        List<double> smallChains = GameLevelHelper.GetSmallAtChainValid(stepNotes, track.index, maxSmallRespect, defaultStep, playerStep);
        List<double> smallValids = GameLevelHelper.GetSmallValid(stepNotes, smallChains, track.index, maxSmallRespect, out _, out _);
        List<double> jumpValids = GameLevelHelper.GetJumpValid(stepNotes, smallChains.Concat(smallValids).ToList(), track.index, minJumpRespect, out _, out _);
        int countSmall = 0;
        int countChain = 0;
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault(c => c.mapType >= MapType.UP);
            MapType prevTargetStep = lastRealStep != null ? lastRealStep.mapType : MapType.UP;
            double stepNote = stepNotes[i];
            isSmall = smallValids.Contains(stepNote) || smallChains.Contains(stepNote);
            // A time can be counted in both lists.
            if (smallValids.Contains(stepNote))
            {
                countSmall++;
            }
            if (smallChains.Contains(stepNote))
            {
                countChain++;
            }
            List<MapType> allSteps = new List<MapType>
            {
                MapType.UP,
                MapType.LEFTUP,
                MapType.RIGHTUP
            };
            if (prevTargetStep == MapType.UP)
            {
                allSteps.Remove(MapType.DOWN);
            }
            else if (prevTargetStep == MapType.LEFT || prevTargetStep == MapType.LEFTUP)
            {
                allSteps.Remove(MapType.RIGHT);
                allSteps.Remove(MapType.RIGHTUP);
            }
            else if (prevTargetStep == MapType.RIGHT || prevTargetStep == MapType.RIGHTUP)
            {
                allSteps.Remove(MapType.LEFT);
                allSteps.Remove(MapType.LEFTUP);
            }
            if (!jumpValids.Contains(stepNote))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(stepNote))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)stepNote,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)stepNote,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = camValids.Contains(stepNote)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if (targetMap[j].mapType >= MapType.UP)
            {
                break;
            }
            if (targetMap[j].mapType == MapType.NORMAL)
            {
                removeOffset = j;
            }
        }
        for (int k = 0; k < removeOffset; k++)
        {
            targetMap.RemoveAt(0);
        }
        for (int l = targetMap.Count - 1; l > 0; l--)
        {
            if (targetMap[l].mapType != MapType.NORMAL)
            {
                break;
            }
            targetMap.RemoveAt(targetMap.Count - 1);
        }
        return "";
    }

    /// <summary>
    /// Returns one tab-separated row of figures for a track, built from notes kept when their gap
    /// exceeds the default step of about 0.115 s.
    /// </summary>
    public static string MidiAnalysisRawData(List<NoteData> noteData, Track track)
    {
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        // minStep starts at 100, so it stays 100 when no note is kept.
        float minStep = 100f;
        float defaultStep = 1f / (60f * MidiToGame.defaultSpeed);
        foreach (NoteData item in noteData)
        {
            if (notes.Count > 0)
            {
                prevNote = notes[notes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            if (currentStep > (double)defaultStep)
            {
                if (currentStep < minStep)
                {
                    minStep = (float)currentStep;
                }
                notes.Add(currentNote);
            }
        }
        // With no kept notes, LastOrDefault gives 0.
        float totalTime = (float)notes.LastOrDefault();
        List<List<double>> nextChunks = new List<List<double>>();
        // Splits the song into 20 slices of 5% each and collects the notes in each slice. The
        // bounds are strict, so a note exactly on a slice boundary, including the last note at
        // totalTime, is in no slice.
        for (int chunk = 0; chunk < 20; chunk++)
        {
            List<double> chunkNotes = notes.Where(x => x > (float)chunk * 0.05f * totalTime && x < (float)(chunk + 1) * 0.05f * totalTime).ToList();
            nextChunks.Add(chunkNotes);
        }
        // Chains come from MidiUtils using the same default step.
        List<List<double>> noteChains = MidiUtils.GetNoteChains(notes, defaultStep);
        List<double> endChains = new List<double>();
        // 3 / (0.145 * 60), about 0.345 s, the same value as maxSmallRespect in the generators.
        float maxSmallRespect = 3f / (MidiToGame.defaultSpeed * 60f);
        int countSmall = 0;
        for (int j = 0; j < noteChains.Count; j++)
        {
            List<double> chains = noteChains[j];
            // A chain of n notes with n at least 3 adds n - 2 to countSmall, so a chain of 5 adds
            // 3. Its last note is recorded as a chain end.
            if (chains.Count >= 3)
            {
                countSmall += chains.Count - 2;
                endChains.Add(chains.LastOrDefault());
            }
        }
        List<double> smallAtChains = new List<double>();
        List<double> smallNotes = new List<double>();
        int countNear = 0;
        // Starts at the second note, so each note is compared with the one before it.
        for (int index = 1; index < notes.Count; index++)
        {
            double note = notes[index];
            double previousNote = notes[index - 1];
            double step = note - previousNote;
            // Counts gaps shorter than 0.195 s. The float literal is widened to double for the
            // comparison.
            if (note - previousNote < 0.195f)
            {
                countNear++;
            }
            // A long gap right after a chain end counts as a small road at a chain. Any other long
            // gap counts as a plain small note, so no note is counted in both lists.
            if (step >= maxSmallRespect && endChains.Contains(previousNote))
            {
                smallAtChains.Add(note);
            }
            if (step >= maxSmallRespect && !smallAtChains.Contains(note))
            {
                smallNotes.Add(note);
            }
        }
        string data = "";
        // Columns in order: index, id, totalTime, minStep, countNear, the 20 slice counts,
        // countSmall, chains of at least 5, 9 and 15 notes, plain small notes and small notes at
        // chain ends. That makes 31 columns in all.
        data = data + track.index + "\t" + track.id + "\t" + totalTime + "\t" + minStep + "\t" + countNear + "\t" + string.Join("\t", nextChunks.Select(x => x.Count.ToString()).ToArray()) + "\t" + countSmall + "\t" + noteChains.Count(x => x.Count >= 5) + "\t" + noteChains.Count(x => x.Count >= 9) + "\t" + noteChains.Count(x => x.Count >= 15) + "\t" + smallNotes.Count + "\t" + smallAtChains.Count;
        return data;
    }
}
