/*
 * Identifies a treatment by item and id. sKey joins the two, so item 3 with id 17 gives "3~17".
 */
namespace EZCommon
{
    public class CExtraTreat
    {
        public short iTreatItemId;
        public int iTreatId;

        public string sKey
        {
            get
            {
                return iTreatItemId.ToString() + "~" + iTreatId.ToString();
            }
        }
    }
}
