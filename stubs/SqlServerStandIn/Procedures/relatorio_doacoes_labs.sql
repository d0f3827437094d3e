-- Stands in for the SQL Server procedure relatorio_doacoes_labs (not in the repository): the laboratories' donations
-- (DoacaoLaboratorio) and the status of their charge, columns of GetDoacoesLabs.
SELECT d.Cnpj, d.Contato, d.Email, d.Telefone, d.ValorDoacao,
  CASE c.StatusCobranca WHEN 3 THEN 'Pago' WHEN 4 THEN 'Cancelado' ELSE 'Pendente' END AS Status,
  d.DataCadastro
FROM DoacaoLaboratorio d
LEFT JOIN Cobranca c ON c.Id = d.CobrancaId
ORDER BY d.DataCadastro
