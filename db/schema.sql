-- The tables and columns the pages, DBEngine and the procedures read or write, then the procedures
-- as PL/pgSQL functions named as the pages call them. Unquoted names, so T-SQL's mixed case folds.

create table tbl_master_company (cmp_internalId text primary key, cmp_Name text);
create table tbl_master_exchange (exh_cntId int primary key, exh_shortName text);
create table tbl_master_companyExchange (exch_internalId int primary key, exch_compId text, exch_exchId int, exch_segmentId text, exch_membershipType text);
create table tbl_master_segment (seg_id int primary key, seg_name text);
create table tbl_trans_menu (mnu_id serial primary key, mnu_menuLink text, mnu_segmentid int);

-- TransactionCharge
create table Master_Products (Products_ID int primary key, Products_Name text, Products_Shortname text);
create table Master_ChargeGroup (ChargeGroup_Code text, ChargeGroup_Name text, ChargeGroup_Type text);
create table Config_TranCharge (TranCharge_ID serial primary key, TranCharge_CompanyID text, TranCharge_ExchangeSegmentID int,
  TranCharge_ChargeGroupID text, TranCharge_ProductSeriesID int, TranCharge_AssetID int, TranCharge_Group text, TranCharge_PrdType text,
  TranCharge_Rate1 numeric(18,6), TranCharge_DateFrom date, TranCharge_DateTo date, TranCharge_STApplicable text, TranCharge_ApplicableFor text);

-- Deletes the charge and reopens the latest remaining rate with the same keys; returns rows deleted.
create function TransactionCharge_Delete(TranCharge_ID int, TranCharge_CompanyID text, TranCharge_ExchangeSegmentID int,
  TranCharge_ChargeGroupID text, TranCharge_ProductSeriesID text, TranCharge_ChargeGroup text, TranCharge_PrdType text,
  TranCharge_AssetID text) returns integer language plpgsql as $$
#variable_conflict use_column
declare deleted int; previous int;
begin
  delete from Config_TranCharge where TranCharge_ID = $1;
  get diagnostics deleted = row_count;
  select TranCharge_ID into previous from Config_TranCharge
   where TranCharge_CompanyID = $2 and TranCharge_ExchangeSegmentID = $3 and TranCharge_ChargeGroupID = $4
     and coalesce(TranCharge_ProductSeriesID, 0) = coalesce(nullif($5, '')::int, 0)
     and coalesce(TranCharge_Group, '') = $6 and coalesce(TranCharge_PrdType, 'ALL') = $7
     and TranCharge_AssetID is not distinct from nullif($8, '')::int
   order by TranCharge_DateFrom desc limit 1;
  update Config_TranCharge set TranCharge_DateTo = null where TranCharge_ID = previous;
  return deleted;
end $$;

-- RiskProfileParameterPopUp. ShowEditModeValue reads the config tables by column index, so the column
-- order is fixed: id, code, segment, date from, date to, then the saved values in the save's order.
create table Master_TradingProfile (TradingProfile_Code text, TradingProfile_Name text, TradingProfile_Type text);
create table master_dpaccounts (DPAccounts_ID int primary key, DPAccounts_ShortName text, DPAccounts_AccountType text, DPAccounts_ClientID text);

-- Each save inserts a row when its ID is 0, else updates that row; it returns the rows it wrote.
create table Config_RiskProfile (RiskProfile_ID serial primary key,
  RiskProfile_Code text,
  RiskProfile_SegmentID int,
  RiskProfile_DateFrom timestamp,
  RiskProfile_DateTo timestamp,
  RiskProfile_PendingSalesHaircut numeric(18,2),
  RiskProfile_PendingPurchasesMarkup numeric(18,2),
  RiskProfile_DayEndExposureLimit numeric(18,2),
  RiskProfile_PeakExposureLimit numeric(18,2),
  RiskProfile_ObligationLimit numeric(18,2),
  RiskProfile_ConsiderHoldbackStocks boolean,
  RiskProfile_ApplicableHaircutRates int,
  RiskProfile_FlatHaircut numeric(18,2),
  RiskProfile_VARMarkup numeric(18,2),
  RiskProfile_HoldbackHaircut numeric(18,2),
  RiskProfile_UnApprovedHaircut numeric(18,2),
  RiskProfile_FDRHaircut numeric(18,2),
  RiskProfile_ConsiderClearBalance boolean,
  RiskProfile_MinimumCashDeposit numeric(18,2),
  RiskProfile_MinimumCashComponent numeric(18,2),
  RiskProfile_MinimumRequiredBalanceForUpload numeric(18,2),
  RiskProfile_ExchangeMarginMarkup numeric(18,2),
  RiskProfile_ExposureMarginRate numeric(18,2),
  RiskProfile_PermissibleMarginShortage numeric(18,2),
  RiskProfile_MarginShortagePenalty numeric(18,2),
  RiskProfile_LimitViolationPenalty numeric(18,2),
  RiskProfile_InterestOnMarginShortage numeric(18,2),
  RiskProfile_DefaultMinimumUpload numeric(18,2),
  RiskProfile_TopUpUploadAmount numeric(18,2),
  RiskProfile_TopUpUploadCriterion numeric(18,2),
  RiskProfile_MaxCollateralValue numeric(18,2),
  RiskProfile_MaxUploadValue numeric(18,2),
  RiskProfile_RunningDebitBalanceAmount numeric(18,2),
  RiskProfile_RunningDebitBalanceFor numeric(18,2),
  RiskProfile_UploadFormula text,
  RiskProfile_FOMarginFormula text,
  RiskProfile_CreateUser int,
  RiskProfile_CreateDateTime timestamp,
  RiskProfile_ModifyUser int,
  RiskProfile_ModifyDateTime timestamp,
  RiskProfile_ModifyCount int default 0,
  RiskProfile_ConsiderHoldingPOAMargin int);
