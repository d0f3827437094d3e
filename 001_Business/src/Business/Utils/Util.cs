/*
 * Checks Brazilian CPF and CNPJ numbers by recomputing their two modulo-11 check digits and
 * comparing them with the last two digits given. ValidaCpf first strips everything but 0-9 through
 * RemoveNoNumericCharacters, while ValidaCnpj removes only dots, dashes and slashes.
 */
using System;
using System.Text.RegularExpressions;

namespace Business.Utils
{
    public static class Util
    {
        public static bool ValidaCpf(string cpf)
        {
            // A null cpf throws ArgumentNullException from Regex.Replace.
            cpf = RemoveNoNumericCharacters(cpf);

            if (cpf.Length > 11)
                return false;

            // Short inputs are left-padded with zeros, so 123 is checked as 00000000123.
            while (cpf.Length != 11)
                cpf = "0" + cpf;

            bool igual = true;
            for (int i = 1; i < 11 && igual; i++)
                if (cpf[i] != cpf[0])
                    igual = false;

            // Numbers made of one repeated digit pass the check-digit formula, so they are
            // rejected here, along with the one listed sequence.
            if (igual || cpf == "12345678909")
                return false;

            int[] numeros = new int[11];

            for (int i = 0; i < 11; i++)
                numeros[i] = int.Parse(
                  cpf[i].ToString());

            // First check digit: weights 10 down to 2 over the first nine digits. A remainder of 0
            // or 1 gives 0, otherwise 11 minus the remainder. For 11144477735 the sum is 162 and
            // 162 % 11 = 8, so the digit must be 3.
            int soma = 0;
            for (int i = 0; i < 9; i++)
                soma += (10 - i) * numeros[i];

            int resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[9] != 0)
                    return false;
            }
            else
            {
                if (numeros[9] != 11 - resultado)
                    return false;
            }

            // Second check digit: weights 11 down to 2 over the first ten digits. For 11144477735
            // the sum is 204 and 204 % 11 = 6, so the digit must be 5.
            soma = 0;
            for (int i = 0; i < 10; i++)
                soma += (11 - i) * numeros[i];

            resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[10] != 0)
                    return false;
            }
            else
            {
                if (numeros[10] != 11 - resultado)
                    return false;
            }

            return true;
        }

        public static bool ValidaCnpj(string cnpj)
        {
            int[] multiplicador1 = new int[12]
            {
                5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2
            };
            int[] multiplicador2 = new int[13]
            {
                6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2
            };
            // Any other non-digit reaches int.Parse and throws FormatException; a null cnpj throws
            // on Trim.
            cnpj = cnpj.Trim().Replace(".", "").Replace("-", "").Replace("/", "");
            if (cnpj.Length != 14)
                return false;

            string tempCnpj = cnpj.Substring(0, 12);
            var numSoma = 0;

            // For 11.222.333/0001-81 the first twelve digits give 102 and 102 % 11 = 3, so the
            // first digit is 11 - 3 = 8.
            for (int index = 0; index < 12; ++index)
                numSoma += int.Parse(tempCnpj[index].ToString()) * multiplicador1[index];
            
            var numResto = numSoma % 11;

            if (numResto < 2)
                numResto = 0;
            else
                numResto = 11 - numResto;
            
            string digito = numResto.ToString();
            tempCnpj = tempCnpj + digito;
            numSoma = 0;

            // The second pass includes the new digit: here the sum is 120 and 120 % 11 = 10,
            // giving 1, so the expected ending is 81.
            for (var index = 0; index < 13; ++index)
                numSoma += int.Parse(tempCnpj[index].ToString()) * multiplicador2[index];

            numResto = numSoma % 11;

            if (numResto < 2)
                numResto = 0;
            else
                numResto = 11 - numResto;

            digito += numResto.ToString();

            // Compared as text against the last two characters of the cleaned input.
            return cnpj.EndsWith(digito);
        }

        public static string RemoveNoNumericCharacters(string text)
        {
            Regex regex = new Regex("[^0-9]");

            return regex.Replace(text, String.Empty);
        }
    }
}
