namespace EZCommon
{
    public enum eOrderLineType_t
    {
        eOrderLineType_None = 0,
        UNKNOWN = eOrderLineType_None
    }
}
