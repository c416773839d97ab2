/*
 * Fills a slider with a "latest" entry followed by an item's BOM effective revisions, and passes
 * the slider's selection on as a SelectedEffRevChanged event. A caller sets
 * EffectiveRevCollection, LatestRevision and Mode, then calls Populate. Populate clears and
 * rebuilds the slider items and hands Mode to the slider before initializing it. Each slider item
 * carries a BOMEffectiveRevision in its Value. The selection handler reads that revision, its
 * EffectiveDate and whether the item is the latest entry, and passes them on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Connectivity.Services.Item;
using Connectivity.Common;


namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Summary description for ItemBomSliderControl.
    /// </summary>

    public class ItemBomSliderControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label m_labelRevision;
        private EffectiveRevisionCollection m_effectiveRevisionCollection;
        private GeneralSlider m_revSlider;
        private BOMEffectiveRevision m_latestRev;
        /// <summary>
        /// Copied to the slider's Mode inside Populate, so a change only reaches the slider at the
        /// next Populate.
        /// </summary>
        private bool m_mode;    //true: latest rev is used for baseline; 
        //false: latest rev is not used for baseline
        private System.ComponentModel.Container components = null;

        #region Constructor and Destructor
        public ItemBomSliderControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Subscribed after InitializeComponent because m_revSlider is only created there; each
            // slider selection change runs the handler below, which raises SelectedEffRevChanged.
            m_revSlider.SelectItemChanged += new SelectItemChangeHandler(this.m_revSlider_SelectItemChanged);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemBomSliderControl));
            this.m_labelRevision = new System.Windows.Forms.Label();
            this.m_revSlider = new GeneralSlider();
            this.SuspendLayout();
            // 
            // m_labelRevision
            // 
            resources.ApplyResources(this.m_labelRevision, "m_labelRevision");
            this.m_labelRevision.Name = "m_labelRevision";
            // 
            // m_revSlider
            // 
            resources.ApplyResources(this.m_revSlider, "m_revSlider");
            this.m_revSlider.Name = "m_revSlider";
            // 
            // ItemBomSliderControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_revSlider);
            this.Controls.Add(this.m_labelRevision);
            this.Name = "ItemBomSliderControl";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        //define the event handlers
        #region SelectedEffRevChanged
        private SelectedEffRevChangedHandler al = null;
        public event SelectedEffRevChangedHandler SelectedEffRevChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls on the
            // backing delegate al cannot lose a subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { al = (SelectedEffRevChangedHandler)System.Delegate.Combine(al, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { al = (SelectedEffRevChangedHandler)System.Delegate.Remove(al, value); }
        }
        #endregion

        public Connectivity.Services.Item.EffectiveRevisionCollection EffectiveRevCollection
        {
            set { m_effectiveRevisionCollection = value; }
            get { return m_effectiveRevisionCollection; }
        }

        public Connectivity.Services.Item.BOMEffectiveRevision  LatestRevision
        {
            set { m_latestRev = value; }
            get { return m_latestRev; }
        }

        /// <summary>
        /// Selection goes by display text: the slider is asked to select the item whose text equals
        /// ber.RevisionDisplay among the items the last Populate added.
        /// </summary>
        public void SelectRevision(BOMEffectiveRevision ber)
        {
            m_revSlider.selectRev(ber.RevisionDisplay);
        }

        #region SelectedIndex
        /// <summary>
        /// Populate adds the latest entry first and then the collection's revisions, so index 0 is
        /// the latest entry after a Populate.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return m_revSlider.SelectedIndex;
            }
        }
        #endregion

        #region Mode
        public bool Mode
        {
            set { this.m_mode = value; }
            get { return this.m_mode; }
        }
        #endregion

        #region Populate
        public void Populate()
        {
            //get the original cursor
            Cursor originalCursor = Cursor.Current;
            //set the wait cursor
            Cursor.Current = Cursors.WaitCursor;
            // The wait cursor is restored in finally, and any exception is shown in a message box
            // rather than passed to the caller.
            try
            {
                //Clear all the items
                this.m_revSlider.Items.Clear();

                //add the latest
                GeneralSliderItem item = null;

                // Becomes false when a collection entry has the latest revision's ItemIterationId;
                // it is the second argument of the latest item.
                bool isInCollection = true;

                // Starts as LatestRevision itself; a collection entry with the same
                // ItemIterationId replaces it, and with several matches the last one wins because
                // the loop does not stop.
                BOMEffectiveRevision revToBeChecked = this.LatestRevision;
                if (EffectiveRevCollection!= null)
                {
                    foreach(BOMEffectiveRevision rev in EffectiveRevCollection.EffectiveRevisions)
                    {
                        if (rev.ItemIterationId == this.LatestRevision.ItemIterationId)
                        {
                            isInCollection = false;
                            revToBeChecked = rev;
                        }
                    }

                    // Example: collection [A (id 5), B (id 7)] with LatestRevision id 7 gives the
                    // items "latest" (Value B, flag false), then B, then A, so B appears twice.
                    item = new GeneralSliderItem(Resource.IDS_BOM_REVISION_LATEST, isInCollection);
                    item.Value = revToBeChecked;
                    this.m_revSlider.Items.Add(item);


                    //reverse the order of the revisions
                    // The collection is read from the end, so the caller's collection keeps its
                    // order and every Populate lists the revisions the same way.
                    for (int i = this.EffectiveRevCollection.EffectiveRevisions.Count - 1; i >= 0; i--)
                    {
                        BOMEffectiveRevision rev = this.EffectiveRevCollection.EffectiveRevisions[i];
                        item = new GeneralSliderItem(rev.RevisionDisplay);
                        item.Value = rev;
                        this.m_revSlider.Items.Add(item);
                    }

                }
                else
                {
                    // With no collection the slider holds only the latest entry, whose Value is
                    // LatestRevision and whose flag is false.
                    isInCollection = false;

                    item = new GeneralSliderItem(Resource.IDS_BOM_REVISION_LATEST, isInCollection);
                    item.Value = revToBeChecked;
                    this.m_revSlider.Items.Add(item);
                }

                //set the mode
                this.m_revSlider.Mode = this.m_mode;

                //initialize the control
                this.m_revSlider.InitializeGeneralSliderControl();
            }
            catch (System.Exception exception)
            {
                CommonMessageBox.Show(exception);
            }
            finally
            {
                Cursor.Current = originalCursor;
            }
        }
        #endregion

        //pass the event to outside ItemBomSliderControl
        #region SelectItemChanged
        private void m_revSlider_SelectItemChanged(object sender, GeneralSliderItem selectItem)
        {
            //get the original cursor
            Cursor originalCursor = Cursor.Current;
            //set the wait cursor
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Every item added by Populate holds a BOMEffectiveRevision; any other Value gives
                // null here, and the next line then throws into the catch block.
                BOMEffectiveRevision rev =  selectItem.Value as BOMEffectiveRevision;
                DateTime effectiveTime = rev.EffectiveDate;
                // The last argument marks the latest entry by comparing the item's display text
                // with the latest-revision resource string, not by its position.
                SelectValueChangedEventArgs e = new SelectValueChangedEventArgs(rev, effectiveTime, selectItem.DisplayName == Resource.IDS_BOM_REVISION_LATEST);

                // With no subscribers the selection change goes no further once the event args are
                // built.
                if (al !=null)
                {
                    al(this, e);
                }
            }
            catch (System.Exception exception)
            {
                CommonMessageBox.Show(exception);
            }
            finally
            {
                Cursor.Current = originalCursor;
            }

        }
        #endregion


    }
}
