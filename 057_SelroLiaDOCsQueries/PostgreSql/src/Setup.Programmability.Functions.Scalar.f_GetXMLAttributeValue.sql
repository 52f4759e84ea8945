-- The text of the first node the XPath finds in the document.
CREATE OR REPLACE FUNCTION dbo.f_GetXMLAttributeValue(path varchar, document xml) RETURNS varchar
AS $$ SELECT (xpath(path, document))[1]::varchar $$ LANGUAGE sql IMMUTABLE;
