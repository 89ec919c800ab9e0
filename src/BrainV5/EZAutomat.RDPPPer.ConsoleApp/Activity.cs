/*
 * Declares Activity, an empty model class with no members.
 */
namespace GalvaRix.Model
{
    public class Activity
    {
        
    }
}
