/*
 * Abstract base for one exported line; subclasses override ToString to produce its text.
 */
using EZCommon;

namespace GalvaRix.HashExport
{
    public abstract class BCBookKeepingExport_MoveInLine
    {
        protected CBookKeepingExportParams _Params;

        #region abstract section
        public abstract override string ToString();
        #endregion
    }
}
