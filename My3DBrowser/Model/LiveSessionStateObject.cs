/*
 * SessionStateObject subtype that adds no members or behaviour of its own.
 */
namespace My3DBrowser.Model
{
    public class LiveSessionStateObject : SessionStateObject
    {
        public LiveSessionStateObject()
        {
        }
    }
}
