using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// The house banner shown while no online ad is there: along the bottom at the given height,
/// across the whole width for Bottom and beside the avatar square for BottomLeft.
/// </summary>
public class OfflineAds : MonoBehaviour {

	public void ShowBanner (int height, AdPosition position) {
		gameObject.SetActive (true);
		RectTransform banner = GetComponent<RectTransform> ();
		float square = ((RectTransform)banner.parent).rect.height;
		banner.anchorMin = Vector2.zero;
		banner.anchorMax = new Vector2 (1f, 0f);
		banner.offsetMin = Vector2.zero;
		banner.offsetMax = new Vector2 (position == AdPosition.BottomLeft ? -square : 0f, height);
	}

	public void HideBanner () {
		gameObject.SetActive (false);
	}
}
