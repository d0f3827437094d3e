/*
 * Builds the paged coupon list. Coupons come from the repository filter. For each one it counts
 * the coupons and the enrollments in the same event whose batch prefix matches its code. It then
 * attaches the first enrollment that used the coupon and the first category-deadline row of its
 * associated category. The flattened rows go to UDataTable with 25 as its argument, and a sort on
 * the enrollee name is changed before the result is built.
 */
using Business;
using Business.Repositories;
using Business.Utils;
using Data.Entities.Evento;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using SgunModels.Models;
using Newtonsoft.Json.Linq;
using System.Data.Entity;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public ListModel<CupomItemListModel> GetAllCupom(ListModelWithFilter<CupomFiltroModel> model)
        {
            return Execute(unit =>
            {
                var repCupom = unit.GetRepCupom();
                var repInscricao = unit.GetRepInscricao();
                var repEventoCategoriaPrazo = unit.GetRepEventoCategoriaPrazo();

                //Criando uma query para buscar todos os cupons possíveis, inscrições e assossições.
                //E análizando abaixo aquele que corresponda ao filtro recebido.
                var cupons = repCupom.GetAll().Select(x => new { CodigoLote = x.CodigoIdentificador.Substring(0, 4), x.EventoId });
                // The batch is the first four characters of a code, so "ABCD0007" belongs to batch
                // "ABCD".
                var inscricoesCodigos = repInscricao.GetAll().Select(x => new { CodigoLote = x.CodigoIdentificadorCupom.Substring(0, 4), x.EventoId });
                var inscricoes = repInscricao.GetAll().Select(x => new { x.EventoId, x.UsuarioEvento.Nome, x.CodigoIdentificadorCupom });
                var assossiacoes = repEventoCategoriaPrazo.GetAll().Select(x => new { x.Id, x.Categoria, x.TipoAssociacao });

                // Each count checks whether this coupon's code starts with a batch prefix from the
                // same event, so in a batch of 10 coupons each coupon gets CuponsCount 10. Both
                // GroupJoins keep coupons that have no match and take only the first matching
                // enrollment or category row.
                var acessoes = repCupom.GetAllCupomByFilter(model.Filtro.EventoId, model.Filtro.CategoriaId, model.Filtro.ResponsavelId, model.Filtro.Sigla, model.Filtro.PalavraChave).Select(x => new
                {
                    Id = x.Id,
                    EventoId = x.EventoId,
                    Descricao = x.Evento.Descricao,
                    CodigoIdentificador = x.CodigoIdentificador,
                    ResponsavelNome = x.ResponsavelCupom.Nome,
                    DataEmissao = x.DataEmissao,
                    DataValidade = x.DataValidade,
                    DescontoPorPorcentagem = x.DescontoPorPorcentagem,
                    Patrocinado = x.Patrocinado,
                    CategoriaAssociado = x.CategoriaAssociado,
                    CuponsCount = cupons.Count(y => y.EventoId == x.EventoId && x.CodigoIdentificador.StartsWith(y.CodigoLote)), //Buscando por recorrência os códigos dos cupons.
                    InscricoesCount = inscricoesCodigos.Count(y => y.EventoId == x.EventoId && x.CodigoIdentificador.StartsWith(y.CodigoLote))
                }).GroupJoin(inscricoes, c => c.CodigoIdentificador, i => i.CodigoIdentificadorCupom, (c, i) => new { c = c, i = i.FirstOrDefault() })
                  .GroupJoin(assossiacoes, c => c.c.CategoriaAssociado, ca => ca.Id, (c, cat) => new { c = c.c, i = c.i, cat = cat.FirstOrDefault() });

                // CanEdit holds only while no enrollment used the coupon. CanEditLote turns false
                // once the counts are equal, for example 10 coupons and 10 enrollments in the
                // batch. A missing category gives 0 for both category fields.
                var dataTable = new UDataTable<dynamic, CupomItemListModel>(acessoes.Select(x => new
                {
                    x.c.Id,
                    x.c.EventoId,
                    x.c.Descricao,
                    InscritoPara = !String.IsNullOrEmpty(x.i.Nome) ? x.i.Nome : " --- ",
                    Evento = x.c.Descricao,
                    ResponsavelCupom = x.c.ResponsavelNome,
                    x.c.CodigoIdentificador,
                    CategoriaAssociado = x.cat != null ? x.cat.Categoria : 0,
                    TipoAssociacao = x.cat != null ? x.cat.TipoAssociacao : 0,
                    x.c.DataEmissao,
                    x.c.DataValidade,
                    x.c.DescontoPorPorcentagem,
                    Patrocinado = x.c.Patrocinado ? "Sim" : "Não",
                    Lote = x.c.CodigoIdentificador.Substring(0, 4),
                    CanEdit = x.i == null,
                    CanEditLote = x.c.CuponsCount != x.c.InscricoesCount
                }), 25);

                // Sorting by InscritoPara is replaced with the coupon code, which overwrites
                // SortCol on the caller's model.
                if (model.SortCol == "InscritoPara")
                {
                    model.SortCol = "CodigoIdentificador";
                }

                return dataTable.GetResultModel(model, unit, true);
            });
        }
    }
}
