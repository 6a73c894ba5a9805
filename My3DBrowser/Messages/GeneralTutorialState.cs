/*
 * Lists the general tutorial's stages, from None through Finish.
 */
namespace My3DBrowser.Messages
{
    public enum GeneralTutorialState
    {
        None,
        Start,
        Step1,
       Step2,
        Step3,
        Step4,
        Step5,
        Finish
    }
}
