namespace EZCommon
{
    public enum eTariffType_t
    {
        General = 0,
        BackToBack = 1
    }
}
