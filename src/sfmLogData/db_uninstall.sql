-- Drops the stored procedures of the plug-in (MariaDB). Batches are separated by GO lines.

DROP PROCEDURE IF EXISTS SpeedFiltersLoadProducts
GO

DROP PROCEDURE IF EXISTS SpeedFiltersLoadFilters
GO

DROP PROCEDURE IF EXISTS SpeedFiltersAuthorize
GO

DROP PROCEDURE IF EXISTS SpeedFiltersGetMissingFullTextIndexes
GO

DROP PROCEDURE IF EXISTS SpeedFiltersPrepareContext
GO
