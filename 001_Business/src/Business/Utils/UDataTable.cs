/*
 * Turns a queryable source into one page of a searchable, sortable table. ProcessSource copies the
 * request's search, sort and paging values into _resultModel. It then narrows _source with a
 * Dynamic LINQ OR filter built by MakeWhereString, records the row count, and validates the sort
 * column and direction before ordering and paging. GetResultModel runs ProcessSource, materializes
 * the query and converts the rows to TOut through ServiceUtils.ConvertChilds.
 */
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace Business.Utils
{
    public class UDataTable<T, TOut>
    {
        public enum SearchTypes { String, Integer, Numeric, Date };

        /// <summary>
        /// Response being built: the echoed search and sort values, TotalRows and, after
        /// GetResultModel, the converted page.
        /// </summary>
        private ListModel<TOut> _resultModel;
        /// <summary>
        /// Replaced by each filter, sort and page step, so it always holds the latest query.
        /// </summary>
        private IQueryable<T> _source;

        /// <summary>
        /// registersPerPage stays the page size when the request's RowsDisplay is 0 or less.
        /// </summary>
        public UDataTable(IQueryable<T> source, int registersPerPage = 25)
        {
            _source = source; 
            _resultModel = new ListModel<TOut>{ RowsDisplay = registersPerPage };
        }

        public IQueryable<T> ProcessSource(ListModel model)
        {
            _resultModel.SortCol =  model.SortCol;
            _resultModel.SortDir = model.SortDir;

            var properties = _source.ElementType.GetProperties();

            _resultModel.Search = model.Search;
            _resultModel.SearchCols = model.SearchCols;

            // When SearchCols is given, only properties with those exact names are searched;
            // otherwise every public property of T is tried.
            if (_resultModel.SearchCols != null)
                properties = properties.Where(x => _resultModel.SearchCols.Contains(x.Name)).ToArray();

            if (!String.IsNullOrWhiteSpace(_resultModel.Search))
            {
                var tps = new List<SearchTypes>();
                var qrParams = new List<object>();

                // tps and qrParams are shared across properties, so each search type gets one
                // parameter slot. Example: Search abc over Nome (string) and Id (int) gives
                // Nome.Contains(@0) with @0 = abc; abc does not parse to a positive int, so Id
                // adds nothing.
                var query = string.Join(" OR ", properties
                    .Select(x => MakeWhereString(x, ref qrParams, ref tps))
                    .Where(x => x != ""));

                // If no property produced a clause, the string false filters out every row.
                _source = _source.Where(query.Length > 0 ? query : "false", qrParams.ToArray());
            }

            // Counted after filtering and before paging, so it is the number of matching rows.
            _resultModel.TotalRows = _source.Count();

            if (model.RowsDisplay > 0)
                _resultModel.RowsDisplay = model.RowsDisplay;
            _resultModel.RowStart = model.RowStart;

            // Skip and Take run only in this branch, so without a sort column the filtered source
            // comes back unpaged.
            if (!String.IsNullOrEmpty(_resultModel.SortCol))
            {
                // Underscores mark nested paths: Pessoa_Nome becomes Pessoa.Nome.
                var sortProperty = ConvertComplexPropertyName(_resultModel.SortCol);

                // Both checks run before the text reaches OrderBy, so the Dynamic LINQ string can
                // only hold a real property path and a known direction.
                if (!IsPropertyPath(_source.ElementType, sortProperty))
                    throw new ArgumentException("Invalid sort column.", "model");

                if (!IsSortDirection(_resultModel.SortDir))
                    throw new ArgumentException("Invalid sort direction.", "model");

                _source = _source.OrderBy(String.Format("{0} {1}", sortProperty, _resultModel.SortDir));
                _source = _source.Skip(_resultModel.RowStart).Take(_resultModel.RowsDisplay);
            }

             return _source;
        }

        public ListModel<TOut> GetResultModel(ListModel model, UnitOfWork unit, bool missIgnore = false)
        {
            ProcessSource(model);

            // Runs the query built by ProcessSource, then converts through JSON with lazy loading
            // off, so navigation properties that are not loaded are not fetched for the copy.
            _resultModel.List = ServiceUtils.ConvertChilds<List<TOut>>(_source.ToList(), unit, missIgnore: missIgnore);

            return _resultModel;
        }

        private string MakeWhereString(PropertyInfo prop, ref List<object> parameters, ref List<SearchTypes> types)
        {
            if (prop.PropertyType == typeof(string))
            {
                if (!types.Contains(SearchTypes.String))
                {
                    types.Add(SearchTypes.String);
                    parameters.Add(_resultModel.Search);
                }

                return String.Concat(prop.Name, ".Contains(@", types.IndexOf(SearchTypes.String), ")");
            }
            else if (prop.PropertyType == typeof(int))
            {
                var tmp = 0;
                // A failed parse leaves 0, and 0 and negatives are skipped, so a search for 0
                // never matches an int column.
                Int32.TryParse(_resultModel.Search, out tmp);

                if (tmp > 0)
                {
                    if (!types.Contains(SearchTypes.Integer))
                    {
                        types.Add(SearchTypes.Integer);
                        parameters.Add(tmp);
                    }

                    return string.Concat(prop.Name, " = @", types.IndexOf(SearchTypes.Integer));
                }
            }
            else if (prop.PropertyType == typeof(decimal) || prop.PropertyType == typeof(double) || prop.PropertyType == typeof(byte) || prop.PropertyType == typeof(float) || prop.PropertyType == typeof(Int64))
            {
                // One decimal parameter serves decimal, double, byte, float and long columns, and
                // only positive values are searched.
                var tmp = new Decimal();
                Decimal.TryParse(_resultModel.Search, out tmp);

                if (tmp > 0)
                {
                    if (!types.Contains(SearchTypes.Numeric))
                    {
                        types.Add(SearchTypes.Numeric);
                        parameters.Add(tmp);
                    }

                    return string.Concat(prop.Name, " = @", types.IndexOf(SearchTypes.Numeric));
                }
            }
            else if (prop.PropertyType == typeof(DateTime))
            {
                var tmp = new DateTime();
                // A failed parse leaves DateTime.MinValue, which counts as no date. Matching uses
                // equality, so the stored time of day must match too.
                DateTime.TryParse(_resultModel.Search, out tmp);

                if (tmp != DateTime.MinValue)
                {
                    if (!types.Contains(SearchTypes.Date))
                    {
                        types.Add(SearchTypes.Date);
                        parameters.Add(tmp);
                    }

                    return string.Concat(prop.Name, " = @", types.IndexOf(SearchTypes.Date));
                }
            }

            return "";
        }

        private bool SelectValidTypes(PropertyInfo prop)
        {
            return (prop.PropertyType == typeof(int) ||
                 prop.PropertyType == typeof(decimal) ||
                 prop.PropertyType == typeof(double) ||
                 prop.PropertyType == typeof(byte) ||
                 prop.PropertyType == typeof(float) ||
                 prop.PropertyType == typeof(Int64) ||
                 prop.PropertyType == typeof(DateTime) ||
                 prop.PropertyType == typeof(string));
        }

        private string ConvertComplexPropertyName(string property)
        {
            return property.Replace('_', '.');
        }

        /// <summary>
        /// Follows each dot segment by a case-insensitive lookup of public instance properties; any
        /// unknown segment fails the whole path.
        /// </summary>
        private static bool IsPropertyPath(Type type, string path)
        {
            foreach (var name in path.Split('.'))
            {
                var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null)
                    return false;
                type = prop.PropertyType;
            }
            return true;
        }

        private static bool IsSortDirection(string direction)
        {
            // An empty direction is allowed; OrderBy then gets only the property name and sorts
            // ascending.
            if (String.IsNullOrEmpty(direction))
                return true;

            return new[] { "asc", "desc", "ascending", "descending" }.Contains(direction, StringComparer.OrdinalIgnoreCase);
        }
    }
}
