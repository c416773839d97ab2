/*
 * Parses a URL query string into lowercased name/value pairs that can be edited and written back
 * with a leading question mark.
 */
using System;
using System.Web;

namespace Connectivity.WebClient.Application
{
    public class QueryString
    {
        char[] ampchar = new char[] { '&' };
        char[] equalchar = new char[] { '=' };

        protected System.Collections.Generic.Dictionary<string, string> m_params = new System.Collections.Generic.Dictionary<string, string>();

        public QueryString(string querystring)
        {
            if (querystring.Length > 0 && querystring[0] == '?')
            {
                querystring = querystring.Substring(1);
            }

            string[] paramvalue = querystring.Split(ampchar, StringSplitOptions.RemoveEmptyEntries);
            foreach (string param in paramvalue)
            {
                // Only exact name=value pairs are kept: "a=b=c" and a bare "flag" are dropped, and
                // values are not decoded.
                string[] name_value = param.Split(equalchar);
                if (2 == name_value.Length)
                {
                    // Add throws on a repeated name, including one that differs only in case, such
                    // as "a=1&A=2".
                    m_params.Add(name_value[0].ToLower(), name_value[1]);
                }
            }
        }

        public void Add(string name, string value)
        {
            // Overwrites an existing value instead of throwing.
            m_params[name.ToLower()] = value;
        }

        public void Remove(string name)
        {
            m_params.Remove(name.ToLower());
        }

        public override string ToString()
        {
            string strQueryString = string.Empty;
            System.Collections.Generic.Dictionary<string, string>.Enumerator ienum = m_params.GetEnumerator();
            while (ienum.MoveNext())
            {
                strQueryString += strQueryString.Length > 0 ? "&" : string.Empty;
                strQueryString += string.Format("{0}={1}", ienum.Current.Key, ienum.Current.Value);
            }

            // Pairs come out in dictionary order, and an empty set gives just "?".
            return "?" + strQueryString;
        }

    }
}
