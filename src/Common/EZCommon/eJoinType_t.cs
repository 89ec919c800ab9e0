namespace EZCommon
{
    public enum eJoinType_t
    {
        MealExtra = 1
    }
}
