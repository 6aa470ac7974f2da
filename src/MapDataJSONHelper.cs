using System;
using System.Collections.Generic;
using UnityEngine;
public class MapDataJSONHelper
{
    private static MapDataJSONHelper instance;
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

    public void GenarationMapDataToJSON(Queue<PlayerState> paq)
    {
        // Empty input would break the p[p.Length - 1] read below.
        if(paq == null || paq.Count <= 0)
        {
            throw new NullReferenceException("Player State Queue is empty!");
        }

        PlayerState[] p = paq.ToArray();
        // The last state's time is the total run length used to scale camera positions.
        float lastTime = p[p.Length - 1].atTime;

        StageDataJSON s = new StageDataJSON();
        List<MapDataJSON> l = new List<MapDataJSON>();

        for(int i = 0; i < p.Length; i++)
        {
            MapDataJSON json = new MapDataJSON();
            json.time = p[i].atTime;
            json.type = p[i].isSmall ? 1 : 0;
            json.camera = GetCameraValue(p[i], lastTime);
            // With no predecessor, the first state counts as following NORMAL.
            json.action = GetActionValue(p[i], i == 0 ? MapType.NORMAL : p[i - 1].mapType);
            l.Add(json);
        }
        s.id = GameUIManager.curStage.id;
        s.map = l;
        Debug.Log(JsonUtility.ToJson(s));
    }

    private float GetCameraValue(PlayerState p, float totalTime)
    {
       if(p.isCamera)
       {
            float angle = 5f;
            // Buckets the run from 0 to 7: atTime 3 of total 7 gives 3.
            float atID = Mathf.FloorToInt(p.atTime * 7f / totalTime);
            // Equals 1.5 here, so buckets 0 and 1 turn 45 degrees, later ones 90.
            float cameraLeftCount = (8 - angle) / 2f ;
            float value = angle == 1 ? 1 : 2;
            return 45 * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1 ) * (atID <= cameraLeftCount ? 1 : value);
       }else
            return 0;
    }
    
    private int GetActionValue(PlayerState p,MapType pre)
    {
        if(p.isJump)
            return 3;

        if(p.mapType == MapType.RIGHTUP)
            return 2;

        if(p.mapType == MapType.LEFTUP)
            return 1;

        if(p.mapType == MapType.UP)
        {
            // UP reverses the previous diagonal's code: RIGHTUP then UP gives 1.
            if(pre == MapType.RIGHTUP) return 1;
            
            if(pre == MapType.LEFTUP) return 2;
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
