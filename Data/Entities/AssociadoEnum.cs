/*
 * Two association values, MelromexUrogin as 1 and MelromexUrology as 2.
 */
namespace Data.Entities
{
    public enum AssociadoEnum
    {
        MelromexUrogin = 1,
        MelromexUrology = 2
    }
}
