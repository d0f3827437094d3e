/*
 * Reads the "socios" sheet of an Excel workbook through OLE DB into a DataTable, maps each row by
 * column position to a Usuario with its addresses, phones, email and one association link, then
 * saves the users one at a time. GetConnection builds the connection, GetDataTable opens, fills
 * and disposes it, and dateConvert normalizes the date cells. All rows are mapped before any save,
 * and a single SgunEntities context serves both the Associado lookups and the inserts. The result
 * is a summary string with the number of rows read and the number of failed saves.
 */
using System.Data;
using System.Data.Entity;
using Business;
using Business.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Entities;
namespace Business
{
    public class ImportExportExcelData
    {
        public string ImportExcel(String file)
        {
            // One context is shared by the category lookups below and the save loop, so the
            // Associado rows found here are already tracked when the users are inserted.
            SgunEntities context = new SgunEntities();
            List<Usuario> usuarios = new List<Usuario>();
            // If the read fails, GetDataTable records the error and returns an empty table, so the
            // loop does nothing and the summary reports zero users.
            DataTable Exceldt = GetDataTable("SELECT * FROM  [socios$]",file);
            string pwd = "CHANGE_ME_ENCODE_KEY";
            foreach (DataRow row in Exceldt.Rows)//LINHAS
            {
                
                Usuario usuario = new Usuario();
                // Columns are read by position: 1 and 2 dates, 3 login, 4 name, 6 category, 7 and
                // 8 CRM, 9 email, 10 billing address type, 11 to 17 residential address, 18 and 19
                // phones, 20 to 26 commercial address, 27 and 28 more phones, 29 birth date; a
                // reordered sheet misplaces data without any error.
                usuario.DataInclusao = dateConvert(row.ItemArray[1]);
                usuario.DataAlteracao = dateConvert(row.ItemArray[2]);
                usuario.Login = row.ItemArray[3].ToString();
                usuario.Nome = row.ItemArray[4].ToString();
                usuario.Crm = row.ItemArray[7].ToString();
                usuario.CrmUf = row.ItemArray[8].ToString();
                usuario.DataNascimento = dateConvert(row.ItemArray[29]);
                string loginSenha = row.ItemArray[3].ToString();
                // The password input is up to six characters of the login starting at index 5,
                // with bounds clamped so Substring never throws: login "12345678901" gives
                // "678901", "1234567" gives "67", and a login of five characters or fewer gives an
                // empty string.
                usuario.Senha = Business.Utils.Cripto.XoftEncode(loginSenha.Substring(Math.Min(5, loginSenha.Length), Math.Min(6, Math.Max(0, loginSenha.Length - 5))), pwd);
                                
                //enderecos
                usuario.Enderecos = new List<Endereco>();
                
                // An address is created only when its CEP cell is non-empty; the other cells of
                // the block are copied as they are, even if empty.
                if (!string.IsNullOrEmpty(row.ItemArray[11].ToString()))
                {
                    Endereco res = new Endereco();
                    res.Tipo = "Residencial";
                    res.Cep = row.ItemArray[11].ToString();
                    res.Logradouro = row.ItemArray[12].ToString();
                    res.Numero = row.ItemArray[13].ToString();
                    res.Bairro = row.ItemArray[14].ToString();
                    res.Cidade = row.ItemArray[15].ToString();
                    res.Estado = row.ItemArray[16].ToString();
                    res.Complemento = row.ItemArray[17].ToString();
                    // Column 10 names the billing address by exact text, so at most one of the two
                    // addresses gets DeCobranca true, and neither does when the text matches
                    // neither.
                    res.DeCobranca = (row.ItemArray[10].ToString() == "Residencial" ? true : false);
                    usuario.Enderecos.Add(res);
                }
                if(!string.IsNullOrEmpty(row.ItemArray[20].ToString()))
                {
                    Endereco com = new Endereco();
                    com.Tipo = "Comercial";
                    com.Cep = row.ItemArray[20].ToString();
                    com.Logradouro = row.ItemArray[21].ToString();
                    com.Numero = row.ItemArray[22].ToString();
                    com.Bairro = row.ItemArray[23].ToString();
                    com.Cidade = row.ItemArray[24].ToString();
                    com.Estado = row.ItemArray[25].ToString();
                    com.Complemento = row.ItemArray[26].ToString();
                    com.DeCobranca = (row.ItemArray[10].ToString() == "Comercial" ? true : false);
                    usuario.Enderecos.Add(com);
                }
               
               
                //telefones
                usuario.Telefones = new List<Telefone>();

                // Each phone column adds a Telefone only when non-empty, so a user can end with
                // zero to four phones.
                if (!string.IsNullOrEmpty(row.ItemArray[18].ToString()))
                {
                   Telefone res = new Telefone();
                   res.Numero = row.ItemArray[18].ToString();
                   res.Tipo = 0; // residencia
                   usuario.Telefones.Add(res);
                }
                if (!string.IsNullOrEmpty(row.ItemArray[19].ToString()))
                   {
                   Telefone com = new Telefone();
                   com.Numero = row.ItemArray[19].ToString();
                   com.Tipo = 1; //comercial
                   usuario.Telefones.Add(com);
                   }
                if(!string.IsNullOrEmpty(row.ItemArray[27].ToString()))
                   {
                   Telefone cel = new Telefone();
                   cel.Numero = row.ItemArray[27].ToString();
                   cel.Tipo = 3; //celular
                   usuario.Telefones.Add(cel);
                   }
                if (!string.IsNullOrEmpty(row.ItemArray[28].ToString()))
                   {
                   Telefone fax = new Telefone();
                   fax.Numero = row.ItemArray[28].ToString();
                   fax.Tipo = 2; //fax
                   usuario.Telefones.Add(fax);
                   }
           

                //Emails 
                usuario.Emails = new List<Email>();
                if (!string.IsNullOrEmpty(row.ItemArray[9].ToString()))
                {
                    Email email = new Email();
                    email.Descricao = row.ItemArray[9].ToString();
                    usuario.Emails.Add(email);
                }

                RelUsuarioAssociado rel = new RelUsuarioAssociado();
                // Column 6 selects one Associado by fixed Id; text outside the listed cases leaves
                // rel.Associado null, and the link is still added.
                switch (row.ItemArray[6].ToString())
                {
                    case "Medico":
                        rel.Associado = context.Associado.FirstOrDefault(p=>p.Id == 1);
                        break;
                    case "Residente1":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 2);
                        break;
                    case "Residente2":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 3);
                        break;
                    case "Residente3":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 4);
                        break;
                    case "Residente4":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 5);
                        break;
                    case "Falecido":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 6);
                        break;
                    case "Isento":
                        rel.Associado = context.Associado.FirstOrDefault(p => p.Id == 7);
                        break;
                   
                }


                // The association starts on the inclusion date, which is 01/01/1900 when that cell
                // was blank or held one of the sentinel dates.
                rel.DataIni = usuario.DataInclusao;
                usuario.RelUsuarioAssociado = new List<RelUsuarioAssociado>();
                usuario.RelUsuarioAssociado.Add(rel);

                usuarios.Add(usuario);
            }
            int erros = 0;
            foreach(Usuario u in usuarios)
            {
                // Saving per user lets one bad row fail alone instead of taking the whole import
                // with it.
                context.Usuario.Add(u);
                try
                {
                    context.SaveChanges();
                }
                catch
                {
                    // After a failed save the user and its child rows stay in the Added state;
                    // detaching them keeps the next SaveChanges from retrying them, while the
                    // looked-up Associado rows, tracked as Unchanged, stay attached.
                    foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State == EntityState.Added).ToList())
                        entry.State = EntityState.Detached;
                    erros++;
                }
            }
            // The count is of rows mapped, not of rows saved; saved users equal the total minus
            // erros.
            return "lista incluida: " + usuarios.Count + " usuarios totais, erros:" + erros;
        }

        private int intConvert(object item)
        {
            if (item == DBNull.Value)
                return 0;
            return Convert.ToInt32(item);
        }
        private DateTime dateConvert(object item)
        {
            // Null, DBNull and the two sentinel strings map to 01/01/1900; any other value goes to
            // Convert.ToDateTime, which parses strings with the current culture and throws on text
            // it cannot read, ending the import before anything is saved.
            if (item == null || item == "" || item == DBNull.Value || item.ToString() == "00/00/0000" || item.ToString() == "11/11/1111")
                 return Convert.ToDateTime("01/01/1900");
            return Convert.ToDateTime(item);
        }
        private DataTable GetDataTable(String sql, String file)
        {
                   System.Data.OleDb.OleDbConnection connExcel = GetConnection(file);
                   System.Data.OleDb.OleDbCommand cmdExcel = new System.Data.OleDb.OleDbCommand(sql,connExcel);
                   try
                   {
                       connExcel.Open();
                       // The filled DataTable is disconnected from the source, so it stays usable
                       // after the finally block disposes the connection.
                       System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(sql, connExcel);
                       DataTable dt = new DataTable();
                       da.Fill(dt);
                       return dt;
                   }
                   catch (Exception ex)
                   {
                       UError.AddMessage(ex.Message);
                       return new DataTable();
                   }
                   finally
                   {
                       connExcel.Dispose();
                   }
            
            
        }

        private System.Data.OleDb.OleDbConnection GetConnection(String file)
        {
            try
                {
                    // Excel 8.0 in Extended Properties tells the ACE provider to read the file as
                    // an Excel workbook; the connection is only built here and is opened by
                    // GetDataTable.
                    System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection(
                        string.Format("Provider = Microsoft.ACE.OLEDB.12.0; Data Source = {0}; Extended Properties = Excel 8.0;", file));
                    return Conn;
                }
            catch (Exception ex)
                {
                    UError.AddMessage(string.Format("Erro ao conectar-se com a planilha: {0}", file));
                    return null;
                }
        }
    }
}
