using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MidiToGame
{
    public static float jumpDistance = 2.85f;

    private static float maxSpeed = 0.17f;

    private static float minSpeed = 0.12f;

    private static float defaultSpeed = (maxSpeed + minSpeed) * 0.5f;

    private static float noteTimeBegin = 1f;

    public static List<PlayerState> MidiToStepsCode(List<NoteData> noteData, float playerSpeed, float minSpeed)
    {
        GameLevelHelper.Active = false;
        double firstStarPoint = 0.4;
        double secondStarPoint = 0.7;
        if (GameUIManager.GameConfig != null && GameUIManager.GameConfig.pointStar != null && GameUIManager.GameConfig.pointStar.Length >= 2)
        {
            firstStarPoint = GameUIManager.GameConfig.pointStar[0] * 0.01;
            secondStarPoint = GameUIManager.GameConfig.pointStar[1] * 0.01;
        }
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
        float totalTime = noteData.LastOrDefault().atTime;
        System.Random random = new System.Random();
        float maxSpeed2 = 1f / (60f * playerSpeed);
        float minSpeed2 = 1f / (60f * minSpeed);
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (notes.Count > 0)
            {
                prevNote = notes[notes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float progress = 100f * currentNote / totalTime;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(progress);
            float msPerNote = minSpeed2 + (maxSpeed2 - minSpeed2) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                notes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + notes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\nmax: " + maxSpeed2.ToString("0.000") + "   min: " + minSpeed2.ToString("0.000") + "   msPerNote: " + msPerNote.ToString("0.000") + " progress: " + progress.ToString("0.0") + "   timePerNotePercent: " + timePerNotePercent);
        }
        List<double> stepNotes = notes;
        Debug.Log(string.Join("\t", stepNotes.Select((double x) => x.ToString()).ToArray()));
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + maxSpeed2.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        int xOffset = 0;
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
            double nextNote = ((i + 1 >= stepNotes.Count) ? 10000.0 : stepNotes[i + 1]);
            PlayerState lastRealStep = targetMap.LastOrDefault((PlayerState c) => (int)c.mapType >= 2);
            MapType prevTargetStep = (MapType)(lastRealStep != null ? (int)lastRealStep.mapType : 2);
            bool isBlock2 = !isSmall && i < stepNotes.Count - 1 && lastRealStep != null && !lastRealStep.isJump && GameUIManager.GameConfig.minDistanceForSmallRoad * maxSpeed2 <= stepNotes[i] - lastRealStep.atTime;
            if (stepNotes[i] < firstStarPoint * prevNote)
            {
                if (isBlock2 && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[0])
                {
                    smallOffset = 0;
                    isSmall = true;
                    smallTreeCount += 1f;
                }
                treeLevel = GameUIManager.curTrack.level;
                smallTreeMax = Mathf.FloorToInt((float)GameUIManager.curTrack.level * zValue * (trackType + 1));
            }
            else if (stepNotes[i] < secondStarPoint * prevNote)
            {
                if (trackType == 0)
                {
                    combo = 0f;
                    trackType = 1;
                }
                if (isBlock2 && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(1, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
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
                if (isBlock2 && (smallTreeCount < smallTreeMax || !GameUIManager.easyMode) && smallOffset >= GameUIManager.GameConfig.smallRoadRatePerStar[Mathf.Min(2, GameUIManager.GameConfig.smallRoadRatePerStar.Length - 1)])
                {
                    smallOffset = 0;
                    isSmall = true;
                    smallTreeCount += 1f;
                }
                treeLevel = GameUIManager.curTrack.level + 2f;
                smallTreeMax = Mathf.FloorToInt((float)GameUIManager.curTrack.level * zValue * (trackType + 1));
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
            if ((combo >= treeLevel && GameUIManager.easyMode) || lastRealStep == null || ((jumpDistance + 1f) / (playerSpeed * 60f) >= nextNote - stepNotes[i]) || xOffset < jumpMax)
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (xOffset >= jumpMax && allSteps.Contains(prevTargetStep))
            {
                nextTargetStep = prevTargetStep;
                combo += 1f;
            }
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
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)stepNotes[i],
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall
            });
            if (nextTargetStep == prevTargetStep)
            {
                xOffset = 0;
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
                xOffset++;
                smallOffset++;
            }
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if ((int)targetMap[j].mapType >= 2)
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
        Debug.Log("[Game Level] OLD Version: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count((PlayerState x) => x.isSmall) + "  JUMP count: " + targetMap.Count((PlayerState x) => x.isJump));
        return targetMap;
    }

    public static List<PlayerState> MidiToStepsCodev1(List<NoteData> noteData, int trackIndex, float playerSpeed, float minSpeed)
    {
        MidiToGame.minSpeed = minSpeed;
        GameLevelHelper.Active = true;
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        float totalTime = noteData.LastOrDefault().atTime;
        float defaultStep = 1f / (60f * defaultSpeed);
        float maxSpeed = 1f / (60f * playerSpeed);
        float minSpeed2 = 1f / (60f * minSpeed);
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (notes.Count > 0)
            {
                prevNote = notes[notes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(100f * currentNote / totalTime);
            float msPerNote = minSpeed2 + (maxSpeed - minSpeed2) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                notes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + notes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + maxSpeed.ToString("0.000"));
        }
        if (notes.Count == 0)
        {
            // No note to step on: the map's thread reports the load as failed.
            return null;
        }
        List<double> stepNotes = notes;
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + maxSpeed.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        bool isSmall = false;
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / ((float)defaultSpeed * 60f);
        List<double> camValids = GameLevelHelper.GetCameraValid(notes, trackIndex);
        List<double> smallChains = GameLevelHelper.GetSmallAtChainValid(notes, trackIndex, maxSmallRespect, defaultStep, maxSpeed);
        List<double> smallValids = GameLevelHelper.GetSmallValid(notes, smallChains, trackIndex, maxSmallRespect, out _, out _);
        List<double> jumpValids = GameLevelHelper.GetJumpValid(notes, smallChains.Concat(smallValids).ToList(), trackIndex, minJumpRespect, out _, out _);
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault((PlayerState c) => (int)c.mapType >= 2);
            MapType prevTargetStep = (MapType)(lastRealStep != null ? (int)lastRealStep.mapType : 2);
            double currentNote2 = stepNotes[i];
            isSmall = smallValids.Contains(currentNote2) || smallChains.Contains(currentNote2);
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
            if (!jumpValids.Contains(currentNote2))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(currentNote2))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)currentNote2,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)currentNote2,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = camValids.Contains(currentNote2)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if ((int)targetMap[j].mapType >= 2)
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
        Debug.Log("----[Game Level] NEWEST Level: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count((PlayerState x) => x.isSmall) + "  JUMP count: " + targetMap.Count((PlayerState x) => x.isJump) + "  CAM count: " + targetMap.Count((PlayerState x) => x.isCamera));
        return targetMap;
    }

    public static List<PlayerState> MidiToStepsCodev2(List<NoteData> noteData, int trackIndex, float playerSpeed, float minSpeed)
    {
        GameLevelHelperv2.setup(null);
        MidiToGame.minSpeed = minSpeed;
        GameLevelHelper.Active = true;
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        float totalTime = noteData.LastOrDefault().atTime;
        float defaultStep = 1f / (60f * defaultSpeed);
        float maxSpeed = 1f / (60f * playerSpeed);
        float minSpeed2 = 1f / (60f * minSpeed);
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
        foreach (NoteData item in noteData)
        {
            if (notes.Count > 0)
            {
                prevNote = notes[notes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            float timePerNotePercent = GameUIManager.GetTimeLevelPerStarPoint(100f * currentNote / totalTime);
            float msPerNote = minSpeed2 + (maxSpeed - minSpeed2) * timePerNotePercent * 0.01f;
            if (currentStep > (double)msPerNote && currentNote > noteTimeBegin)
            {
                if (currentStep < minStep)
                {
                    minStep = currentStep;
                }
                notes.Add(currentNote);
                continue;
            }
            Debug.LogWarning("Note: " + notes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + maxSpeed.ToString("0.000"));
        }
        List<double> stepNotes = notes;
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        Debug.Log("[Stage " + GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - msPerNote: " + maxSpeed.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
        bool isSmall = false;
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / ((float)defaultSpeed * 60f);
        List<double> list = GameLevelHelperv2.GetCameraValid(notes, trackIndex, 12f, 24f);
        List<double> smallChains = GameLevelHelperv2.GetSmallAtChainValid(notes, trackIndex, maxSmallRespect, defaultStep, 0f, 72f / 3f);
        List<double> smallValids = GameLevelHelperv2.GetSmallValid(notes, smallChains, trackIndex, maxSmallRespect, 0f, 108f / 3f);
        List<double> jumpValids = GameLevelHelperv2.GetJumpValid(notes, smallChains.Concat(smallValids).ToList(), trackIndex, minJumpRespect, 9f, 144f / 3f);
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault((PlayerState c) => (int)c.mapType >= 2);
            MapType prevTargetStep = (MapType)(lastRealStep != null ? (int)lastRealStep.mapType : 2);
            double currentNote2 = stepNotes[i];
            isSmall = smallValids.Contains(currentNote2) || smallChains.Contains(currentNote2);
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
            if (!jumpValids.Contains(currentNote2))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(currentNote2))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)currentNote2,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)currentNote2,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = list.Contains(currentNote2)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if ((int)targetMap[j].mapType >= 2)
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
        Debug.Log("----[Game Level] NEWEST Level: " + GameUIManager.curTrack.level + "  SMALL count: " + targetMap.Count((PlayerState x) => x.isSmall) + "  JUMP count: " + targetMap.Count((PlayerState x) => x.isJump) + "  CAM count: " + targetMap.Count((PlayerState x) => x.isCamera));
        return targetMap;
    }

    public static string MidiAnalysisForGameLevel(List<NoteData> noteData, Track track, float playerSpeed, float minSpeed)
    {
        List<PlayerState> targetMap = new List<PlayerState>();
        System.Random random = new System.Random();
        float defaultSpeed = 0.145f;
        float defaultStep = 1f / (60f * defaultSpeed);
        float maxSpeed = 1f / (60f * playerSpeed);
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        double minStep = 100.0;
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
                    minStep = currentStep;
                }
                notes.Add(currentNote);
            }
            else
            {
                Debug.LogWarning("Note: " + notes.Count() + " - " + currentNote.ToString("#0.000") + " - " + currentStep.ToString("#0.000") + "\ndefault: " + defaultStep.ToString("0.000") + "   current: " + maxSpeed.ToString("0.000"));
            }
        }
        List<double> stepNotes = notes;
        stepNotes.Insert(0, stepNotes[0] - 1.0);
        stepNotes.Add(stepNotes[stepNotes.Count - 1] + 2.0);
        bool isSmall = false;
        GameUIManager.GameConfig.minDistanceForSmallRoad = 3f;
        float minJumpRespect = (jumpDistance + 1f) / ((float)playerSpeed * 60f);
        float maxSmallRespect = GameUIManager.GameConfig.minDistanceForSmallRoad / (defaultSpeed * 60f);
        List<double> camValids = GameLevelHelper.GetCameraValid(notes, track.index);
        List<double> smallChains = GameLevelHelper.GetSmallAtChainValid(notes, track.index, maxSmallRespect, defaultStep, maxSpeed);
        List<double> smallValids = GameLevelHelper.GetSmallValid(notes, smallChains, track.index, maxSmallRespect, out _, out _);
        List<double> jumpValids = GameLevelHelper.GetJumpValid(notes, smallChains.Concat(smallValids).ToList(), track.index, minJumpRespect, out _, out _);
        int countSmall = 0;
        int countChain = 0;
        for (int i = 0; i < stepNotes.Count; i++)
        {
            PlayerState lastRealStep = targetMap.LastOrDefault((PlayerState c) => (int)c.mapType >= 2);
            MapType prevTargetStep = (MapType)(lastRealStep != null ? (int)lastRealStep.mapType : 2);
            double currentNote2 = stepNotes[i];
            isSmall = smallValids.Contains(currentNote2) || smallChains.Contains(currentNote2);
            if (smallValids.Contains(currentNote2))
            {
                countSmall++;
            }
            if (smallChains.Contains(currentNote2))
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
            if (!jumpValids.Contains(currentNote2))
            {
                allSteps.Remove(prevTargetStep);
            }
            MapType nextTargetStep = allSteps[random.Next(0, allSteps.Count)];
            if (jumpValids.Contains(currentNote2))
            {
                nextTargetStep = prevTargetStep;
            }
            if (i != 0)
            {
                targetMap.Add(new PlayerState
                {
                    mapType = MapType.NORMAL,
                    atTime = (float)currentNote2,
                    isSmall = isSmall
                });
                isSmall = false;
            }
            targetMap.Add(new PlayerState
            {
                mapType = ((i != 0) ? nextTargetStep : MapType.NORMAL),
                atTime = (float)currentNote2,
                isJump = (nextTargetStep == prevTargetStep),
                isSmall = isSmall,
                isCamera = camValids.Contains(currentNote2)
            });
        }
        int removeOffset = 0;
        for (int j = 0; j < 10; j++)
        {
            if ((int)targetMap[j].mapType >= 2)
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

    public static string MidiAnalysisRawData(List<NoteData> noteData, Track track)
    {
        List<double> notes = new List<double>();
        double prevNote = 0.0;
        float minStep = 100f;
        float defaultSpeed = 1f / (60f * MidiToGame.defaultSpeed);
        foreach (NoteData item in noteData)
        {
            if (notes.Count > 0)
            {
                prevNote = notes[notes.Count - 1];
            }
            float currentNote = item.atTime;
            double currentStep = (double)currentNote - prevNote;
            if (currentStep > (double)defaultSpeed)
            {
                if (currentStep < minStep)
                {
                    minStep = (float)currentStep;
                }
                notes.Add(currentNote);
            }
        }
        float totalTime = (float)notes.LastOrDefault();
        List<List<double>> nextChunks = new List<List<double>>();
        for (int chunk = 0; chunk < 20; chunk++)
        {
            List<double> item2 = notes.Where((double x) => x > (float)chunk * 0.05f * totalTime && x < (float)(chunk + 1) * 0.05f * totalTime).ToList();
            nextChunks.Add(item2);
        }
        List<List<double>> noteChains = MidiUtils.GetNoteChains(notes, defaultSpeed);
        List<double> endChains = new List<double>();
        float maxSmallRespect = 3f / (MidiToGame.defaultSpeed * 60f);
        int countSmall = 0;
        for (int j = 0; j < noteChains.Count; j++)
        {
            List<double> chains = noteChains[j];
            if (chains.Count >= 3)
            {
                countSmall += chains.Count - 2;
                endChains.Add(chains.LastOrDefault());
            }
        }
        List<double> smallAtChains = new List<double>();
        List<double> smallNotes = new List<double>();
        int countNear = 0;
        for (int index = 1; index < notes.Count; index++)
        {
            double currentNote2 = notes[index];
            double prevNote2 = notes[index - 1];
            double step = currentNote2 - prevNote2;
            if (currentNote2 - prevNote2 < 0.195f)
            {
                countNear++;
            }
            if (step >= maxSmallRespect && endChains.Contains(prevNote2))
            {
                smallAtChains.Add(currentNote2);
            }
            if (step >= maxSmallRespect && !smallAtChains.Contains(currentNote2))
            {
                smallNotes.Add(currentNote2);
            }
        }
        string data = "";
        data = data + track.index + "\t" + track.id + "\t" + totalTime + "\t" + minStep + "\t" + countNear + "\t" + string.Join("\t", nextChunks.Select((List<double> x) => x.Count.ToString()).ToArray()) + "\t" + countSmall + "\t" + noteChains.Count((List<double> x) => x.Count >= 5) + "\t" + noteChains.Count((List<double> x) => x.Count >= 9) + "\t" + noteChains.Count((List<double> x) => x.Count >= 15) + "\t" + smallNotes.Count + "\t" + smallAtChains.Count;
        return data;
    }
}
