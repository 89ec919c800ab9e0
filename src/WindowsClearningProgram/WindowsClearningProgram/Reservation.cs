/*
 * Adds nothing to BCReservation beyond a public parameterless constructor.
 */
namespace GalvaRix
{
    public class CReservation : BCReservation
    {
        public CReservation()
        {

        }
    }
}
