-- First client application for a local run: may register applications and the operations they call
-- (CaltevoService SaveAplicacao / SaveAplicacaoServico, which first calls GetServicos); every other operation is registered through them.
INSERT INTO "Aplicacao" ("Id", "Nome", "Url", "TestUrl", "Token", "SecretToken", "TestToken", "TestSecretToken")
VALUES (1, 'Local', 'http://localhost', 'http://localhost',
        '11111111-1111-1111-1111-111111111111', '22222222-2222-2222-2222-222222222222',
        '11111111-1111-1111-1111-111111111111', '22222222-2222-2222-2222-222222222222');
INSERT INTO "AplicacaoServico" ("AplicacaoId", "Servico", "Metodo") VALUES
    (1, 'CaltevoService', 'SaveAplicacao'),
    (1, 'CaltevoService', 'SaveAplicacaoServico'),
    (1, 'CaltevoService', 'GetServicos');
