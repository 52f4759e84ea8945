-- The users of a task (MailTaskUsers rows of the item) as one XML text: <Users><User ID Name Type/>...</Users>.
CREATE OR REPLACE FUNCTION dbo.f_GetTaskUsers(taskId integer) RETURNS text
AS $$
	SELECT xmlelement(name "Users", xmlagg(xmlelement(name "User", xmlattributes(tu."UserID" AS "ID", tu."Name" AS "Name", tu."Type" AS "Type"))))::text
	FROM dbo."MailTaskUsers" tu
	WHERE tu."ItemID" = taskId
$$ LANGUAGE sql STABLE;
