-- {0}: routine name, {1}: its argument types (PostgreSQL tells routines apart by them). The product's
-- procedures may be functions here, so any routine of that signature is dropped.
DROP ROUTINE IF EXISTS dbo.{0}({1});