create function InsertRiskProfileSettings(RiskProfile_Code text, RiskProfile_SegmentID int, RiskProfile_DateFrom timestamp, RiskProfile_PendingSalesHaircut numeric(18,2), RiskProfile_PendingPurchasesMarkup numeric(18,2), RiskProfile_DayEndExposureLimit numeric(18,2), RiskProfile_PeakExposureLimit numeric(18,2), RiskProfile_ObligationLimit numeric(18,2), RiskProfile_ConsiderHoldbackStocks boolean, RiskProfile_ConsiderHoldingPOAMargin boolean, RiskProfile_ApplicableHaircutRates int, RiskProfile_FlatHaircut numeric(18,2), RiskProfile_VARMarkup numeric(18,2), RiskProfile_HoldbackHaircut numeric(18,2), RiskProfile_UnApprovedHaircut numeric(18,2), RiskProfile_FDRHaircut numeric(18,2), RiskProfile_ConsiderClearBalance boolean, RiskProfile_MinimumCashDeposit numeric(18,2), RiskProfile_MinimumCashComponent numeric(18,2), RiskProfile_MinimumRequiredBalanceForUpload numeric(18,2), RiskProfile_ExchangeMarginMarkup numeric(18,2), RiskProfile_ExposureMarginRate numeric(18,2), RiskProfile_PermissibleMarginShortage numeric(18,2), RiskProfile_MarginShortagePenalty numeric(18,2), RiskProfile_LimitViolationPenalty numeric(18,2), RiskProfile_InterestOnMarginShortage numeric(18,2), RiskProfile_DefaultMinimumUpload numeric(18,2), RiskProfile_TopUpUploadAmount numeric(18,2), RiskProfile_TopUpUploadCriterion numeric(18,2), RiskProfile_MaxCollateralValue numeric(18,2), RiskProfile_MaxUploadValue numeric(18,2), RiskProfile_RunningDebitBalanceAmount numeric(18,2), RiskProfile_RunningDebitBalanceFor numeric(18,2), RiskProfile_UploadFormula text, RiskProfile_FOMarginFormula text, RiskProfile_CreateUser int, RiskProfile_ID int) returns integer language plpgsql as $$
#variable_conflict use_variable
declare id int := RiskProfile_ID; n int;
begin
  if id = 0 then
    insert into Config_RiskProfile (RiskProfile_CreateUser, RiskProfile_CreateDateTime) values (RiskProfile_CreateUser, localtimestamp) returning Config_RiskProfile.RiskProfile_ID into id;
  else
    update Config_RiskProfile t set RiskProfile_ModifyCount = t.RiskProfile_ModifyCount + 1, RiskProfile_ModifyUser = RiskProfile_CreateUser, RiskProfile_ModifyDateTime = localtimestamp where t.RiskProfile_ID = id;
  end if;
  update Config_RiskProfile t set RiskProfile_Code = RiskProfile_Code, RiskProfile_SegmentID = RiskProfile_SegmentID, RiskProfile_DateFrom = RiskProfile_DateFrom, RiskProfile_PendingSalesHaircut = RiskProfile_PendingSalesHaircut, RiskProfile_PendingPurchasesMarkup = RiskProfile_PendingPurchasesMarkup, RiskProfile_DayEndExposureLimit = RiskProfile_DayEndExposureLimit, RiskProfile_PeakExposureLimit = RiskProfile_PeakExposureLimit, RiskProfile_ObligationLimit = RiskProfile_ObligationLimit, RiskProfile_ConsiderHoldbackStocks = RiskProfile_ConsiderHoldbackStocks, RiskProfile_ConsiderHoldingPOAMargin = RiskProfile_ConsiderHoldingPOAMargin::int, RiskProfile_ApplicableHaircutRates = RiskProfile_ApplicableHaircutRates, RiskProfile_FlatHaircut = RiskProfile_FlatHaircut, RiskProfile_VARMarkup = RiskProfile_VARMarkup, RiskProfile_HoldbackHaircut = RiskProfile_HoldbackHaircut, RiskProfile_UnApprovedHaircut = RiskProfile_UnApprovedHaircut, RiskProfile_FDRHaircut = RiskProfile_FDRHaircut, RiskProfile_ConsiderClearBalance = RiskProfile_ConsiderClearBalance, RiskProfile_MinimumCashDeposit = RiskProfile_MinimumCashDeposit, RiskProfile_MinimumCashComponent = RiskProfile_MinimumCashComponent, RiskProfile_MinimumRequiredBalanceForUpload = RiskProfile_MinimumRequiredBalanceForUpload, RiskProfile_ExchangeMarginMarkup = RiskProfile_ExchangeMarginMarkup, RiskProfile_ExposureMarginRate = RiskProfile_ExposureMarginRate, RiskProfile_PermissibleMarginShortage = RiskProfile_PermissibleMarginShortage, RiskProfile_MarginShortagePenalty = RiskProfile_MarginShortagePenalty, RiskProfile_LimitViolationPenalty = RiskProfile_LimitViolationPenalty, RiskProfile_InterestOnMarginShortage = RiskProfile_InterestOnMarginShortage, RiskProfile_DefaultMinimumUpload = RiskProfile_DefaultMinimumUpload, RiskProfile_TopUpUploadAmount = RiskProfile_TopUpUploadAmount, RiskProfile_TopUpUploadCriterion = RiskProfile_TopUpUploadCriterion, RiskProfile_MaxCollateralValue = RiskProfile_MaxCollateralValue, RiskProfile_MaxUploadValue = RiskProfile_MaxUploadValue, RiskProfile_RunningDebitBalanceAmount = RiskProfile_RunningDebitBalanceAmount, RiskProfile_RunningDebitBalanceFor = RiskProfile_RunningDebitBalanceFor, RiskProfile_UploadFormula = RiskProfile_UploadFormula, RiskProfile_FOMarginFormula = RiskProfile_FOMarginFormula where t.RiskProfile_ID = id;
  get diagnostics n = row_count;
  return n;
