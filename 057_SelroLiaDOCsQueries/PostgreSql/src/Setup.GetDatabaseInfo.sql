SELECT dbo.f_GetDatabaseVersion(), dbo.f_GetProgramVersion(), 'MachineName';
