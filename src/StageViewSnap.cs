/*
 * Fills one cell of the stage list from a Stage and a Track, and handles what happens when that
 * cell is focused or tapped. FillData picks the left or right text column from the parity of
 * index. It then styles the cell as a placeholder (empty track id), a locked stage or an unlocked
 * stage. SetFocus and CheckStageToPlay publish the chosen cell, stage and track through
 * GameUIManager's static curStageView, curStage and curTrack fields. CheckStageToPlay then either
 * starts the stage, shows an unlock or purchase popup, loads more tracks, or asks for a rating.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
public class StageViewSnap : MonoBehaviour {
	public int index;

	public Text titleTextLeft;
	public Text statusTextLeft;
	public GameObject noteObjLeft;

	public Text noteTextLeft;
	public Text titleTextRight;
	public Text statusTextRight;
	public GameObject noteObjRight;

	public Text noteTextRight;
	public Text numbText;
	public Text isLockedIcon;
	public Image imageRank;
	public Image imageBackground;
	public Image imageGradient;
	public UIGradient imageUIGradient;
	public Image imageInSide;
	public GameObject imageGroup;
	public Transform scaleOnBeat;

	public LineRectScript line;
	public Button button;
	public Stage stage;
	public Track track;

	/// <summary>
	/// Null or -1 arguments keep the values already stored, so calling FillData() with no arguments
	/// refreshes the cell from its current data. It returns false only when an exception is caught.
	/// An inactive cell is left untouched and still returns true.
	/// </summary>
	public bool FillData (Stage _stage = null, Track _track = null, int _index = -1) {
		try {
			if (this.gameObject != null && this.gameObject.activeInHierarchy) {
				if (_stage != null) {
					this.stage = _stage;
				}
				if (_track != null) {
					this.track = _track;
				}
				if (_index != -1) {
					this.index = _index;
				}

				var starNum = GameUIManager.UserData.stages.Sum (x => x.rank);

				if (stage != null && track != null) {

					// This writes into the shared stage data: every stage whose numb is at or
					// below the configured unlockDefault becomes permanently unlocked the first
					// time it is drawn.
					if(stage.numb <= GameUIManager.GameConfig.unlockDefault) stage.unlock = 1;

					// A stage counts as open if it is unlocked for good or if its unlockTemp
					// expiry, in DateTime ticks, has not yet passed.
					var isUnlock = (stage.unlock == 1 || stage.unlockTemp >= DateTime.Now.Ticks);
					var statusText = LocalizationHelper.Key("Loading");

					
					// All four texts are turned on first; each case below then turns off the
					// column it does not use.
					titleTextLeft.gameObject.SetActive (true);
					statusTextLeft.gameObject.SetActive (true);
					titleTextRight.gameObject.SetActive (true);
					statusTextRight.gameObject.SetActive (true);
					// Even indexes use the left column and odd indexes the right, so consecutive
					// cells alternate sides. The note text is written to both sides, but only the
					// active side's note object is shown.
					switch (this.index % 2) {
					case 0:
						titleTextLeft.gameObject.SetActive (true);
						statusTextLeft.gameObject.SetActive (true);
						if (!string.IsNullOrEmpty (track.status)) {
							// A status with a localization entry is shown translated, otherwise
							// the raw status is shown; either way it is upper-cased.
							if (LocalizationHelper.localizedData != null && LocalizationHelper.localizedData.ContainsKey (track.status))
							{
								noteTextLeft.text = LocalizationHelper.localizedData[track.status].ToUpper();
								noteTextRight.text = LocalizationHelper.localizedData[track.status].ToUpper();
							}
							else
							{
								noteTextLeft.text = track.status.ToUpper();
								noteTextRight.text = track.status.ToUpper();
							}
							
							noteObjLeft.SetActive (true);
						} else {
							noteTextLeft.text = "";
							noteTextRight.text = "";
							noteObjLeft.SetActive (false);
						}

						titleTextRight.gameObject.SetActive (false);
						statusTextRight.gameObject.SetActive (false);
						noteObjRight.SetActive (false);

						break;
					default:
						titleTextRight.gameObject.SetActive (true);
						statusTextRight.gameObject.SetActive (true);

						if (!string.IsNullOrEmpty (track.status)) {
							if (LocalizationHelper.localizedData != null && LocalizationHelper.localizedData.ContainsKey (track.status))
							{
								noteTextLeft.text = LocalizationHelper.localizedData[track.status].ToUpper();
								noteTextRight.text = LocalizationHelper.localizedData[track.status].ToUpper();
							}
							else
							{
								noteTextLeft.text = track.status.ToUpper();
								noteTextRight.text = track.status.ToUpper();
							}

							noteObjRight.SetActive (true);
						} else {
							noteTextLeft.text = "";
							noteTextRight.text = "";
							noteObjRight.SetActive (false);
						}

						titleTextLeft.gameObject.SetActive (false);
						statusTextLeft.gameObject.SetActive (false);
						noteObjLeft.SetActive (false);

						break;
					}

					// An empty track id marks a placeholder cell. Its look is chosen by
					// track.index: -1 is the rating cell, and 9999 with numb 12 or lower is the
					// load-more cell. Every other placeholder uses the "toBeContinue" text.
					if (string.IsNullOrEmpty (track.id)) {
						this.imageInSide.sprite = StageListView.instance.statusStage[0];
						// stage.rank indexes rankStage directly, so a rank outside that array
						// throws. The catch below then makes FillData return false with the cell
						// half filled.
						this.imageRank.sprite = StageListView.instance.rankStage[stage.rank];
						this.imageRank.color = ColorHelper.AccentColor;
						this.imageRank.gameObject.SetActive(false);
						this.isLockedIcon.text = "\uE006";
						this.isLockedIcon.color = ColorHelper.AccentColor;
						this.isLockedIcon.gameObject.SetActive(true);
						this.numbText.text = stage.numb+"";
						this.numbText.gameObject.SetActive(false);
						
						if (this.track.index == -1) {
							this.isLockedIcon.text = "\uE00A";
							this.imageInSide.color = new Color32(255, 255, 255, 255);
							this.titleTextLeft.text = LocalizationHelper.Key("RateMeOnMain");
							this.statusTextLeft.text = LocalizationHelper.Key("ThankYou");
							this.titleTextRight.text = LocalizationHelper.Key("RateMeOnMain");
							this.statusTextRight.text = LocalizationHelper.Key("ThankYou");
						}else if (this.track.index == 9999 && stage.numb <= 12) {
							this.isLockedIcon.text = "\uE109";
							this.imageInSide.color = new Color32(0, 0, 0, 240);
							this.titleTextLeft.text = LocalizationHelper.Key("getMore");
							this.statusTextLeft.text = "";
							this.titleTextRight.text = LocalizationHelper.Key("getMore");
							this.statusTextRight.text = "";
						}else{
							this.isLockedIcon.text = "\uE006";
							this.imageInSide.color = new Color32(0, 0, 0, 240);
							this.titleTextLeft.text = LocalizationHelper.Key("toBeContinue");
							this.statusTextLeft.text = "";
							this.titleTextRight.text = LocalizationHelper.Key("toBeContinue");
							this.statusTextRight.text = "";
						}
					} else { 
						// Locked look: inner image hidden, gradient faded to alpha 50 and
						// flattened to white, rank hidden, and the lock icon shown with a glyph
						// that depends on unlockType.
						if (!isUnlock) {
							this.imageInSide.sprite = StageListView.instance.statusStage[0];
							this.imageInSide.color = new Color32(255, 255, 255, 50);
							this.imageInSide.gameObject.SetActive(false);
							this.imageGradient.color = new Color32(255, 255, 255, 50);
							this.imageUIGradient.EffectGradient = new Gradient(){
								colorKeys = new GradientColorKey[]{
									new GradientColorKey(Color.white, 1f)
								}
							};
							this.imageRank.sprite = StageListView.instance.rankStage[stage.rank];
							this.imageRank.gameObject.SetActive(false);
							if (stage.unlockType == 1) {
								this.isLockedIcon.text = "\uE8B2";
							} else {
								this.isLockedIcon.text = "\uE1F6";
							}
							this.isLockedIcon.gameObject.SetActive(true);
							this.numbText.text = stage.numb+"";
							this.numbText.gameObject.SetActive(false);
							
							// A positive cost with unlockType 0 reads as the "Collect" key, the
							// cost, " * ", and the lower-cased "toUnlockIt" key; with cost 30 the
							// number 30 sits in the middle. Any other type asks for a video, and a
							// zero cost leaves the status empty.
							if (stage.unlockCost > 0) {
								if (stage.unlockType == 0) {
									statusText = LocalizationHelper.Key ("Collect") + " " + stage.unlockCost + " * " +  LocalizationHelper.Key ("toUnlockIt").ToLower();
								} else {
									statusText = LocalizationHelper.Key ("WatchAVideo");
								}
							} else {
								statusText = "";
							}
							this.statusTextLeft.text = statusText;
							this.statusTextRight.text = statusText;
						} else {
							this.imageInSide.sprite = StageListView.instance.statusStage [1];
							this.imageInSide.color = new Color32(255, 255, 255, 255);
							this.imageInSide.gameObject.SetActive(true);
							this.imageGradient.color = new Color32(255, 255, 255, 255);
							this.imageUIGradient.EffectGradient = ColorHelper.AccentGradient;
							this.imageRank.sprite = StageListView.instance.rankStage[stage.rank];
							this.imageRank.gameObject.SetActive(true);
							this.isLockedIcon.text = "\uE1F7";
							this.isLockedIcon.gameObject.SetActive(false);
							this.numbText.text = stage.numb+"";
							this.numbText.gameObject.SetActive(true);
							// Unlocked cells show the completion figure; perfect = 85 gives "85% "
							// followed by the "perfect" key.
							statusText = stage.perfect + "% " + LocalizationHelper.Key("perfect");
							this.statusTextLeft.text = statusText;
							this.statusTextRight.text = statusText;
						}
						
						// The title goes only into the visible column. Names shorter than 7
						// characters get three spaces of padding on the side away from the edge. A
						// non-empty artist is added as a second, smaller, translucent line using
						// rich-text tags.
						switch (index % 2) {
							case 0:
								if(track.name.Length < 7){
									titleTextLeft.text = "   "+track.name;
								}else{
									titleTextLeft.text = track.name;
								}

								if (!string.IsNullOrEmpty (track.artist)) {
									titleTextLeft.text += "\n<size=20><color=#FFFFFFAA>" + track.artist.Trim () + "</color></size>";
								}
								break;
							default:
								if(track.name.Length < 7){
									titleTextRight.text = track.name+"   ";
								}else{
									titleTextRight.text = track.name;
								}

								if (!string.IsNullOrEmpty (track.artist)) {
									titleTextRight.text += "\n<size=20><color=#FFFFFFAA>" + track.artist.Trim () + "</color></size>";
								}
								break;
						}
					}
				}

			}
		} catch (Exception e) {
			// Any failure while filling is only logged; the caller learns of it through the false
			// return.
			UILog.LogError ("[StageView] FillData: " + e.Message);
			return false;
		}
		return true;
	}

	public void SetFocus () {
		// Cells whose track index is negative, such as the rating cell, never take focus or change
		// the current selection.
		if (button && track.index >= 0) {
			button.Select ();
			GameUIManager.curStageView = this;
			GameUIManager.curStage = stage;
			GameUIManager.curTrack = track;
			// The track's audio is requested only when the list is not scrolling, the stages
			// canvas is fully shown, and the game is not loading.
			if (!StageListView.instance.uiListView.isChanging && GameUIManager.instance.stagesCanvas.state == UIAnimation.State.IsShow && GameUIManager.GameStatus != GameStatus.LOADING) {
				GameUIManager.LoadAudioClip (null);
			}
		}
	}

	public void Click () {
		// The first tap on an off-centre cell only scrolls it into the centre; a tap on the
		// centred cell acts on it.
		if (index != StageListView.instance.uiListView.currentIndex) {
			StageListView.instance.uiListView.ScrollTo (index);
		} else {
			this.CheckStageToPlay ();
		}
	}

	public void CheckStageToPlay () {
		if (!string.IsNullOrEmpty (this.track.id)) { //If track is not empty
			GameUIManager.curStageView = this;
			GameUIManager.curTrack = this.track;
			GameUIManager.curStage = this.stage;
			
			//Open track by daily even: same open duration
			if (GameUIManager.curStage.unlockTemp <= DateTime.Now.Ticks || GameUIManager.curStage.unlock == 1) {
				GameUIManager.curStage.unlockTemp = 0;
			}

			// With no lives left, the purchase popup opens and the method returns before the log
			// at the end.
			if(GameUIManager.UserData.currentLife <= 0){
				GameUIManager.instance.popupIAP.Show();
				AnalyticsHelper.LivesEmpty("onMainScreen");
				return;
			}else if (GameUIManager.curStage.unlock == 1 || GameUIManager.curStage.unlockTemp > DateTime.Now.Ticks) {
				//Open track by purchase or watch reward video
				GameUIManager.curStage = this.stage;
				GameUIManager.curTrack = this.track;
				GameUIManager.curStageView = this;

				// The load canvas starts over child 1 of the centred list view. Once the stages
				// canvas has hidden, it moves to the origin and scales to 1.35 over 0.3 s.
				// LoadStage is then queued through UnityMainThreadDispatcher rather than called
				// inside the tween callback.
				Transform parent = StageListView.instance.uiListView.GetCurrentView<Transform>().GetChild(1);
				var _time = 0.3f;
				UILoadGame.ResetView();
				GameUIManager.instance.loadStageCanvas.position = parent.position;
				GameUIManager.instance.loadStageCanvas.SetScale(1);
				GameUIManager.instance.loadStageCanvas.gameObject.SetActive(true);
				GameUIManager.instance.stagesCanvas.Hide(delegate {
					GameUIManager.instance.loadStageCanvas.DOMove (Vector3.zero, _time);
					GameUIManager.instance.loadStageCanvas.DOScale(1.35f, _time).OnComplete(delegate {
                        UnityMainThreadDispatcher.Instance().Enqueue(() => {
                            GameUIManager.instance.LoadStage();
                        });
					});					
				});
			} else { //Open track by current stage's unlockType/unlockCost
				
				//Get previous stage
				Stage prevStage = GameUIManager.UserData.stages.FirstOrDefault (x => x.index == stage.index - 1 && !string.IsNullOrEmpty (x.id));
				if (prevStage != null) {
					
					//Get previous track
					Track prevTrack = GameUIManager.UserData.tracks.FirstOrDefault (x => x.id == prevStage.id);

					// If that stage is a video unlock that is still temporarily open, the track
					// two indexes before the current track is named instead.
					if (prevStage.unlockType == 1) {
						if (prevStage.unlockTemp >= DateTime.Now.Ticks) {
							prevTrack = GameUIManager.UserData.tracks.FirstOrDefault (x => x.index == track.index - 2 && !string.IsNullOrEmpty (x.id));
						}
					}

					// With no previous track found, a tap on a locked stage does nothing visible.
					if (prevTrack != null) {
						//Popup star's number
						int sizeNotice = 48;
						var title = "";
						var unit = "";
						if ((stage.unlockCost - GameUIManager.totalStars) <= 1) {
							unit = LocalizationHelper.Key ("star");
						} else {
							unit = LocalizationHelper.Key ("stars");
						}

						// The message names the configured starToUnlockNewStage count and the
						// previous track's upper-cased name.
						title = "<size=60>" + LocalizationHelper.Key("Oops").ToUpper() + "</size>\n\n" + LocalizationHelper.Key ("YouMustGet")+ " " + GameUIManager.GameConfig.starToUnlockNewStage +" "+ LocalizationHelper.Key("starsOf")+"\n<size=" + sizeNotice + ">“" + prevTrack.name.Trim ().ToUpper () + "”</size>\n"
							+ LocalizationHelper.Key ("toUnlockIt") + "!\n";

						// The second argument is true when the current stage unlocks by video.
						GameUIManager.instance.popupMesBox.Unlock (title, (stage.unlockType == 1));
					}
				}
			}
			
			UILog.Log ("[StageView] " + GameUIManager.curTrack.name.Trim () +
				"\nspeed: " + GameUIManager.curTrack.speed + " camera: " + GameUIManager.curTrack.smoothCam +
				"\nperfect: " + GameUIManager.curStage.perfect + " process: " + GameUIManager.curStage.process +
				"\nrank: " + GameUIManager.curStage.rank + " unlock: " + GameUIManager.curStage.unlock + " unlockTemp: " + GameUIManager.curStage.unlockTemp);
		} else if (string.IsNullOrEmpty (this.track.id) && this.track.index == 9999 && this.stage.numb <= 12) {
			//Load more tracks
			if (ConnectionHelper.IsConnected)
            {
                // Without Firebase dependencies available, nothing happens and no message is
                // shown.
                if (FirebaseHelper.DependencyStatus == Firebase.DependencyStatus.Available)
                {
                    UIToast.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"), 5f);
                    GameUIManager.instance.LoadMoreTracks();
                }
            }
            else
            {
                UIToast.ShowError(LocalizationHelper.Key("Oops") + "\n" + LocalizationHelper.Key("NoInternetNotice"));
            }
		} else if (this.track.index == -1) {
			// The store rating opens only once at least three stages have rank 2 or more;
			// otherwise a thank-you toast is shown.
			if(GameUIManager.UserData.stages.Count(x=> x.rank >= 2) >= 3){
				GameHelper.instance.Rate();
			}else{
				UIToast.ShowNotice(LocalizationHelper.Key("ThankYou"));
			}
		} else {
			// Any other placeholder shows a rate-me popup. Its callback opens the rating and sets
			// isRated.
			GameUIManager.instance.popupMesBox.Show (LocalizationHelper.Key ("LoveIt"), LocalizationHelper.Key ("PleaseFeelFreeToRateAndWriteYourReview"), LocalizationHelper.Key ("ThankYou"), false, delegate {
				GameHelper.instance.Rate ();
				GameUIManager.UserData.isRated = true;
			});
		}
	}
}
