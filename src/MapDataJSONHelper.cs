/*
 * Converts a queue of recorded player states into stage JSON and writes it to the Unity log. Each
 * state becomes one map entry whose camera value and action code come from the two private
 * helpers. A state's action code also depends on the preceding state's map type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MapDataJSONHelper
{
    private static MapDataJSONHelper instance;
    /// <summary>
    /// Creates the shared instance on first access, without any locking.
    /// </summary>
    public static MapDataJSONHelper Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new MapDataJSONHelper();
            }
            return instance;
        }
    }

    public void GenarationMapDataToJSON(Queue<PlayerState> playerStates)
    {
        // Empty input would break the states[states.Length - 1] read below.
        if(playerStates == null || playerStates.Count <= 0)
        {
            throw new NullReferenceException("Player State Queue is empty!");
        }

        PlayerState[] states = playerStates.ToArray();
        // The final state's time serves as the total span that GetCameraValue scales every state's
        // time against.
        float lastTime = states[states.Length - 1].atTime;

        StageDataJSON stageData = new StageDataJSON();
        List<MapDataJSON> maps = new List<MapDataJSON>();

        for(int i = 0; i < states.Length; i++)
        {
            MapDataJSON json = new MapDataJSON();
            json.time = states[i].atTime;
            json.type = states[i].isSmall ? 1 : 0;
            json.camera = GetCameraValue(states[i], lastTime);
            // The first state has no predecessor, so NORMAL is passed as its previous map type.
            json.action = GetActionValue(states[i], i == 0 ? MapType.NORMAL : states[i - 1].mapType);
            maps.Add(json);
        }
        stageData.id = GameUIManager.curStage.id;
        stageData.map = maps;
        // The JSON is only logged, not returned or stored.
        Debug.Log(JsonUtility.ToJson(stageData));
    }

    private float GetCameraValue(PlayerState state, float totalTime)
    {
       if(state.isCamera)
       {
            float angle = 5f;
            // With angle fixed at 5, the threshold is 1.5 and the multiplier 2: at time 1 of 7,
            // atID is 1, giving ±45; at time 3, atID is 3, giving ±90. The sign is random on each
            // call.
            float atID = Mathf.FloorToInt(state.atTime * 7f / totalTime);
            float cameraLeftCount = (8 - angle) / 2f ;
            float value = angle == 1 ? 1 : 2;
            return 45 * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1 ) * (atID <= cameraLeftCount ? 1 : value);
       }else
            return 0;
    }
    
    /// <summary>
    /// A jump takes precedence over map type, and UP takes the opposite code of the previous turn:
    /// 1 after RIGHTUP, 2 after LEFTUP.
    /// </summary>
    private int GetActionValue(PlayerState state,MapType previousType)
    {
        if(state.isJump)
            return 3;

        if(state.mapType == MapType.RIGHTUP)
            return 2;

        if(state.mapType == MapType.LEFTUP)
            return 1;

        if(state.mapType == MapType.UP)
        {
            if(previousType == MapType.RIGHTUP) return 1;
            
            if(previousType == MapType.LEFTUP) return 2;
        }
        return 0;
    }


    
}

[Serializable]
public class StageDataJSON
{
    public string id;
    public List<MapDataJSON> map;
}

[Serializable]
public class MapDataJSON
{
    public float time;
    public int type;
    public int action;
    public float camera;
}
