-- Stands in for the SQL Server procedure relatorio_adimplentes (not in the repository): the members who paid the dues of the
-- year @ano (a paid, not deleted 'Anuidade' charge described 'Anuidade <year>', as URelatorio's SQL finds them), with the
-- columns and filters of the mala direta (GetMalaDireta): @regional, @categoriaAssociado, @categoriaNaoAssociado: names, '' = all;
-- @associacao: 'Socio', 'NaoSocio', '' = all; @enderecoInvalido: 'S'/'N', '' = all; @inativa: inactive members too;
-- @status: 'Sem Pendecias', 'Com Pendencias', '' = all.
SELECT * FROM (
  SELECT u.Nome, u.Login AS CPF, u.Tego AS TEGO, u.Rg AS RG, u.Sexo, strftime('%d/%m/%Y', u.DataNascimento) AS DataNascimento,
    CASE WHEN ra.Id IS NULL THEN 'Não' ELSE 'Sim' END AS Associou,
    CASE WHEN a.Id IS NULL THEN 'Não Sócio' ELSE 'Sócio' END AS Associado,
    coalesce(a.Tipo, n.Tipo) AS Categoria,
    rn.Especialidade AS Especialidade,
    CASE WHEN u.EnderecoInvalido = 1 THEN 'Não' ELSE 'Sim' END AS EnderecoValido,
    ec.Logradouro AS Endereco, ec.Numero AS Numero, ec.Complemento AS Complemento, ec.Bairro AS Bairro, ec.Cidade AS Cidade, ec.Estado AS Estado, ec.Cep AS CEP,
    er.Cidade AS CidadeResidencial, er.Estado AS EstadoResidencial,
    coalesce(r.Descricao, 'Grande São Paulo') AS Regional,
    (SELECT Numero FROM Telefone WHERE Usuario_Id = u.Id AND Tipo = 0 LIMIT 1) AS Telefone,
    (SELECT Descricao FROM Email WHERE Usuario_Id = u.Id LIMIT 1) AS Email,
    CASE WHEN u.IsInativo = 0 THEN 'Não' ELSE 'Sim' END AS Inativo,
    CASE WHEN a.Id IS NULL THEN ' - ' WHEN a.RequerDocumento = 0 OR ra.ValidacaoGarnezo = 1 THEN 'Sem Pendecias' ELSE 'Com Pendencias' END AS Status,
    (SELECT TelefoneDDD FROM Telefone WHERE Usuario_Id = u.Id AND Tipo = 1 LIMIT 1) AS DDDCelular,
    (SELECT Numero FROM Telefone WHERE Usuario_Id = u.Id AND Tipo = 1 LIMIT 1) AS NumeroCelular,
    u.IsInativo, u.EnderecoInvalido AS Invalido
  FROM Usuario u
  LEFT JOIN Endereco ec ON ec.Id = (SELECT Id FROM Endereco WHERE Usuario_Id = u.Id AND DeCobranca = 1 LIMIT 1)
  LEFT JOIN Endereco er ON er.Id = (SELECT Id FROM Endereco WHERE Usuario_Id = u.Id AND Tipo = 'Residencial' LIMIT 1)
  LEFT JOIN Regional r ON r.Id = (SELECT RegionalId FROM CidadeRegional WHERE Cidade = er.Cidade LIMIT 1)
  LEFT JOIN RelUsuarioAssociado ra ON ra.UsuarioId = u.Id AND ra.DataFim IS NULL
  LEFT JOIN RelUsuarioNaoAssociado rn ON rn.UsuarioId = u.Id AND rn.DataFim IS NULL
  LEFT JOIN Associado a ON a.Id = ra.AssociadoId
  LEFT JOIN NaoAssociado n ON n.Id = rn.NaoAssociadoId
  WHERE u.IsDeleted = 0 AND EXISTS (SELECT 1 FROM Cobranca c JOIN UsuarioCobranca uc ON uc.Id = c.UsuarioCobrancaId
    WHERE uc.LoginUsuario = u.Login AND c.IsDeleted = 0 AND c.OrigemCobranca = 'Anuidade' AND c.StatusCobranca = 3 AND c.DescricaoCobranca = 'Anuidade ' || @ano)
) AS result
WHERE (IsInativo = 0 OR @inativa = 1)
  AND (coalesce(@regional, '') = '' OR Regional LIKE @regional)
  AND (coalesce(@status, '') = '' OR Status LIKE @status)
  AND (coalesce(@associacao, '') = '' OR (@associacao = 'Socio' AND Associado = 'Sócio' AND (coalesce(@categoriaAssociado, '') = '' OR Categoria LIKE @categoriaAssociado))
    OR (@associacao = 'NaoSocio' AND Associado = 'Não Sócio' AND (coalesce(@categoriaNaoAssociado, '') = '' OR Categoria LIKE @categoriaNaoAssociado)))
  AND (coalesce(@enderecoInvalido, '') = '' OR Invalido = (upper(substr(@enderecoInvalido, 1, 1)) IN ('S', 'T', '1')))
ORDER BY Nome