end $$;
create table Config_DeliveryProfile (DeliveryProfile_ID serial primary key,
  DeliveryProfile_Code text,
  DeliveryProfile_SegmentID int,
  DeliveryProfile_DateFrom timestamp,
  DeliveryProfile_DateTo timestamp,
  DeliveryProfile_OutgoingDeliveries int,
  DeliveryProfile_DesignatedBenAccount int,
  DeliveryProfile_HoldbackEntireDeliveries boolean,
  DeliveryProfile_MarkupOnDebitBalance numeric(18,2),
  DeliveryProfile_MaxHoldingPeriod int,
  DeliveryProfile_AcceptThirdParty boolean,
  DeliveryProfile_ConsiderPendingPurchases boolean,
  DeliveryProfile_ConsiderMarginStocks boolean,
  DeliveryProfile_CosiderHoldbackStocks boolean,
  DeliveryProfile_ConsiderDPStocks boolean,
  DeliveryProfile_AuctionDebitRule int,
  DeliveryProfile_MarkupForAuctionDebit numeric(18,2),
  DeliveryProfile_ShortDeliveryPenalty numeric(18,2),
  DeliveryProfile_CreateUser int,
  DeliveryProfile_CreateDateTime timestamp,
  DeliveryProfile_ModifyUser int,
  DeliveryProfile_ModifyDateTime timestamp,
  DeliveryProfile_NoPartialHoldback text,
  DeliveryProfile_DebitGrace numeric(18,2),
  DeliveryProfile_ExcludeAutoHldbk boolean,
  DeliveryProfile_ConsiderCashmarginDep boolean,
  DeliveryProfile_DeductedUnclearReceipts boolean,
  DeliveryProfile_DeductedUnclearReceiptsmrgnDep boolean,
  DeliveryProfile_BenifitPendingPurchase boolean,
  DeliveryProfile_AddBackPendingSales boolean,
  DeliveryProfile_GiveBenefitMrgnStocks boolean,
  DeliveryProfile_CosiderAppMargn boolean,
  DeliveryProfile_ConsiderFdrBalance boolean,
  DeliveryProfile_PartialHoldback boolean,
  DeliveryProfile_ConsolidateBalnAcrossSegments boolean,
  DeliveryProfile_AspxMarkUp numeric(18,2),
  DeliveryProfile_HoldBackMinAmount numeric(18,2),
  DeliveryProfile_HldPettyAmount numeric(18,2),
  DeliveryProfile_HldPettyRate numeric(18,2));
