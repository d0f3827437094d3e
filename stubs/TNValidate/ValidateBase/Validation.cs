// Stand-in for the TNValidate library: the rules applied to one value after Validator.That(value, field).
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using TNValidate.Shared;

namespace TNValidate.ValidateBase
{
    public class Validation<T>
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        private readonly Validator validator;
        private readonly T value;
        private readonly string fieldName;
        private bool negate;

        public Validation(Validator validator, T value, string fieldName)
        {
            this.validator = validator;
            this.value = value;
            this.fieldName = fieldName;
        }

        public Validation<T> Not()
        {
            negate = !negate;
            return this;
        }

        public Validation<T> IsEmpty(string errorMessage = null)
        {
            return Check(IsEmptyValue(value), Mensagens.Vazio, errorMessage);
        }

        public Validation<T> IsZero(string errorMessage = null)
        {
            decimal? number = AsNumber(value);
            return Check(!number.HasValue || number.Value == 0m, Mensagens.Zero, errorMessage);
        }

        public Validation<T> IsGreaterThan(decimal limit, string errorMessage = null)
        {
            decimal? number = AsNumber(value);
            return Check(number.HasValue && number.Value > limit, Format(Mensagens.MaiorQue, limit), errorMessage);
        }

        public Validation<T> IsGreaterThanOrEqual(decimal limit, string errorMessage = null)
        {
            decimal? number = AsNumber(value);
            return Check(number.HasValue && number.Value >= limit, Format(Mensagens.MaiorOuIgual, limit), errorMessage);
        }

        public Validation<T> IsLessThanOrEqual(decimal limit, string errorMessage = null)
        {
            decimal? number = AsNumber(value);
            return Check(number.HasValue && number.Value <= limit, Format(Mensagens.MenorOuIgual, limit), errorMessage);
        }

        public Validation<T> Between(decimal min, decimal max, string errorMessage = null)
        {
            decimal? number = AsNumber(value);
            return Check(number.HasValue && number.Value >= min && number.Value <= max, Format(Mensagens.Entre, min, max), errorMessage);
        }

        public Validation<T> IsNotMinMaxValue(string errorMessage = null)
        {
            DateTime? date = AsDate(value);
            return Check(date.HasValue && date.Value != DateTime.MinValue && date.Value != DateTime.MaxValue, Mensagens.DataValida, errorMessage);
        }

        public Validation<T> IsNotAPastDate(string errorMessage = null)
        {
            DateTime? date = AsDate(value);
            return Check(date.HasValue && date.Value.Date >= DateTime.Today, Mensagens.DataFutura, errorMessage);
        }

        public Validation<T> IsURL(string errorMessage = null)
        {
            string text = value as string;
            Uri uri;
            bool ok = text != null
                && Uri.TryCreate(text.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            return Check(ok, Mensagens.Url, errorMessage);
        }

        public Validation<T> IsEmail(string errorMessage = null)
        {
            string text = value as string;
            return Check(text != null && EmailRegex.IsMatch(text.Trim()), Mensagens.Email, errorMessage);
        }

        public Validation<T> HasALengthBetween(int min, int max, string errorMessage = null)
        {
            string text = value == null ? null : value.ToString();
            return Check(text != null && text.Length >= min && text.Length <= max, Format(Mensagens.Tamanho, min, max), errorMessage);
        }

        private Validation<T> Check(bool ruleHolds, string rule, string errorMessage)
        {
            bool negated = negate;
            negate = false;
            if (ruleHolds == negated)
            {
                string message = string.IsNullOrWhiteSpace(errorMessage)
                    ? Mensagens.Descrever(fieldName, negated, rule)
                    : errorMessage;
                validator.AddValidationError(message, fieldName, value);
            }
            return this;
        }

        private static string Format(string rule, params object[] args)
        {
            return string.Format(CultureInfo.GetCultureInfo("pt-BR"), rule, args);
        }

        private static bool IsEmptyValue(object v)
        {
            if (v == null)
            {
                return true;
            }
            string text = v as string;
            if (text != null)
            {
                return string.IsNullOrWhiteSpace(text);
            }
            ICollection collection = v as ICollection;
            if (collection != null)
            {
                return collection.Count == 0;
            }
            Type type = v.GetType();
            return type.IsValueType && v.Equals(Activator.CreateInstance(type));
        }

        private static decimal? AsNumber(object v)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Enum)
            {
                return Convert.ToDecimal(Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            string text = v as string;
            if (text != null)
            {
                decimal parsed;
                if (decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out parsed))
                {
                    return parsed;
                }
                return null;
            }
            switch (Type.GetTypeCode(v.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Decimal:
                    return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                case TypeCode.Single:
                case TypeCode.Double:
                    double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    if (double.IsNaN(d) || double.IsInfinity(d) || Math.Abs(d) > (double)decimal.MaxValue)
                    {
                        return null;
                    }
                    return (decimal)d;
                default:
                    return null;
            }
        }

        private static DateTime? AsDate(object v)
        {
            if (v is DateTime)
            {
                return (DateTime)v;
            }
            if (v is DateTimeOffset)
            {
                return ((DateTimeOffset)v).DateTime;
            }
            return null;
        }
    }
}
