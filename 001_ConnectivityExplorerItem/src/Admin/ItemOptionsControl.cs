/*
 * A user control that shows the item service's restrict-assign-design-files setting as a checkbox
 * and writes the user's changes back. Initialize reads the stored value into the box, and the
 * CheckedChanged handler saves each user change. Both use m_bIgnoreCheck to keep changes made from
 * code from being saved.
 */
using System;
using System.Windows.Forms;

using Connectivity.Explorer.Admin;
using Connectivity.Services.Item;
using Connectivity.Common;

namespace Connectivity.Explorer.Item.Admin
{
  public partial class ItemOptionsControl : UserControl, IAdminInitializer
  {
    #region Member variables
    /// <summary>
    /// True while code sets the checkbox, so the CheckedChanged handler does not send that value
    /// back to the service.
    /// </summary>
    private bool m_bIgnoreCheck = false;
    #endregion //Member variables

    #region Constructor
    public ItemOptionsControl()
    {
      InitializeComponent();
    }
    #endregion

    #region IAdminInitializer Members

    public bool Initialize(AdminToolRightsTypeEnum rightsType)
    {
     try
     {
       // Setting Checked raises CheckedChanged, so the flag keeps this load from being saved as a
       // user change.
       m_bIgnoreCheck = true;
       m_restrictAssignDesignFilesCheckbox.Checked = ItemServices.Instance.GetRestrictAssignDesignFiles();
       m_bIgnoreCheck = false;
     }
     catch (Exception ex)
     {
       CommonMessageBox.Show(ex);
       // Shows the error, then returns false to report that loading failed.
       return false;
     }
     return true;
    }
    #endregion //IAdminInitializer Members

    #region Control Event Handlers

    #region UI Control Event Handlers
    private void m_restrictAssignDesignFilesCheckbox_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        if (!m_bIgnoreCheck)
        {
          ItemServices.Instance.SetRestrictAssignDesignFiles(m_restrictAssignDesignFilesCheckbox.Checked);
        }
      }
      catch (Exception ex)
      {
        CommonMessageBox.Show(ex);
        m_bIgnoreCheck = true;
        // Puts the box back to its state before the click so it still matches the stored setting;
        // the flag keeps this revert from calling the service again.
        m_restrictAssignDesignFilesCheckbox.Checked = !m_restrictAssignDesignFilesCheckbox.Checked;
        m_bIgnoreCheck = false;
      }
    }
    #endregion //UI Control Event Handlers

    #endregion //Control Event Handlers
  }
}
