-- Stands in for the SQL Server procedure relatorio_inscritos (not in the repository): the registrations of the event @eventoId
-- ('' or 0 = the events starting in @ano), columns of GetInscritos. The category is the registration's (Associado.Id or
-- NaoAssociado.Id by its TipoAssociacao), the status that of its charge (TokenCobranca), the regional that of the member's
-- residential city (CidadeRegional) as URelatorio's SQL has it. @associacao: 'Socio', 'NaoSocio', '' = all;
-- @categoriaAssociado, @categoriaNaoAssociado: names, '' = all; @status: 'Pago', 'Pendente', 'Cancelado', '' = all;
-- @inativa: cancelled registrations too.
SELECT * FROM (
  SELECT CAST(i.Id AS TEXT) AS Inscricao, ue.Nome, ue.LoginUsuario AS CPF, ue.Email,
    CASE WHEN i.TipoAssociacao IN (1, 3) THEN 'Sócio' ELSE 'Não Sócio' END AS Associado,
    CASE WHEN i.TipoAssociacao IN (1, 3) THEN (SELECT Tipo FROM Associado WHERE Id = i.CategoriaAssociado) ELSE (SELECT Tipo FROM NaoAssociado WHERE Id = i.CategoriaAssociado) END AS Categoria,
    CASE c.StatusCobranca WHEN 3 THEN 'Pago' WHEN 4 THEN 'Cancelado' ELSE 'Pendente' END AS Status,
    coalesce((SELECT r.Descricao FROM Endereco er JOIN CidadeRegional cr ON cr.Cidade = er.Cidade JOIN Regional r ON r.Id = cr.RegionalId
      WHERE er.Usuario_Id = u.Id AND er.Tipo = 'Residencial' LIMIT 1), 'Grande São Paulo') AS Regional,
    i.Inativa
  FROM Inscricao i
  JOIN Evento e ON e.Id = i.EventoId
  JOIN UsuarioEvento ue ON ue.Id = i.UsuarioEventoId
  LEFT JOIN Usuario u ON u.Id = (SELECT Id FROM Usuario WHERE Login = ue.LoginUsuario LIMIT 1)
  LEFT JOIN Cobranca c ON c.Id = (SELECT Id FROM Cobranca WHERE TokenCobranca = i.TokenCobranca AND coalesce(i.TokenCobranca, '') <> '' LIMIT 1)
  WHERE (coalesce(@eventoId, '') IN ('', '0') AND strftime('%Y', e.DataInicial) = CAST(@ano AS TEXT)) OR CAST(i.EventoId AS TEXT) = CAST(@eventoId AS TEXT)
) AS result
WHERE (Inativa = 0 OR @inativa = 1)
  AND (coalesce(@status, '') = '' OR Status LIKE @status)
  AND (coalesce(@associacao, '') = '' OR (@associacao = 'Socio' AND Associado = 'Sócio' AND (coalesce(@categoriaAssociado, '') = '' OR Categoria LIKE @categoriaAssociado))
    OR (@associacao = 'NaoSocio' AND Associado = 'Não Sócio' AND (coalesce(@categoriaNaoAssociado, '') = '' OR Categoria LIKE @categoriaNaoAssociado)))
ORDER BY Nome
