/*
 * Lists users returned by GetAgregadosComPendencia as ListaResidentePendenteModel rows, each with
 * its residential city and the association record that has no end date. Stored document paths on
 * that association are prefixed with the UrlPath app setting, and the projection is wrapped in a
 * UDataTable whose GetResultModel builds the reply from the incoming model.
 */
using Business;
using Business.Utils;
using SgunModels.Models;
using System.Linq;
using System.Configuration;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public ListModel<ListaResidentePendenteModel> Pendente(ListModel model)
        {
            return Execute("Pendente", model, unit =>
            {
                var repUsuario = unit.GetRepUsuario();           
                // Only the three paths inside RelUsuarioAssociado get this prefix; the top-level
                // PathDocumentoComprobatorio keeps the stored value unchanged.
                string localHostPath = ConfigurationManager.AppSettings["UrlPath"];
                // City comes from the first address typed "Residencial", or an empty string when
                // none exists. Every association field is read from the first RelUsuarioAssociado
                // whose DataFim is null: for links ended at one date and open, the open one
                // supplies Id, paths, ValidacaoGarnezo and Associado.
                var residentePendente = new UDataTable<ListaResidentePendenteModel, ListaResidentePendenteModel>(repUsuario.GetAgregadosComPendencia()
                    .Select(u => new
                    {
                        u.Id,
                        u.Nome,
                        u.Login,
                        u.RelUsuarioAssociado,
                        Cidade = u.Enderecos.Any(x => x.Tipo == "Residencial") ? u.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial").Cidade : string.Empty,
                    })
                    .Select(p => new ListaResidentePendenteModel()
                    {
                        Id = p.Id,
                        Nome = p.Nome,
                        Login = p.Login,
                        Cidade = p.Cidade,
                        PathDocumentoComprobatorio = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,
                        RelUsuarioAssociado = new RelUsuarioAssociadoModel
                        {
                            Id = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Id,
                            PathDocumentoComprobatorio = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,
                            PathDocumentoComprobatorio2 = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio2,
                            PathDocumentoComprobatorio3 = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio3,
                            ValidacaoGarnezo = (int?)p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).ValidacaoGarnezo,
                            Associado = new AssociadoModel()
                            {
                                Id = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Associado.Id,
                                Tipo = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Associado.Tipo,
                            }
                        }
                    }), 25)
                    .GetResultModel(model, unit, true);

                // The model built by GetResultModel is what Execute hands back for the "Pendente"
                // operation.
                return residentePendente;
            });
        }
    }
}
