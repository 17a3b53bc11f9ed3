// Stand-in for the Google Mobile Ads SDK (the ad service is not rebuilt). There is no ad network
// here: a banner or interstitial load fails through its event; the rewarded video loads, and
// Show plays it to its end.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public Builder AddExtra (string key, string value) => this;

			public AdRequest Build () => new AdRequest ();
		}
	}

	public enum AdPosition { Bottom, BottomLeft }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize ();
	}

	public class Reward : EventArgs { }

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message;
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView (string adUnitId, AdSize adSize, AdPosition position) { }

		public void LoadAd (AdRequest request) => OnAdFailedToLoad?.Invoke (this, new AdFailedToLoadEventArgs { Message = "No ad network" });

		public void Show () { }

		public void Hide () { }

		public void Destroy () { }
	}

	public class InterstitialAd
	{
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public InterstitialAd (string adUnitId) { }

		public void LoadAd (AdRequest request) => OnAdFailedToLoad?.Invoke (this, new AdFailedToLoadEventArgs { Message = "No ad network" });

		public bool IsLoaded () => false;

		public void Show () { }
	}

	/// <summary>One for each run of the program.</summary>
	public class RewardBasedVideoAd
	{
		private static RewardBasedVideoAd instance;
		private int world;
		private bool loaded;

		public static RewardBasedVideoAd Instance {
			get {
				if (instance == null || instance.world != Engine.world)
					instance = new RewardBasedVideoAd { world = Engine.world };
				return instance;
			}
		}

		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;

		public void LoadAd (AdRequest request, string adUnitId)
		{
			loaded = true;
			OnAdLoaded?.Invoke (this, EventArgs.Empty);
		}

		public bool IsLoaded () => loaded;

		/// <summary>Opening, rewarded, closed.</summary>
		public void Show ()
		{
			loaded = false;
			OnAdOpening?.Invoke (this, EventArgs.Empty);
			OnAdRewarded?.Invoke (this, new Reward ());
			OnAdClosed?.Invoke (this, EventArgs.Empty);
		}
	}
}