create function InsertDeliveryProfileSettings(DeliveryProfile_Code text, DeliveryProfile_SegmentID int, DeliveryProfile_DateFrom timestamp, DeliveryProfile_OutgoingDeliveries int, DeliveryProfile_DesignatedBenAccount int, DeliveryProfile_HoldbackEntireDeliveries boolean, DeliveryProfile_MarkupOnDebitBalance numeric(18,2), DeliveryProfile_MaxHoldingPeriod int, DeliveryProfile_AcceptThirdParty boolean, DeliveryProfile_ConsiderPendingPurchases boolean, DeliveryProfile_ConsiderMarginStocks boolean, DeliveryProfile_CosiderHoldbackStocks boolean, DeliveryProfile_ConsiderDPStocks boolean, DeliveryProfile_AuctionDebitRule int, DeliveryProfile_MarkupForAuctionDebit numeric(18,2), DeliveryProfile_ShortDeliveryPenalty numeric(18,2), DeliveryProfile_NoPartialHoldback text, DeliveryProfile_DebitGrace numeric(18,2), DeliveryProfile_CreateUser int, DeliveryProfile_ID int, DeliveryProfile_ExcludeAutoHldbk boolean, DeliveryProfile_ConsiderCashmarginDep boolean, DeliveryProfile_DeductedUnclearReceipts boolean, DeliveryProfile_DeductedUnclearReceiptsmrgnDep boolean, DeliveryProfile_BenifitPendingPurchase boolean, DeliveryProfile_AddBackPendingSales boolean, DeliveryProfile_GiveBenefitMrgnStocks boolean, DeliveryProfile_CosiderAppMargn boolean, DeliveryProfile_ConsiderFdrBalance boolean, DeliveryProfile_PartialHoldback boolean, DeliveryProfile_ConsolidateBalnAcrossSegments boolean, DeliveryProfile_AspxMarkUp numeric(18,2), DeliveryProfile_HoldBackMinAmount numeric(18,2), DeliveryProfile_HldPettyAmount numeric(18,2), DeliveryProfile_HldPettyRate numeric(18,2)) returns integer language plpgsql as $$
#variable_conflict use_variable
declare id int := DeliveryProfile_ID; n int;
begin
  if id = 0 then
    insert into Config_DeliveryProfile (DeliveryProfile_CreateUser, DeliveryProfile_CreateDateTime) values (DeliveryProfile_CreateUser, localtimestamp) returning Config_DeliveryProfile.DeliveryProfile_ID into id;
  else
    update Config_DeliveryProfile t set DeliveryProfile_ModifyUser = DeliveryProfile_CreateUser, DeliveryProfile_ModifyDateTime = localtimestamp where t.DeliveryProfile_ID = id;
  end if;
  update Config_DeliveryProfile t set DeliveryProfile_Code = DeliveryProfile_Code, DeliveryProfile_SegmentID = DeliveryProfile_SegmentID, DeliveryProfile_DateFrom = DeliveryProfile_DateFrom, DeliveryProfile_OutgoingDeliveries = DeliveryProfile_OutgoingDeliveries, DeliveryProfile_DesignatedBenAccount = DeliveryProfile_DesignatedBenAccount, DeliveryProfile_HoldbackEntireDeliveries = DeliveryProfile_HoldbackEntireDeliveries, DeliveryProfile_MarkupOnDebitBalance = DeliveryProfile_MarkupOnDebitBalance, DeliveryProfile_MaxHoldingPeriod = DeliveryProfile_MaxHoldingPeriod, DeliveryProfile_AcceptThirdParty = DeliveryProfile_AcceptThirdParty, DeliveryProfile_ConsiderPendingPurchases = DeliveryProfile_ConsiderPendingPurchases, DeliveryProfile_ConsiderMarginStocks = DeliveryProfile_ConsiderMarginStocks, DeliveryProfile_CosiderHoldbackStocks = DeliveryProfile_CosiderHoldbackStocks, DeliveryProfile_ConsiderDPStocks = DeliveryProfile_ConsiderDPStocks, DeliveryProfile_AuctionDebitRule = DeliveryProfile_AuctionDebitRule, DeliveryProfile_MarkupForAuctionDebit = DeliveryProfile_MarkupForAuctionDebit, DeliveryProfile_ShortDeliveryPenalty = DeliveryProfile_ShortDeliveryPenalty, DeliveryProfile_NoPartialHoldback = DeliveryProfile_NoPartialHoldback, DeliveryProfile_DebitGrace = DeliveryProfile_DebitGrace, DeliveryProfile_ExcludeAutoHldbk = DeliveryProfile_ExcludeAutoHldbk, DeliveryProfile_ConsiderCashmarginDep = DeliveryProfile_ConsiderCashmarginDep, DeliveryProfile_DeductedUnclearReceipts = DeliveryProfile_DeductedUnclearReceipts, DeliveryProfile_DeductedUnclearReceiptsmrgnDep = DeliveryProfile_DeductedUnclearReceiptsmrgnDep, DeliveryProfile_BenifitPendingPurchase = DeliveryProfile_BenifitPendingPurchase, DeliveryProfile_AddBackPendingSales = DeliveryProfile_AddBackPendingSales, DeliveryProfile_GiveBenefitMrgnStocks = DeliveryProfile_GiveBenefitMrgnStocks, DeliveryProfile_CosiderAppMargn = DeliveryProfile_CosiderAppMargn, DeliveryProfile_ConsiderFdrBalance = DeliveryProfile_ConsiderFdrBalance, DeliveryProfile_PartialHoldback = DeliveryProfile_PartialHoldback, DeliveryProfile_ConsolidateBalnAcrossSegments = DeliveryProfile_ConsolidateBalnAcrossSegments, DeliveryProfile_AspxMarkUp = DeliveryProfile_AspxMarkUp, DeliveryProfile_HoldBackMinAmount = DeliveryProfile_HoldBackMinAmount, DeliveryProfile_HldPettyAmount = DeliveryProfile_HldPettyAmount, DeliveryProfile_HldPettyRate = DeliveryProfile_HldPettyRate where t.DeliveryProfile_ID = id;
  get diagnostics n = row_count;
  return n;
