-- Stands in for the SQL Server procedure relatorio_cupom (not in the repository): the coupons with the filters of
-- RepCupom.GetAllCupomByFilter, columns of GetCupom. @eventoId, @categoriaAssociado (EventoCategoriaPrazo id),
-- @responsavel (user id): '0' = all; @sigla: code prefix, '' = all. Categoria names the event category the coupon is for;
-- Utilizados counts the event's registrations with the coupon's code.
SELECT cu.CodigoIdentificador, cu.Descricao,
  coalesce(nullif(ecp.CategoriaNome, ''), CASE WHEN ecp.TipoAssociacao IN (1, 3) THEN (SELECT Tipo FROM Associado WHERE Id = ecp.Categoria) ELSE (SELECT Tipo FROM NaoAssociado WHERE Id = ecp.Categoria) END) AS Categoria,
  resp.Nome AS Responsavel, cu.DataEmissao, cu.DataValidade, cu.QuantidadeInscricoes,
  (SELECT count(*) FROM Inscricao i WHERE i.EventoId = cu.EventoId AND i.CodigoIdentificadorCupom = cu.CodigoIdentificador) AS Utilizados
FROM Cupom cu
LEFT JOIN EventoCategoriaPrazo ecp ON ecp.Id = cu.CategoriaAssociado
LEFT JOIN Usuario resp ON resp.Id = cu.ResponsavelCupomId
WHERE (CAST(@eventoId AS INTEGER) = 0 OR cu.EventoId = CAST(@eventoId AS INTEGER))
  AND (CAST(@categoriaAssociado AS INTEGER) = 0 OR cu.CategoriaAssociado = CAST(@categoriaAssociado AS INTEGER))
  AND (CAST(@responsavel AS INTEGER) = 0 OR cu.ResponsavelCupomId = CAST(@responsavel AS INTEGER))
  AND (coalesce(@sigla, '') = '' OR substr(cu.CodigoIdentificador, 1, length(@sigla)) = @sigla)
ORDER BY cu.CodigoIdentificador
