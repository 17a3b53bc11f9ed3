/*
 * Offers extra slots in return for watching a rewarded video ad, with more than a minute between
 * rewards. Start locks the button, subscribes to the ad events and requests the first ad. A
 * successful load starts the countdown in FixedUpdate, which unlocks the button when the cooldown
 * ends. A reward unlocks the slots and restarts the cooldown, and each failure or close requests a
 * new ad.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using GoogleMobileAds.Api;

public class SlotsUnlocker : MonoBehaviour {

    /// <summary>
    /// Sent with every ad request.
    /// </summary>
    private string ANDROIDrewardId = "YOUR_REWARDED_AD_UNIT_ID";
    private string IOSrewardId = string.Empty;

    public Button MoreSlots;
    public Text MoreSlotsText;
    public Layers Layers;
    public MenuController MenuController;

    RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Cleared when an ad opens and set on reward, so the close handler can tell a watched ad from
    /// one closed early.
    /// </summary>
    bool RewardReceived = false;
    /// <summary>
    /// Seconds since the Unix epoch, kept in PlayerPrefs; the default of 0 means the cooldown is
    /// already over on first run.
    /// </summary>
    int lastRewardedTime = 0;
    /// <summary>
    /// Set by a successful load and cleared once the button unlocks, so the countdown runs only
    /// after an ad has loaded.
    /// </summary>
    bool startUnlockTimer = false;

    // Use this for initialization
    void Start ()
    {
        LockButton();

        lastRewardedTime = PlayerPrefs.GetInt("LastRewardedTime", 0);
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;
        // Called when an ad request has successfully loaded.
        this.rewardBasedVideo.OnAdLoaded  += HandleRewardBasedVideoLoaded;
        // Called when an ad request failed to load.
        this.rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
        // Called when an ad is shown.
        this.rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
        // Called when the user should be rewarded for watching a video.
        this.rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        // Called when the ad is closed.
        this.rewardBasedVideo.OnAdClosed +=HandleRewardBasedVideoClosed;
        // Called when the ad click caused the user to leave the application.
        this.rewardBasedVideo.OnAdLeavingApplication +=HandleRewardBasedVideoClosed;
        RequestRewardBasedVideo();
    }

    private void LockButton()
    {
        MoreSlotsText.text = Local.getInstance().getText(Keys.getmoreslotslocked);
        MoreSlots.interactable = false;
    }

    public void UnlockButton()
    {
        MoreSlotsText.text = Local.getInstance().getText(Keys.getmoreslots);
        MoreSlots.interactable = true;
    }

    void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
        LockButton();
        RewardReceived = true;
        MenuController.UnlockMoreSlots();
        // Stamping the time here restarts the cooldown before the button can unlock again.
        lastRewardedTime = UnixTime();
        PlayerPrefs.SetInt("LastRewardedTime", lastRewardedTime);
        NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.getmoreslotscompleted), eToastMessageLength.LONG);
    }

    void HandleRewardBasedVideoLoaded(object sender, EventArgs e)
    {
        startUnlockTimer = true;
    }

    void HandleRewardBasedVideoFailedToLoad(object sender, EventArgs e)
    {
        LockButton();
        // Retries at once after every failed load.
        RequestRewardBasedVideo();
    }

    void HandleRewardBasedVideoOpened(object sender, EventArgs e)
    {
        RewardReceived = false;
        LockButton();
    }

    void HandleRewardBasedVideoClosed(object sender, EventArgs e)
    {
        // This handler also serves the leave-application event, so leaving the app before a reward
        // also shows the error toast.
        if (!RewardReceived)
        {
            NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.getmoreslotserror), eToastMessageLength.LONG);
        }
        RequestRewardBasedVideo();
    }

    private void RequestRewardBasedVideo()
    {
        string adUnitId = ANDROIDrewardId;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the rewarded video ad with the request.
        this.rewardBasedVideo.LoadAd(request, adUnitId);
    }

    public void OnClick()
    {
        // A click with no loaded ad does nothing.
        if (rewardBasedVideo.IsLoaded())
        {
            rewardBasedVideo.Show();
        }
    }

    void FixedUpdate()
    {
        if (startUnlockTimer)
        {
            // Seconds left in the cooldown. For example, rewarded at 1000 and now 1045 gives 15;
            // unlocking waits until the value drops below zero, which is 61 or more seconds after
            // the reward.
            int timeDelta = lastRewardedTime + 60 - UnixTime();
            if (timeDelta < 0)
            {
                UnlockButton();
                startUnlockTimer = false;
            }
            else
            {
                if (rewardBasedVideo.IsLoaded())
                {
                    MoreSlotsText.text = timeDelta + string.Empty;
                }
            }
        }
    }

    int UnixTime()
    {
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Whole seconds since the Unix epoch, truncated to int.
        return (int)(DateTime.UtcNow - epoch).TotalSeconds;
    }
}
