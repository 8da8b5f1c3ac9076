/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace ActivityCenter.ZALVINEX.UI
{
    class Parameters
    {
        public Parameters() {}
    }
}
