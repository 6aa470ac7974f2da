/*
 * Each left-click or tap calls the player's TouchHandle, except while isPause is set or in the top
 * 100 pixels of the screen.
 */
using UnityEngine;

public class TouchPanelEventScript : MonoBehaviour {
	public static bool isPause;

	private void Update() {
		if (Input.GetMouseButtonDown(0)) {
			if (Input.mousePosition.y > Screen.height - 100 || isPause)
				return;

			MapRegenaration.instance.player.TouchHandle();
		}
	}
}
