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
    "iClientId" integer NOT NULL DEFAULT 0,
    "iSalesSegment" smallint NOT NULL DEFAULT 0,
    "sRemark" text NOT NULL DEFAULT '',
    "sPrivateRemark" text NOT NULL DEFAULT '',
    "iResMode" smallint NOT NULL DEFAULT 0,
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "bPriceWithNoVat" boolean NOT NULL DEFAULT false,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cVat" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cExchangeRate" numeric(18,4) NOT NULL DEFAULT 0,
    "cExchangeRate_StatAuto" numeric(18,4) NOT NULL DEFAULT 0,
    "cMidaliaCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "iAgentId" smallint NOT NULL DEFAULT 0,
    "iAdvertiserId" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_0" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_1" smallint NOT NULL DEFAULT 0,
    "iSelfCustFld_2" smallint NOT NULL DEFAULT 0,
    "iPayClientId" integer NOT NULL DEFAULT 0,
    "iCompanyId" integer NOT NULL DEFAULT 0,
    "iClerkId" smallint NOT NULL DEFAULT 0,
    "iPriceLevel" smallint NOT NULL DEFAULT 0,
    "iCallCenter" smallint NOT NULL DEFAULT 0,
    "bCoupon" boolean NOT NULL DEFAULT false,
    "iBoardBase" smallint NOT NULL DEFAULT 0,
    "bPaid" boolean NOT NULL DEFAULT false,
    "dtCreated" timestamp NOT NULL DEFAULT now(),
    "dtUpdate" timestamp NOT NULL DEFAULT now(),
    "dtStart" timestamp,
    "iNights" smallint NOT NULL DEFAULT 0,
    "iRooms" smallint NOT NULL DEFAULT 0,
    "iActiveDays" smallint NOT NULL DEFAULT 0,
    "iContactId" integer NOT NULL DEFAULT 0,
    "iAgentContact" integer NOT NULL DEFAULT 0,
    "iMarketingLineId" smallint NOT NULL DEFAULT 0,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iTariffType" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "bMonthly" boolean NOT NULL DEFAULT false,
    "cAdds" numeric(18,4) NOT NULL DEFAULT 0,
    "cAgent" numeric(18,4) NOT NULL DEFAULT 0,
    "cAgentFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "cCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "cCPI" numeric(18,4) NOT NULL DEFAULT 0,
    "cPropertyOwnerFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_0" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_1" numeric(18,4) NOT NULL DEFAULT 0,
    "cTax_2" numeric(18,4) NOT NULL DEFAULT 0,
    "sAdds" text NOT NULL DEFAULT '',
    "sAgentOrderId" text NOT NULL DEFAULT '',
    "sCCard" text NOT NULL DEFAULT '',
    "sCheckInTime" text NOT NULL DEFAULT '',
    "sChnlInfoExt" text NOT NULL DEFAULT '',
    "sChnlRemark" text NOT NULL DEFAULT '',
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
    "sRemark" text NOT NULL DEFAULT '',
    "sOperationRemark" text NOT NULL DEFAULT '',
    "iResLineId" smallint NOT NULL DEFAULT 1,
    "iClientId" integer NOT NULL DEFAULT 0,
    "iBoardBase" integer NOT NULL DEFAULT 0,
    "iMeals" smallint NOT NULL DEFAULT -1,
    "iBlockSort" smallint NOT NULL DEFAULT 0,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cPropertyOwnerFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "cAgentFixed" numeric(18,4) NOT NULL DEFAULT 0,
    "iPackageId" smallint NOT NULL DEFAULT 0,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "bBlock" boolean NOT NULL DEFAULT false,
    "bCoupon" boolean NOT NULL DEFAULT false,
    "bPaid" boolean NOT NULL DEFAULT false,
    "cUnitPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cMidaliaCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "dtCreated" timestamp,
    "sCheckInTime" text NOT NULL DEFAULT '',
    "sCheckOutTime" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iReservationsLineId")
);

