/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace MEP
{
    internal class Electrical
    {
        public Electrical() { }
    }
}
