-- The tables that the LotName Updater reads and writes; safe to apply again.
CREATE TABLE IF NOT EXISTS AwardContractDetail
(
    Id SERIAL PRIMARY KEY,
    ContractUniqueIdentifier TEXT,
    LotName TEXT
);

CREATE TABLE IF NOT EXISTS AwardSupplierReport
(
    Id SERIAL PRIMARY KEY,
    ContractUniqueIdentifier TEXT,
    LotName TEXT
);