CREATE TABLE IF NOT EXISTS "tblItems" (
    "iItemId" smallint PRIMARY KEY,
    "iParentItemId" smallint NOT NULL DEFAULT 0,
    "iRealParentItemId" smallint NOT NULL DEFAULT 0,
    "iClientsItemId" smallint NOT NULL DEFAULT 0,
    "iInvoiceItemId" smallint NOT NULL DEFAULT 0,
    "sName" text NOT NULL DEFAULT '',
    "bHeadOffice" boolean NOT NULL DEFAULT false,
    "iChainStatus" smallint NOT NULL DEFAULT 0,
    "iCountryCurrency" smallint NOT NULL DEFAULT 0,
    "iUseSelfCustomField_0" smallint NOT NULL DEFAULT 0,
    "iUseSelfCustomField_1" smallint NOT NULL DEFAULT 0,
    "iUseSelfCustomField_2" smallint NOT NULL DEFAULT 0,
    "bDontInsertToCashBox" boolean NOT NULL DEFAULT false,
    "iWeekendDays_Extras" smallint NOT NULL DEFAULT 0,
    "iItemType" smallint NOT NULL DEFAULT 0,
    "iFlag" integer NOT NULL DEFAULT 0,
    "iLicenseType" integer NOT NULL DEFAULT 0,
    "sCityName" text NOT NULL DEFAULT '',
    "sEmailAdd" text NOT NULL DEFAULT '',
    "sFax" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    "sTel2" text NOT NULL DEFAULT '',
    "sName_1" text NOT NULL DEFAULT '',
    "iSMSCredit" integer NOT NULL DEFAULT 0,
    "sCheckInTime" text NOT NULL DEFAULT '15:00',
    "sCheckOutTime" text NOT NULL DEFAULT '11:00'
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
    "sEmailAdd" text NOT NULL DEFAULT '',
    "sAddress2" text NOT NULL DEFAULT '',
    "sZipCode" text NOT NULL DEFAULT '',
    "sTel2" text NOT NULL DEFAULT '',
    "sFax" text NOT NULL DEFAULT '',
    "sRemark" text NOT NULL DEFAULT '',
    "iCountryId" integer NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iClientId")
);

CREATE TABLE IF NOT EXISTS "tblRooms" (
    "iItemId" smallint NOT NULL,
    "iRoomId" smallint NOT NULL,
    "iSubItemId" integer NOT NULL DEFAULT 0,
    "sRoomName" text NOT NULL DEFAULT '',
    "iSort" smallint NOT NULL DEFAULT 0,
    "bClean" boolean NOT NULL DEFAULT true,
    "iLineId" integer NOT NULL DEFAULT 0,
    "iCategories" integer NOT NULL DEFAULT 0,
    "iSonRoomId" smallint NOT NULL DEFAULT 0,
    "iBlockSort" smallint NOT NULL DEFAULT 0,
    "iCleanId" smallint NOT NULL DEFAULT 0,
    "bOOO" boolean NOT NULL DEFAULT false,
    "cManagementFee" numeric(18,4) NOT NULL DEFAULT 0,
    "cPropertyOwnerPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "dtCleanDate" timestamp,
    "dtCreated" timestamp,
    "dtEnd" timestamp,
    PRIMARY KEY ("iItemId", "iRoomId")
);

CREATE TABLE IF NOT EXISTS "tblResNightPrice" (
    "iItemId" smallint NOT NULL,
    "iReservationsLineId" integer NOT NULL,
    "iNightIndex" smallint NOT NULL,
    "iAdults" smallint NOT NULL DEFAULT 2,
    "iChilds" smallint NOT NULL DEFAULT 0,
    "iInfants" smallint NOT NULL DEFAULT 0,
    "iBoardBase" integer NOT NULL DEFAULT 0,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "sChnlRate" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iReservationsLineId", "iNightIndex")
);

