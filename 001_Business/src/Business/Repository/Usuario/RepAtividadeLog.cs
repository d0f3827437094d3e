/*
 * Queues a "Cadastro atualizado" activity for a user on the context without saving it. An
 * atendimentoId of 0 or less, which is the default, is stored as a null UsuarioEmAtendimentoId.
 */
using System;
using Business.Repositories;
using Data;
using Data.Entities;

namespace Business
{
    public class RepAtividadeLog : GenericRepository<AtividadeLog>
    {
        public RepAtividadeLog(SgunEntities context)
            : base(context)
        { }

        public void AtualizarCadastro(int usuarioId, int atendimentoId = 0)
        {
            Add(new AtividadeLog
            {
                UsuarioId = usuarioId,
                UsuarioEmAtendimentoId = atendimentoId > 0 ? (int?)atendimentoId : null,
                Descricao = "Cadastro atualizado",
                Data = DateTime.Now
            });
        }
    }
}
