/*
 * Reads billing records for users, builds one in memory when a user has none, validates records
 * for creation or update, and writes edited fields back. The lookup by id also attaches the
 * billing address, and the update reuses that lookup so the copied fields land on the loaded
 * entity before Update and SaveChanges. Every check reports through UError.
 */
using Data.Entities;
using Data.Entities.Financeiro;
using System;
using System.Collections.Generic;
using System.Linq;
using TNValidate;
using Business.Utils;
using Data;

namespace Business
{
    public class RepUsuarioCobranca : Repositories.GenericRepository<UsuarioCobranca>
    {
        private Validator Validator;

        public RepUsuarioCobranca(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public UsuarioCobranca GetUsuarioCobrancaById(int usuarioCobrancaId)
        {
            // The address is read separately by EnderecoCobrancaId and assigned, so callers get
            // EnderecoCobranca filled in.
            var usuarioCobranca = Single(x => x.Id == usuarioCobrancaId);
            var enderecoCobranca = _context.EnderecoCobranca.FirstOrDefault(x => x.Id == usuarioCobranca.EnderecoCobrancaId);
            usuarioCobranca.EnderecoCobranca = enderecoCobranca;
            return usuarioCobranca;
        }

        public List<UsuarioCobranca> GetUsuarioCobrancaByLogin(string login)
        {
            return Where(x => x.LoginUsuario == login).ToList();
        }

        /// <summary>
        /// Returns null for a null user, or the stored record whose login matches the user's.
        /// Failing both, it returns a new record that is neither added nor saved here.
        /// </summary>
        public UsuarioCobranca GetUsuarioCobrancaByUsuario(Usuario user)
        {
            if (user == null)
                return null;

            var userCobranca = First(x => x.LoginUsuario == user.Login);

            if (userCobranca != null)
                return userCobranca;

            userCobranca = new UsuarioCobranca
            {
                LoginUsuario = user.Login,
                Nome = user.Nome,
                TelefoneNumero = (user.Telefones != null && user.Telefones.Any()) ? user.Telefones.First().Numero : "",
                TelefoneDDI = (user.Telefones != null && user.Telefones.Any()) ? user.Telefones.First().TelefoneDDI : "",
                TelefoneDDD = (user.Telefones != null && user.Telefones.Any()) ? user.Telefones.First().TelefoneDDD : "",
                Email = (user.Emails != null && user.Emails.Any()) ? user.Emails.First().Descricao : "",
                EnderecoCobranca = Utils.ServiceUtils.ConvertChilds<EnderecoCobranca>((user.Enderecos == null || !user.Enderecos.Any()) ? new Endereco() : (user.Enderecos.FirstOrDefault(x => x.DeCobranca) ?? new Endereco())),
                TipoAssociacao = user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? TipoAssociacao.Associado : TipoAssociacao.NaoAssociado,
                CategoriaAssociado = user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? user.RelUsuarioAssociado.FirstOrDefault(p => !p.DataFim.HasValue).AssociadoId : (user.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue) != null ? user.RelUsuarioNaoAssociado.FirstOrDefault(p => !p.DataFim.HasValue).NaoAssociadoId : 0)
            };

            return userCobranca;
        }

        /// <summary>
        /// Conditions combine with AND, and each one is skipped when its filter value is unset. For
        /// example, Associado with category 0 and an empty login returns every Associado record.
        /// </summary>
        private IQueryable<UsuarioCobranca> GetUsuarioCobrancaByFilter(UsuarioCobrancaFiltro filtro)
        {
            var query = GetAll();
            if (filtro.TipoAssociacao == TipoAssociacao.Associado || filtro.TipoAssociacao == TipoAssociacao.NaoAssociado)
                query = query.Where(usuario => usuario.TipoAssociacao == filtro.TipoAssociacao);
            if (filtro.CategoriaAssociado > 0)
                query = query.Where(usuario => usuario.CategoriaAssociado == filtro.CategoriaAssociado);
            if (!string.IsNullOrEmpty(filtro.LoginUsuario))
                query = query.Where(usuario => usuario.LoginUsuario == filtro.LoginUsuario);
            return query;
        }

