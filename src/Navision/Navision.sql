-- The Navision tables that FreightPrices reads. Enums are stored as their numbers; an empty
-- DebtorNo or Carrier means no debtor or no carrier.
CREATE TABLE DocumentLine (DocumentType INTEGER, DocumentNo TEXT, LineType INTEGER, StatisticsGroup INTEGER, Quantity NUMERIC, WeightPerQty NUMERIC);
CREATE TABLE DebtorCarrierPrice (DebtorNo TEXT, Carrier TEXT, ChargeType INTEGER, Price NUMERIC);
CREATE TABLE BaseFreightPrice (StatisticsGroup INTEGER PRIMARY KEY, Cost NUMERIC, Sale NUMERIC);
