/*
 * Device kinds keyed to fixed numeric codes, which are not consecutive.
 */
namespace Veltelio.NextOfKin
{
    public enum FindMeDevices
    {
        WatchOne = 8,
        WatchTwoHW1 = 10,
        WatchTwoHW2 = 28,
        TriggerThreeE = 25,
        TriggerFour = 11
    }
}
