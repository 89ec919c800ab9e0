namespace EZCommon
{
    public enum etblTextRefType_t
    {
        HotelOrder = 1
    }
}
