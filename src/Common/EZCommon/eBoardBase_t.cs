namespace EZCommon
{
    public enum eBoardBase_t
    {
        Board_CustomSpecial = 20
    }
}
