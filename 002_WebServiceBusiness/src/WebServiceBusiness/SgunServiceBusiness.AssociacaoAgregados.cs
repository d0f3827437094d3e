/*
 * Picks the users behind pending fee records filtered by FromYear(2017) and OnlyPendentes, keeps
 * those with a residential address outside "SP" whose open association is not one of ids 17 to 21,
 * and passes them with the same unit of work to UpdateAssociacaoAgregados.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Entities;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using Business;
using Business.Utils;
using System.Transactions;
using static Business.Utils.Extensions;
using System.Data.SqlClient;
using Dapper;
using Data.Entities.Anuidade;
using BoletoNet;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public string AtualizarAssociacaoAgregado()
        {
            using (var unit = new UnitOfWork())
            {
                var repUsu = unit.GetUsuarioDomain();

                var pendentes = unit.GetRepAnuidadeGerada().GetAll()
                    .FromYear(2017)
                    .OnlyPendentes();

                int[] arrayAgregados = new int[] { 17, 18, 19, 20, 21 };

                // The open association is the one with no DataFim. The query is deferred, so it
                // runs when enumerated.
                var gerada = pendentes
                    .Where(x => x.Usuario.Enderecos.Any(e => e.Tipo == "Residencial" && e.Estado != "SP") &&
                        !arrayAgregados.Contains(x.Usuario.RelUsuarioAssociado.FirstOrDefault(a => a.DataFim == null).AssociadoId)
                    )
                    .Select(x => x.Usuario);

                // Called inside the using block so the deferred query still has a live unit when
                // it executes.
                var i = repUsu.UpdateAssociacaoAgregados(unit, gerada);

                return new List<string> { i, "Atualização concluída" }.SendSuccess();
            }
        }
    }
}
