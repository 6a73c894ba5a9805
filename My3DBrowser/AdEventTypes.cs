/*
 * Ad events; AdEvent maps each one to an event name, and MSBannerEngaged is logged as a timed
 * event.
 */
namespace My3DBrowser
{

    public enum AdEventTypes
    {
        MSBannerReceived,

        MSBannerFailed,

        MSBannerEngaged,

        HouseAdEngaged,

        UriAdEngaged,

        HideRequested
    }
}
