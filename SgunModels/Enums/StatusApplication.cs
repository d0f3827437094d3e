/*
 * Enum with a single member, Normal, whose underlying value is zero.
 */
namespace SgunModels.Enums
{
    public enum StatusApplication
    {
        Normal
    }
}
