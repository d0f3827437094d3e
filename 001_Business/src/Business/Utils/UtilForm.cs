/*
 * Reads typed values from a posted form held as JSON. An instance wraps either one JObject or a
 * JArray of them. The index argument picks an array element and must stay -1 when the instance
 * wraps a single object. Missing fields and failed conversions are recorded through
 * UError.AddMessage instead of thrown, and the getters return null or 0, so errors show up in
 * UError.HasErrors.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Business.Utils
{
    public class UtilForm
    {
        private readonly JObject _formValues;
        private readonly JArray _arrayValues;

        public int Length
        {
            get {
                // A single-object form counts as one entry.
                return _arrayValues != null ? _arrayValues.Count : 1;
            }
        }

        public UtilForm(JObject formValues)
        {
            _formValues = formValues;
        }

        public UtilForm(JArray arrayValues)
        {
            _arrayValues = arrayValues;
        }

        /// <summary>
        /// Re-parses the field's text into a detached JObject; a field that is not a JSON object
        /// makes JObject.Parse throw.
        /// </summary>
        public JObject GetJField(string name, int index = -1)
        {
            var jInfoField = index > -1 ? _arrayValues[index] : _formValues;

            if (jInfoField[name] != null)
                return JObject.Parse(jInfoField[name].ToString());

            UError.AddMessage("O campo " + name + " não existe no formulário.");

            return null;
        }

        /// <summary>
        /// Each child is re-parsed as a JObject, so every element of the array field must be an
        /// object.
        /// </summary>
        public JArray GetJArray(string name, int index = -1)
        {
            var jInfoField = index > -1 ? _arrayValues[index] : _formValues;

            if (jInfoField[name] != null)
            {
                var jArr = jInfoField[name].Children().ToList();
                var jResult = new JArray();

                for (var i = 0; i < jArr.Count; i++) 
                    jResult.Add(JObject.Parse(jArr[i].ToString()));

                return jResult;
            }

            UError.AddMessage("O campo " + name + " não existe no formulário.");

            return null;
        }

        public string GetField(string name, int index = -1)
        {
            var jInfoField = index > -1 ? _arrayValues[index] : _formValues;

            if (jInfoField[name] != null)
                return jInfoField[name].ToString();

            UError.AddMessage("O campo " + name + " não existe no formulário.");

            return null;
        }

        public int GetIntField(string name, int index = -1)
        {
            var result = 0;
            // A missing field adds two messages, the missing-field one from GetField and the
            // conversion one below, and returns 0.
            var sResult = GetField(name, index);

            if (!int.TryParse(sResult, out result))
                UError.AddMessage("O campo " + name + " não pode ser convertido para numero inteiro.");

            return result;
        }

        public long GetInt64Field(string name, int index = -1)
        {
            long result = 0;
            var sResult = GetField(name, index);

            if (!long.TryParse(sResult, out result))
                UError.AddMessage("O campo " + name + " não pode ser convertido para numero inteiro longo.");

            return result;
        }

        public decimal GetDecField(string name, int index = -1)
        {
            var result = new decimal();
            var sResult = GetField(name, index);

            if (!decimal.TryParse(sResult, out result))
                UError.AddMessage("O campo " + name + " não pode ser convertido para numero decimal.");

            return result;
        }

        /// <summary>
        /// True only when the value's text is on, which is what an HTML checkbox posts when
        /// checked. A missing field gives false without any error message.
        /// </summary>
        public bool GetBoolField(string name, int index = -1)
        {
            var jInfoField = index > -1 ? _arrayValues[index][name] : _formValues[name];

            return (jInfoField != null && jInfoField.ToString() == "on");
        }
    }
}
