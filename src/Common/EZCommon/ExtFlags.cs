/*
 * Decodes an int bit mask into two booleans: bit 0x1 sets NotRefundable and bit 0x2 sets
 * NeedSendConfirmLink, and all other bits are ignored.
 */
namespace EZCommon
{
    public class ExtFlags
    {
        public bool NotRefundable;
        public bool NeedSendConfirmLink;

        public ExtFlags()
        {
        }

        public ExtFlags(int iFlag)
        {
            // Example: iFlag 3 sets both flags, while 2 sets only the second.
            NotRefundable = (iFlag & 0x1) > 0;
            NeedSendConfirmLink = (iFlag & 0x2) > 0;
        }
    }
}
