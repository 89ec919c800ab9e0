/*
 * Abstract root of the cache, with one public field per cached table, each typed as an abstract
 * per-table cache, and a list of BCCash_Table instances. The constructor is protected and empty
 * and no field is assigned here, so a subclass must create and set them all. Clearing an item's
 * cached data is left to the subclass through Clear(iItemId).
 */
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    public abstract class BCCash
    {
        public List<BCCash_Table> lstCashTables;
        public BCCash_Activities Activities;
        public BCCash_ActivitiesTypes ActivitiesTypes;
        public BCCash_ActvTreatTypes ActvTreatTypes;
        public BCCash_Adds Adds;
        public BCCash_AddsMnged AddsMnged;
        public BCCash_Clients Clients;
        public BCCash_Dictionary Dictionary;
        public BCCash_Items Items;
        public BCCash_ItemBranches ItemBranches;
        public BCCash_ItemExtrasPriceList ItemExtrasPriceList;
        public BCCash_Orders Orders;
        public BCCash_Params Params;
        public BCCash_ResLines ResLines;
        public BCCash_ServiceWorkers ServiceWorkers;
        public BCCash_SubItems SubItems;
        public BCCash_tblJoins tblJoins;
        public BCCash_tblSIRoomsNames tblSIRoomsNames;
        public BCCash_Users Users;
        public BCCash_WorkersScheduler WorkersScheduler;
        public BCCash_ResLinesLines ResLinesLines;

        protected BCCash()
        {
        }

        public abstract void Clear(short iItemId);
    }
}
