/*
 * Holds the captions, read from resource strings, for the three set-effectivity grid columns;
 * LifeCycleControlledCollection builds one property descriptor from each caption.
 */
namespace Connectivity.Explorer.Item
{
    internal class SetEffectivityGridColumns
    {
        /// <summary>
        /// Static readonly fields are set once when the type is initialized, so each caption keeps
        /// the value first read.
        /// </summary>
        public static readonly string ItemNumber_ColumnCaption = Resource.IDS_SETEFFECT_ITEMNUMBER_TITLE;
        public static readonly string EffectiveDate_ColumnCaption = Resource.IDS_SETEFFECT_EFFECTDATE_TITLE;
        public static readonly string ExpireDate_ColumnCaption = Resource.IDS_SETEFFECT_EXPIREDATE_TITLE;
    }
}  // namespace
