/*
 * Data record pairing an iDesc code with a manually entered price.
 */
namespace EZCommon
{
    public class CManualResPrice_Line
    {
        public int iDesc;
        public decimal cPrice;
    }
}
