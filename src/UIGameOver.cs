/*
 * Ends a run. Show folds the run into the current stage's best record and pays coins for the
 * stars. Enough stars unlock the next stage. It saves the user data, fills the texts and shows the
 * popup and rank. Replay, Home and Continue each hide the popup; Replay and Continue also set the
 * status back to PLAYING.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup at the end of a run: it keeps the stage's best record, pays the stars' coins,
/// unlocks the next stage, and offers replay, home and continue from the last star.
/// </summary>
public class UIGameOver : MonoBehaviour
{
    public Text scoreText;
    public Text processText;
    public Text perfectText;
    public Text eggText;
    public RankAnimation rankAnimation;
    public GameObject continueButton;
    public ItemUnlockedHelper itemUnlocked;

    [HideInInspector] public float totalPlayTime;

    UIAnimation anim;

    void Awake()
    {
        anim = GetComponent<UIAnimation>();
    }

    public void Show(int score, int perfect, int stars, int process, float time)
    {
        // GAMEOVER is set before any stat is written or shown.
        GameUIManager.GameStatus = GameStatus.GAMEOVER;
        var stage = GameUIManager.curStage;
        // Each record keeps the best of all runs, while totalTime adds up every run's time.
        stage.rank = Mathf.Max(stage.rank, stars);
        stage.process = Mathf.Max(stage.process, process);
        stage.perfect = Mathf.Max(stage.perfect, perfect);
        stage.bestScore = Mathf.Max(stage.bestScore, score);
        stage.totalTime += time;

        var coins = GameUIManager.GameConfig.coinOnStar;
        // Pays the first stars entries of coinOnStar on every run, not just for new stars: for
        // example, 2 stars with coinOnStar {10, 20, 30} add 30 coins. More stars than entries pay
        // all of them.
        GameUIManager.UserData.totalCoin += coins.Take(Mathf.Min(stars, coins.Length)).Sum();

        if (stars >= GameUIManager.GameConfig.starToUnlockNewStage)
        {
            // The next stage is the one whose index is one higher and whose id is not empty; if
            // none matches, nothing is unlocked.
            var next = GameUIManager.UserData.stages.FirstOrDefault(x => x.index == stage.index + 1 && !string.IsNullOrEmpty(x.id));
            if (next != null)
            {
                next.unlock = 1;
            }
        }
        // The record, coins and unlock are saved before any of the UI is touched.
        GameUIManager.SaveUserData(false, false);

        scoreText.text = score.ToString();
        processText.text = process + "%";
        perfectText.text = perfect + "% " + LocalizationHelper.Key("perfect");
        eggText.text = "";
        // The egg text is shown only for a valid stage reached at least CurrentProgress percent;
        // otherwise it stays empty.
        if (EggsEventHelper.IsStageValid(stage.id) && process >= EggsEventHelper.CurrentProgress)
        {
            eggText.text = EggsEventHelper.GetEventContent(EggsEventHelper.TakeEgg(stage.id));
        }
        // Continue is offered only for 1 or 2 stars.
        continueButton.SetActive(stars > 0 && stars < 3);
        anim.Show();
        rankAnimation.Show(stars, false);

        var character = CharacterListView.instance.CheckNewUnlock();
        if (character != null)
        {
            character.FillData();
            itemUnlocked.Show(LocalizationHelper.Key("NewCharacter"), character.data.id, character.mainImage.sprite);
        }
    }

    public void Replay()
    {
        anim.Hide();
        GameUIManager.GameStatus = GameStatus.PLAYING;
        // Replay and Continue differ in the rewarded video that Continue waits for and in the
        // value passed to EnableTouch.
        MapRegenaration.instance.player.EnableTouch(true);
    }

    public void Home()
    {
        anim.Hide();
        GameUIManager.instance.BackToMenu();
    }

    /// <summary>
    /// After a rewarded video the run goes on from the last star the player reached.
    /// </summary>
    public void Continue()
    {
        // The popup stays open until the video's callback runs.
        GameUIManager.AdsRewarded.Show(() =>
        {
            anim.Hide();
            GameUIManager.GameStatus = GameStatus.PLAYING;
            MapRegenaration.instance.player.EnableTouch(false);
        }, "Reborn");
    }
}
