using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Loads sceneIndex asynchronously and shows progress on an optional bar, mask and dot status.
/// </summary>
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
		if ((bool)(UnityEngine.Object)loadingStatus)
		{
			loadingStatus.text = "";
		}
		StartCoroutine(LoadGameSceneAsync());
	}

	private IEnumerator LoadGameSceneAsync()
	{
		AsyncOperation async = SceneManager.LoadSceneAsync(sceneIndex, loadMode);
		// With activation allowed, progress can pass 0.9 and isDone can become true.
		async.allowSceneActivation = true;
		// loadingScale cancels out, so perc = 100 * progress. A progress of 0.5 gives 50.
		float perc = (100f * (loadingScale * async.progress / loadingScale));
		while (async.progress < loadingScale)
		{
			perc = Mathf.FloorToInt(100f * (loadingScale * async.progress / loadingScale));
			if ((bool)(UnityEngine.Object)loadingBar)
			{
				// The bar gets 0–100 values, so its max is expected to be 100.
				loadingBar.value = perc;
			}
			if ((bool)(UnityEngine.Object)loadingStatus)
			{
				// The status shows dots that reset to one after passing ten characters.
				loadingStatus.text += ".";
				if (loadingStatus.text.Length > 10)
				{
					loadingStatus.text = ".";
				}
			}
			if ((bool)(UnityEngine.Object)imageMask)
			{
				imageMask.fillAmount = perc / 100f;
			}
			yield return 0;
		}
		// From here on perc is a 0–1 fraction, not a percent.
		perc = loadingScale;
		while (!async.isDone)
		{
			// Each frame moves perc toward 1 by 1 - loadingScale. With 0.75 it goes 0.75, 0.8125,
			// 0.859 and so on.
			perc = Mathf.Lerp(perc, 1f, 1f - loadingScale);
			if ((bool)(UnityEngine.Object)loadingBar)
			{
				loadingBar.value = 100f * perc;
			}
			if ((bool)(UnityEngine.Object)loadingStatus)
			{
				loadingStatus.text += ".";
				if (loadingStatus.text.Length > 10)
				{
					loadingStatus.text = ".";
				}
			}
			if ((bool)(UnityEngine.Object)imageMask)
			{
				imageMask.fillAmount = perc;
			}
			yield return 0;
		}
		if ((bool)(UnityEngine.Object)loadingBar)
		{
			_ = loadingBar.value;
			// Tops up the bar by one per frame after the load completes.
			while (loadingBar.value < 100f)
			{
				loadingBar.value += 1f;
				yield return 0;
			}
		}
		if ((bool)(UnityEngine.Object)imageMask)
		{
			_ = imageMask.fillAmount;
			while (imageMask.fillAmount < 1f)
			{
				imageMask.fillAmount += 0.01f;
				yield return 0;
			}
		}
		if ((bool)(UnityEngine.Object)loadingStatus)
		{
			loadingStatus.text = "";
		}
		TimeUtils.LogTime(false, "LoadMainScreenDone");
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneIndex));
	}
}
