-- The plainest master data that lets every page open: one company on two exchange segments, the
-- segment the sign-in stand-in names (seg_id 1 = NSE-CM = exch_internalId 1), and the menu rows.
insert into tbl_master_company values ('COM0000001', 'Demo Securities Ltd');
insert into tbl_master_exchange values (1, 'NSE'), (2, 'BSE');
insert into tbl_master_companyExchange values (1, 'COM0000001', 1, 'CM', 'CLEARING MEMBER'), (2, 'COM0000001', 2, 'CM', 'CLEARING MEMBER');
insert into tbl_master_segment values (1, 'NSE-CM'), (2, 'BSE-CM');
insert into tbl_trans_menu (mnu_menuLink, mnu_segmentid) values
  ('/management/TransactionCharge.aspx', 1), ('/management/RiskProfileParameterPopUp.aspx', 1),
  ('/management/DISMasterUpload.aspx', 1), ('/management/GenerateQtrTransfers.aspx', 1);

insert into Master_Products values (1, 'Nifty Futures', 'NIFTY');
insert into Master_ChargeGroup values ('BRKG', 'Brokerage', '2'), ('STT', 'Securities Transaction Tax', '2');
insert into Config_TranCharge (TranCharge_CompanyID, TranCharge_ExchangeSegmentID, TranCharge_ChargeGroupID, TranCharge_ProductSeriesID,
  TranCharge_AssetID, TranCharge_Group, TranCharge_PrdType, TranCharge_Rate1, TranCharge_DateFrom, TranCharge_DateTo, TranCharge_STApplicable, TranCharge_ApplicableFor) values
  ('COM0000001', 1, 'BRKG', 0, null, null, null, 0.03, '2025-04-01', '2026-03-31', 'Y', 'B'),
  ('COM0000001', 1, 'BRKG', 0, null, null, null, 0.025, '2026-04-01', null, 'Y', 'B'),
  ('COM0000001', 1, 'STT', 1, 1, null, 'FUT', 0.1, '2026-04-01', null, 'N', 'S'),
  ('COM0000001', 2, 'BRKG', 0, null, null, null, 0.04, '2026-04-01', null, 'Y', 'B');

insert into Master_TradingProfile values ('RSK01', 'Standard risk', '1'), ('RSK02', 'High risk', '1'),
  ('DLV01', 'Standard delivery', '2'), ('FND01', 'Standard fund', '3');
insert into master_dpaccounts values (1, 'Client Margin A/c', 'MRGIN', null), (2, 'Client Holdback A/c', 'HOLDBK', null),
  (3, 'Pool A/c', 'POOL', null), (4, 'Own A/c', 'OWN', null);
insert into tbl_master_company values ('COM0000002', 'Demo Commodities Ltd');
insert into tbl_master_companyExchange values (3, 'COM0000002', 1, 'FO', 'TRADING MEMBER');

insert into Master_NsdlClients values ('10001234', 'ANIL KUMAR'), ('10005678', 'BEENA SHAH'), ('10009012', 'CHARU MEHTA');
insert into Trans_NsdlTransaction (NsdlTransaction_BenAccountNumber, NsdlTransaction_Date) values
  ('10001234', current_date), ('10005678', current_date), ('10009012', current_date);
insert into Trans_DISIssue (DISIssue_DPID, DISIssue_BenAccountID, DISIssue_SlipType, DISIssue_SlipNumber, DISIssue_IssueDate) values
  (1, '10001234', '1', 5001, current_date), (1, '10001234', '2', 5002, current_date),
  (1, '10005678', '1', 5003, current_date), (1, '10009012', '1', 5004, current_date);

insert into master_mainaccount values ('BANK001', 'HDFC Bank Client A/c', '50200012345', 'Client', 'COM0000001', '1', 'bank'),
  ('BANK002', 'ICICI Bank Client A/c', '000105012345', 'Client', 'COM0000001', '0', 'bank'),
  ('BANK003', 'HDFC Bank Own A/c', '50200099999', 'Own', 'COM0000001', '1', 'bank'),
  ('BANK004', 'SBI Client A/c', '30012345678', 'Client', 'COM0000001', '2', 'bank');
insert into Master_Clients values ('CL001', 'ANIL KUMAR', 'Kolkata', 'SBI', '1100223344', 'IN30012310001234'),
  ('CL002', 'BEENA SHAH', 'Mumbai', 'HDFC', '50100099887', 'IN30012310005678'), ('CL003', 'CHARU MEHTA', 'Delhi', 'Axis', '9120003344', 'IN30012310009012');
insert into Trans_AccountsLedger (Ledger_Date, Ledger_CompanyID, Ledger_SegmentID, Ledger_FinYear, Ledger_MainAccount, Ledger_SubAccount, Ledger_Debit, Ledger_Credit, Ledger_Narration) values
  ('2026-10-01', 'COM0000001', 1, '2026-2027', 'CLIENTS', 'CL001', 0, 15000, 'Sale proceeds'),
  ('2026-10-01', 'COM0000001', 2, '2026-2027', 'CLIENTS', 'CL001', 0, 5000, 'Sale proceeds'),
  ('2026-10-01', 'COM0000001', 1, '2026-2027', 'CLIENTS', 'CL002', 3000, 8000, 'Trades'),
  ('2026-10-01', 'COM0000001', 1, '2026-2027', 'CLIENTS', 'CL003', 2500, 0, 'Purchase'),
  ('2026-10-01', 'COM0000001', 1, '2026-2027', 'BANK001', null, 100000, 0, 'Funds received');
insert into Trans_DPHoldings values (1, 'CL001', 'INE002A01018', 'RELIANCE', 50), (2, 'CL002', 'INE467B01029', 'TCS', 10), (4, 'CL003', 'INE009A01021', 'INFOSYS', 5);
