using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Connectivity.Explorer.Package.ImportExport.Util
{
    /// <summary>What the import and export share: their texts and the reading of their files.</summary>
    public class GeneralUtil
    {
        /// <summary>The texts of the import and export, from GeneralUtil.resx.</summary>
        public static class ResourceUtil
        {
            private static readonly Connectivity.Common.ResourceUtil s_resources = new Connectivity.Common.ResourceUtil(typeof(GeneralUtil).FullName, typeof(GeneralUtil).Assembly);

            public static string GetString(string key)
            {
                return s_resources.GetString(key);
            }
        }

        /// <summary>
        /// The records of comma-separated values: a value holding a comma, a quote or a line break
        /// is quoted, with its quotes doubled. Empty lines are left out.
        /// </summary>
        public static List<string[]> ParseCsv(string text)
        {
            var records = new List<string[]>();
            var record = new List<string>();
            var value = new StringBuilder();
            bool quoted = false, wasQuoted = false;
            for (int n = 0; n <= text.Length; n++)
            {
                char c = n < text.Length ? text[n] : '\n';
                if (quoted)
                {
                    if (c == '"' && n + 1 < text.Length && text[n + 1] == '"')
                    {
                        value.Append('"');
                        n++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else if (n < text.Length)
                        value.Append(c);
                    else
                        throw new InvalidDataException(ResourceUtil.GetString("ImportFileUnclosedQuote"));
                }
                else if (c == '"' && value.Length == 0 && !wasQuoted)
                    quoted = wasQuoted = true;
                else if (c == ',' || c == '\n')
                {
                    record.Add(wasQuoted ? value.ToString() : value.ToString().Trim());
                    value.Clear();
                    wasQuoted = false;
                    if (c == '\n')
                    {
                        if (record.Count > 1 || record[0].Length > 0)
                            records.Add(record.ToArray());
                        record.Clear();
                    }
                }
                else if (c != '\r')
                    value.Append(c);
            }
            return records;
        }
    }
}
