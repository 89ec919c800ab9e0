/*
 * Reports whether any sub-item, any add-on of a sub-item or any add-on held directly on this
 * reservation has a discount above zero.
 */
using EZCommon;


namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Scans every level without stopping early, so zero or negative discounts leave the result
        /// false.
        /// </summary>
        private bool HasDiscount()
        {
            bool bResult = false;
            try
            {
                if (lstSubItems != null)
                {
                    foreach (CSubItem dr in lstSubItems)
                    {
                        if (dr.cDiscount > 0)
                        {
                            bResult = true;
                        }
                        // A sub-item's add-on list is not null-checked, so an exception here ends
                        // the scan.
                        foreach (CAdd drAdd in dr.lstAdds)
                        {
                            if (drAdd.cDiscount > 0)
                            {
                                bResult = true;
                            }
                        }
                    }
                }
                if (lstAdds != null)
                {
                    foreach (CAdd dr in lstAdds)
                    {
                        if (dr.cDiscount > 0)
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch
            {
            }
            // Any exception is swallowed, and the value found before it is returned.
            return bResult;
        }
    }
}
