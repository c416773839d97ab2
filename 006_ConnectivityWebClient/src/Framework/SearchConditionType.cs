namespace Connectivity.WebClient.Framework
{
    /// <summary>
    /// How a search condition compares a property's value. The comparer list registers the PSC_*
    /// names; the pages also spell them in plain names, each the same value as the PSC_* one it
    /// means (a plain name with no comparer of its own is the nearest one the list has). The
    /// values 1 to 12 are the server's search operators, which the conditions send as they are;
    /// the comparers of dates become those operators on the client, and CheckedOut and
    /// NotCheckedOut become Equals.
    /// </summary>
    public enum SearchConditionType
    {
        PSC_IsLike = 1,
        Contains = PSC_IsLike,
        ValueHasAnyOfFollowingValues = PSC_IsLike,
        ValueHasAllOfFollowingValues = PSC_IsLike,

        PSC_IsNotLike = 2,
        DoesNotContain = PSC_IsNotLike,
        ValueHasNoneOfFollowingValues = PSC_IsNotLike,

        PSC_Equal = 3,
        Equals = PSC_Equal,
        EqualTo = PSC_Equal,

        PSC_IsEmpty = 4,
        IsBlank = PSC_IsEmpty,
        IsBlankOperator = PSC_IsEmpty,

        PSC_IsNotEmpty = 5,
        IsNotBlank = PSC_IsNotEmpty,
        IsNotBlankOperator = PSC_IsNotEmpty,

        PSC_IsLessThan = 6,
        PSC_IsStrictlyLessThan = PSC_IsLessThan,
        LessThan = PSC_IsLessThan,

        PSC_IsLessThanOrEqual = 7,
        LessThanOrEqualTo = PSC_IsLessThanOrEqual,
        LessThanOrEalTo = PSC_IsLessThanOrEqual,

        PSC_IsGreaterThan = 8,
        PSC_IsStrictlyGreaterThan = PSC_IsGreaterThan,
        GreaterThan = PSC_IsGreaterThan,
        IsGreaterThan = PSC_IsGreaterThan,

        PSC_IsGreaterThanOrEqual = 9,
        GreaterThanOrEqualTo = PSC_IsGreaterThanOrEqual,

        PSC_IsNotEqual = 10,
        PSC_IsNotStrictlyEqual = PSC_IsNotEqual,
        NotEqualTo = PSC_IsNotEqual,
        IsNotEqualTo = PSC_IsNotEqual,

        PSC_IsTrue = 11,
        IsTrue = PSC_IsTrue,

        PSC_IsFalse = 12,
        IsFalse = PSC_IsFalse,

        PSC_IsExactly = 13,
        IsExactly = PSC_IsExactly,
        Exact = PSC_IsExactly,
        ValueEqualsOnlyFollowingValues = PSC_IsExactly,

        PSC_IsExactlyDate = 21,
        OnDate = PSC_IsExactlyDate,
        Earlier = PSC_IsExactlyDate,

        PSC_IsStrictlyBeforeDate = 22,
        BeforeDate = PSC_IsStrictlyBeforeDate,
        Before = PSC_IsStrictlyBeforeDate,

        PSC_IsBeforeDate = 23,
        OnOrBeforeDate = PSC_IsBeforeDate,
        OnOrBefore = PSC_IsBeforeDate,

        PSC_IsStrictlyAfterDate = 24,
        AfterDate = PSC_IsStrictlyAfterDate,
        After = PSC_IsStrictlyAfterDate,

        PSC_IsAfterDate = 25,
        OnOrAfterDate = PSC_IsAfterDate,
        OnOrAfter = PSC_IsAfterDate,

        PSC_IsYesterday = 26,
        Yesterday = PSC_IsYesterday,

        PSC_IsToday = 27,
        Today = PSC_IsToday,

        PSC_IsTomorrow = 28,
        Tomorrow = PSC_IsTomorrow,

        PSC_IsWithinNDays = 29,
        LastDays = PSC_IsWithinNDays,
        InLastDays = PSC_IsWithinNDays,
        InLastWeeks = PSC_IsWithinNDays,

        PSC_IsInTheNextNDays = 30,
        LastModifiedDay = PSC_IsInTheNextNDays,

        PSC_IsWithinLastWeek = 31,
        LastWeek = PSC_IsWithinLastWeek,
        LastMonth = PSC_IsWithinLastWeek,

        PSC_IsThisWeek = 32,
        ThisWeek = PSC_IsThisWeek,
        ThisMonth = PSC_IsThisWeek,

        PSC_IsNextWeek = 33,
        NextWeek = PSC_IsNextWeek,

        CheckedOut = 40,
        NotCheckedOut = 41
    }
}