CREATE TABLE IF NOT EXISTS "tblActivitiesTypes" (
    "iItemId" smallint NOT NULL,
    "iActivityId" integer NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "iQty" smallint NOT NULL DEFAULT 0,
    "iDefaultCleanId" smallint NOT NULL DEFAULT 0,
    "bActive" boolean NOT NULL DEFAULT true,
    "iDeptId" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "iType" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iActivityId")
);

CREATE TABLE IF NOT EXISTS "tblServiceWorkers" (
    "iItemId" smallint NOT NULL,
    "iWorkerId" smallint NOT NULL,
    "sName" text NOT NULL DEFAULT '',
    "iWorkerType" smallint NOT NULL DEFAULT 0,
    "bActive" boolean NOT NULL DEFAULT true,
    "iTreats" integer NOT NULL DEFAULT 0,
    "sColor" text NOT NULL DEFAULT '',
    "sEMailAdd" text NOT NULL DEFAULT '',
    "sTel1" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iWorkerId")
);

CREATE TABLE IF NOT EXISTS "tblServiceWorkersTreats" (
    "iItemId" smallint NOT NULL,
    "iWorkerId" smallint NOT NULL,
    "iTreatId" integer NOT NULL,
    PRIMARY KEY ("iItemId", "iWorkerId", "iTreatId")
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

CREATE TABLE IF NOT EXISTS "tblActivities" (
    "iItemId" smallint NOT NULL,
    "iAddsLineId" integer NOT NULL,
    "iIndex" smallint NOT NULL,
    "iActivityItemId" smallint NOT NULL DEFAULT 0,
    "iActivityId" smallint NOT NULL DEFAULT 0,
    "iTreatId" integer NOT NULL DEFAULT 0,
    "iWorkerId" smallint NOT NULL DEFAULT 0,
    "iQty" smallint NOT NULL DEFAULT 1,
    "iRoomStatus" smallint NOT NULL DEFAULT 0,
    "iStatus" smallint NOT NULL DEFAULT 1,
    "sRemark" text NOT NULL DEFAULT '',
    "sGuestName" text NOT NULL DEFAULT '',
    "dtStart" timestamp NOT NULL,
    "dtEnd" timestamp NOT NULL,
    PRIMARY KEY ("iItemId", "iAddsLineId", "iIndex")
);

-- A cleaning type is planned on the day after a stay's last night (bCheckOut) and on every
-- iEveryNights-th day of a stay after the arrival day.
CREATE TABLE IF NOT EXISTS "tblCleanTypes" (
    "iItemId" smallint NOT NULL,
    "iCleanId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "bCheckOut" boolean NOT NULL DEFAULT false,
    "iEveryNights" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iCleanId")
);

-- iRefType 0 = room, 1 = activity (area)
CREATE TABLE IF NOT EXISTS "tblRoomsCleanTime" (
    "iItemId" smallint NOT NULL,
    "iRefType" smallint NOT NULL DEFAULT 0,
    "iRoomId" smallint NOT NULL,
    "iCleanId" smallint NOT NULL,
    "dTime" double precision NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iRefType", "iRoomId", "iCleanId")
);

-- A line with iReservationsLineId 0 is a manual cleaning; iLineStatus 1 = closed (cleaned)
CREATE TABLE IF NOT EXISTS "tblCleaningsLines" (
    "iItemId" smallint NOT NULL,
    "iLineId" integer NOT NULL,
    "iRefType" smallint NOT NULL DEFAULT 0,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "iSubItemId" integer NOT NULL DEFAULT 0,
    "iReservationsLineId" integer NOT NULL DEFAULT 0,
    "dtDate" timestamp NOT NULL,
    "iCleanId" smallint NOT NULL DEFAULT 0,
    "iServiceWorker" smallint NOT NULL DEFAULT 0,
    "iLineStatus" smallint NOT NULL DEFAULT 0,
    "sCleaningRemark" text NOT NULL DEFAULT '',
    "iTimingType" integer NOT NULL DEFAULT 0,
    "iTimingTypeValue" integer NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblRoomReceptionInfo" (
    "iItemId" smallint NOT NULL,
    "iRoomId" smallint NOT NULL,
    "iLastAction" smallint NOT NULL DEFAULT 0,
    "dtCheckIn" timestamp NOT NULL DEFAULT '2001-01-01',
    "dtCheckOut" timestamp NOT NULL DEFAULT '2001-01-01',
    "dtMarkClean" timestamp NOT NULL DEFAULT '2001-01-01',
    "iReservationsLineId" integer NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iRoomId")
);

CREATE TABLE IF NOT EXISTS "tblRoomMealsPlan" (
    "iItemId" smallint NOT NULL,
    "iReservationsLineId" integer NOT NULL,
    "iIndex" smallint NOT NULL,
    "iMeals" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iReservationsLineId", "iIndex")
);

CREATE TABLE IF NOT EXISTS "tblExtras" (
    "iItemId" smallint NOT NULL,
    "iExtraId" smallint NOT NULL,
    "iExtraType" smallint NOT NULL DEFAULT 0,
    "sDesc" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "iDebitType" smallint NOT NULL DEFAULT 0,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cChildPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "bIsActivity" boolean NOT NULL DEFAULT false,
    "cCost" numeric(18,4) NOT NULL DEFAULT 0,
    "bCostOnly" boolean NOT NULL DEFAULT false,
    "cPropertyOwnerPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "iPackageId" smallint NOT NULL DEFAULT 0,
    "bPackageWithRoom" boolean NOT NULL DEFAULT false,
    "bPackageVirtual" boolean NOT NULL DEFAULT false,
    "bPackageDynamic" boolean NOT NULL DEFAULT false,
    "iActivityDefaultDuiration" smallint NOT NULL DEFAULT 0,
    "bCPI" boolean NOT NULL DEFAULT false,
    "bTuristNoVat" boolean NOT NULL DEFAULT false,
    "iSubDeptId" smallint NOT NULL DEFAULT 0,
    "sBarcode" text NOT NULL DEFAULT '',
    "iSort" smallint NOT NULL DEFAULT 0,
    "cWeekendDiff" numeric(18,4) NOT NULL DEFAULT 0,
    "sCookOptions" text NOT NULL DEFAULT '',
    "iBonType" smallint NOT NULL DEFAULT 0,
    "bFixedMenu" boolean NOT NULL DEFAULT false,
    "bNoCommissionToClerk" boolean NOT NULL DEFAULT false,
    "bByCouponOnly" boolean NOT NULL DEFAULT false,
    "bTiming" boolean NOT NULL DEFAULT false,
    "bProfitCenters" boolean NOT NULL DEFAULT false,
    "bPriceCategory" boolean NOT NULL DEFAULT false,
    "iFlag" smallint NOT NULL DEFAULT 0,
    "iStock" smallint NOT NULL DEFAULT 0,
    "iDefaultQty" smallint NOT NULL DEFAULT 0,
    "iPack_ExtraId" smallint NOT NULL DEFAULT 0,
    "iPack_Qty" smallint NOT NULL DEFAULT 0,
    "dtUpdate" timestamp NOT NULL DEFAULT now(),
    "sDesc_1" text NOT NULL DEFAULT '',
    "bBon" boolean NOT NULL DEFAULT false,
    "bIsJoinActivity" boolean NOT NULL DEFAULT false,
    PRIMARY KEY ("iItemId", "iExtraId")
);

CREATE TABLE IF NOT EXISTS "tblAdds" (
    "iItemId" smallint NOT NULL,
    "iAddsLineId" integer NOT NULL,
    "iOrderId" integer NOT NULL,
    "iLineType" smallint NOT NULL DEFAULT 0,
    "iResLineId" smallint NOT NULL DEFAULT 99,
    "iExtraId" smallint NOT NULL DEFAULT 0,
    "iQty_Adult" smallint NOT NULL DEFAULT 0,
    "iQty_Child" smallint NOT NULL DEFAULT 0,
    "dtValue" timestamp NOT NULL DEFAULT '2000-01-01',
    "sRemark" text NOT NULL DEFAULT '',
    "iReservationsLineId" integer NOT NULL DEFAULT 0,
    "iQty" smallint NOT NULL DEFAULT 1,
    "cAdds" numeric(18,4) NOT NULL DEFAULT 0,
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "iPackageId" smallint NOT NULL DEFAULT 0,
    "bIsPackageHeader" boolean NOT NULL DEFAULT false,
    "iPackageParentLineId" integer NOT NULL DEFAULT 0,
    "bCoupon" boolean NOT NULL DEFAULT false,
    "iCouponId" smallint NOT NULL DEFAULT 0,
    "iCouponItemId" smallint NOT NULL DEFAULT 0,
    "iLineStatus" smallint NOT NULL DEFAULT 1,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cMidaliaCommission" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice_Adult" numeric(18,4) NOT NULL DEFAULT 0,
    "cUnitPrice_Child" numeric(18,4) NOT NULL DEFAULT 0,
    "bCouponRecieved" boolean NOT NULL DEFAULT false,
    "bPaid" boolean NOT NULL DEFAULT false,
    "dtCreated" timestamp NOT NULL DEFAULT now(),
    "dtUpdate" timestamp NOT NULL DEFAULT now(),
    "iCouponInvoiceId" smallint NOT NULL DEFAULT 0,
    "iCouponRecievedBy" smallint NOT NULL DEFAULT 0,
    "iCreatedBy" smallint NOT NULL DEFAULT 0,
    "iDebitType" smallint NOT NULL DEFAULT 0,
    "iPriceCategory" smallint NOT NULL DEFAULT 0,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "iPrevLineId" integer NOT NULL DEFAULT 0,
    "iSubItemId" integer NOT NULL DEFAULT 0,
    "sAdds" text NOT NULL DEFAULT '',
    "sCouponNo" text NOT NULL DEFAULT '',
    "iAddsDebitType" smallint NOT NULL DEFAULT 0,
    "bBonPrinted" boolean NOT NULL DEFAULT false,
    PRIMARY KEY ("iItemId", "iAddsLineId")
);

CREATE TABLE IF NOT EXISTS "tblAddsMealsTiming" (
    "iItemId" smallint NOT NULL,
    "iAddsLineId" integer NOT NULL,
    "iIndex" smallint NOT NULL,
    "dtDate" timestamp NOT NULL,
    "iAdults" smallint NOT NULL DEFAULT 0,
    "iChilds" smallint NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iAddsLineId", "iIndex")
);

CREATE TABLE IF NOT EXISTS "tblJoin" (
    "iItemId" smallint NOT NULL,
    "iJoinType" smallint NOT NULL,
    "iLeftId" integer NOT NULL,
    "iRightId" integer NOT NULL,
    "sText" text NOT NULL DEFAULT '',
    "bActive" boolean NOT NULL DEFAULT true,
    "dtUpdate" timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY ("iItemId", "iJoinType", "iLeftId", "iRightId")
);

CREATE TABLE IF NOT EXISTS "tblStatus" (
    "iItemId" smallint NOT NULL,
    "sType" text NOT NULL,
    "iStatusId" integer NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "sLongDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "sType", "iStatusId")
);

CREATE TABLE IF NOT EXISTS "tblRemarks" (
    "iItemId" smallint NOT NULL,
    "iRefType" smallint NOT NULL,
    "iRefId" integer NOT NULL,
    "sRemark" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iRefType", "iRefId")
);

CREATE TABLE IF NOT EXISTS "tblTexts" (
    "iItemId" smallint NOT NULL,
    "iRefType" smallint NOT NULL,
    "iRefId" integer NOT NULL,
    "sText" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iRefType", "iRefId")
);

CREATE TABLE IF NOT EXISTS "tblPackageLines" (
    "iItemId" smallint NOT NULL,
    "iPackageId" smallint NOT NULL,
    "iExtraId" smallint NOT NULL,
    "cPrice" numeric(18,4) NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iPackageId", "iExtraId")
);

CREATE TABLE IF NOT EXISTS "tblExtrasDepartments" (
    "iItemId" smallint NOT NULL,
    "iDeptId" smallint NOT NULL,
    "iParentDeptId" smallint NOT NULL DEFAULT 0,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iDeptId")
);

CREATE TABLE IF NOT EXISTS "tblAgents" (
    "iItemId" smallint NOT NULL,
    "iAgentId" smallint NOT NULL,
    "iClientId" integer NOT NULL DEFAULT 0,
    "iAgentType" smallint NOT NULL DEFAULT 0,
    "cAgent" numeric(18,4) NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iAgentId")
);

CREATE TABLE IF NOT EXISTS "tblAdvertisers" (
    "iItemId" smallint NOT NULL,
    "iAdvertiserId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iAdvertiserId")
);