end $$;
create table Config_FundProfile (FundProfile_ID serial primary key,
  FundProfile_Code text,
  FundProfile_SegmentID int,
  FundProfile_DateFrom timestamp,
  FundProfile_DateTo timestamp,
  FundProfile_AllowThirdPartyReceipts boolean,
  FundProfile_PayoutRule int,
  FundProfile_PayoutMode int,
  FundProfile_MinimumCreditBalance numeric(18,2),
  FundProfile_MaximumDebitBalance numeric(18,2),
  FundProfile_InterestChargeableAfter int,
  FundProfile_RateOfInterest numeric(18,2),
  FundProfile_ChequeDishonourPenalty numeric(18,2),
  FundProfile_CreateUser int,
  FundProfile_CreateDateTime timestamp,
  FundProfile_ModifyUser int,
  FundProfile_ModifyDateTime timestamp);
create function InsertFundProfileSettings(FundProfile_Code text, FundProfile_SegmentID int, FundProfile_DateFrom timestamp, FundProfile_AllowThirdPartyReceipts boolean, FundProfile_PayoutRule int, FundProfile_PayoutMode int, FundProfile_MinimumCreditBalance numeric(18,2), FundProfile_MaximumDebitBalance numeric(18,2), FundProfile_InterestChargeableAfter int, FundProfile_RateOfInterest numeric(18,2), FundProfile_ChequeDishonourPenalty numeric(18,2), FundProfile_CreateUser int, FundProfile_ID int) returns integer language plpgsql as $$
#variable_conflict use_variable
declare id int := FundProfile_ID; n int;
begin
  if id = 0 then
    insert into Config_FundProfile (FundProfile_CreateUser, FundProfile_CreateDateTime) values (FundProfile_CreateUser, localtimestamp) returning Config_FundProfile.FundProfile_ID into id;
  else
    update Config_FundProfile t set FundProfile_ModifyUser = FundProfile_CreateUser, FundProfile_ModifyDateTime = localtimestamp where t.FundProfile_ID = id;
  end if;
  update Config_FundProfile t set FundProfile_Code = FundProfile_Code, FundProfile_SegmentID = FundProfile_SegmentID, FundProfile_DateFrom = FundProfile_DateFrom, FundProfile_AllowThirdPartyReceipts = FundProfile_AllowThirdPartyReceipts, FundProfile_PayoutRule = FundProfile_PayoutRule, FundProfile_PayoutMode = FundProfile_PayoutMode, FundProfile_MinimumCreditBalance = FundProfile_MinimumCreditBalance, FundProfile_MaximumDebitBalance = FundProfile_MaximumDebitBalance, FundProfile_InterestChargeableAfter = FundProfile_InterestChargeableAfter, FundProfile_RateOfInterest = FundProfile_RateOfInterest, FundProfile_ChequeDishonourPenalty = FundProfile_ChequeDishonourPenalty where t.FundProfile_ID = id;
  get diagnostics n = row_count;
  return n;
end $$;

-- DISMasterUpload: depository clients, their transactions, and the DIS slips issued to them.
create table Master_NsdlClients (NsdlClients_BenAccountID text primary key, NsdlClients_BenFirstHolderName text);
create table Trans_NsdlTransaction (NsdlTransaction_ID serial primary key, NsdlTransaction_BenAccountNumber text, NsdlTransaction_Date date);
create table Trans_DISIssue (DISIssue_ID serial primary key, DISIssue_DPID int, DISIssue_BenAccountID text, DISIssue_SlipType text,
  DISIssue_SlipNumber bigint, DISIssue_IssueDate date);

-- The slips the DP issued in the range, narrowed by clients ("All" or a comma list of ids), slip type
-- ("0" all) and slip numbers ("All" or from-to). Flag G: the list. Any other flag is the upload
-- file's mode: table 0 its header line, table 1 one line a slip, table 2 its file name.
create function Export_DISMasterUpload(DpID text, UserID text, CreateOrModifyFlag text, IssueDateFrom timestamp, IssueDateTo timestamp,
  ClientID text, SlipType text, SlipNumberFrom text, SlipNumberTo text) returns setof refcursor language plpgsql as $$
