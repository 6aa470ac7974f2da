/*
 * Tracks an egg-collecting event across stages, saving the collected stage ids in PlayerPrefs as a
 * '|'-terminated string. The progress index is the number of stored ids. currentProgress is
 * eggsProgress at that index, or 1000 once all eggs are taken, which ends the event. The static
 * methods go through the instance set in Awake.
 */
using System.Linq;
using UnityEngine;

public class EggsEventHelper : MonoBehaviour
{
    private static readonly string EATER_STAGE = "EATER_STAGE";
    private static EggsEventHelper instance;
    public int currentProgressIndex;
    public int[] eggsProgress = new int[] { 25, 40, 55, 70, 85, 100 };
    public string eggsStage = "";
    public string EVENT_CONTENT = "EASTER";
    private int currentProgress;


    public static string GetEventContent(int index)
    {
        // The index is clamped into EVENT_CONTENT, so each egg maps to one character; with
        // "EASTER", index 9 clamps to 5 and gives "R".
        index = Mathf.Clamp(index, 0, instance.EVENT_CONTENT.Length - 1);
         return instance.EVENT_CONTENT[index].ToString();
    }

    public static int CurrentProgress => instance.currentProgress;

    public static bool IsStageValid(string currStageId)
    {
        // A stage is valid while the event is unfinished and its id is not already stored.
        return instance.currentProgress < 1000 && !instance.eggsStage.Split('|').Contains(currStageId);
    }

    public static int TakeEgg(string currStageId)
    {
        // Returns the index before the increment. With the default table, the third egg returns 2
        // and moves progress to 70.
        var result = instance.currentProgressIndex;
        instance.eggsStage = instance.eggsStage + currStageId + "|";
        instance.currentProgressIndex++;
        if (instance.currentProgressIndex >= instance.eggsProgress.Length)
            instance.currentProgress = 1000;
        else
            instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];

        PlayerPrefs.SetString(EATER_STAGE, instance.eggsStage);
        PlayerPrefs.Save();
        return result;
    }

    public static void Reset()
    {
        instance.eggsStage = "";
        instance.currentProgressIndex = 0;
        instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];
        PlayerPrefs.SetString(EATER_STAGE, instance.eggsStage);
        PlayerPrefs.Save();
    }

    private void Awake()
    {
        instance = this;
        eggsStage = PlayerPrefs.GetString(EATER_STAGE, "");
        var currentStageArray = eggsStage.Split('|');
        if (string.IsNullOrEmpty(eggsStage))
            currentProgressIndex = 0;
        else
            currentProgressIndex = currentStageArray.Where(x => !string.IsNullOrEmpty(x)).Count();
        if (instance.currentProgressIndex >= instance.eggsProgress.Length)
            instance.currentProgress = 1000;
        else
            instance.currentProgress = instance.eggsProgress[instance.currentProgressIndex];
    }
}
