/*
 * Shows short animated messages over the gameplay canvas and tracks every toast created in the
 * static allToast list. A toast that is still sliding in has its text replaced instead of a new
 * one being spawned. A toast already resting in place is reused as a quick pop rather than a new
 * slide-in. Each toast holds, fades out, then recycles itself.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToastPerfect : MonoBehaviour {
	public Text message;

	private UIAnimation.State state;
	private RectTransform rectTransform, rootCanvasTransform;
	private Vector3 from, to;
	private Transform parent;
	
	public float timeAutoHide = 3f, timeToIn = 0.5f, timeToOut = 0.2f;

    public static ToastPerfect instance
    {
        get;
        set;
    }

    private void Awake() {
		rectTransform = GetComponent<RectTransform> ();
		// Awake reads GameUIManager.instance, so that manager must exist before any toast awakes.
		rootCanvasTransform = GameUIManager.instance.gamePlayCanvas.GetComponent<RectTransform> ();
		parent = GameUIManager.instance.gamePlayCanvas.transform.GetChild(0);
	}

	private static List<ToastPerfect> allToast = new List<ToastPerfect>();

    /// <summary>
    /// Show with the toast prefab, instance, unless the player has turned the toasts off.
    /// </summary>
    public static void Show(string value, float autoHide = 0f)
    {
        // Toasts show when there is no MapRegenaration instance or when its player allows them.
        if (MapRegenaration.instance == null || MapRegenaration.instance.player.isShowToastPerfect)
        {
            Show(instance, value, autoHide);
        }
    }

    public static void Show(ToastPerfect prefab, string value, float autoHide = 0f)
    {
        if (string.IsNullOrEmpty(value)) return;

        var hasPrevious = false;
		var isAnimatingIn = false;
		for (int i = 0; i < allToast.Count; i++) {
			var _toast = allToast [i];
			// Only toasts that are not hidden matter here. The first one found gets the new text,
			// and an IsAnimation state stops any new toast from being spawned.
			if (_toast.state != UIAnimation.State.IsHide) {
				if (!isAnimatingIn) {
					isAnimatingIn = _toast.state == UIAnimation.State.IsAnimation;
					_toast.message.text = value;
				}

				if (!hasPrevious) {
					// hasPrevious is true when some toast sits fully opaque at its rest position
					// with text, so the new toast skips the slide and only pops.
					hasPrevious = _toast.message.color.a == 1 && _toast.rectTransform.anchoredPosition == Vector2.zero && !string.IsNullOrEmpty(_toast.message.text);
				}

				// Toasts that are holding have their text cleared, so only the newest message
				// stays readable.
				if (_toast.state == UIAnimation.State.IsShow) {
					_toast.message.text = "";
				}
			}
		}

		if (!isAnimatingIn) {
			var _toastPerfect = prefab.Spawn();
            _toastPerfect.Show(value, autoHide, hasPrevious);
			if (!allToast.Contains(_toastPerfect)) {
				allToast.Add(_toastPerfect);
			}
		}
    }

	private void Show (string value, float autoHide, bool hasPrevious) {
		message.text = value;

		// A zero autoHide keeps the current timeAutoHide; a non-zero value overwrites the field,
		// so later calls with 0 keep using it.
		timeAutoHide = ((autoHide == 0) ? timeAutoHide : autoHide);

		transform.SetParent(parent, false);

		ShowAnimation(hasPrevious);
	}

	public void HideAnimation () {
		// IsShow means the toast is holding; the fade sets IsHide when it starts after the
		// timeAutoHide delay, then recycles the object.
		state = UIAnimation.State.IsShow;

		message.DOKill ();
		message.DOFade (0, timeToOut).SetDelay (timeAutoHide).OnStart (delegate {
			state = UIAnimation.State.IsHide;
		}).OnComplete (delegate {
            this.gameObject.Recycle ();
		});
	}

	private void ShowAnimation (bool hasPrevious) {
		state = UIAnimation.State.IsAnimation;

		var x = 0f;
		// The start height is half the canvas height plus the part of the toast above its pivot,
		// and the slide starts from half of that. With a 1920 canvas and a 100 tall toast with
		// pivot y 0.5, y is 1010, so it slides down from 505 to 0.
		var y = rootCanvasTransform.rect.height / 2 + rectTransform.rect.height * rectTransform.pivot.y;
		from = new Vector3 (x, y * 0.5f);
		to = new Vector3 (x, 0f);

		//Internal Bug: if I don't change this => localPosition error => 49.9999f
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;

		rectTransform.DOKill ();
		message.DOKill ();

        // A resting toast snaps into place and scales to 1.1 and back to 1; otherwise it slides in
        // over timeToIn while fading in twice as fast.
        if (hasPrevious) {
			rectTransform.anchoredPosition = to;
			HideAnimation ();

            message.SetAlpha(1);
			message.gameObject.transform.DOScale (1.1f, 0.15f).SetEase (Ease.OutCubic);
			message.gameObject.transform.DOScale (1f, 0.25f).SetDelay(0.25f).SetEase (Ease.InCubic);
		} else {
			rectTransform.anchoredPosition = from;

			rectTransform.DOAnchorPos(to, timeToIn, false).OnComplete(delegate {
				HideAnimation ();
			});
			
			message.SetAlpha(0);
			message.DOFade (1, timeToIn * 0.5f);
		}
	}
}
