using System;

using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    public delegate void SelectedEffRevChangedHandler(object sender, SelectValueChangedEventArgs e);

    /// <summary>The revision chosen on the effective-revision slider, the date its BOM is shown as of, and whether it is the latest.</summary>
    public class SelectValueChangedEventArgs : EventArgs
    {
        public SelectValueChangedEventArgs(BOMEffectiveRevision revision, DateTime effectiveDate, bool isLatest)
        {
            Revision = revision;
            EffectiveDate = effectiveDate;
            IsLatest = isLatest;
        }

        public BOMEffectiveRevision Revision { get; private set; }
        public DateTime EffectiveDate { get; private set; }
        public bool IsLatest { get; private set; }
    }
}
