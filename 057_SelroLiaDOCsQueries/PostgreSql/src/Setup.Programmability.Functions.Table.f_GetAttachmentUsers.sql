-- Users of the mail messages and tasks that carry the attachment.
CREATE OR REPLACE FUNCTION dbo.f_GetAttachmentUsers(attachmentId integer, attachmentType integer)
RETURNS TABLE("UserID" integer)
AS $$
	SELECT mu."UserID"
	FROM dbo."MailAttachments" a
	JOIN dbo."MailMessageUsers" mu ON mu."ItemID" = a."ItemID"
	WHERE a."AttachmentID" = attachmentId AND a."AttachmentType" = attachmentType
	UNION
	SELECT tu."UserID"
	FROM dbo."MailAttachments" a
	JOIN dbo."MailTaskUsers" tu ON tu."ItemID" = a."ItemID"
	WHERE a."AttachmentID" = attachmentId AND a."AttachmentType" = attachmentType
$$ LANGUAGE sql STABLE;
