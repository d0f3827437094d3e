/*
 * Extension helpers for the business layer: conversion and JSON shortcuts, stream-to-bytes, phone
 * and padding helpers, and SQL LIKE patterns for text search that can match accented and
 * unaccented letters alike.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Business.Utils
{
    public static class Extensions
    {
        public static T ConvertChilds<T>(this object obj)
        {
            return ServiceUtils.ConvertChilds<T>(obj);
        }

        public static T ConvertChilds<T>(this object obj, UnitOfWork unit)
        {
            return ServiceUtils.ConvertChilds<T>(obj, unit);
        }

        public static byte[] GetBytes(this System.IO.Stream stream)
        {
            using (var memory = new System.IO.MemoryStream())
            {
                // Seekable streams are rewound so the whole content is copied, whatever position a
                // previous reader left. Other streams are copied from their current position.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string SendSuccess(this object obj)
        {
            return UMessage.SendSuccess(obj);
        }

        /// <summary>
        /// Each base letter maps to all its accented and case variants, ready to become a LIKE
        /// bracket class.
        /// </summary>
        private static readonly Dictionary<char, string> GruposAcentos = new Dictionary<char, string>
        {
            { 'a', "aáàâãäAÁÀÂÃÄ" },
            { 'e', "eéèêëEÉÈÊË" },
            { 'i', "iíìîïIÍÌÎÏ" },
            { 'o', "oóòôõöOÓÒÔÕÖ" },
            { 'u', "uúùûüUÚÙÛÜ" },
            { 'c', "cçCÇ" },
            { 'n', "nñNÑ" }
        };

        public static string PrepareSearch(this string text, bool ignorarAcentos = false)
        {
            // The LIKE wildcards [, % and _ are wrapped in brackets so they match literally: "10%"
            // becomes "10[%]".
            string termo = (text ?? "").Trim().Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            if (ignorarAcentos)
            {
                // After accents are removed, each listed letter becomes its variant class, so "ã"
                // turns into "a" and then "[aáàâãäAÁÀÂÃÄ]".
                termo = string.Concat(termo.RemoverAcentos().Select(c => GruposAcentos.TryGetValue(char.ToLower(c), out var grupo) ? "[" + grupo + "]" : c.ToString()));
            }

            // Words are joined with % and the whole is wrapped in %. So "  ana  maria " becomes
            // "%ana%maria%" and matches both words in that order with anything between them. Null
            // or empty text gives "%%".
            return "%" + string.Join("%", termo.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)) + "%";
        }

        public static string RemoverAcentos(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder();
            // FormD splits letters from their combining marks, which are dropped before
            // recombining, so "ação" becomes "acao".
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string LimparTelefone(this string telefone)
        {
            // Only digits are kept: "(11) 9876-5432" becomes "1198765432".
            return telefone == null ? null : new string(telefone.Where(char.IsDigit).ToArray());
        }

        public static string LeftZeros(this string text, int length)
        {
            // Shorter text is padded with zeros, so "42" with length 5 gives "00042". Text that is
            // already long enough is unchanged.
            return (text ?? "").PadLeft(length, '0');
        }

        public static string LeftZeros(this int number, int length)
        {
            return number.ToString().PadLeft(length, '0');
        }
    }
}
