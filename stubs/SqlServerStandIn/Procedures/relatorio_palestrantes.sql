-- Stands in for the SQL Server procedure relatorio_palestrantes (not in the repository): the speakers @participantesSgunIds
-- (SGUN user ids, comma-separated; '0' = none) with their registration in the event @eventoId (its number, empty when they have
-- none), columns of GetPalestrantes.
SELECT u.Nome, u.Login AS CPF, (SELECT Descricao FROM Email WHERE Usuario_Id = u.Id LIMIT 1) AS Email,
  (SELECT trim(coalesce(TelefoneDDD, '') || ' ' || coalesce(Numero, '')) FROM Telefone WHERE Usuario_Id = u.Id ORDER BY Tipo DESC LIMIT 1) AS Telefone,
  (SELECT CAST(i.Id AS TEXT) FROM Inscricao i JOIN UsuarioEvento ue ON ue.Id = i.UsuarioEventoId
    WHERE i.EventoId = @eventoId AND ue.LoginUsuario = u.Login AND i.Inativa = 0 LIMIT 1) AS Inscricao
FROM Usuario u
WHERE u.IsDeleted = 0 AND ',' || replace(@participantesSgunIds, ' ', '') || ',' LIKE '%,' || u.Id || ',%'
ORDER BY u.Nome
