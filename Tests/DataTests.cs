/*
 * Exercises the entity layer directly, without the HTTP host. Each test writes rows in one
 * UnitOfWork and reads or queries them in a second one, so the checks run against what was saved
 * and not against the objects the writer still holds.
 */
using System;
using System.Linq;
using Business;
using Data.Entities;
using Data.Entities.Financeiro;
using SgunModels.Models;
using Xunit;

namespace Tests
{
    // The data layer on the SQLite stand-in, through the project's own UnitOfWork and repositories.
    public class DataTests
    {
        [Fact]
        public void UserWithPhoneAndEmailIsReadBackAndFoundByNameSearch()
        {
            int id;
            using (var unit = new UnitOfWork())
            {
                var repUsuario = unit.GetRepUsuario();
                var user = new Usuario { Login = "90000000001", Nome = "Márcia Quintanilha", DataInclusao = DateTime.Now, DataAlteracao = DateTime.Now };
                user.Telefones.Add(new Telefone { TelefoneDDD = "11", Numero = "999990000" });
                user.Emails.Add(new Email { Descricao = "marcia@exemplo.org" });
                repUsuario.Add(user);
                repUsuario.SaveChanges();
                // The key is read only after SaveChanges, because the store assigns it on save.
                // The second block looks the user up by it.
                id = user.Id;
            }

            using (var unit = new UnitOfWork())
            {
                var repUsuario = unit.GetRepUsuario();
                var user = repUsuario.Include("Telefones", "Emails").Single(x => x.Id == id);
                Assert.Equal("999990000", user.Telefones.Single().Numero);
                Assert.Equal("marcia@exemplo.org", user.Emails.Single().Descricao);

                // PATINDEX search: accents ignored, words in the order typed.
                Assert.Contains(repUsuario.GetUsuariosByName("marcia quintanilha", 10).ToList(), u => u.Id == id);
                Assert.DoesNotContain(repUsuario.GetUsuariosByName("quintanilha marcia", 10).ToList(), u => u.Id == id);
            }
        }

        [Fact]
        public void RegistrationDateRangeKeepsOnlyTheChargesInsideIt()
        {
            var today = DateTime.Today;
            int inside;
            using (var unit = new UnitOfWork())
            {
                var context = unit.GetContext();
                var payer = new UsuarioCobranca { LoginUsuario = "90000000002", Nome = "Pagador", EnderecoCobranca = new EnderecoCobranca() };
                // Every charge shares the one payer and application 77, which keeps charges from
                // other tests out of the filter below. Add returns the tracked entity, so its Id
                // is filled by SaveChanges.
                Cobranca Charge(int days) => context.Set<Cobranca>().Add(new Cobranca { AplicacaoId = 77, UsuarioCobranca = payer, DataCadastro = today.AddDays(days) });
                Charge(-10);
                var kept = Charge(-5);
                Charge(0);
                context.SaveChanges();
                inside = kept.Id;
            }

            using (var unit = new UnitOfWork())
            {
                // The charges sit at today minus 10, today minus 5 and today. The range from minus
                // 6 to minus 1 holds only minus 5: the first falls before the start and the last
                // after the end.
                var filtro = new BuscaAvancadaCobrancaFiltroModel { IsBuscaAvancada = true, AplicacaoId = 77, DataCadastroInicial = today.AddDays(-6), DataCadastroFinal = today.AddDays(-1) };

                // Comparing with a one-element array also asserts that nothing else matched.
                Assert.Equal(new[] { inside }, unit.GetRepCobranca().GetCobrancaByFilter(filtro).Select(c => c.Id).ToArray());
            }
        }
    }
}
