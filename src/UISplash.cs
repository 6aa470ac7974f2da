/*
 * As soon as the splash awakes, starts loading a scene by build index and animates a slider, a
 * fill image and a dot string while it loads. Progress below loadingScale is shown directly as a
 * percentage. After that, the display eases toward full until the operation finishes. The bar and
 * mask are then stepped to full frame by frame before the loaded scene is made active. Each UI
 * reference is checked first, so any of them may be left unassigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UISplash : MonoBehaviour
{
	[SerializeField]
	private LoadSceneMode loadMode = LoadSceneMode.Single;

	[SerializeField]
	private int sceneIndex = 1;

	[Range(0f, 1f)]
	[SerializeField]
	private float loadingScale = 0.75f;

	[SerializeField]
	private Slider loadingBar;

	[SerializeField]
	private Image imageMask;

	[SerializeField]
	private Text loadingStatus;

	private void Awake()
	{
		TimeUtils.LogTime(true, "AwakeSplashScreen");
		if (loadingStatus)
		{
			loadingStatus.text = "";
		}
		StartCoroutine(LoadGameSceneAsync());
	}

	private IEnumerator LoadGameSceneAsync()
	{
		AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneIndex, loadMode);
		loadOperation.allowSceneActivation = true;
		// loadingScale cancels out, so this is just progress times 100; progress 0.45 gives 45, so
		// the slider is expected to run 0 to 100.
		float perc = (100f * (loadingScale * loadOperation.progress / loadingScale));
		while (loadOperation.progress < loadingScale)
		{
			perc = Mathf.FloorToInt(100f * (loadingScale * loadOperation.progress / loadingScale));
			if (loadingBar)
			{
				loadingBar.value = perc;
			}
			if (loadingStatus)
			{
				// One dot is added per frame, and the text resets to a single dot once it exceeds
				// ten characters.
				loadingStatus.text += ".";
				if (loadingStatus.text.Length > 10)
				{
					loadingStatus.text = ".";
				}
			}
			if (imageMask)
			{
				imageMask.fillAmount = perc / 100f;
			}
			yield return 0;
		}
		// From here perc is a 0 to 1 fraction rather than a percentage.
		perc = loadingScale;
		while (!loadOperation.isDone)
		{
			// Each frame closes the fraction 1 - loadingScale of the remaining gap; starting at
			// 0.75 this gives 0.8125, then 0.859375.
			perc = Mathf.Lerp(perc, 1f, 1f - loadingScale);
			if (loadingBar)
			{
				loadingBar.value = 100f * perc;
			}
			if (loadingStatus)
			{
				loadingStatus.text += ".";
				if (loadingStatus.text.Length > 10)
				{
					loadingStatus.text = ".";
				}
			}
			if (imageMask)
			{
				imageMask.fillAmount = perc;
			}
			yield return 0;
		}
		if (loadingBar)
		{
			while (loadingBar.value < 100f)
			{
				loadingBar.value += 1f;
				yield return 0;
			}
		}
		if (imageMask)
		{
			while (imageMask.fillAmount < 1f)
			{
				imageMask.fillAmount += 0.01f;
				yield return 0;
			}
		}
		if (loadingStatus)
		{
			loadingStatus.text = "";
		}
		TimeUtils.LogTime(false, "LoadMainScreenDone");
		// The loaded scene becomes active only after the fill animations complete.
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneIndex));
	}
}
