-- Stands in for the SQL Server procedure relatorio_caixa (not in the repository): the cash closing of the day @date
-- ('yyyy-MM-dd'): every payment received that day, columns of GetCaixa. A dues charge of the year's Anuidade @anuidadeId
-- (AnuidadeGerada) is described by the Anuidade, any other by its charge.
SELECT uc.Nome, uc.LoginUsuario AS CPF,
  coalesce((SELECT an.Descricao FROM AnuidadeGerada ag JOIN Anuidade an ON an.Id = ag.AnuidadeId WHERE ag.CobrancaId = c.Id AND ag.AnuidadeId = @anuidadeId LIMIT 1), c.DescricaoCobranca) AS Descricao,
  CASE p.OpcaoPagamento WHEN 1 THEN 'Boleto' WHEN 2 THEN 'Cartão' WHEN 3 THEN 'Boleto' WHEN 4 THEN 'Cartão' WHEN 5 THEN 'Cartão' WHEN 6 THEN 'Web Service'
    WHEN 7 THEN 'Múltipla' WHEN 9 THEN 'Cartão de Crédito' WHEN 10 THEN 'Cartão de Crédito' WHEN 11 THEN 'Boleto/Depósito'
    WHEN 12 THEN 'Cheque' WHEN 13 THEN 'Dinheiro' WHEN 14 THEN 'Transferência/Depósito' WHEN 15 THEN 'Transferência' WHEN 16 THEN 'Promissória'
    WHEN 17 THEN 'Cielo' ELSE 'Não definido' END AS FormaPagamento,
  rec.ValorPago AS Valor, rec.DataPagamento
FROM Recebivel rec
JOIN Pagamento p ON p.Id = rec.PagamentoId
JOIN Cobranca c ON c.Id = p.CobrancaId
JOIN UsuarioCobranca uc ON uc.Id = c.UsuarioCobrancaId
WHERE date(rec.DataPagamento) = @date AND c.IsDeleted = 0
ORDER BY rec.DataPagamento
