using System.Drawing;

namespace Connectivity.Branding.Vault
{
    public enum VaultProduct
    {
        ECM
    }

    /// <summary>Product texts that are not translated.</summary>
    public static class NotLocalized
    {
        public const string YearVersionWithPostfix = "2027";

        public static string GetTradeMark(VaultProduct product)
        {
            // The enum member's name goes into the sentence, for example ECM for VaultProduct.ECM.
            return "Northwind " + product + " is a trademark of Northwind Software.";
        }
    }

    /// <summary>The product's artwork; blank placeholders in this build.</summary>
    public static class Resources
    {
        private static Image s_aboutDialogImage;

        public static Image AboutDialogImage_AVFS
        {
            // A blank 420 by 120 bitmap is made on first use and kept after that.
            get { return s_aboutDialogImage ?? (s_aboutDialogImage = new Bitmap(420, 120)); }
        }
    }
}
