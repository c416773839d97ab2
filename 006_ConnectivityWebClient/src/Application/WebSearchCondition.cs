/*
 * Holds one search criterion (a target property, a comparer and a value) and turns it into display
 * text or into the condition objects that the item and file search services take. IsLegal gates
 * ToString, which returns null when a comparer that needs a value has none. Both ConvertToService
 * methods share one shape. Calendar comparers become a half-open range built by StartDate and
 * EndDate, with GetWeekStart anchoring weeks on Sunday. Every other comparer goes through
 * ConvertSearchConditionType, which maps it to a server operator and value. The state is exposed
 * as XML-attributed properties, so XmlSerializer can rebuild a condition through the parameterless
 * constructor and the setters.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// WebSearchCondition class represents the match criteria
    /// for a search.  
    /// </summary>
    [Serializable]
    public class WebSearchCondition
    {
        #region Member variable

        /// <summary>
        /// Field initializers give a non-null property and comparer, so a condition built by the
        /// parameterless constructor and filled by XmlSerializer starts with objects rather than
        /// nulls; the other constructors overwrite all three fields.
        /// </summary>
        WebPropertyDefinition m_property = new WebPropertyDefinition();
        WebSearchComparer m_comparer = new WebSearchComparer();		
        string m_value = string.Empty;

        #endregion    
    
        #region Constructor		
		
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="property">property definition is the search target</param>
        /// <param name="comparer">comparer to be used to match the search target</param>
        /// <param name="val">search value</param>
        public WebSearchCondition(WebPropertyDefinition property, 
                                    WebSearchComparer comparer,
                                    string val)
        {
            m_value = val;
            m_comparer = comparer;
            m_property = property;
        }		
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="property">property definition is the search target</param>
        /// <param name="comparer">comparer to be used to match the search target</param>
        public WebSearchCondition(WebPropertyDefinition property, 
                                    WebSearchComparer comparer)
        {
            // No value is stored, so IsLegal is true only when the comparer is one of the
            // value-free codes such as IsBlank, Today or CheckedOut.
            m_value = null;
            m_comparer = comparer;
            m_property = property;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="val">search keyword</param>
        public WebSearchCondition(string val)
        {
            m_value = val;
            // A keyword-only condition uses the Contains comparer looked up from the shared list,
            // and the null property makes ToString describe it as matching any property.
            m_comparer = WebSearchParameters.AvailableComparisons.Find(SearchConditionType.Contains);
            m_property = null;
        }
        /// <summary>
        /// Ctor
        /// This is used for XmlSerializer
        /// </summary>
        public WebSearchCondition()
        {
 
        }

        #endregion
        #region Properties
        /// <summary>
        /// Search Value
        /// </summary>
        [XmlAttribute("Value")]
        public string Value 
        { 
            get { return m_value; }
            set { m_value = value; }
        }
        /// <summary>
        /// Search operator
        /// </summary>
        [XmlElement("Type")]
        public WebSearchComparer Type
        {
            get { return m_comparer; }
            set { m_comparer = value; }
        }
        /// <summary>
        /// Search property object
        /// </summary>
        [XmlElement("Property")]
        public WebPropertyDefinition Property
        {
            get { return m_property; }
            set { m_property = value; }
        }


        #endregion

        /// <summary>
        /// Check if the search condition set is legal, 
        /// </summary>
        /// <returns>return false if the value is not provided</returns>
        public bool IsLegal()
        {
            // Only the listed comparers work without a value. Every other code needs a non-empty
            // value, and several of them (LastDays, LastModifiedDay, Earlier, After and
            // OnOrBefore) parse it later.
            bool ret = true;
            if ((m_comparer.Code != SearchConditionType.IsBlank) 
                && (m_comparer.Code != SearchConditionType.IsNotBlank) 
                && (m_comparer.Code != SearchConditionType.Today) 
                && (m_comparer.Code != SearchConditionType.Yesterday) 
                && (m_comparer.Code != SearchConditionType.Tomorrow)
                && (m_comparer.Code != SearchConditionType.LastWeek) 
                && (m_comparer.Code != SearchConditionType.ThisWeek) 
                && (m_comparer.Code != SearchConditionType.NextWeek)
                && (m_comparer.Code != SearchConditionType.CheckedOut) 
                && (m_comparer.Code != SearchConditionType.NotCheckedOut))
            {
                // Null and the empty string are both rejected, while a string of spaces passes.
                if ((m_value == null) || (m_value.Length == 0))
                {
                    ret = false;
                }
            }
            return ret; 
        }

        public override string ToString()
        {
            // An illegal condition yields null rather than text, so callers must check for null
            // before showing it.
            if (!IsLegal())
            {
                return null;
            }

            string strComparer = m_comparer.ToString();

            // The comparer text may hold a # placeholder that is replaced by the search value; for
            // example, comparer text "in the last # days" with value 7 reads "in the last 7 days".
            if (strComparer.IndexOf("#") > -1)
            {
                strComparer = strComparer.Replace("#", m_value);
            }

            // With no property, the first format is filled with the any-property resource text,
            // the comparer text and the value.
            if (null == m_property)
            {
                return string.Format(ResourceUtil.ResourceUtility.GetString("searchConditionFormat1"),
                                     ResourceUtil.ResourceUtility.GetString("searchConditionAnyProperty"),
                                     strComparer, 
                                     m_value);
            }
            else if ((m_comparer.Code == SearchConditionType.IsBlank)
                || (m_comparer.Code == SearchConditionType.IsNotBlank)
                || (m_comparer.Code == SearchConditionType.LastModifiedDay)
                || (m_comparer.Code == SearchConditionType.LastDays))
            {
                // These comparers use the two-argument format, which leaves out the raw value; for
                // the day-count comparers the value appears only where the comparer text has a #
                // placeholder.
                return string.Format(ResourceUtil.ResourceUtility.GetString("searchConditionFormat2"),
                                     m_property.ToString(),
                                     strComparer);
            }

            // All other comparers, including value-free ones such as Today, use the three-argument
            // format, which still passes the stored value even when it is null or empty.
            return string.Format(ResourceUtil.ResourceUtility.GetString("searchConditionFormat1"),
                                 m_property.ToString(),
                                 strComparer,  
                                 m_value);
        }

        /// <summary>
        /// Builds the item-service conditions as a list of one condition, or two for a bounded date
        /// range; every branch reads m_property.Id, so the property must be set.
        /// </summary>
        public List<Connectivity.Services.Item.SearchCondition> ConvertToServiceItemState()
        {
            List<Connectivity.Services.Item.SearchCondition> condtionList = new List<Connectivity.Services.Item.SearchCondition>();
            Connectivity.Services.Item.SearchCondition condition = new Connectivity.Services.Item.SearchCondition();
            switch (m_comparer.Code)
            {
                // Calendar comparers become a half-open range, inclusive at the start and
                // exclusive at the end, so a day stops just before the next midnight; for Today
                // the pair is >= today's midnight and < tomorrow's midnight.
                case SearchConditionType.Earlier:
                case SearchConditionType.Yesterday:
                case SearchConditionType.Today:
                case SearchConditionType.Tomorrow:
                case SearchConditionType.LastModifiedDay:
                case SearchConditionType.LastWeek:
                case SearchConditionType.ThisWeek:
                case SearchConditionType.NextWeek:
                    condition = new Connectivity.Services.Item.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Item.SearchCondition.PropertySearchType.SingleProperty;
                    // The operator sent is the GetHashCode result of the mapped
                    // SearchConditionType, and both bounds pass through
                    // GenericUtil.ConvertToServerDate.
                    condition.SearchOperator = (long)SearchConditionType.GreaterThanOrEqualTo.GetHashCode();
                    condition.SearchText = GenericUtil.ConvertToServerDate(StartDate());

                    condtionList.Add(condition);

                    condition = new Connectivity.Services.Item.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Item.SearchCondition.PropertySearchType.SingleProperty;
                    condition.SearchOperator = (long)SearchConditionType.LessThan.GetHashCode();
                    condition.SearchText = GenericUtil.ConvertToServerDate(EndDate());

                    condtionList.Add(condition);

                    return condtionList;
                // LastDays gets only a lower bound here (today minus the value in days), so later
                // dates also match; the file conversion adds an upper bound of tomorrow's
                // midnight.
                case SearchConditionType.LastDays:
                    condition = new Connectivity.Services.Item.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Item.SearchCondition.PropertySearchType.SingleProperty;
                    condition.SearchOperator = (long)SearchConditionType.GreaterThanOrEqualTo.GetHashCode();
                    condition.SearchText = GenericUtil.ConvertToServerDate(StartDate());

                    condtionList.Add(condition);

                    return condtionList;
                default:
                    string sValue;
                    SearchConditionType eSearchConditionType;
                    // Non-range comparers are first remapped to a server operator and value; for
                    // example, CheckedOut becomes Equals with the text 1.
                    ConvertSearchConditionType(out sValue, out eSearchConditionType);

                    condition = new Connectivity.Services.Item.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Item.SearchCondition.PropertySearchType.SingleProperty;
                    condition.SearchOperator = (long)eSearchConditionType.GetHashCode();
                    condition.SearchText = sValue;
                    condtionList.Add(condition);

                    return condtionList;
            }
        }

        /// <summary>
        /// Same shape as ConvertToServiceItemState, but for the file service: results go into an
        /// untyped ArrayList, and each condition also carries the property's DataType as its
        /// ValueType.
        /// </summary>
        public ArrayList ConvertToServiceFileState()
        {
            ArrayList condtionList = new ArrayList();
            Connectivity.Services.Document.File.SearchCondition condition = new Connectivity.Services.Document.File.SearchCondition();
            switch (m_comparer.Code)
            {
                case SearchConditionType.Earlier:
                case SearchConditionType.LastModifiedDay:
                case SearchConditionType.Today:
                case SearchConditionType.Yesterday:
                case SearchConditionType.Tomorrow:
                // Unlike the item conversion, LastDays is in the range group here, so with value 7
                // it matches from seven days before today's midnight up to tomorrow's midnight.
                case SearchConditionType.LastDays:
                case SearchConditionType.LastWeek:
                case SearchConditionType.ThisWeek:
                case SearchConditionType.NextWeek:
                    condition = new Connectivity.Services.Document.File.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Document.File.SearchCondition.PropertySearchType.SingleProperty;
                    condition.ValueType = m_property.DataType;
                    condition.SearchOperator = (long)SearchConditionType.GreaterThanOrEqualTo.GetHashCode();
                    condition.SearchText = GenericUtil.ConvertToServerDate(StartDate());
                    condtionList.Add(condition);

                    condition = new Connectivity.Services.Document.File.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Document.File.SearchCondition.PropertySearchType.SingleProperty;
                    condition.ValueType = m_property.DataType;
                    condition.SearchOperator = (long)SearchConditionType.LessThan.GetHashCode();
                    condition.SearchText = GenericUtil.ConvertToServerDate(EndDate());
                    condtionList.Add(condition);

                    return condtionList;
                default:
                    string sValue;
                    SearchConditionType sSearchConditionType;
                    ConvertSearchConditionType(out sValue, out sSearchConditionType);

                    condition = new Connectivity.Services.Document.File.SearchCondition();
                    condition.PropertyDefinitionID = m_property.Id;
                    condition.PropSearchType = Connectivity.Services.Document.File.SearchCondition.PropertySearchType.SingleProperty;
                    condition.ValueType = m_property.DataType;
                    condition.SearchOperator = (long)sSearchConditionType.GetHashCode();
                    condition.SearchText = sValue;
                    condtionList.Add(condition);

                    return condtionList;
            }
        }

        /// <summary>
        /// Maps a user-facing comparer onto the operator set the services take and adjusts the
        /// value where needed so the meaning is kept; codes not listed pass through with the stored
        /// value unchanged.
        /// </summary>
        private void ConvertSearchConditionType(out string value, out SearchConditionType searchConditionType)
        {
            value = m_value;
            searchConditionType = m_comparer.Code;

            switch (searchConditionType)
            {
                case SearchConditionType.CheckedOut:
                    value = 1.ToString();
                    searchConditionType = SearchConditionType.Equals;
                    break;
                case SearchConditionType.NotCheckedOut:
                    value = 0.ToString();
                    searchConditionType = SearchConditionType.Equals;
                    break;
                case SearchConditionType.After:
                    // After a date means from the next day on, so a Monday value becomes >=
                    // Tuesday; any time of day in the parsed value is kept.
                    value = GenericUtil.ConvertToServerDate(System.DateTime.Parse(value).AddDays(1));
                    searchConditionType = SearchConditionType.GreaterThanOrEqualTo;
                    break;
                case SearchConditionType.OnOrAfter:
                    // OnOrAfter keeps the value as is, since >= already includes that date.
                    searchConditionType = SearchConditionType.GreaterThanOrEqualTo;
                    break;
                case SearchConditionType.Before:
                    // Before is sent as a strict LessThan with the value left unchanged.
                    searchConditionType = SearchConditionType.LessThan;
                    break;
                case SearchConditionType.OnOrBefore:
                    // OnOrBefore moves the value one day ahead and uses a strict LessThan, so a
                    // date-only Monday becomes < Tuesday and all of Monday still matches.
                    value = GenericUtil.ConvertToServerDate(System.DateTime.Parse(value).AddDays(1));
                    searchConditionType = SearchConditionType.LessThan;
                    break;
                case SearchConditionType.IsExactly:
                    searchConditionType = SearchConditionType.Equals;
                    break;
                case SearchConditionType.IsGreaterThan:
                    searchConditionType = SearchConditionType.GreaterThan;
                    break;
                case SearchConditionType.IsNotEqualTo:
                    searchConditionType = SearchConditionType.NotEqualTo;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gives the inclusive lower bound for a range comparer; every case except Earlier counts
        /// from DateTime.Today.
        /// </summary>
        private System.DateTime StartDate()
        {
            switch (m_comparer.Code)
            {
                case SearchConditionType.Today:
                    return System.DateTime.Today;
                case SearchConditionType.Yesterday:
                    return System.DateTime.Today.AddDays(-1);
                case SearchConditionType.Tomorrow:
                    return System.DateTime.Today.AddDays(1);
                case SearchConditionType.LastWeek:
                    // Week ranges start from the Sunday found by GetWeekStart: on a Wednesday,
                    // ThisWeek starts three days back, LastWeek ten days back and NextWeek four
                    // days ahead.
                    return GetWeekStart(System.DateTime.Today).AddDays(-7);
                case SearchConditionType.ThisWeek:
                    return GetWeekStart(System.DateTime.Today);
                case SearchConditionType.NextWeek:
                    return GetWeekStart(System.DateTime.Today).AddDays(7);
                case SearchConditionType.LastDays:
                    // The value is a day count parsed as a double, so "7" starts seven days before
                    // today's midnight; text that does not parse throws FormatException.
                    return System.DateTime.Today.AddDays(-System.Double.Parse(m_value));
                case SearchConditionType.LastModifiedDay:
                    // LastModifiedDay starts at today's midnight, and its length comes from the
                    // value in EndDate.
                    return System.DateTime.Today;
                case SearchConditionType.Earlier:
                    // Earlier parses the value, shifts a value with a known zone to local time,
                    // then keeps only the date. The range covers that whole local day, from its
                    // midnight to the next midnight.
                    System.DateTime dtParse = System.DateTime.Parse(m_value);
                    return (dtParse.Kind == System.DateTimeKind.Unspecified ? dtParse : dtParse.ToLocalTime()).Date;
                default:
                    // Other codes fall back to today, although the callers invoke this only for
                    // range comparers.
                    return System.DateTime.Today;
            }
        }

        /// <summary>
        /// Gives the exclusive upper bound paired with StartDate; each case ends where the next day
        /// or week of the period begins.
        /// </summary>
        private System.DateTime EndDate()
        {
            switch (m_comparer.Code)
            {
                case SearchConditionType.Today:
                    return System.DateTime.Today.AddDays(1);
                case SearchConditionType.Yesterday:
                    return System.DateTime.Today;
                case SearchConditionType.Tomorrow:
                    return System.DateTime.Today.AddDays(2);
                case SearchConditionType.LastWeek:
                    // LastWeek ends where ThisWeek starts, so each week range spans exactly seven
                    // days from a Sunday.
                    return GetWeekStart(System.DateTime.Today);
                case SearchConditionType.ThisWeek:
                    return GetWeekStart(System.DateTime.Today).AddDays(7);
                case SearchConditionType.NextWeek:
                    return GetWeekStart(System.DateTime.Today).AddDays(14);
                case SearchConditionType.LastDays:
                    return System.DateTime.Today.AddDays(1);
                case SearchConditionType.LastModifiedDay:
                    // LastModifiedDay runs forward from today by the value in days, so "3" covers
                    // today's midnight up to the midnight three days later; a negative value puts
                    // the end before the start.
                    return System.DateTime.Today.AddDays(System.Double.Parse(m_value));
                case SearchConditionType.Earlier:
                    // Earlier is computed the same way as in StartDate, so the resulting range is
                    // exactly that one local day.
                    System.DateTime dtParse = System.DateTime.Parse(m_value);
                    System.DateTime dtDay = dtParse.Kind == System.DateTimeKind.Unspecified ? dtParse : dtParse.ToLocalTime();
                    return dtDay.Date.AddDays(1);
                default:
                    return System.DateTime.Today;
            }
        }

        /// <summary>
        /// Steps a date back to the Sunday on or before it and keeps its time of day; a Sunday maps
        /// to itself, and a Saturday goes back six days.
        /// </summary>
        private System.DateTime GetWeekStart(System.DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case System.DayOfWeek.Sunday:
                    return date;
                case System.DayOfWeek.Monday:
                    return date.AddDays(-1);
                case System.DayOfWeek.Tuesday:
                    return date.AddDays(-2);
                case System.DayOfWeek.Wednesday:
                    return date.AddDays(-3);
                case System.DayOfWeek.Thursday:
                    return date.AddDays(-4);
                case System.DayOfWeek.Friday:
                    return date.AddDays(-5);
                case System.DayOfWeek.Saturday:
                    return date.AddDays(-6);
                default:
                    // Reached only for a DayOfWeek value outside the seven named days.
                    return System.DateTime.Today;
            }
        }
    }

}