#variable_conflict use_column
declare slips refcursor; header refcursor; names refcursor; total int;
begin
  create temp table dis_slips on commit drop as
    select row_number() over (order by s.DISIssue_SlipNumber) as SrNo, c.NsdlClients_BenFirstHolderName as ClientName,
           s.DISIssue_BenAccountID as BenAccountID, s.DISIssue_SlipType as SlipType, s.DISIssue_SlipNumber as SlipNumber, s.DISIssue_IssueDate as IssueDate
      from Trans_DISIssue s left join Master_NsdlClients c on c.NsdlClients_BenAccountID = s.DISIssue_BenAccountID
     where s.DISIssue_DPID = DpID::int and s.DISIssue_IssueDate between IssueDateFrom::date and IssueDateTo::date
       and (ClientID = 'All' or s.DISIssue_BenAccountID = any (string_to_array(ClientID, ',')))
       and (SlipType = '0' or s.DISIssue_SlipType = SlipType)
       and (SlipNumberFrom = 'All' or s.DISIssue_SlipNumber between nullif(SlipNumberFrom, '')::bigint and nullif(SlipNumberTo, '')::bigint);
  if CreateOrModifyFlag = 'G' then
    open slips for select ClientName as "ClientName", BenAccountID as "BenAccountID", SlipType as "SlipType", SlipNumber as "SlipNumber", to_char(IssueDate, 'DD Mon YYYY') as "IssueDate" from dis_slips order by SrNo;
    return next slips;
    return;
  end if;
  select count(*) into total from dis_slips;
  open header for select '01' || lpad(DpID, 8, '0') || CreateOrModifyFlag || to_char(localtimestamp, 'DDMMYYYY') || lpad(total::text, 6, '0') as line;
  return next header;
  open slips for select '02' || lpad(SrNo::text, 6, '0') || rpad(BenAccountID, 8) || SlipType || lpad(SlipNumber::text, 12, '0') || to_char(IssueDate, 'DDMMYYYY') as line
    from dis_slips order by SrNo;
  return next slips;
  open names for select 'DISM' || lpad(DpID, 8, '0') || CreateOrModifyFlag || to_char(localtimestamp, 'DDMMYYYYHH24MISS') || '.txt' as filename;
  return next names;
end $$;

-- GenerateQtrTransfers: bank accounts, clients, their ledger, payouts, stocks held in the broker's
-- accounts, deliveries out of them, and the record of generated transfers.
create table master_mainaccount (mainaccount_accountcode text primary key, mainaccount_Name text, mainaccount_bankacnumber text,
  mainaccount_bankaccounttype text, mainaccount_bankcompany text, mainaccount_exchangesegment text, mainaccount_bankcashtype text);
create table Master_Clients (Client_ID text primary key, Client_Name text, Client_Branch text, Client_BankName text, Client_BankAccount text, Client_DematAccount text);
-- Client entries carry the client in Ledger_SubAccount; bank entries the bank in Ledger_MainAccount.
create table Trans_AccountsLedger (Ledger_ID serial primary key, Ledger_Date date, Ledger_CompanyID text, Ledger_SegmentID int, Ledger_FinYear text,
  Ledger_MainAccount text, Ledger_SubAccount text, Ledger_Debit numeric(18,2), Ledger_Credit numeric(18,2), Ledger_Narration text, Ledger_VoucherNumber text);
create table Trans_CashBankVouchers (CashBank_ID serial primary key, CashBank_Date date, CashBank_CompanyID text, CashBank_FinYear text, CashBank_BankAccount text,
  CashBank_ClientID text, CashBank_Amount numeric(18,2), CashBank_BRS text, CashBank_Mode text, CashBank_Purpose text, CashBank_CreateUser int);
create table Trans_DPHoldings (Holding_DPAccountID int, Holding_ClientID text, Holding_ISIN text, Holding_ScripName text, Holding_Qty int);
create table Trans_Deliveries (Delivery_ID serial primary key, Delivery_Date date, Delivery_CompanyID text, Delivery_SegmentID int, Delivery_FinYear text,
  Delivery_ClientID text, Delivery_ISIN text, Delivery_Qty int, Delivery_FromAccount int, Delivery_ToAccount text, Delivery_CreateUser int);
create table Trans_QtrTransfers (QtrTransfers_ID serial primary key, QtrTransfers_Date date, QtrTransfers_Type text, QtrTransfers_CompanyID text,
  QtrTransfers_FinYear text, QtrTransfers_ClientID text, QtrTransfers_Amount numeric(18,2), QtrTransfers_ScripName text, QtrTransfers_ISIN text,
  QtrTransfers_Qty int, QtrTransfers_FromAccount int, QtrTransfers_CreateUser int);

