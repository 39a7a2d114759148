/*
 * Three int-backed enums with explicit fixed values, each beginning with a NONE member at zero and
 * an UNKNOWN member at one.
 */
namespace MelreFen
{
    public enum WeightMethod : int
    {
        WEIGHTMETHOD_NONE = 0,
        WEIGHTMETHOD_UNKNOWN = 1,
        WEIGHTMETHOD_MANUAL = 2,
        WEIGHTMETHOD_DEVICE = 3,
        WEIGHTMETHOD_REMOTE = 4,
    }

    public enum WeightMode : int
    {
        WEIGHTMODE_NONE = 0,
        WEIGHTMODE_UNKNOWN = 1,
    }

    public enum WeightSource : int
    {
        WEIGHTSOURCE_NONE = 0,
        WEIGHTSOURCE_UNKNOWN = 1,
        /// <summary>
        /// Values jump from 1 to 10 here, so this enum's numbers are not contiguous.
        /// </summary>
        TANITA = 10,
        PELOUZE = 11,
    }
}
