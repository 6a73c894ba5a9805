/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace TilesCommon
{
    public class ObservableTable
    {
        public ObservableTable()
        {

        }
    }
}
