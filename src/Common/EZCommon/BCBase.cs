/*
 * Abstract base type that has no members.
 */
namespace EZCommon
{
    public abstract class BCBase
    {
    }
}