-- The preview of a quarterly release from the bank's company. Once generated for that date and type
-- it shows what was released, with GeneRate 1. Funds (F), clients with a credit balance on the date:
-- 0 the bank's summary (no row when nothing is released), 1 one line a client, 2 the payout rows,
-- 3 the export. The payout and delivery rows keep their names' case for the XML the page makes of them.
-- Stocks (S), clients' holdings in margin, holdback and pool accounts: 0 one line a
-- holding, 1 the delivery rows, 2 the export.
create function Process_geneRateQtrTransfersFetch(fordate text, BankId text, Type text, Finyear text, MenuId text) returns setof refcursor language plpgsql as $$
#variable_conflict use_column
declare t0 refcursor; t1 refcursor; t2 refcursor; t3 refcursor; d date := fordate::date; company text; generated int;
begin
  select mainaccount_bankcompany into company from master_mainaccount where mainaccount_accountcode = BankId;
  generated := (exists (select 1 from Trans_QtrTransfers where QtrTransfers_Date = d and QtrTransfers_Type = Type and QtrTransfers_CompanyID = company))::int;
  create temp table qtr on commit drop as
    select QtrTransfers_ClientID as ClientID, QtrTransfers_Amount as Amount, QtrTransfers_ScripName as ScripName, QtrTransfers_ISIN as ISIN,
           QtrTransfers_Qty as Qty, QtrTransfers_FromAccount as FromAccount
      from Trans_QtrTransfers where QtrTransfers_Date = d and QtrTransfers_Type = Type and QtrTransfers_CompanyID = company;
  if generated = 0 and Type = 'F' then
    insert into qtr (ClientID, Amount)
      select Ledger_SubAccount, sum(Ledger_Credit - Ledger_Debit) from Trans_AccountsLedger
       where Ledger_CompanyID = company and Ledger_FinYear = Finyear and Ledger_SubAccount is not null and Ledger_Date <= d
       group by Ledger_SubAccount having sum(Ledger_Credit - Ledger_Debit) > 0;
  elsif generated = 0 then
    insert into qtr (ClientID, ScripName, ISIN, Qty, FromAccount)
      select Holding_ClientID, Holding_ScripName, Holding_ISIN, Holding_Qty, Holding_DPAccountID
        from Trans_DPHoldings join master_dpaccounts on DPAccounts_ID = Holding_DPAccountID
       where Holding_Qty > 0 and DPAccounts_AccountType in ('MRGIN', 'HOLDBK', 'POOL');
  end if;
  create temp table preview on commit drop as
    select q.*, Client_Name as ClientName, Client_Branch as BranchName, Client_BankName || ' - ' || Client_BankAccount as CustomerBankname,
           Client_DematAccount as ToAc, DPAccounts_ShortName as FromAc
      from qtr q join Master_Clients on Client_ID = ClientID left join master_dpaccounts on DPAccounts_ID = FromAccount order by ClientName, ISIN;
  if Type = 'F' then
    open t0 for select generated as GeneRate, mainaccount_Name || ' [' || mainaccount_bankacnumber || ']' as PotingBankName,
        (select coalesce(sum(Ledger_Debit - Ledger_Credit), 0) from Trans_AccountsLedger where Ledger_MainAccount = BankId and Ledger_Date <= d) as BankFund,
        (select sum(Amount) from preview) as ReleaseFund, fordate as TransFerDate
      from master_mainaccount where mainaccount_accountcode = BankId and exists (select 1 from preview);
    open t1 for select ClientName, BranchName, CustomerBankname, Amount from preview;
    open t2 for select ClientID as "ClientID", Amount as "Amount", fordate as "Date" from preview;
    open t3 for select ClientName as "Client Name", BranchName as "Branch", CustomerBankname as "Bank Details", Amount as "Amount" from preview;
    return next t0; return next t1; return next t2; return next t3;
  else
    open t0 for select generated as GeneRate, fordate as TransFerDate, ClientName, BranchName, ScripName as Scripname, ISIN, Qty, FromAc, ToAc from preview;
    open t1 for select ClientID as "ClientID", ScripName as "ScripName", ISIN as "ISIN", Qty as "Qty", FromAccount as "FromAccount", ToAc as "ToAccount" from preview;
    open t2 for select ClientName as "Client Name", BranchName as "Branch", ScripName as "Scrip", ISIN as "ISIN", Qty as "Qty", FromAc as "From A/c", ToAc as "To A/c" from preview;
    return next t0; return next t1; return next t2;
  end if;
end $$;

-- One payout a row of <rows><row><ClientID/><Amount/></row></rows>: a cash-bank voucher, the client's
-- ledger debited and the bank credited. Returns the vouchers written.
create function xmlCashBankInsertPayout(cashBankData text, createuser text, finyear text, compID text, CashBankName text, TDate text,
  BRS text, Mode text, Purpose text) returns integer language plpgsql as $$
