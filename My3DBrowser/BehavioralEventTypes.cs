/*
 * User actions reported as behavior events; BehaviorEvent maps each member to one fixed event
 * name.
 */
namespace My3DBrowser
{
public enum BehavioralEventTypes
{
	/// <summary>
	/// The first four members and TiltEasterEggActivated start timed events, so they also need a
	/// BehaviorEventEnd call.
	/// </summary>
	TutorialStarted,
	DeviceFlickTutorialStarted,
	JoystickTutorialStarted,
	EdgeGrabTutorialStarted,
	PageNavigated,
	TabOpened,
	SetDefaultAsPerPage,
	SetDefaultInCurrentTab,
	SetDefaultInNewTab,
	SetDefaultInBGTab,
	LinkOpenedInCurrentTab,
	LinkOpenedInNewTab,
	LinkOpenedInBGTab,
	LinkOpenedInIE,
	LinkSharedOnSocialNetworks,
	LinkSharedViaEmail,
	PageSharedOnSocialNetworks,
	PageSharedViaEmail,
	PageOpenedInIE,
	SentAsEmail,
	ImageSaved,
	FavoriteCreated,
	FavoriteOpened,
	PagePinnedToFrontPage,
	TabsPinnedToFrontPage,
	TiltEasterEggActivated
}
}
