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
