// Stand-in for the Boleto.Net library (namespace BoletoNet): modulo 10/11 check digits and the due-date factor.
using System;
using System.Linq;

namespace BoletoNet
{
    internal static class Calculos
    {
        private static readonly DateTime DataBaseFator = new DateTime(1997, 10, 7);

        internal static int Modulo10(string numero)
        {
            int soma = 0;
            int peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                int produto = (numero[i] - '0') * peso;
                soma += produto / 10 + produto % 10;
                peso = peso == 2 ? 1 : 2;
            }
            return (10 - soma % 10) % 10;
        }

        internal static int Modulo11(string numero)
        {
            int soma = 0;
            int peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                soma += (numero[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            return 11 - soma % 11;
        }

        internal static int DigitoCodigoBarras(string codigo43)
        {
            int digito = Modulo11(codigo43);
            return digito == 0 || digito == 10 || digito == 11 ? 1 : digito;
        }

        internal static string FatorVencimento(DateTime vencimento)
        {
            int dias = (int)(vencimento.Date - DataBaseFator).TotalDays;
            if (dias < 1000)
            {
                throw new Exception("Data de vencimento inválida para o fator de vencimento: " + vencimento.ToString("dd/MM/yyyy"));
            }
            if (dias > 9999)
            {
                dias = (dias - 10000) % 9000 + 1000;
            }
            return dias.ToString("0000");
        }

        internal static string Digitos(string valor, int tamanho, string campo)
        {
            string limpo = new string((valor ?? string.Empty).Where(char.IsDigit).ToArray());
            if (limpo.Length > tamanho)
            {
                limpo = limpo.TrimStart('0');
            }
            if (limpo.Length > tamanho)
            {
                throw new Exception(campo + " deve ter no máximo " + tamanho + " dígitos.");
            }
            return limpo.PadLeft(tamanho, '0');
        }

        internal static string Valor(decimal valor, int tamanho)
        {
            long centavos = (long)Math.Round(valor * 100m, MidpointRounding.AwayFromZero);
            if (centavos < 0)
            {
                throw new Exception("Valor negativo não é aceito no boleto.");
            }
            string texto = centavos.ToString();
            if (texto.Length > tamanho)
            {
                throw new Exception("Valor excede o tamanho do campo.");
            }
            return texto.PadLeft(tamanho, '0');
        }

        internal static string LinhaDigitavel(string codigoBarra)
        {
            string campo1 = codigoBarra.Substring(0, 4) + codigoBarra.Substring(19, 5);
            campo1 += Modulo10(campo1);
            string campo2 = codigoBarra.Substring(24, 10);
            campo2 += Modulo10(campo2);
            string campo3 = codigoBarra.Substring(34, 10);
            campo3 += Modulo10(campo3);
            string campo4 = codigoBarra.Substring(4, 1);
            string campo5 = codigoBarra.Substring(5, 14);
            return campo1.Substring(0, 5) + "." + campo1.Substring(5) + " "
                + campo2.Substring(0, 5) + "." + campo2.Substring(5) + " "
                + campo3.Substring(0, 5) + "." + campo3.Substring(5) + " "
                + campo4 + " " + campo5;
        }
    }
}