        /// <summary>
        /// A null record adds a message and returns true before any field check. A missing billing
        /// address is reported straight to UError because the validator has no rule for it.
        /// </summary>
        public override bool IsInvalid(UsuarioCobranca usuarioCobranca)
        {
            if (usuarioCobranca == null)
            {
                UError.AddMessage("O usuário é inválido.");
                return true;
            }
            Validator.That(usuarioCobranca.CategoriaAssociado, "CategoriaAssociado").Not().IsZero("A categoria de associação inválida.");
            Validator.That(usuarioCobranca.LoginUsuario, "LoginUsuario").Not().IsEmpty("O CPF, CNPJ ou Passaporte do usuário é obrigatório.");
            Validator.That(usuarioCobranca.Nome, "Nome").Not().IsEmpty("O nome do usuário é obrigatório.");
            if (usuarioCobranca.EnderecoCobranca == null)
                UError.AddMessage("O endereço de cobrança do usuário é inválido.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }
            return UError.HasErrors();
        }

        /// <summary>
        /// Validates the fields an update needs, including a non-zero Id and an e-mail that must
        /// also be well formed. It uses a fresh validator per call. A null record adds a message
        /// and returns false; otherwise the result is UError.HasErrors().
        /// </summary>
        public bool ValidateUpdateUsuarioCobranca(UsuarioCobranca usuario)
        {
            if (usuario == null)
            {
                UError.AddMessage("Usuário não pode ser null");
                return false;
            }

            var validator = new Validator();
            validator.That(usuario.Id, "Id")
                .Not().IsZero("O ID do usuário é inválido.");
            validator.That(usuario.Nome, "Nome")
                .Not().IsEmpty("O preenchimento do campo \"Descricao\" é obrigatório");

            validator.That(usuario.LoginUsuario, "LoginUsuario")
                .Not().IsEmpty("O preenchimento do campo \"Valor Bruto\" é obrigatório");

            validator.That(usuario.CategoriaAssociado, "CategoriaAssociado")
               .Not().IsZero("O preenchimento do campo \"Valor Bruto\" é obrigatório");

            // Checked by hand because the value must be one of exactly two enum members.
            if (usuario.TipoAssociacao != TipoAssociacao.Associado && usuario.TipoAssociacao != TipoAssociacao.NaoAssociado)
                UError.AddMessage("O preenchimento do campo \"TipoAssociacao\" é obrigatório");

            validator.That(usuario.TelefoneDDD, "TelefoneDDD")
                .Not().IsEmpty("O preenchimento do campo \"Valor Bruto\" é obrigatório");

            validator.That(usuario.TelefoneNumero, "TelefoneNumero")
                .Not().IsEmpty("O preenchimento do campo \"Valor Bruto\" é obrigatório");

            validator.That(usuario.Email, "Email")
                .Not().IsEmpty("O preenchimento do campo \"Valor Bruto\" é obrigatório")
                .IsEmail("O campo E-mail não parece ser um E-mail válido.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Copies name, login, association type, category, phone and e-mail onto the record loaded
        /// by id, leaving Id and EnderecoCobranca as loaded.
        /// </summary>
        public bool UpdateUsuarioCobranca(UsuarioCobranca usuario)
        {
            try
            {
                var updateCobranca = GetUsuarioCobrancaById(usuario.Id);
                if (updateCobranca == null)
                {
                    UError.AddMessage("Usuário não encontrado");
                    return false;
                }

                updateCobranca.Nome = usuario.Nome;
                updateCobranca.LoginUsuario = usuario.LoginUsuario;
                updateCobranca.TipoAssociacao = usuario.TipoAssociacao;
                updateCobranca.CategoriaAssociado = usuario.CategoriaAssociado;
                updateCobranca.TelefoneDDD = usuario.TelefoneDDD;
                updateCobranca.TelefoneDDI = usuario.TelefoneDDI;
                updateCobranca.TelefoneNumero = usuario.TelefoneNumero;
                updateCobranca.Email = usuario.Email;

                Update(updateCobranca);
                SaveChanges();
                // True is reached only when SaveChanges completes without throwing.
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the lookup, Update or SaveChanges becomes a message on UError
                // and a false result.
                UError.AddMessage("Houve um erro ao tentar atualizar o usuário: " + e.Message);
                return false;
            }
        }
    }
}
