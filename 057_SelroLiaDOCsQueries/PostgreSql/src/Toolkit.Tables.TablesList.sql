-- Tables of schema {0} (DatabaseTablesToolkit.ReadTablesList): TableName, and IsReference = 1 for the
-- tables of the product's references (named by ParameterGroups.TableName), 0 for the others.
SELECT t.table_name AS "TableName",
#IF ParameterGroupsExists = True
       CASE WHEN EXISTS (SELECT 1 FROM "{0}"."ParameterGroups" pg WHERE lower(pg."TableName") = lower(t.table_name))
            THEN 1 ELSE 0 END AS "IsReference"
#ELSE
       0 AS "IsReference"
#ENDIF
  FROM information_schema.tables t
 WHERE lower(t.table_schema) = lower('{0}') AND t.table_type = 'BASE TABLE'
 ORDER BY t.table_name;
