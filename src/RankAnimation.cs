/*
 * Shows a rank as stars. Show activates the star objects for the rank, triggers the Show animation
 * after 0.1 s, and with autoHide triggers Hide after 2 s. Ranks 1 to 3 light that many stars; any
 * other value shows only star_0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RankAnimation : MonoBehaviour
{
    public Animator anim;
    public GameObject star_0;
    public GameObject star_1;
    public GameObject star_2;
    public GameObject star_3;


    public static RankAnimation instance;

    private void Awake()
    {
        instance = this;
    }

    public void Show(int rank, bool autoHide)
    {
        switch (rank)
        {
            case 1:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
            case 2:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(true);
                star_3.SetActive(false);
                break;
            case 3:
                star_0.SetActive(false);
                star_1.SetActive(true);
                star_2.SetActive(true);
                star_3.SetActive(true);
                break;
            default:
                star_0.SetActive(true);
                star_1.SetActive(false);
                star_2.SetActive(false);
                star_3.SetActive(false);
                break;
        }
        // The delayed triggers are not kept, so a later Show or Hide does not cancel one that is
        // still pending.
        DOVirtual.DelayedCall(.1f, () => { anim.SetTrigger("Show"); });
        if (autoHide)
        {
            DOVirtual.DelayedCall(2, () => { anim.SetTrigger("Hide"); });
        }
    }

    public void Hide()
    {
        anim.SetTrigger("Hide");
    }
}
