/*
 * Subclass of bxResLinesLines with a parameterless constructor and one that takes a
 * bxResLinesLines.
 */
namespace EZCommon.Cash_Interface
{
    public class xResLinesLines : bxResLinesLines
    {
        public xResLinesLines()
        {
        }

        public xResLinesLines(bxResLinesLines ToCopy)
        {
        }
    }
}
