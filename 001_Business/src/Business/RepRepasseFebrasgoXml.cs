/*
 * Stores transfer XML records and renders a transfer XML file as an HTML table.
 * AddRepasseFebrasgoXml runs Add, which validates, stamps DataCadastro and saves, then turns the
 * shared UError state into a UMessage reply carrying the new Id. ConvertXmlToHtmlTableByPath does
 * not touch the stored entities. It reads a file from disk, deserializes it into the
 * RepasseFebrasgo.root model, and emits one header row built by reflection followed by one row per
 * record, with every cell passed through EncodeHtml. Conversion failures come back as the
 * exception message in place of the HTML.
 */
using Business.Repositories;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Reflection;
using Data.Entities;
using Business.Utils;
using TNValidate;
using Data.Entities.Anuidade;

namespace Business
{
    public class RepRepasseFebrasgoXml : GenericRepository<RepasseFebrasgoXml>
    {
        /// <summary>
        /// Created once with Portuguese messages; IsInvalid copies any results it holds into
        /// UError.
        /// </summary>
        private TNValidate.Validator Validator;

        public RepRepasseFebrasgoXml(Data.SgunEntities context)
            : base(context)
        {
            Validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);

        }
        /// <summary>
        /// Adiciona novo 
        /// </summary>
        public string AddRepasseFebrasgoXml(RepasseFebrasgoXml pEntity)
        {
            // Add reports problems only through UError, so the check after it decides between an
            // error reply and success.
            this.Add(pEntity);
            if (UError.HasErrors())
                return UMessage.SendErrors();

            // The success reply is an array whose first element is the entity's Id as text, read
            // after Add has saved, followed by the confirmation text.
            return UMessage.SendMessage(new[] { pEntity.Id.ToString(), "RepasseFebrasgoXml adicionado com sucesso" }, UMessageType.Success);
        }

        public override void Add(RepasseFebrasgoXml pEntity)
        {
            // A rejected entity is dropped without saving; the messages explaining why are already
            // in UError from IsInvalid.
            if (IsInvalid(pEntity))
                return;

            try
            {
                // Registration time comes from the server clock at save time; save errors are
                // prefixed with a generic text and added to UError instead of propagating.
                pEntity.DataCadastro = DateTime.Now;
                base.Add(pEntity);
                this.SaveChanges();
                UError.HasErrors();
            }
            catch (Exception ex)
            {
                UError.AddMessage("Ocorreu um erro inesperado: " + ex.Message);
            }
        }

        public string ConvertXmlToHtmlTableByPath(string pathArquivoXml)
        {
            try
            {
                // XmlSerializer fills the model from the file at the given path; a missing file,
                // unreadable XML or a shape that does not match root raises an exception, which
                // the catch below turns into the returned string.
                Business.Utils.RepasseFebrasgo.root repasse = new Business.Utils.RepasseFebrasgo.root();
                using (StreamReader r = new StreamReader(pathArquivoXml))
                {
                    XmlSerializer s = new XmlSerializer(typeof(Business.Utils.RepasseFebrasgo.root));
                    repasse = (Business.Utils.RepasseFebrasgo.root)s.Deserialize(r);
                }

                // The output is an HTML fragment rather than a full page: a portlet div wrapping a
                // striped table with a fixed id, with lines separated by CRLF.
                StringBuilder stringExcel = new StringBuilder("\r\n");
                 stringExcel.Append("<div class='portlet-body'>\r\n");
                stringExcel.Append("<table class='table table-striped table-bordered table-hover table-full-width' id='sample_1'>\r\n");
                stringExcel.Append("<thead>\r\n");
                    stringExcel.Append("<tr>\r\n");
                        // Header cells are the public property names of pessoa, endereco,
                        // inscricao and pagamento, in that type order, while body cells are
                        // written out by hand. Both must list the same fields in the same order,
                        // or values land under the wrong headings, so any change to these model
                        // classes needs the matching edit in the row loop.
                        foreach (var prop in typeof(Business.Utils.RepasseFebrasgo.pessoa).GetProperties())
                        {
                            stringExcel.Append(string.Format("<th>{0}</th>\r\n", prop.Name));
                        }
                        foreach (var prop in typeof(Business.Utils.RepasseFebrasgo.endereco).GetProperties())
                        {
                            stringExcel.Append(string.Format("<th>{0}</th>\r\n", prop.Name));
                        }
                        foreach (var prop in typeof(Business.Utils.RepasseFebrasgo.inscricao).GetProperties())
                        {
                            stringExcel.Append(string.Format("<th>{0}</th>\r\n", prop.Name));
                        }
                        foreach (var prop in typeof(Business.Utils.RepasseFebrasgo.pagamento).GetProperties())
                        {
                            stringExcel.Append(string.Format("<th>{0}</th>\r\n", prop.Name));
                        }
                    stringExcel.Append("</tr>\r\n");
                stringExcel.Append("</thead>\r\n");
                stringExcel.Append("<tbody>\r\n");
                        // Root is enumerated directly, giving one table row per transfer record;
                        // an empty root yields a table with headers and an empty body.
                        foreach (var rep in repasse)
                        {
                            stringExcel.Append("<tr>\r\n");
                            // Every value, including dates and amounts, goes through EncodeHtml,
                            // so characters such as < or & in the file appear as text rather than
                            // as markup.
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.nome)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.sexo)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.data_nascimento)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.ctp)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.cpf)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.ufcrm)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.numcrm)));
                            // Address cells read rep.pessoa.endereco; a record without pessoa or
                            // endereco throws, and the whole conversion then returns that
                            // exception's message instead of a partial table.
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_TIPO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_STATUS)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.ORA_CODIGO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DT_ATUALIZACAO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.TLO_CODIGO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_LOGRADOURO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_COMPLEMENTO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_NUMERO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_BAIRRO)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_PAIS)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.MNC_COD_IBGE)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_UF)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_CIDADE_INTERNACIONAL)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_CEP)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DDI1)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_FONE1)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_RAMAL1)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DDI2)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_FONE2)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_RAMAL2)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DDI_CELULAR)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_CELULAR)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DDI_CELULAR1)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_CELULAR1)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_EMAIL)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DDI_FAX)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_FAX)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_RAMAL_FAX)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.CORRESP)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.ATUALIZOU)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pessoa.endereco.END_DT_ATUALIZACAO1)));
                            // Only the inscription's sigla is shown, followed by the payment date,
                            // amount and amount paid.
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.inscricao.sigla)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pagamento.data)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pagamento.valor)));
                            stringExcel.Append(string.Format("<td>{0}</td>", EncodeHtml(rep.pagamento.valor_pago)));
                            stringExcel.Append("</tr>\r\n");
                        }
                stringExcel.Append("</tbody>\r\n");
                stringExcel.Append("</table>\r\n");
                stringExcel.Append("</div>\r\n");
                return stringExcel.ToString();
            }
            catch (Exception ex)
            {
                // The caller receives the exception text in place of HTML, so the return type
                // alone cannot tell failure from success.
                return ex.Message;
            }
        }

        private static string EncodeHtml(object value)
        {
            // Convert.ToString turns null into an empty string and other values into their default
            // text, then HtmlEncode escapes special characters. For example, a name "A & B"
            // becomes "A &amp; B", and a null cell renders empty.
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        public override bool IsInvalid(RepasseFebrasgoXml repasse)
        {
            // No rules are declared for this entity, so the result depends only on what the
            // Validator already holds and on messages already in UError.
            if (Validator.HasErrors())
                Validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });

            return Business.Utils.UError.HasErrors();
        }
    }
}
