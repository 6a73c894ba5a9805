/*
 * Sends the app's analytics to the Flurry SDK through static methods. The typed entry points for
 * interaction, ad, behavior and video map each enum value to a fixed event name. They pass the
 * caller's strings through the private Event helpers, which pair them into Flurry parameters. A
 * few values start timed events, and only the matching ...End method closes them, under the same
 * name. Session calls share one static flag: StartSession opens a Flurry session tagged with
 * VersionString, and EndSession first sends two snapshots of stored settings and then closes the
 * session.
 */
using FlurryWP7SDK;
using FlurryWP7SDK.Models;
using SuperBrowser.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common;

namespace My3DBrowser
{
    public class FlurryHelper
    {
/// <summary>
/// Reads pars as alternating key and value, so ("Tab","3","x") yields one parameter Tab=3 and drops
/// the unpaired "x" at the end. An empty array logs the event with no parameters. The timed flag
/// tells Flurry that a later EndTimedEvent with the same name will close this event.
/// </summary>
private static void Event(string name, bool timed, params string[] pars)
{
	List<Parameter> list = new List<Parameter>();
	for (int i = 0; i + 1 < pars.Length; i += 2)
	{
		list.Add(new Parameter(pars[i], pars[i + 1]));
	}
	Api.LogEvent(name, list, timed);
}

/// <summary>
/// Logs an untimed event, the usual path for one-off actions.
/// </summary>
private static void Event(string name, params string[] pars)
{
	FlurryHelper.Event(name, false, pars);
}

/// <summary>
/// Starts a timed event, which stays open until EndTimedEvent is called with exactly this name
/// string. The start and end name literals must therefore match character for character.
/// </summary>
private static void StartTimedEvent(string name, params string[] pars)
{
	FlurryHelper.Event(name, true, pars);
}

/// <summary>
/// Builds parameters with the same pairing rule as Event, so an odd element at the end is dropped
/// here too. It then closes the timed event that was opened under this name.
/// </summary>
private static void EndTimedEvent(string name, params string[] pars)
{
	List<Parameter> list = new List<Parameter>();
	for (int i = 0; i + 1 < pars.Length; i += 2)
	{
		list.Add(new Parameter(pars[i], pars[i + 1]));
	}
	Api.EndTimedEvent(name, list);
}

public static void Error(string message, Exception ex)
{
	// With no exception there is nothing to dump, so the message goes to Flurry unchanged.
	// Otherwise the DumpWithComment extension combines the message with the exception, and the
	// exception is passed along as well.
	if (ex == null)
	{
		Api.LogError(message, ex);
		return;
	}
	Api.LogError(ex.DumpWithComment(message), ex);
}

public static void StartSession()
{
	// Passes zero favorites, which fails the favCount > 0 test below. An already active session is
	// therefore not ended, and no usage parameters are sent before Flurry is started again.
	FlurryHelper.StartSession(0);
}

public static void StartSession(int favCount)
{
	// A running session is closed first only when a positive favorites count is known, because
	// EndSession reports that count. With a count of 3 and an active session, usage parameters
	// carrying 3 are sent, and then a new session begins.
	if (FlurryHelper._isSessionActive && favCount > 0)
	{
		FlurryHelper.EndSession(favCount);
	}
	// The flag is set before the SDK call and is read only by this method, so it records that
	// StartSession ran, whatever the SDK did.
	FlurryHelper._isSessionActive = true;
	Api.StartSession(FlurryHelper._FLURRY_API_KEY);
	// Tags the session with the version plus the build type, for example "4.0 PAID".
	Api.SetVersion(FlurryHelper.VersionString);
}

public static void EndSession(int numberOfFavorites)
{
	// Usage parameters are sent before Api.EndSession so that both events are logged while the
	// session is still open.
	FlurryHelper._isSessionActive = false;
	FlurryHelper.SendUsageParameters(numberOfFavorites);
	Api.EndSession();
}

public static string ApplicationName
{
	get
	{
		return "SurfCube Browser";
	}
}

public static string ShortVersionString
{
	get
	{
		// Returns the version number without the build-type suffix that VersionString adds, for
		// example "4.0".
		return FlurryHelper._APPLICATION_VERSIONNUMBER;
	}
}

/// <summary>
/// Reads each setting with the fallback the main page's view model loads it with, so a setting
/// never saved is reported as the user has it. The start counter already counts this start.
/// </summary>
private static void SendUsageParameters(int numberOfFavorites)
{
	// The edge-grab fallback depends on the start counter. With no stored flag, a counter of 1
	// reports Off and a counter of 2 or more reports On. A missing counter counts as 0, so it also
	// reports Off.
	bool isEdgeGrabEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("isEdgeGrabEnabledKey", ApplicationSettingHelper.TryGetValueWithDefault<int>("applicationStartCounter-2.2", 0) > 1);
	bool isEdgeGrabTutorialFinished = ApplicationSettingHelper.TryGetValueWithDefault<bool>("isEdgeGrabTutorialFinished", false);
	bool isJoystickAllowed = ApplicationSettingHelper.TryGetValueWithDefault<bool>("joystickAllowedSettings", false);
	bool isJoystickTutorialFinished = ApplicationSettingHelper.TryGetValueWithDefault<bool>("isJoystickTutorialFinished", false);
	bool isFlickDetectionEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("flickDetectionEnabledSettings", false);
	bool isFlickTutorialFinished = ApplicationSettingHelper.TryGetValueWithDefault<bool>("isFlickTutorialFinished", false);
	bool isAppBarEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("appBarEnabledSettings", true);
	bool isOrientationLocked = ApplicationSettingHelper.TryGetValueWithDefault<bool>("screenOrientationLockSettings", false);
	bool isAutoFrontTurn = ApplicationSettingHelper.TryGetValueWithDefault<bool>("autoFrontTurnSettings", true);
	// Enum settings are reduced to labels below, and any mobilizer value other than Off and
	// OnWithImages is reported as "On".
	MobilizerTypes mobilizerTypes = ApplicationSettingHelper.TryGetValueWithDefault<MobilizerTypes>("mobilizerModeSettings", MobilizerTypes.Off);
	// Only the two named search providers get their own label; every other value is reported as
	// "None".
	SearchProviderTypes searchProviderTypes = ApplicationSettingHelper.TryGetValueWithDefault<SearchProviderTypes>("searchProviderSettings", SearchProviderTypes.Bing);
	bool isPrivateMode = ApplicationSettingHelper.TryGetValueWithDefault<bool>("privateModeSettings", false);
	bool isLoadingAnimationEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("loadingAnimationEnabledSettings", false);
	bool isRunningUnderLockScreenAllowed = ApplicationSettingHelper.TryGetValueWithDefault<bool>("isRunningUnderLockScreenAllowed", false);
	bool isDesktopModeEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("desktopModeWebEnabledSettings", false);
	bool isQuickTabBarShown = ApplicationSettingHelper.TryGetValueWithDefault<bool>("quickTabBarShownSettings", false);
	ApplicationSettingHelper.TryGetValueWithDefault<string>("twitterAccessToken", "");
	bool isAdsUnlocked = ApplicationSettingHelper.TryGetValueWithDefault<bool>("applicationAdsUnlockedSettings", false);
	// Each array holds nine name/value pairs in order. The count must stay even, because Event
	// drops an unpaired last element. Booleans become On/Off or Yes/No labels.
	FlurryHelper.Event("General: Navigation Parameters", new string[]
	{
		"Edge Grab",
		isEdgeGrabEnabled ? "On" : "Off",
		"Edge Grab Tut. Finished",
		isEdgeGrabTutorialFinished ? "Yes" : "No",
		"Joystick",
		isJoystickAllowed ? "On" : "Off",
		"Joystick Tut. Finished",
		isJoystickTutorialFinished ? "Yes" : "No",
		"Flick",
		isFlickDetectionEnabled ? "On" : "Off",
		"Flick Tut. Finished",
		isFlickTutorialFinished ? "Yes" : "No",
		"AppBar",
		isAppBarEnabled ? "On" : "Off",
		"Orientation Lock",
		isOrientationLocked ? "On" : "Off",
		"Auto Turn On Tab Click",
		isAutoFrontTurn ? "Yes" : "No"
	});
	// Num Favorites carries the count passed into EndSession, as a decimal string such as "12".
	FlurryHelper.Event("General: Usage Parameters", new string[]
	{
		"Mobilizer Mode",
		(mobilizerTypes == MobilizerTypes.OnWithImages) ? "On /w Images" : ((mobilizerTypes == MobilizerTypes.Off) ? "Off" : "On"),
		"Search Provider",
		(searchProviderTypes == SearchProviderTypes.Bing) ? "Bing" : ((searchProviderTypes == SearchProviderTypes.Google) ? "Google" : "None"),
		"Private Mode",
		isPrivateMode ? "On" : "Off",
		"3D Loading",
		isLoadingAnimationEnabled ? "On" : "Off",
		"Run Under Lock",
		isRunningUnderLockScreenAllowed ? "On" : "Off",
		"Desktop Mode",
		isDesktopModeEnabled ? "On" : "Off",
		"Quick Tab Bar",
		isQuickTabBarShown ? "On" : "Off",
		"Is Secretly Unlocked",
		isAdsUnlocked ? "Yes" : "No",
		"Num Favorites",
		numberOfFavorites.ToString()
	});
}

public static void AppStartBegin()
{
	// Opened here and closed by AppStartEnd under the same name, so the two must be called in that
	// order for the start duration to be recorded.
	FlurryHelper.StartTimedEvent("General: App Start");
}

public static void AppStartEnd()
{
	FlurryHelper.EndTimedEvent("General: App Start");
}

public static void InteractionEvent(InteractionEventTypes eventType, params string[] pars)
{
	// Each member of InteractionEventTypes maps to one untimed event, and none of them needs an
	// end call.
	switch (eventType)
	{
	case InteractionEventTypes.JoystickTap:
		FlurryHelper.Event("Interaction: Joystick Tap", pars);
		break;
	case InteractionEventTypes.JoystickFlick:
		FlurryHelper.Event("Interaction: Joystick Flick", pars);
		break;
	case InteractionEventTypes.JoystickRotation:
		FlurryHelper.Event("Interaction: Joystick Rotation", pars);
		break;
	case InteractionEventTypes.EdgeRotation:
		FlurryHelper.Event("Interaction: Edge Rotation", pars);
		break;
	case InteractionEventTypes.AppBarOption:
		FlurryHelper.Event("Interaction: AppBar Option", pars);
		break;
	case InteractionEventTypes.DeviceFlick:
		FlurryHelper.Event("Interaction: Device Flick", pars);
		break;
	// Reached only by a value outside the enum, such as an integer cast. Nothing is sent to
	// Flurry; only a debug line is written.
	default:
		Debug.WriteLine("Trying to make interaction event with undefined malformed type, exiting...");
		break;
	}
}

public static void AdEvent(AdEventTypes eventType, params string[] pars)
{
	// MSBannerEngaged is the only timed ad event and must be closed with AdEventEnd. The other ad
	// events are logged once.
	switch (eventType)
	{
	case AdEventTypes.MSBannerReceived:
		FlurryHelper.Event("Ad: MS Banner Received", pars);
		break;
	case AdEventTypes.MSBannerFailed:
		FlurryHelper.Event("Ad: MS Banner Failed", pars);
		break;
	case AdEventTypes.MSBannerEngaged:
		FlurryHelper.StartTimedEvent("Ad: MS Banner Engaged", pars);
		break;
	case AdEventTypes.HouseAdEngaged:
		FlurryHelper.Event("Ad: House Ad Engaged", pars);
		break;
	case AdEventTypes.UriAdEngaged:
		FlurryHelper.Event("Ad: Uri Ad Engaged", pars);
		break;
	case AdEventTypes.HideRequested:
		FlurryHelper.Event("Ad: Hide Requested", pars);
		break;
	default:
		Debug.WriteLine("Trying to make ad event with undefined malformed type, exiting...");
		break;
	}
}

public static void AdEventEnd(AdEventTypes eventType, params string[] pars)
{
	// AdEvent opens only MSBannerEngaged as timed, so every other type just writes a debug line.
	if (eventType == AdEventTypes.MSBannerEngaged)
	{
		FlurryHelper.EndTimedEvent("Ad: MS Banner Engaged", pars);
	}
	else
	{
		Debug.WriteLine("Trying to end ad event with undefined malformed type, exiting...");
	}
}

public static void BehaviorEvent(BehavioralEventTypes eventType, params string[] pars)
{
	// The four tutorial types and TiltEasterEggActivated start timed events that BehaviorEventEnd
	// closes. The other members are logged once.
	switch (eventType)
	{
	case BehavioralEventTypes.TutorialStarted:
		FlurryHelper.StartTimedEvent("Behavior: Tutorial Played", pars);
		break;
	case BehavioralEventTypes.DeviceFlickTutorialStarted:
		FlurryHelper.StartTimedEvent("Behavior: Device Flick Tutorial Played", pars);
		break;
	case BehavioralEventTypes.JoystickTutorialStarted:
		FlurryHelper.StartTimedEvent("Behavior: Joystick Tutorial Played", pars);
		break;
	case BehavioralEventTypes.EdgeGrabTutorialStarted:
		FlurryHelper.StartTimedEvent("Behavior: Edge Grab Tutorial Played", pars);
		break;
	case BehavioralEventTypes.PageNavigated:
		FlurryHelper.Event("Behavior: Page Navigated", pars);
		break;
	case BehavioralEventTypes.TabOpened:
		FlurryHelper.Event("Behavior: Tab Opened", pars);
		break;
	case BehavioralEventTypes.SetDefaultAsPerPage:
		FlurryHelper.Event("Behavior: Link Default - As Per Page", pars);
		break;
	case BehavioralEventTypes.SetDefaultInCurrentTab:
		FlurryHelper.Event("Behavior: Link Default - Current Tab", pars);
		break;
	case BehavioralEventTypes.SetDefaultInNewTab:
		FlurryHelper.Event("Behavior: Link Default - New Tab", pars);
		break;
	case BehavioralEventTypes.SetDefaultInBGTab:
		FlurryHelper.Event("Behavior: Link Default - BG Tab", pars);
		break;
	case BehavioralEventTypes.LinkOpenedInCurrentTab:
		FlurryHelper.Event("Behavior: Link Opened In Current Tab", pars);
		break;
	case BehavioralEventTypes.LinkOpenedInNewTab:
		FlurryHelper.Event("Behavior: Link Opened In New Tab", pars);
		break;
	case BehavioralEventTypes.LinkOpenedInBGTab:
		FlurryHelper.Event("Behavior: Link Opened In BG Tab", pars);
		break;
	case BehavioralEventTypes.LinkOpenedInIE:
		FlurryHelper.Event("Behavior: Link Opened in IE", pars);
		break;
	case BehavioralEventTypes.LinkSharedOnSocialNetworks:
		FlurryHelper.Event("Behavior: Link Shared On Social Networks", pars);
		break;
	case BehavioralEventTypes.LinkSharedViaEmail:
		FlurryHelper.Event("Behavior: Link Shared via Email", pars);
		break;
	case BehavioralEventTypes.PageSharedOnSocialNetworks:
		FlurryHelper.Event("Behavior: Page Shared On Social Networks", pars);
		break;
	case BehavioralEventTypes.PageSharedViaEmail:
		FlurryHelper.Event("Behavior: Page Shared via Email", pars);
		break;
	case BehavioralEventTypes.PageOpenedInIE:
		FlurryHelper.Event("Behavior: Page Opened in IE", pars);
		break;
	// SentAsEmail and PageSharedViaEmail log events with different names, so reports count them
	// separately.
	case BehavioralEventTypes.SentAsEmail:
		FlurryHelper.Event("Behavior: Page Sent via Email", pars);
		break;
	case BehavioralEventTypes.ImageSaved:
		FlurryHelper.Event("Behavior: Image Saved", pars);
		break;
	case BehavioralEventTypes.FavoriteCreated:
		FlurryHelper.Event("Behavior: Favorite Created", pars);
		break;
	case BehavioralEventTypes.FavoriteOpened:
		FlurryHelper.Event("Behavior: Favorite Opened", pars);
		break;
	case BehavioralEventTypes.PagePinnedToFrontPage:
		FlurryHelper.Event("Behavior: Pin Page", pars);
		break;
	case BehavioralEventTypes.TabsPinnedToFrontPage:
		FlurryHelper.Event("Behavior: Pin Tabs", pars);
		break;
	case BehavioralEventTypes.TiltEasterEggActivated:
		FlurryHelper.StartTimedEvent("Behavior: Tilt EasterEgg Activated", pars);
		break;
	default:
		Debug.WriteLine("Trying to make behavior event with undefined malformed type, exiting...");
		break;
	}
}

public static void BehaviorEventEnd(BehavioralEventTypes eventType, params string[] pars)
{
	// Lists exactly the five types that BehaviorEvent opens as timed, using identical name
	// strings. A new timed type added there needs a matching case here, or it is never closed.
	switch (eventType)
	{
	case BehavioralEventTypes.TutorialStarted:
		FlurryHelper.EndTimedEvent("Behavior: Tutorial Played", pars);
		break;
	case BehavioralEventTypes.DeviceFlickTutorialStarted:
		FlurryHelper.EndTimedEvent("Behavior: Device Flick Tutorial Played", pars);
		break;
	case BehavioralEventTypes.JoystickTutorialStarted:
		FlurryHelper.EndTimedEvent("Behavior: Joystick Tutorial Played", pars);
		break;
	case BehavioralEventTypes.EdgeGrabTutorialStarted:
		FlurryHelper.EndTimedEvent("Behavior: Edge Grab Tutorial Played", pars);
		break;
	case BehavioralEventTypes.TiltEasterEggActivated:
		FlurryHelper.EndTimedEvent("Behavior: Tilt EasterEgg Activated", pars);
		break;
	default:
		Debug.WriteLine("Trying to end behavior event with undefined type or one which doesn't need an end, exiting...");
		break;
	}
}

public static void VideoEvent(VideoEventTypes eventType, params string[] pars)
{
	// VideoRequested is the only timed video event and is closed by VideoEventEnd. The other video
	// events are logged once.
	switch (eventType)
	{
	case VideoEventTypes.VideoStarted:
		FlurryHelper.Event("Video: Started", pars);
		break;
	case VideoEventTypes.VideoFinished:
		FlurryHelper.Event("Video: Finished", pars);
		break;
	case VideoEventTypes.VideoTypeSelected:
		FlurryHelper.Event("Video: TypeSelected", pars);
		break;
	case VideoEventTypes.VideoSuspended:
		FlurryHelper.Event("Video: Suspended", pars);
		break;
	case VideoEventTypes.VideoAborted:
		FlurryHelper.Event("Video: Aborted", pars);
		break;
	case VideoEventTypes.VideoRequested:
		FlurryHelper.StartTimedEvent("Video: Requested", pars);
		break;
	default:
		Debug.WriteLine("Trying to make video event with undefined malformed type, exiting...");
		break;
	}
}

public static void VideoEventEnd(VideoEventTypes eventType, params string[] pars)
{
	// Mirrors the only timed case in VideoEvent. Any other type writes a debug line and sends
	// nothing.
	if (eventType == VideoEventTypes.VideoRequested)
	{
		FlurryHelper.EndTimedEvent("Video: Requested", pars);
		return;
	}
	Debug.WriteLine("Trying to end video event with undefined malformed type, exiting...");
}

public static string BuildTypeString
{
	get
	{
		// Feedback on with auto-feedback off gives " FREE", auto-feedback off in any other case
		// gives " PAID", and auto-feedback on gives " TRIAL". Each result starts with a space so
		// it can follow the version number directly.
		if (FeedbackHelper.IsFeedbackEnabled && !FeedbackHelper.IsAutoFeedbackEnabled)
		{
			return " FREE";
		}
		if (!FeedbackHelper.IsAutoFeedbackEnabled)
		{
			return " PAID";
		}
		return " TRIAL";
	}
}

public static string VersionString
{
	get
	{
		// Applies the same three-way choice as BuildTypeString inline. A change to one mapping
		// must be made in both, or the session version and the build type will disagree. With
		// feedback on and auto-feedback off, this yields "4.0 FREE".
		return string.Format("{0}{1}", FlurryHelper._APPLICATION_VERSIONNUMBER, FeedbackHelper.IsFeedbackEnabled && !FeedbackHelper.IsAutoFeedbackEnabled ? " FREE" : (FeedbackHelper.IsAutoFeedbackEnabled ? " TRIAL" : " PAID"));
	}
}

/// <summary>
/// Passed to Api.StartSession to identify the app to Flurry.
/// </summary>
private const string _FLURRY_API_KEY = "YOUR_FLURRY_API_KEY";

private const string _APPLICATION_VERSIONNUMBER = "4.0";

/// <summary>
/// True between StartSession and EndSession. It decides whether StartSession, given a positive
/// count, ends the previous session first.
/// </summary>
private static bool _isSessionActive = false;
    }
}
