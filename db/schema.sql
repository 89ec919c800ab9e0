CREATE TABLE IF NOT EXISTS "tblTranslate" (
    "sKey" text NOT NULL,
    "iLang" smallint NOT NULL,
    "sText" text NOT NULL DEFAULT '',
    PRIMARY KEY ("sKey", "iLang")
);

CREATE TABLE IF NOT EXISTS "tblSubItems" (
    "iItemId" smallint NOT NULL,
    "iSubItemId" integer NOT NULL,
    "iItemBranchId" smallint NOT NULL DEFAULT 0,
    "sName" text NOT NULL DEFAULT '',
    "iQty" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "iStandardPersons" smallint NOT NULL DEFAULT 2,
    "bDorm" boolean NOT NULL DEFAULT false,
    "bExcStat" boolean NOT NULL DEFAULT false,
    "bAllowOverBooking" boolean NOT NULL DEFAULT false,
    "bHide" boolean NOT NULL DEFAULT false,
    "bMngByBed" boolean NOT NULL DEFAULT false,
    "cPropertyOwnerPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "iMaxAdults" smallint NOT NULL DEFAULT 0,
    "iMaxChilds" smallint NOT NULL DEFAULT 0,
    "iMaxInfants" smallint NOT NULL DEFAULT 0,
    "iMaxPersons" smallint NOT NULL DEFAULT 0,
    "iResFormDefaultAdults" smallint NOT NULL DEFAULT 0,
    "iSIPriceMirror" smallint NOT NULL DEFAULT 0,
    "sName_1" text NOT NULL DEFAULT '',
    "sResFormName" text NOT NULL DEFAULT '',
    "sColor" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iSubItemId")
);

CREATE TABLE IF NOT EXISTS "tblOrders" (
    "iItemId" smallint NOT NULL,
    "iOrderId" integer NOT NULL,
    "iLineType" smallint NOT NULL DEFAULT 0,
    "iStatus" smallint NOT NULL DEFAULT 1,
    "iOTH_HU" smallint NOT NULL DEFAULT 0,
    "dtStart" timestamp,
    "dtCreated" timestamp,
    "dtUpdate" timestamp,
    "iNights" smallint NOT NULL DEFAULT 0,
    "iRooms" smallint NOT NULL DEFAULT 0,
    "iActiveDays" smallint NOT NULL DEFAULT 0,
    "iClientId" integer NOT NULL DEFAULT 0,
    "iPayClientId" integer NOT NULL DEFAULT 0,
    "iCompanyId" integer NOT NULL DEFAULT 0,
    "iContactId" integer NOT NULL DEFAULT 0,
    "iAgentContact" integer NOT NULL DEFAULT 0,
    "iAgentId" smallint NOT NULL DEFAULT 0,
    "iAdvertiserId" smallint NOT NULL DEFAULT 0,
    "iBoardBase" smallint NOT NULL DEFAULT 0,
    "iClerkId" smallint NOT NULL DEFAULT 0,
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "iMarketingLineId" smallint NOT NULL DEFAULT 0,
    "iPriceLevel" smallint NOT NULL DEFAULT 0,
    "iResMode" smallint NOT NULL DEFAULT 0,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iSalesSegment" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_0" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_1" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_2" smallint NOT NULL DEFAULT 0,
    "iTariffType" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "bMonthly" boolean NOT NULL DEFAULT false,
    "bPriceWithNoVat" boolean NOT NULL DEFAULT false,
    "bPaid" boolean NOT NULL DEFAULT false,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cAdds" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cAgent" numeric(18,4) NOT NULL DEFAULT 0,
    "cAgentFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "cCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "cCPI" numeric(18,4) NOT NULL DEFAULT 0,
    "cExchangeRate" numeric(18,4) NOT NULL DEFAULT 1,
    "cPropertyOwnerFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_0" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_1" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_2" numeric(18,4) NOT NULL DEFAULT 0,
    "cVat" numeric(18,4) NOT NULL DEFAULT 0,
    "sAdds" text NOT NULL DEFAULT '',
    "sAgentOrderId" text NOT NULL DEFAULT '',
    "sCCard" text NOT NULL DEFAULT '',
    "sCheckInTime" text NOT NULL DEFAULT '',
    "sChnlInfoExt" text NOT NULL DEFAULT '',
    "sChnlRemark" text NOT NULL DEFAULT '',
    "sPrivateRemark" text NOT NULL DEFAULT '',
    "sRemark" text NOT NULL DEFAULT '',
    "sRemark2" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iOrderId", "iLineType")
);