CREATE TABLE IF NOT EXISTS "tblPriceLevels" (
    "iItemId" smallint NOT NULL,
    "iPriceLevel" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iPriceLevel")
);

CREATE TABLE IF NOT EXISTS "tblCouponTypes" (
    "iItemId" smallint NOT NULL,
    "iCouponId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    "cCouponValue" numeric(18,4) NOT NULL DEFAULT 0,
    "iCouponType" smallint NOT NULL DEFAULT 0,
    "bMultiplyQty" boolean NOT NULL DEFAULT false,
    "bMyCoupons" boolean NOT NULL DEFAULT false,
    PRIMARY KEY ("iItemId", "iCouponId")
);

CREATE TABLE IF NOT EXISTS "tblResLinesLines" (
    "iItemId" smallint NOT NULL,
    "iReservationsLineId" integer NOT NULL,
    "iRecordType" smallint NOT NULL,
    "iValue" smallint NOT NULL DEFAULT 0,
    "iCouponItemId" smallint NOT NULL DEFAULT 0,
    "iLineId" smallint NOT NULL DEFAULT 0,
    "iCouponId" smallint NOT NULL DEFAULT 0,
    "sCouponNo" text NOT NULL DEFAULT '',
    "sValue" text NOT NULL DEFAULT '',
    "sValue2" text NOT NULL DEFAULT '',
    "cPaid_ByClient" numeric(18,4) NOT NULL DEFAULT 0,
    "iInvoiceId" integer,
    PRIMARY KEY ("iItemId", "iReservationsLineId", "iRecordType", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblExchangeRates" (
    "dtDate" timestamp PRIMARY KEY,
    "cExchangeRate_1" numeric(18,4) NOT NULL DEFAULT 1,
    "cExchangeRate_2" numeric(18,4) NOT NULL DEFAULT 1,
    "cExchangeRate_3" numeric(18,4) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS "tblBarcodes" (
    "iItemId" smallint NOT NULL,
    "iItemType" smallint NOT NULL,
    "iItemInternalKey" integer NOT NULL,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "sInternalBarcode" text NOT NULL DEFAULT '',
    "iSalesSegment" smallint NOT NULL DEFAULT 0,
    "sBarcode" text NOT NULL DEFAULT '',
    "sBarcode2" text NOT NULL DEFAULT '',
    "sProfitCenter" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iItemType", "iItemInternalKey", "iRoomId")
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

-- iFlag bits: 2 terms texts, 4 logo, 8 attachments and image links, 16 web site (taken at item level)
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

-- invoice documents (iInvoiceType 0 invoice, 1 receipt, 2 voucher, 3 credit after a cancel,
-- 25 cash-register print) and their lines; iRefType 1 room (iItemInternalKey = room type, iRefId = reservation line),
-- 2 extra (iItemInternalKey = extra, iRefId = adds line), 10 coupon, 11 free extra, 12/13 minibar
CREATE TABLE IF NOT EXISTS "tblInvoiceHeader" (
    "iItemId" smallint NOT NULL,
    "iInvoiceInternalKey" integer NOT NULL,
    "iInvoiceId" integer NOT NULL DEFAULT 0,
    "iInvoiceType" smallint NOT NULL DEFAULT 0,
    "iHPIndex" smallint NOT NULL DEFAULT 0,
    "iResItemId" smallint NOT NULL DEFAULT 0,
    "iOrderId" integer NOT NULL DEFAULT 0,
    "iBaseDocType" integer NOT NULL DEFAULT 0,
    "iBaseDocId" integer NOT NULL DEFAULT 0,
    "iClientId" integer NOT NULL DEFAULT 0,
    "iSalesSegment" smallint NOT NULL DEFAULT 0,
    "bClientNoVat" boolean NOT NULL DEFAULT false,
    "bPriceWithNoVat" boolean NOT NULL DEFAULT false,
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "cExchangeRate" numeric(18,4) NOT NULL DEFAULT 1,
    "cAmount" numeric(18,4) NOT NULL DEFAULT 0,
    "cVat" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cNikuyMasBamakorPercent" numeric(18,4) NOT NULL DEFAULT 0,
    "dtValue" timestamp NOT NULL DEFAULT now(),
    "dtCreated" timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY ("iItemId", "iInvoiceInternalKey")
);

CREATE TABLE IF NOT EXISTS "tblInvoiceLines" (
    "iItemId" smallint NOT NULL,
    "iInvoiceInternalKey" integer NOT NULL,
    "iLineId" integer NOT NULL,
    "iRefType" smallint NOT NULL DEFAULT 0,
    "iRefId" integer NOT NULL DEFAULT 0,
    "iRefId2" integer NOT NULL DEFAULT 0,
    "iItemInternalKey" integer NOT NULL DEFAULT 0,
    "iRefRoomId" smallint NOT NULL DEFAULT 0,
    "sLineDesc" text NOT NULL DEFAULT '',
    "iQty" integer NOT NULL DEFAULT 1,
    "cUnitPrice" numeric(18,4) NOT NULL DEFAULT 0,
    "cAmount" numeric(18,4) NOT NULL DEFAULT 0,
    "cDiscount" numeric(18,4) NOT NULL DEFAULT 0,
    "cVat" numeric(18,4) NOT NULL DEFAULT 0,
    "cLineAmount" numeric(18,4) NOT NULL DEFAULT 0,
    "cLineAmount_NoVat" numeric(18,4) NOT NULL DEFAULT 0,
    "iAttribution" integer NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iInvoiceInternalKey", "iLineId")
);

-- tblResLinesLines: iRecordType 2 = a monthly payment, iLineId its index; 3 = a coupon on the line
CREATE TABLE IF NOT EXISTS "tblAddsMonthlyPayments" (
    "iItemId" smallint NOT NULL,
    "iAddsLineId" integer NOT NULL,
    "iPaymentIndex" integer NOT NULL,
    "sValue" text NOT NULL DEFAULT '',
    "cPaid_ByClient" numeric(18,4) NOT NULL DEFAULT 0,
    "iInvoiceId" integer,
    PRIMARY KEY ("iItemId", "iAddsLineId", "iPaymentIndex")
);

CREATE TABLE IF NOT EXISTS "tblOrderBills" (
    "iItemId" smallint NOT NULL,
    "iLineId" integer NOT NULL,
    "iOrderId" integer NOT NULL,
    "iRoomId" smallint NOT NULL DEFAULT 0,
    "iBillId" smallint NOT NULL DEFAULT 0,
    "iWhoPays" smallint NOT NULL DEFAULT 0,
    "cOnHotel" numeric(18,4) NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblCountries" (
    "iItemId" smallint NOT NULL,
    "iCountryId" integer NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iCountryId")
);

CREATE TABLE IF NOT EXISTS "tblMarketing" (
    "iItemId" smallint NOT NULL,
    "iMarketingLineId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iMarketingLineId")
);

CREATE TABLE IF NOT EXISTS "tblTaxSettings" (
    "iItemId" smallint NOT NULL,
    "iTaxId" smallint NOT NULL,
    "sDesc" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iTaxId")
);

-- ieLineType is an eResTermsSettings_LineType_t; iFlag_eOrderLineType has bit 2^line type,
-- iSalesSegment bit 2^segment; lstSIs is ";id;id;"
CREATE TABLE IF NOT EXISTS "tblResTerms" (
    "iItemId" smallint NOT NULL,
    "iLineId" integer NOT NULL,
    "ieLineType" integer NOT NULL DEFAULT 0,
    "iItemBranchId" smallint NOT NULL DEFAULT 0,
    "iLang" smallint NOT NULL DEFAULT 0,
    "iSort" smallint NOT NULL DEFAULT 0,
    "bActive" boolean NOT NULL DEFAULT true,
    "iFlag_eOrderLineType" integer NOT NULL DEFAULT 0,
    "iFlag_eOrderType2" integer NOT NULL DEFAULT 0,
    "iSalesSegment" integer NOT NULL DEFAULT 0,
    "iSelfCustField_0" integer NOT NULL DEFAULT 0,
    "lstSIs" text NOT NULL DEFAULT '',
    "lstDepts" text NOT NULL DEFAULT '',
    "sValue_0" text NOT NULL DEFAULT '',
    "sValue_1" text NOT NULL DEFAULT '',
    PRIMARY KEY ("iItemId", "iLineId")
);

-- the tenders of a document (iTenderId 1 cash, 2 cheque, 3 credit card, 4 bank transfer;
-- sDetails ';'-separated: card type;..;payments;first payment;other payments;card number, or cheque no;bank;branch;account;due date)
-- with iLineId numbering the tender lines of the invoicing item, and the bank deposits of tender lines
CREATE TABLE IF NOT EXISTS "tblInvoiceTender" (
    "iItemId" smallint NOT NULL,
    "iInvoiceInternalKey" integer NOT NULL,
    "iLineId" integer NOT NULL,
    "iInvoiceTenderLineId" integer NOT NULL DEFAULT 0,
    "iTenderId" smallint NOT NULL DEFAULT 0,
    "sDetails" text NOT NULL DEFAULT '',
    "iCurrency" smallint NOT NULL DEFAULT 0,
    "cExchangeRate" numeric(18,4) NOT NULL DEFAULT 1,
    "cAmount" numeric(18,4) NOT NULL DEFAULT 0,
    "cLineAmount" numeric(18,4) NOT NULL DEFAULT 0,
    "dtValue" timestamp NOT NULL DEFAULT now(),
    "cNikuyMasBamakorPercent" numeric(18,4) NOT NULL DEFAULT 0,
    PRIMARY KEY ("iItemId", "iInvoiceInternalKey", "iLineId")
);

CREATE TABLE IF NOT EXISTS "tblRoomStatusHistory" (
    "iItemId" smallint NOT NULL,
    "iReservationsLineId" integer NOT NULL,
    "iRoomStatus" smallint NOT NULL,
    "iUpdateBy" smallint NOT NULL DEFAULT 0,
    "dtUpdate" timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS "tblDeposits" (
    "iItemId" smallint NOT NULL,
    "iDepositId" integer NOT NULL,
    "dtDate" timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY ("iItemId", "iDepositId")
);

CREATE TABLE IF NOT EXISTS "tblDepositsLines" (
    "iItemId" smallint NOT NULL,
    "iDepositId" integer NOT NULL,
    "iLineId" integer NOT NULL,
    "iInvoiceTenderLineId" integer NOT NULL,
    PRIMARY KEY ("iItemId", "iDepositId", "iLineId")
);