declare n int;
begin
  with v as (
    insert into Trans_CashBankVouchers (CashBank_Date, CashBank_CompanyID, CashBank_FinYear, CashBank_BankAccount, CashBank_ClientID, CashBank_Amount,
      CashBank_BRS, CashBank_Mode, CashBank_Purpose, CashBank_CreateUser)
    select TDate::date, compID, finyear, CashBankName, x.ClientID, x.Amount, BRS, Mode, Purpose, createuser::int
      from xmltable('/rows/row' passing cast(cashBankData as xml) columns ClientID text path 'ClientID', Amount numeric(18,2) path 'Amount') x
    returning *)
  insert into Trans_AccountsLedger (Ledger_Date, Ledger_CompanyID, Ledger_SegmentID, Ledger_FinYear, Ledger_MainAccount, Ledger_SubAccount,
    Ledger_Debit, Ledger_Credit, Ledger_Narration, Ledger_VoucherNumber)
  select CashBank_Date, CashBank_CompanyID, nullif(mainaccount_exchangesegment, '0')::int, CashBank_FinYear, a, s, dr, cr, CashBank_Purpose, 'PAY' || CashBank_ID
    from v join master_mainaccount on mainaccount_accountcode = CashBank_BankAccount,
         lateral (values ('CLIENTS', CashBank_ClientID, CashBank_Amount, 0), (CashBank_BankAccount, null, 0, CashBank_Amount)) e(a, s, dr, cr);
  get diagnostics n = row_count;
  return n / 2;
end $$;

-- Moves each row of <rows><row><ClientID/><ISIN/><Qty/><FromAccount/><ToAccount/></row></rows> out of
-- the broker's account to the client's own account. Returns the deliveries written.
create function DeliveryProcessingMarginHoldBack(clientPayoutData text, Finyear text, compID text, segmentid text, TransferDate text, CreateUser text)
  returns integer language plpgsql as $$
declare n int;
begin
  create temp table moved on commit drop as select * from xmltable('/rows/row' passing cast(clientPayoutData as xml) columns
    ClientID text path 'ClientID', ISIN text path 'ISIN', Qty int path 'Qty', FromAccount int path 'FromAccount', ToAccount text path 'ToAccount') x;
  insert into Trans_Deliveries (Delivery_Date, Delivery_CompanyID, Delivery_SegmentID, Delivery_FinYear, Delivery_ClientID, Delivery_ISIN, Delivery_Qty,
    Delivery_FromAccount, Delivery_ToAccount, Delivery_CreateUser)
  select TransferDate::date, compID, segmentid::int, Finyear, ClientID, ISIN, Qty, FromAccount, ToAccount, CreateUser::int from moved;
  get diagnostics n = row_count;
  update Trans_DPHoldings set Holding_Qty = Holding_Qty - m.Qty from moved m
   where Holding_ClientID = m.ClientID and Holding_ISIN = m.ISIN and Holding_DPAccountID = m.FromAccount;
  return n;
end $$;

-- Records a generated release (the rows the page posted) so that it is not generated twice.
create function Process_GeneRateQtrTransfers(ALLData text, Fordate text, Finyear text, CompanyId text, Type text, CreateUser text)
  returns integer language plpgsql as $$
declare n int;
begin
  insert into Trans_QtrTransfers (QtrTransfers_Date, QtrTransfers_Type, QtrTransfers_CompanyID, QtrTransfers_FinYear, QtrTransfers_ClientID,
    QtrTransfers_Amount, QtrTransfers_ScripName, QtrTransfers_ISIN, QtrTransfers_Qty, QtrTransfers_FromAccount, QtrTransfers_CreateUser)
  select Fordate::date, Type, CompanyId, Finyear, x.*, CreateUser::int from xmltable('/rows/row' passing cast(ALLData as xml) columns
    ClientID text path 'ClientID', Amount numeric(18,2) path 'Amount', ScripName text path 'ScripName', ISIN text path 'ISIN',
    Qty int path 'Qty', FromAccount int path 'FromAccount') x;
  get diagnostics n = row_count;
  return n;
end $$;

-- Year end: each client's balance in a segment other than its lowest is moved, by a journal, into the
-- lowest segment. Returns the entries written.
create function Process_InterAcTransFerYearEnd(Fordate text, Finyear text, CompanyId text, CreateUser text) returns integer language plpgsql as $$
declare n int;
begin
  insert into Trans_AccountsLedger (Ledger_Date, Ledger_CompanyID, Ledger_SegmentID, Ledger_FinYear, Ledger_MainAccount, Ledger_SubAccount,
    Ledger_Debit, Ledger_Credit, Ledger_Narration)
  with b as (
    select Ledger_SubAccount as client, Ledger_SegmentID as seg, sum(Ledger_Credit - Ledger_Debit) as bal,
           min(Ledger_SegmentID) over (partition by Ledger_SubAccount) as lowest
      from Trans_AccountsLedger
     where Ledger_CompanyID = CompanyId and Ledger_FinYear = Finyear and Ledger_SubAccount is not null and Ledger_SegmentID is not null and Ledger_Date <= Fordate::date
     group by Ledger_SubAccount, Ledger_SegmentID)
  select Fordate::date, CompanyId, s, Finyear, 'CLIENTS', client, dr, cr, 'Inter account transfer, year end'
    from b, lateral (values (seg, greatest(bal, 0), greatest(-bal, 0)), (lowest, greatest(-bal, 0), greatest(bal, 0))) e(s, dr, cr)
   where seg <> lowest and bal <> 0;
  get diagnostics n = row_count;
  return n;
end $$;
