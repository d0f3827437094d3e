// Stand-in for the Boleto.Net library (namespace BoletoNet): reads a CNAB 400 return file (header 0, details 1, trailer 9; 400 columns each).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BoletoNet
{
    public class ArquivoRetornoCNAB400
    {
        public ArquivoRetornoCNAB400()
        {
            ListaDetalhe = new List<DetalheRetorno>();
        }

        public List<DetalheRetorno> ListaDetalhe { get; private set; }

        public void LerArquivoRetorno(Banco banco, Stream arquivo)
        {
            if (banco == null)
            {
                throw new Exception("Banco não informado.");
            }
            if (arquivo == null)
            {
                throw new Exception("Arquivo de retorno não informado.");
            }

            ListaDetalhe = new List<DetalheRetorno>();
            bool temHeader = false;
            using (var leitor = new StreamReader(arquivo, Encoding.GetEncoding(28591)))
            {
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    if (linha.Trim().Length == 0)
                    {
                        continue;
                    }
                    if (!temHeader)
                    {
                        string header = linha.PadRight(400);
                        if (!header.StartsWith("02RETORNO"))
                        {
                            throw new Exception("Arquivo de retorno CNAB 400 inválido: o primeiro registro não é um header de retorno.");
                        }
                        if (header.Substring(76, 3) != banco.Codigo.ToString("000"))
                        {
                            throw new Exception("Arquivo de retorno do banco " + header.Substring(76, 3) + " não corresponde ao banco " + banco.Codigo.ToString("000") + ".");
                        }
                        temHeader = true;
                        continue;
                    }
                    if (linha[0] == '9')
                    {
                        break;
                    }
                    if (linha[0] == '1')
                    {
                        ListaDetalhe.Add(banco.LerDetalheRetornoCNAB400(linha));
                    }
                }
            }
            if (!temHeader)
            {
                throw new Exception("Arquivo de retorno CNAB 400 vazio.");
            }
        }
    }
}
