/*
 * Spells months and money amounts out in Portuguese words. EscreverValor splits an amount into
 * reais and centavos and spells each part through EscreverInteiro. EscreverInteiro cuts a number
 * into billion, million and thousand groups plus a remainder, and spells each group below 1000
 * with EscreverCentena. The static tables are indexed directly by digit values.
 */
using System;
using System.Collections.Generic;

namespace Business.Utils
{
    public static class UExtenso
    {
        private static readonly string[] Meses = { "janeiro", "fevereiro", "março", "abril", "maio", "junho", "julho", "agosto", "setembro", "outubro", "novembro", "dezembro" };
        private static readonly string[] Unidades = { "zero", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove", "dez", "onze", "doze", "treze", "quatorze", "quinze", "dezesseis", "dezessete", "dezoito", "dezenove" };
        private static readonly string[] Dezenas = { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
        private static readonly string[] Centenas = { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };

        public static string EscreverMes(int mes)
        {
            // mes is 1-based, so 3 gives "março", while 0 or 13 throws IndexOutOfRangeException.
            return Meses[mes - 1];
        }

        public static string EscreverValor(decimal valor)
        {
            // The sign is dropped, so -5 reads like 5; reais is the truncated whole part and
            // centavos the rounded fraction, so 1234.56 gives 1234 and 56.
            long reais = (long)Math.Truncate(Math.Abs(valor));
            int centavos = (int)Math.Round((Math.Abs(valor) - reais) * 100);
            var partes = new List<string>();

            if (reais > 0)
            {
                // Exact multiples of a million take "de reais", so 2000000 reads "dois milhões de
                // reais", while 1 reads "um real".
                partes.Add(EscreverInteiro(reais) + (reais == 1 ? " real" : (reais % 1000000 == 0 ? " de reais" : " reais")));
            }

            if (centavos > 0)
            {
                partes.Add(EscreverInteiro(centavos) + (centavos == 1 ? " centavo" : " centavos"));
            }

            // Parts are joined with " e ", giving "mil duzentos e trinta e quatro reais e
            // cinquenta e seis centavos"; with neither reais nor cents the result is "zero reais".
            return partes.Count == 0 ? "zero reais" : string.Join(" e ", partes);
        }

        private static string EscreverInteiro(long numero)
        {
            string[,] escalas = { { "bilhão", "bilhões" }, { "milhão", "milhões" }, { "mil", "mil" } };
            long[] divisores = { 1000000000, 1000000, 1000 };
            var partes = new List<string>();

            for (int i = 0; i < divisores.Length; i++)
            {
                int grupo = (int)(numero / divisores[i] % 1000);
                if (grupo > 0)
                {
                    // A thousands group of 1 is written as "mil", not "um mil"; a group of 1 at
                    // the other scales takes the singular, as in "um milhão".
                    partes.Add(divisores[i] == 1000 && grupo == 1 ? "mil" : EscreverCentena(grupo) + " " + escalas[i, grupo == 1 ? 0 : 1]);
                }
            }

            int resto = (int)(numero % 1000);
            if (resto > 0)
            {
                partes.Add(EscreverCentena(resto));
            }

            // The last part is joined with " e " instead of a space when the remainder is below
            // 100 or a round hundred, so 1050 gives "mil e cinquenta", 1200 gives "mil e duzentos"
            // and 1234 gives "mil duzentos e trinta e quatro".
            if (partes.Count > 1 && (resto < 100 || resto % 100 == 0) && resto > 0)
            {
                string ultimo = partes[partes.Count - 1];
                partes.RemoveAt(partes.Count - 1);
                return string.Join(" ", partes) + " e " + ultimo;
            }

            return string.Join(" ", partes);
        }

        private static string EscreverCentena(int numero)
        {
            // Exactly 100 is "cem", while 101 to 199 use "cento", so 115 gives "cento e quinze".
            if (numero == 100)
            {
                return "cem";
            }

            var partes = new List<string>();
            if (numero >= 100)
            {
                partes.Add(Centenas[numero / 100]);
            }

            int dezena = numero % 100;
            if (dezena >= 20)
            {
                // From 20 upward the tens word comes first and the unit follows after " e ", so 45
                // gives "quarenta e cinco" and 40 gives just "quarenta".
                partes.Add(Dezenas[dezena / 10] + (dezena % 10 > 0 ? " e " + Unidades[dezena % 10] : ""));
            }
            else if (dezena > 0)
            {
                partes.Add(Unidades[dezena]);
            }

            return string.Join(" e ", partes);
        }
    }
}
