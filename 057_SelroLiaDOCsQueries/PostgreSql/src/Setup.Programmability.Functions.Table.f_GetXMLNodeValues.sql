-- The nodes the XPath finds in the document, one row each (the tag names the nodes' element).
CREATE OR REPLACE FUNCTION dbo.f_GetXMLNodeValues(path varchar, document xml, tag varchar) RETURNS SETOF xml
AS $$ SELECT unnest(xpath(path, document)) $$ LANGUAGE sql IMMUTABLE;
