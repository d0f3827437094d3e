-- Stands in for the SQL Server procedure relatorio_nao_inscritos (not in the repository): the members of the year @ano
-- (UsuarioAno) with no registration in the event @eventoId ('' or 0 = in no event starting in @ano), columns of GetNaoInscritos.
-- Category from the member's current RelUsuarioAssociado / RelUsuarioNaoAssociado, regional from the residential city
-- (CidadeRegional) as URelatorio's SQL has it. @associacao: 'Socio', 'NaoSocio', '' = all; @categoriaAssociado,
-- @categoriaNaoAssociado: names, '' = all; @inativa: inactive members too.
SELECT * FROM (
  SELECT u.Nome, u.Login AS CPF, (SELECT Descricao FROM Email WHERE Usuario_Id = u.Id LIMIT 1) AS Email,
    CASE WHEN a.Id IS NULL THEN 'Não Sócio' ELSE 'Sócio' END AS Associado,
    coalesce(a.Tipo, n.Tipo) AS Categoria,
    coalesce((SELECT r.Descricao FROM Endereco er JOIN CidadeRegional cr ON cr.Cidade = er.Cidade JOIN Regional r ON r.Id = cr.RegionalId
      WHERE er.Usuario_Id = u.Id AND er.Tipo = 'Residencial' LIMIT 1), 'Grande São Paulo') AS Regional,
    u.IsInativo
  FROM Usuario u
  LEFT JOIN RelUsuarioAssociado ra ON ra.UsuarioId = u.Id AND ra.DataFim IS NULL
  LEFT JOIN RelUsuarioNaoAssociado rn ON rn.UsuarioId = u.Id AND rn.DataFim IS NULL
  LEFT JOIN Associado a ON a.Id = ra.AssociadoId
  LEFT JOIN NaoAssociado n ON n.Id = rn.NaoAssociadoId
  WHERE u.IsDeleted = 0 AND EXISTS (SELECT 1 FROM UsuarioAno ua WHERE ua.UsuarioId = u.Id AND ua.Ano = @ano)
    AND NOT EXISTS (SELECT 1 FROM Inscricao i JOIN UsuarioEvento ue ON ue.Id = i.UsuarioEventoId JOIN Evento e ON e.Id = i.EventoId
      WHERE ue.LoginUsuario = u.Login AND i.Inativa = 0
        AND ((coalesce(@eventoId, '') IN ('', '0') AND strftime('%Y', e.DataInicial) = CAST(@ano AS TEXT)) OR CAST(i.EventoId AS TEXT) = CAST(@eventoId AS TEXT)))
) AS result
WHERE (IsInativo = 0 OR @inativa = 1)
  AND (coalesce(@associacao, '') = '' OR (@associacao = 'Socio' AND Associado = 'Sócio' AND (coalesce(@categoriaAssociado, '') = '' OR Categoria LIKE @categoriaAssociado))
    OR (@associacao = 'NaoSocio' AND Associado = 'Não Sócio' AND (coalesce(@categoriaNaoAssociado, '') = '' OR Categoria LIKE @categoriaNaoAssociado)))
ORDER BY Nome
