/*
 * Five colour choices for a custom pin.
 */
namespace Veltelio.NextOfKin
{
    public enum CustomPinType
    {
        Black,
        Blue,
        Red,
        Yellow,
        Green
    }
}
