using System;
using Data;
using Data.Entities;
using System.Linq;
using Business.Repositories;
using System.Collections.Generic;
using Business.Utils;

namespace Business
{
    public class RepNotificacao : GenericRepository<Notificacao>
    {
        public RepNotificacao(SgunEntities context)
            : base(context)
        {

        }
        
        public void Add(Usuario user, string message)
        {
            Notificacao notificacao = new Notificacao
            {
                Usuario = user,
                Descricao = message
            };

            Add(notificacao);
        }

        /// <summary>
        /// Obter uma lista das últimas n notificações
        /// </summary>
        /// <param name="userId">id do usuário que as recebeu</param>
        /// <returns>Lista das últimas n notificações recebidas por ele. Onde n é a quantidade de notificações não lidas, ou 5.</returns>
        public List<Notificacao> GetLastNotificacoes(int userId)
        {
            // False sorts before true, so unread notifications come first, each group newest
            // first.
            var notificacoes = Where(x => x.Usuario.Id == userId).OrderBy(x => x.Lida).ThenByDescending(x => x.DataCadastro);
            int naoLidas = notificacoes.Count(x => !x.Lida);
            // Returns every unread notification when there are more than 5, otherwise the 5
            // newest. For example, 8 unread gives 8; 2 unread gives those 2 plus the 3 newest read
            // ones.
            return notificacoes.Take(naoLidas > 5 ? naoLidas : 5 ).ToList();
        }

        /// <summary>
        /// Marcar as notificações como lidas
        /// </summary>
        /// <param name="user">Usuário que recebeu as notificações</param>
        /// <param name="ids">ids das notificações</param>
        public void ReadNotificacoes(Usuario user, int[] ids = null)
        {
            ( ids == null ? Where(x => x.Usuario == user && ! x.Lida) : Where(x => x.Usuario == user && ids.Contains(x.Id)) ).ToList().ForEach(x => x.Lida = true);
        }

        /// <summary>
        /// Lê todas notificações até a última atualização do usuário
        /// </summary>
        /// <param name="user">Usuário que fez leitura das notificações</param>
        /// <param name="ultimaAtualizacao">Última atualização do usuário</param>
        public void ReadNotificacoes(Usuario user, DateTime ultimaAtualizacao) {
            // Marks only unread notifications created up to and including ultimaAtualizacao. The
            // change is not saved here.
            Where(x => x.Usuario.Id == user.Id && !x.Lida && x.DataCadastro <= ultimaAtualizacao).ToList().ForEach(x => x.Lida = true);
        }

        public void Delete(int id)
        {
            var entity = First(x => x.Id == id);
            base.Delete(entity);
        }

        public override bool IsInvalid(Notificacao pEntity)
        {
            throw new NotSupportedException();
        }
    }
}