CREATE TABLE IF NOT EXISTS "tblResLines" (
    "iItemId" smallint NOT NULL,
    "iReservationsLineId" integer NOT NULL,
    "iOrderId" integer NOT NULL,
    "iLineType" smallint NOT NULL DEFAULT 0,
    "iSubItemId" integer NOT NULL,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "dtStart" timestamp NOT NULL,
    "dtEnd" timestamp NOT NULL,
    "iLineStatus" smallint NOT NULL DEFAULT 1,
    "iAdults" smallint NOT NULL DEFAULT 2,
    "iChilds" smallint NOT NULL DEFAULT 0,
    "iInfants" smallint NOT NULL DEFAULT 0,
    "iBoardBase" smallint NOT NULL DEFAULT 0,
    "iPackageId" smallint NOT NULL DEFAULT 0,
    "iResLineId" smallint NOT NULL DEFAULT 0,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iClientId" integer NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "bBlock" boolean NOT NULL DEFAULT false,
    "bCoupon" boolean NOT NULL DEFAULT false,
    "bPaid" boolean NOT NULL DEFAULT false,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cMidaliaCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "dtCreated" timestamp,
    "sCheckInTime" text NOT NULL DEFAULT '',
    "sCheckOutTime" text NOT NULL DEFAULT '',
    "sOperationRemark" text NOT NULL DEFAULT '',
    "sRemark" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iReservationsLineId")
);

