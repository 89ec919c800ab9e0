/*
 * Builds an xtblJoins from a bxtblJoins by copying all six of its fields, including both ids and
 * sText.
 */
namespace EZCommon.Cash_Interface
{
    public class xtblJoins : bxtblJoins
    {
        public xtblJoins()
        {
        }

        public xtblJoins(bxtblJoins ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iJoinType = ToCopy.iJoinType;
            iLeftId = ToCopy.iLeftId;
            iRightId = ToCopy.iRightId;
            sText = ToCopy.sText;
            bActive = ToCopy.bActive;
        }
    }
}
