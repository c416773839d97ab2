/*
 * Static helpers over ItemServices for the explorer. One helper wraps the service's watermark
 * definitions in explorer objects. VaultSignin stores a handler in a static field and subscribes
 * it to AppSignout on the shared application instance. On sign-out, that handler removes itself
 * and clears the field.
 */
using System;
using System.Collections.Generic;
using Connectivity.Services.Item;
using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
  public static class ItemServiceGateway
  {
    #region Private Members

    /// <summary>
    /// Keeps the exact delegate added to AppSignout, so the same instance can be removed later.
    /// </summary>
    private static EventHandler m_onVaultSignout;

    #endregion Private Members


    #region Private Properties
    private static ApplicationClass VaultExplorerAppBase
    {
      get
      {
        return Connectivity.Application.VaultBase.VaultExplorerAppBase.Instance;
      }
    }
    #endregion Private Properties

    #region Public Methods

    public static DWFWatermarkList GetAllDWFWatermarkDefinitions()
    {
      List<WatermarkingParameter> watermarkDefinitionList = ItemServices.Instance.GetAllDWFWatermarkDefinitions();

      DWFWatermarkList retlist = new DWFWatermarkList();

      // Each WatermarkingParameter becomes one WatermarkingParameterExplorerObject, in service
      // order; an empty list gives an empty DWFWatermarkList.
      foreach (WatermarkingParameter wtmkParm in watermarkDefinitionList)
      {
        retlist.Add(new WatermarkingParameterExplorerObject(wtmkParm));
      }

      return retlist;
    }

    private static void OnVaultSignout(object sender, EventArgs e)
    {
      // Unsubscribing inside the handler means it runs once for each VaultSignin subscription.
      VaultExplorerAppBase.AppSignout -= m_onVaultSignout;
      m_onVaultSignout = null;
    }

    public static void VaultSignin()
    {
      // Register for a vault signout event to clean up our data when the vault is signed out.
      m_onVaultSignout = OnVaultSignout;
      VaultExplorerAppBase.AppSignout += m_onVaultSignout;
    }
    #endregion Public Methods
  }
}
