namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Line type for BCCash_ResLinesLines; it declares no fields.
    /// </summary>
    public class bxResLinesLines
    {
    }
}
