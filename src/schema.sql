CREATE TABLE IF NOT EXISTS mlaneconfigurationdtl (
    LaneConfigDtlID INT NOT NULL,
    TollLaneID VARCHAR(20) NOT NULL,
    Description VARCHAR(100) NULL,
    DefaultValue1 VARCHAR(100) NULL,
    Active TINYINT NOT NULL DEFAULT 1
);
