-- Stands in for the SQL Server procedure relatorio_doacoes (not in the repository): the donations (Doacao), columns of
-- GetDoacoes. @regionalId: the delivery regional's id, '' = all; @tipo: TipoDoacao (1 deliver at the regional, 2 collect), '' = all.
SELECT d.Nome, d.Cpf, d.Email,
  CASE d.TipoDoacao WHEN 1 THEN 'Entregar na Regional' WHEN 2 THEN 'Retirar no Local' END AS TipoDoacao,
  r.Descricao AS Regional, d.DataCadastro
FROM Doacao d
LEFT JOIN Regional r ON r.Id = d.RegionalEntregaId
WHERE (coalesce(@regionalId, '') = '' OR d.RegionalEntregaId = CAST(@regionalId AS INTEGER))
  AND (coalesce(@tipo, '') = '' OR d.TipoDoacao = CAST(@tipo AS INTEGER))
ORDER BY d.DataCadastro
