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
using Business.Utils.Pdf;
using static Business.ComprovanteAnuidadeQuery;
using Business.Utils.Pdf.Anuidade;
using Business.Utils.TEF.Comprovantes;
using Business.MailService;
using Data.Entities.BenefDepDespachante;
using System.Data.SqlClient;
using Dapper;
using Data.Entities.TCADespachante;
using Business.Utils.ExceptionExt;
using Data.Entities.Anuidade;
using Data.Entities.Renovacao;
using Data.Entities.Despachante;
using Business.Utils.Pdf.Despachantes;
using Business.Utils.TEF.Boleto;
using Boleto.Net;
using static Business.Utils.Ftp;

namespace WebServiceBusiness
{
    public class SgunServiceBusiness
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

                var gerada = pendentes
                    .Where(x => x.Usuario.Enderecos.Any(e => e.Tipo == "Residencial" && e.Estado != "SP") &&
                        !arrayAgregados.Contains(x.Usuario.RelUsuarioAssociado.FirstOrDefault(a => a.DataFim == null).AssociadoId)
                    )
                    .Select(x => x.Usuario);

                var i = repUsu.UpdateAssociacaoAgregados(unit, gerada);

                return new List<string> { i, "Atualização concluída" }.SendSuccess();
            }
        }
    }
}
