/*
 * Keeps a named set of text filters for log queries, turns them into an SQL condition string, and
 * can read them back from one. Keys are added with Register and changed with Update, FillFilters
 * or Load, then emptied with ClearAll or ClearFilters. Refresh reads twelve fixed keys and builds
 * Filter from them through AddSqlCondition. A multi-value filter holds one value per \r\n line;
 * values are joined with OR for With keys and with AND for Without keys. Save and Load handle only
 * the values, in dictionary order, so both sides need the same keys registered in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LogExplorer.Helpers;
using LogExplorer.Interfaces;

namespace LogExplorer.Managers
{
    internal class FilterManagement : IFilterManagement
    {
        public FilterManagement()
        {
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a name already registered. Refresh reads
        /// twelve names by indexer, so those must be registered before it runs.
        /// </summary>
        public void Register(string name)
        {
            Filters.Add(name, string.Empty);
        }

        public void ClearAll()
        {
            // Values are rewritten over a copied key list, not while enumerating the live Keys
            // collection. Every key stays; only its text becomes empty.
            Filters.Keys.ToList().ForEach(k => Filters[k] = string.Empty);
        }

        public void ClearFilters()
        {
            // Contains("With") matches both With... and Without... keys, so every field filter is
            // emptied while StartTime and EndTime keep their text.
            Filters.Keys.ToList().ForEach(k => { if (k.Contains("With")) Filters[k] = string.Empty; });
        }

        /// <summary>
        /// Each listed character is removed wherever it occurs; an empty list returns the string
        /// unchanged.
        /// </summary>
        public string RemoveCharacters(string str, List<char> charsToRemove)
        {
            foreach (var c in charsToRemove)
            {
                str = str.Replace(c.ToString(), string.Empty);
            }
            return str;
        }

        /// <summary>
        /// Rebuilds field filters from a WHERE clause shaped like Refresh output. Example: "WHERE
        /// (DateTime &gt;= '10:00:00.000') AND (Message LIKE '%err%' OR Message = 'x')" splits on
        /// "AND (" into a date part and a Message part. The date part yields the name DateTime and
        /// is dropped. The Message part yields "%err%\r\nx", which is stored in WithMessage.
        /// </summary>
        public void FillFilters(string sqlQuery)
        {
            List<char> charsToRemove = new() { '(', ')', '\'', '"' };

            // Remove throws ArgumentOutOfRangeException when the trimmed query is shorter than
            // five characters.
            sqlQuery = sqlQuery.Trim().Remove(0, 5); // remove the "WHERE" part of the query
            string[] splitBy = { "AND (", "OR (" };

            var parts = sqlQuery.Split(splitBy, StringSplitOptions.None);
            if (!parts.Any()) return;

            // Parts that start with "Id =" are skipped, so an id condition never reaches a filter
            // key.
            foreach (var part in parts.Where(a => !a.StartsWith("Id =")))
            {
                var part2 = RemoveCharacters(part, charsToRemove);

                string[] splitBy2 = { "OR", "AND" };
                var subparts = part2.Split(splitBy2, StringSplitOptions.None);
                if (subparts.Any())
                {
                    var text = string.Empty;
                    var filterName = string.Empty;

                    // Reset for each sub-part, so the last sub-part decides between With and
                    // Without; a sub-part containing NOT or <> means Without.
                    var isForward = true;
                    for (var index = 0; index < subparts.Length; index++)
                    {
                        var sp = subparts[index];
                        if (sp.Contains("NOT") || sp.Contains("<>"))
                            isForward = false;
                        else
                            isForward = true;

                        string[] splitBy3 = {"LIKE", "=", "<>"};

                        var subsubparts = sp.Trim().Split(splitBy3, StringSplitOptions.None);
                        // Only pieces that split into exactly a name and a value are used. The
                        // name is the leading run of word characters or hyphens, e.g. "Message "
                        // gives Message.
                        if (subsubparts.Length == 2)
                        {
                            filterName = Regex.Match(subsubparts[0], @"^([\w\-]+)").Value;
                            text += subsubparts[1].Trim();
                            // Values are joined with \r\n, the separator AddSqlCondition splits
                            // on, and no separator follows the last sub-part.
                            if (index != subparts.Length - 1)
                                text += "\r\n";
                        }
                    }

                    // Only these five fields are kept, which drops the DateTime parts. Update
                    // throws KeyNotFoundException if the resulting With or Without key was never
                    // registered.
                    if (!string.IsNullOrEmpty(text) && (filterName == "ThreadId" || filterName == "Message" ||
                                                        filterName == "EventType" || filterName == "Source" ||
                                                        filterName == "AdditionalData"))
                    {
                        filterName = isForward ? "With" + filterName : "Without" + filterName;
                        Update(filterName, text);
                    }
                }
            }
        }

        public Dictionary<string,string> Filters { get; } = new();

        /// <summary>
        /// Null until Refresh first runs. After that it holds the conditions joined with AND, or an
        /// empty string when no filter applies.
        /// </summary>
        public string Filter { get; private set; }

        /// <summary>
        /// True when any key, the time range included, holds non-empty text.
        /// </summary>
        public bool HasValue => Filters.Values.Any(text => !string.IsNullOrEmpty(text));

        /// <summary>
        /// Returns whether the stored text changed; an unregistered name throws
        /// KeyNotFoundException.
        /// </summary>
        public bool Update(string name, string text)
        {
            if (Filters[name] == text) return false;
            Filters[name] = text;
            return true;
        }

        /// <summary>
        /// Each non-blank condition gets " AND " appended, and the last five characters are then
        /// cut off. Example: a start time plus WithMessage "x" gives "(DateTime &gt;=
        /// '10:00:00.000') AND (Message = 'x')".
        /// </summary>
        public void Refresh()
        {
            var startTime = AddSqlCondition(Filters["StartTime"], "DateTime", OperatorType.Superior);
            var endTime = AddSqlCondition(Filters["EndTime"], "DateTime", OperatorType.Inferior);
            var withThreadId = AddSqlCondition(Filters["WithThreadId"], "ThreadId", OperatorType.Equals);
            var withoutThreadId = AddSqlCondition(Filters["WithoutThreadId"], "ThreadId", OperatorType.NotEquals);
            var withMessage = AddSqlCondition(Filters["WithMessage"], "Message", OperatorType.Equals);
            var withoutMessage = AddSqlCondition(Filters["WithoutMessage"], "Message", OperatorType.NotEquals);
            var withEventType = AddSqlCondition(Filters["WithEventType"], "EventType", OperatorType.Equals);
            var withoutEventType = AddSqlCondition(Filters["WithoutEventType"], "EventType", OperatorType.NotEquals);
            var withSource = AddSqlCondition(Filters["WithSource"], "Source", OperatorType.Equals);
            var withoutSource = AddSqlCondition(Filters["WithoutSource"], "Source", OperatorType.NotEquals);
            var withAdditionalData = AddSqlCondition(Filters["WithAdditionalData"], "AdditionalData", OperatorType.Equals);
            var withoutAdditionalData = AddSqlCondition(Filters["WithoutAdditionalData"], "AdditionalData", OperatorType.NotEquals);

            Filter = string.Empty;

            if (!string.IsNullOrWhiteSpace(startTime))
                Filter += startTime + " AND ";

            if (!string.IsNullOrWhiteSpace(endTime))
                Filter += endTime + " AND ";

            if (!string.IsNullOrWhiteSpace(withThreadId))
                Filter += withThreadId + " AND ";

            if (!string.IsNullOrWhiteSpace(withoutThreadId))
                Filter += withoutThreadId + " AND ";

            if (!string.IsNullOrWhiteSpace(withMessage))
                Filter += withMessage + " AND ";

            if (!string.IsNullOrWhiteSpace(withoutMessage))
                Filter += withoutMessage + " AND ";

            if (!string.IsNullOrWhiteSpace(withEventType))
                Filter += withEventType + " AND ";

            if (!string.IsNullOrWhiteSpace(withoutEventType))
                Filter += withoutEventType + " AND ";

            if (!string.IsNullOrWhiteSpace(withSource))
                Filter += withSource + " AND ";

            if (!string.IsNullOrWhiteSpace(withoutSource))
                Filter += withoutSource + " AND ";

            if (!string.IsNullOrWhiteSpace(withAdditionalData))
                Filter += withAdditionalData + " AND ";

            if (!string.IsNullOrWhiteSpace(withoutAdditionalData))
                Filter += withoutAdditionalData + " AND ";

            Filter = string.IsNullOrEmpty(Filter) ? "" : Filter.Substring(0, Filter.Length - 5);
        }

        /// <summary>
        /// Date operators parse the text and keep only its time of day as HH:mm:ss.fff, compared
        /// with &gt;= or &lt;=. A parse failure shows a warning dialog and returns an empty string,
        /// so that bound is left out of Filter.
        /// </summary>
        private static string AddSqlCondition(string text, string champ, OperatorType operatorType)
        {
            var filter = string.Empty;
            var canAdd = false;
            if (operatorType is OperatorType.Superior or OperatorType.Inferior)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return filter;
                try
                {
                    var date = DateTime.Parse(text);
                    var signe = operatorType == OperatorType.Superior ? ">=" : "<=";
                    filter = $"({champ} {signe} '{date:HH:mm:ss.fff}')";
                }
                catch
                {
                    var customMessageBox = new CustomMessageBox("Warning", "Wrong date time format <" + text + "> !", string.Empty,MessageButtons.Ok, MessageType.Warning);
                    customMessageBox.ShowDialog();
                }

                return filter;
            }

            string[] splitBy = { "\r\n" };
            // A null text throws here. Register stores empty strings, which produce no condition.
            foreach (var s in text.Split(splitBy, StringSplitOptions.None))
            {
                if (string.IsNullOrWhiteSpace(s)) continue;

                var signe = operatorType == OperatorType.Equals ? "=" : "<>";
                var operateur = operatorType == OperatorType.Equals ? "OR" : "AND";

                // A % in the value switches to LIKE or NOT LIKE so that it acts as a wildcard.
                if (s.Contains("%"))
                    signe = operatorType == OperatorType.Equals ? "LIKE" : "NOT LIKE";

                // Single quotes are doubled so a value cannot end the SQL string literal.
                var value = s.Replace("'", "''");
                filter += $"{champ} {signe} '{value}' {operateur} ";
                canAdd = true;
            }
            // i is the length of the trailing " OR " or " AND ". Example: Equals with "a\r\n%b%"
            // on Message builds "Message = 'a' OR Message LIKE '%b%' OR ", which is cut by 4 and
            // wrapped as "(Message = 'a' OR Message LIKE '%b%')". No usable line gives an empty
            // string.
            var i = operatorType == OperatorType.Equals ? 4 : 5;
            if (!canAdd) return string.Empty;
            return "(" + filter.Substring(0, filter.Length - i) + ")";
        }

        /// <summary>
        /// Reads one string per registered key, in enumeration order, to match what Save wrote. No
        /// key names or count are stored, so the keys must be registered the same way before
        /// loading.
        /// </summary>
        public void Load(System.IO.BinaryReader binaryReader)
        {
            foreach (var key in Filters.Keys)
            {
                Filters[key] = binaryReader.ReadString();
            }
        }

        /// <summary>
        /// Writes only the values, as length-prefixed BinaryWriter strings in enumeration order.
        /// </summary>
        public void Save(System.IO.BinaryWriter binaryWriter)
        {
            foreach (var pair in Filters)
            {
                binaryWriter.Write(pair.Value);
            }
        }
    }
}