CREATE TABLE IF NOT EXISTS "tblItems" (
    "iItemId" smallint PRIMARY KEY,
    "iParentItemId" smallint NOT NULL DEFAULT 0,
    "iRealParentItemId" smallint NOT NULL DEFAULT 0,
    "iClientsItemId" smallint NOT NULL DEFAULT 0,
    "iInvoiceItemId" smallint NOT NULL DEFAULT 0,
    "sName" text NOT NULL DEFAULT '',
    "iItemType" smallint NOT NULL DEFAULT 0,
    "iChainStatus" integer NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "iLicenseType" integer NOT NULL DEFAULT 0,
    "sCityName" text NOT NULL DEFAULT '',
    "sEmailAdd" text NOT NULL DEFAULT '',
    "sFax" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    "sTel2" text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS "tblParams" (
    "iItemId" smallint NOT NULL,
    "sKey" text NOT NULL,
    "sValue" text,
    "dtValue" timestamp,
    PRIMARY KEY ("iItemId", "sKey")
);

CREATE TABLE IF NOT EXISTS "tblCurrency" (
    "iItemId" smallint NOT NULL DEFAULT 0,
    "iCurrencyId" smallint PRIMARY KEY,
    "sShortDesc" text NOT NULL DEFAULT '',
    "sCurrencySymbol" text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS "tblClients" (
    "iItemId" smallint NOT NULL,
    "iClientId" integer NOT NULL,
    "sFullName" text NOT NULL DEFAULT '',
    "sAddress" text NOT NULL DEFAULT '',
    "sID" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    "sHashClientId" text NOT NULL DEFAULT '',
    "bNoVat" boolean NOT NULL DEFAULT false,
    "bVIP" boolean NOT NULL DEFAULT false,
    "iLang" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iClientId")
);

-- cache
CREATE TABLE IF NOT EXISTS "tblAdds" (
    "iItemId" smallint NOT NULL,
    "iLineId" integer NOT NULL,
    "iOrderId" integer NOT NULL,
    "iLineType" smallint NOT NULL DEFAULT 0,
    "iLineStatus" smallint NOT NULL DEFAULT 1,
    "dtValue" timestamp NOT NULL DEFAULT '2000-01-01',
    "iReservationLineId" integer NOT NULL DEFAULT 0,
    "iExtraId" smallint NOT NULL DEFAULT 0,
    "iQty" smallint NOT NULL DEFAULT 1,
    "iQty_Adult" smallint NOT NULL DEFAULT 0,
    "iQty_Child" smallint NOT NULL DEFAULT 0,
    "cAdds" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cMidaliaCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice_Adult" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice_Child" numeric(18,4) NOT NULL DEFAULT 0,
    "bCoupon" boolean NOT NULL DEFAULT false,
    "bCouponRecieved" boolean NOT NULL DEFAULT false,
    "bPaid" boolean NOT NULL DEFAULT false,
    "bIsPackageHeader" boolean NOT NULL DEFAULT false,
    "dtCreated" timestamp NOT NULL DEFAULT now(),
    "dtUpdate" timestamp NOT NULL DEFAULT now(),
    "iCouponId" smallint NOT NULL DEFAULT 0,
    "iCouponInvoiceId" smallint NOT NULL DEFAULT 0,
    "iCouponItemId" smallint NOT NULL DEFAULT 0,
    "iCouponRecievedBy" smallint NOT NULL DEFAULT 0,
    "iCreatedBy" smallint NOT NULL DEFAULT 0,
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "iDebitType" smallint NOT NULL DEFAULT 0,
    "iPackageId" smallint NOT NULL DEFAULT 0,
    "iPriceCategory" smallint NOT NULL DEFAULT 0,
    "iResLineId" smallint NOT NULL DEFAULT 0,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iPackageParentLineId" integer NOT NULL DEFAULT 0,
    "iPrevLineId" integer NOT NULL DEFAULT 0,
    "iSubItemId" integer NOT NULL DEFAULT 0,
    "sAdds" text NOT NULL DEFAULT '',
    "sCouponNo" text NOT NULL DEFAULT '',
    "sRemark" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblExtras" (
    "iItemId" smallint NOT NULL,
    "iExtraId" integer NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "sDesc_1" text NOT NULL DEFAULT '',
    "sBarcode" text NOT NULL DEFAULT '',
    "sCookOptions" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "bBon" boolean NOT NULL DEFAULT false,
    "bCostOnly" boolean NOT NULL DEFAULT false,
    "bCPI" boolean NOT NULL DEFAULT false,
    "bFixedMenu" boolean NOT NULL DEFAULT false,
    "bIsJoinActivity" boolean NOT NULL DEFAULT false,
    "bNoCommissionToClerk" boolean NOT NULL DEFAULT false,
    "bTiming" boolean NOT NULL DEFAULT false,
    "bTuristNoVat" boolean NOT NULL DEFAULT false,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cChildPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cCost" numeric(18,4) NOT NULL DEFAULT 0,
    "cPropertyOwnerPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "cWeekendDiff" numeric(18,4) NOT NULL DEFAULT 0,
    "iActivityDefaultDuiration" smallint NOT NULL DEFAULT 0,
    "iDebitType" smallint NOT NULL DEFAULT 0,
    "iDefaultQty" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "iExtraType" smallint NOT NULL DEFAULT 0,
    "iPack_ExtraId" smallint NOT NULL DEFAULT 0,
    "iPack_Qty" smallint NOT NULL DEFAULT 0,
    "iStock" smallint NOT NULL DEFAULT 0,
    "iSubDeptId" smallint NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iExtraId")
);

CREATE TABLE IF NOT EXISTS "tblActivities" (
    "iItemId" smallint NOT NULL,
    "iAddsLineId" integer NOT NULL,
    "iIndex" smallint NOT NULL,
    "dtStart" timestamp NOT NULL,
    "dtEnd" timestamp NOT NULL,
    "iActivityId" smallint NOT NULL DEFAULT 0,
    "iActivityItemId" smallint NOT NULL DEFAULT 0,
    "iQty" smallint NOT NULL DEFAULT 1,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iStatus" smallint NOT NULL DEFAULT 1,
    "iWorkerId" smallint NOT NULL DEFAULT 0,
    "iTreatId" integer NOT NULL DEFAULT 0,
    "sGuestName" text NOT NULL DEFAULT '',
    "sRemark" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iAddsLineId", "iIndex")
);

CREATE TABLE IF NOT EXISTS "tblWorkersScheduler" (
    "iItemId" smallint NOT NULL,
    "iLineId" integer NOT NULL,
    "iWorkerId" smallint NOT NULL DEFAULT 0,
    "dtStart" timestamp NOT NULL,
    "dtEnd" timestamp NOT NULL,
    "bActive" boolean NOT NULL DEFAULT true,
    PRIMARY KEY ("iItemId", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblJoin" (
    "iItemId" smallint NOT NULL,
    "iJoinType" smallint NOT NULL,
    "iLeftId" integer NOT NULL,
    "iRightId" integer NOT NULL,
    "sText" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    PRIMARY KEY ("iItemId", "iJoinType", "iLeftId", "iRightId")
);

CREATE TABLE IF NOT EXISTS "tblActivitiesTypes" (
    "iItemId" smallint NOT NULL,
    "iActivityId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "iDefaultCleanId" smallint NOT NULL DEFAULT 0,
    "iDeptId" smallint NOT NULL DEFAULT 0,
    "iQty" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "iType" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iActivityId")
);

CREATE TABLE IF NOT EXISTS "tblActvTreatTypes" (
    "iItemId" smallint NOT NULL,
    "iTreatId" integer NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "sColor" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "iDeptId" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iTreatId")
);

CREATE TABLE IF NOT EXISTS "tblServiceWorkers" (
    "iItemId" smallint NOT NULL,
    "iWorkerId" smallint NOT NULL,
    "sName" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "iWorkerType" smallint NOT NULL DEFAULT 0,
    "iTreats" integer NOT NULL DEFAULT 0,
    "sColor" text NOT NULL DEFAULT '',
    "sEMailAdd" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iWorkerId")
);

CREATE TABLE IF NOT EXISTS "tblUsers" (
    "iItemId" smallint NOT NULL,
    "iUserId" integer NOT NULL,
    "sUserName" text NOT NULL DEFAULT '',
    "sFullName" text NOT NULL DEFAULT '',
    "sUserPwd" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "bMidaliaNewsLetter" boolean NOT NULL DEFAULT false,
    "iBranchItemId" smallint NOT NULL DEFAULT 0,
    "iPermission" smallint NOT NULL DEFAULT 0,
    "sEMailAdd" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iUserId")
);

CREATE TABLE IF NOT EXISTS "tblRooms" (
    "iItemId" smallint NOT NULL,
    "iRoomId" smallint NOT NULL,
    "sRoomName" text NOT NULL DEFAULT '',
    "iSubItemId" integer NOT NULL,
    "iLineId" integer NOT NULL DEFAULT 0,
    "iCategories" integer NOT NULL DEFAULT 0,
    "iSonRoomId" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "iBlockSort" smallint NOT NULL DEFAULT 0,
    "iCleanId" smallint NOT NULL DEFAULT 0,
    "bClean" boolean NOT NULL DEFAULT true,
    "bOOO" boolean NOT NULL DEFAULT false,
    "cManagementFee" numeric(18,4) NOT NULL DEFAULT 0,
    "cPropertyOwnerPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "dtCleanDate" timestamp,
    "dtCreated" timestamp,
    "dtEnd" timestamp,
    PRIMARY KEY ("iItemId", "iRoomId")
);

CREATE TABLE IF NOT EXISTS "tblItemBranches" (
    "iItemId" smallint NOT NULL,
    "iItemBranchId" smallint NOT NULL,
    "sName" text NOT NULL DEFAULT '',
    "iFlag" integer NOT NULL DEFAULT 0,
    "sCityName" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    "sTel2" text NOT NULL DEFAULT '',
    "sFax" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iItemBranchId")
);
