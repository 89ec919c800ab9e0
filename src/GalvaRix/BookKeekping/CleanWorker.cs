/*
 * Empty class with no members, so it carries no data yet.
 */
namespace GalvaRix.Model
{
    public class CleanWorker
    {
    }
}
