/*
 * Lets the logged-in user update their own registration and list their standalone charges, with
 * each operation running inside Execute against a unit of work. The update copies the profile
 * fields onto the stored user and replaces the email, the residential and mobile phones and the
 * addresses with the ones sent. It persists the changes only when no errors were recorded. It then
 * may generate the current year's annuity slip. The charge search always forces the filter to the
 * logged-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business;
using Business.Domain;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Global;
using Newtonsoft.Json;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Service;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Returns a UMessage result: information when the login is taken, errors when validation
        /// fails, success otherwise.
        /// </summary>
        public object SalvarAtualizacaoUser(SgunModels.Models.AtualizacaoUserModel model)
        {
            return Execute(unit =>
            {
                var repositorioUsuario = unit.GetRepUsuario();
                var repositorioTelefone = unit.GetRepTelefone();
                var repositorioEmail = unit.GetRepEmail();
                var repositorioEndereco = unit.GetRepEndereco();

                var usuarioserializado = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model.Usuario);

                // The record is loaded by the logged-in user's id, so whatever id the model
                // carries is ignored.
                var usuario = repositorioUsuario.GetUsuarioById(unit.Usuario.Id);

                // Uniqueness is checked only when the login changes, so keeping the current login
                // never collides with the user's own record.
                if (usuarioserializado.Login != usuario.Login)
                {
                    if (repositorioUsuario.GetUsuarioByLogin(usuarioserializado.Login) != null)
                    {
                        return UMessage.SendMessage("Não foi possivel salvar as alterações pois já existe um usuário cadastrado com esse CPF.", UMessageType.Information);
                    }
                }

                usuario.Nome = usuarioserializado.Nome;
                usuario.NomeCracha = usuarioserializado.NomeCracha;
                usuario.DataAlteracao = DateTime.Now;
                // The user is editing their own data, so they are recorded as their own modifier.
                usuario.LastModifiedByUsuarioId = usuario.Id;
                usuario.Crm = usuarioserializado.Crm;
                usuario.CrmUf = usuarioserializado.CrmUf;
                usuario.Login = usuarioserializado.Login;
                usuario.Rg = usuarioserializado.Rg;
                usuario.Tego = usuarioserializado.Tego;

                // The collections are created when null so the delete-and-add steps below can run
                // on them.
                if (usuario.Telefones == null)
                {
                    usuario.Telefones = new List<Telefone>();
                }
                if (usuario.Enderecos == null)
                {
                    usuario.Enderecos = new List<Endereco>();
                }
                if (usuario.Emails == null)
                {
                    usuario.Emails = new List<Email>();
                }

                // Email
                usuario.Emails.ToList().ForEach(repositorioEmail.Delete); // Removendo os Emails do usuario.
                usuario.Emails.Add(usuarioserializado.Emails.FirstOrDefault());

                // Telefone
                foreach (var telefone in usuarioserializado.Telefones.Where(x => x.Numero != null))
                {
                    // Numbers are normalised before being attached; entries with a null number are
                    // skipped here.
                    telefone.Numero = telefone.Numero.LimparTelefone();
                }
                usuario.Telefones.Where(x => x.Tipo == (int)TipoTelefone.Residencial).ToList().ForEach(repositorioTelefone.Delete); // Removendo os Telefones Residenciais do usuario.
                // First throws if the model has no residential phone, and likewise for the mobile
                // phone below, so both are required input.
                usuario.Telefones.Add(usuarioserializado.Telefones.First(x => x.Tipo == (int)TipoTelefone.Residencial));
                usuario.Telefones.Where(x => x.Tipo == (int)TipoTelefone.Celular).ToList().ForEach(repositorioTelefone.Delete); // Removendo os Telefones Celulares do usuario.
                usuario.Telefones.Add(usuarioserializado.Telefones.First(x => x.Tipo == (int)TipoTelefone.Celular));

                // Endereços Fases 1 e 2
                usuario.Enderecos.Where(x => x.Tipo == "Residencial").ToList().ForEach(repositorioEndereco.Delete);
                // The residential address is always replaced and is likewise required by First.
                usuario.Enderecos.Add(usuarioserializado.Enderecos.First(x => x.Tipo == "Residencial"));
                // The commercial address is replaced only when the residential one is not marked
                // for billing and the model actually sends a commercial one; otherwise the stored
                // commercial addresses stay untouched.
                if (!usuarioserializado.Enderecos.First(x => x.Tipo == "Residencial").DeCobranca)
                {
                    if (usuarioserializado.Enderecos.FirstOrDefault(x => x.Tipo == "Comercial") != null)
                    {
                        usuario.Enderecos.Where(x => x.Tipo == "Comercial").ToList().ForEach(repositorioEndereco.Delete); // Removendo os Endereços Comerciais do usuario.
                        usuario.Enderecos.Add(usuarioserializado.Enderecos.First(x => x.Tipo == "Comercial"));
                    }
                }
                usuario.EnderecoInvalido = false;

                repositorioUsuario.Update(usuario);
                repositorioUsuario.UpdateRegionalFor(usuario);
                // Errors raised by Update or UpdateRegionalFor stop the call before SaveChanges,
                // so nothing is persisted and no annuity is generated.
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                repositorioUsuario.SaveChanges();

                AnuidadeDomain anuidadeDomain = unit.GetAnuidadeDomain();

                var anuidadeAberta = anuidadeDomain.GetLastAnuidade();
                // A slip is generated only when the latest annuity has a beneficiary configured
                // for the current calendar year.
                var beneficiario = anuidadeAberta.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);
                if (beneficiario != null)
                {
                    if (usuario.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    {
                        // This check skips users who already have an annuity for this year, so
                        // repeating the update does not create a second one.
                        if (usuario.Anuidades.All(x => x.Anuidade.AnoAnuidade != DateTime.Now.Year))
                        {
                            var relUsuarioAssociado = usuario.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);
                            // Qualifies when the open association has AssociadoId 2, 3 or 4, or is
                            // flagged as agregado, and in either case its validation field is
                            // Validado.
                            if (new int[] { 2, 3, 4 }.Contains(relUsuarioAssociado.AssociadoId) && relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Validado
                                || relUsuarioAssociado.IsAgregado && relUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Validado)
                            {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, anuidadeAberta.Id, usuario.Id, 1, beneficiario.BeneficiarioBoletoId, true);
                            }
                        }
                    }
                }

                return UMessage.SendSuccess("Atualização do usuário salva com sucesso.");
            });
        }
        
        public object BuscarCobrancaAvulsaUsuario(SgunModels.Models.BuscaAvancadaCobrancaFiltroModel filtroModel)
        {
            return Execute(unit =>
            {
                // The caller's UsuarioId is overwritten, so the search only returns the logged-in
                // user's charges.
                filtroModel.UsuarioId = unit.Usuario.Id;
                var cobrancas = new RepConsultaCobrancaAvulsa(unit).GetBuscaCobrancaAvulsa(filtroModel);

                return cobrancas;
            });
        }
    }
}
