-- Stands in for the SQL Server procedure relatorio_certificados (not in the repository): the registrations of the event
-- @eventoId with their attendance and whether the certificate was printed, columns of GetCertificados.
-- @inativa: cancelled registrations too.
SELECT ue.Nome, ue.LoginUsuario AS CPF, ue.Email,
  CASE WHEN i.TipoAssociacao IN (1, 3) THEN (SELECT Tipo FROM Associado WHERE Id = i.CategoriaAssociado) ELSE (SELECT Tipo FROM NaoAssociado WHERE Id = i.CategoriaAssociado) END AS Categoria,
  CASE WHEN i.PresencaEvento = 1 THEN 'Sim' ELSE 'Não' END AS Presenca,
  CASE WHEN i.StatusImpressaoCertificado = 1 THEN 'Sim' ELSE 'Não' END AS Certificado
FROM Inscricao i
JOIN UsuarioEvento ue ON ue.Id = i.UsuarioEventoId
WHERE i.EventoId = @eventoId AND (i.Inativa = 0 OR @inativa = 1)
ORDER BY ue.Nome
