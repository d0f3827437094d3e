-- Stands in for the SQL Server procedure relatorio_repasse_febrasgo (not in the repository): the dues of the year @ano paid
-- (a paid, not deleted 'Anuidade' charge described 'Anuidade <year>', as URelatorio's SQL finds them) and the part due to
-- Febrasgo for the member's category (AnuidadeCategoriaPrazo.ValorFebrasgo), columns of GetRepasse. @regional (residential
-- city's regional, CidadeRegional), @categoriaAssociado: names, '' = all; @dataInicial, @dataFinal: payment dates
-- ('yyyy-MM-dd' or 'dd/MM/yyyy'), '' = open; @inativa: inactive members too.
SELECT * FROM (
  SELECT u.Nome, u.Login AS LoginUsuario, u.Crm AS NumCrm, (SELECT Descricao FROM Email WHERE Usuario_Id = u.Id LIMIT 1) AS Email,
    rec.DataPagamento,
    (SELECT acp.ValorFebrasgo FROM AnuidadeCategoriaPrazo acp JOIN Anuidade an ON an.Id = acp.AnuidadeId
      WHERE an.AnoAnuidade = @ano AND acp.CategoriaAssociado = a.Id ORDER BY acp.Prazo DESC LIMIT 1) AS ValorRepasse,
    c.DescricaoCobranca AS DescricaoAnuidade,
    a.Tipo AS Categoria, u.IsInativo, date(rec.DataPagamento) AS Pago,
    coalesce((SELECT r.Descricao FROM Endereco er JOIN CidadeRegional cr ON cr.Cidade = er.Cidade JOIN Regional r ON r.Id = cr.RegionalId
      WHERE er.Usuario_Id = u.Id AND er.Tipo = 'Residencial' LIMIT 1), 'Grande São Paulo') AS Regional
  FROM Usuario u
  JOIN UsuarioCobranca uc ON uc.LoginUsuario = u.Login
  JOIN Cobranca c ON c.UsuarioCobrancaId = uc.Id AND c.IsDeleted = 0 AND c.OrigemCobranca = 'Anuidade' AND c.StatusCobranca = 3 AND c.DescricaoCobranca = 'Anuidade ' || @ano
  LEFT JOIN Pagamento p ON p.CobrancaId = c.Id AND p.Ativo = 1
  LEFT JOIN Recebivel rec ON rec.PagamentoId = p.Id
  LEFT JOIN RelUsuarioAssociado ra ON ra.UsuarioId = u.Id AND ra.DataFim IS NULL
  LEFT JOIN Associado a ON a.Id = ra.AssociadoId
  WHERE u.IsDeleted = 0
) AS result
WHERE (IsInativo = 0 OR @inativa = 1)
  AND (coalesce(@regional, '') = '' OR Regional LIKE @regional)
  AND (coalesce(@categoriaAssociado, '') = '' OR Categoria LIKE @categoriaAssociado)
  AND (coalesce(@dataInicial, '') = '' OR Pago >= CASE WHEN @dataInicial LIKE '__/__/____' THEN substr(@dataInicial, 7, 4) || '-' || substr(@dataInicial, 4, 2) || '-' || substr(@dataInicial, 1, 2) ELSE date(@dataInicial) END)
  AND (coalesce(@dataFinal, '') = '' OR Pago <= CASE WHEN @dataFinal LIKE '__/__/____' THEN substr(@dataFinal, 7, 4) || '-' || substr(@dataFinal, 4, 2) || '-' || substr(@dataFinal, 1, 2) ELSE date(@dataFinal) END)
ORDER BY Nome
