using System.Globalization;
using System.Web.UI.WebControls;

namespace Connectivity.Web.UI.Controls
{
    /// <summary>A text box for a number: the browser takes digits only, and the box gives the number typed.</summary>
    public class NumericEditBox : TextBox
    {
        public NumericEditBox()
        {
            TextMode = TextBoxMode.Number;
            Attributes["step"] = "any";
        }

        /// <summary>How many decimals the box shows of a number set with SetText.</summary>
        public int DecimalDigits { get; set; }

        /// <summary>The number typed; the text as it is when it is not a number.</summary>
        public object Value
        {
            get
            {
                double number;
                return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? (object)number : Text;
            }
        }

        /// <summary>Shows a text; a number with at most DecimalDigits decimals.</summary>
        public void SetText(string text)
        {
            double number;
            Text = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                ? System.Math.Round(number, System.Math.Min(DecimalDigits, 15)).ToString(CultureInfo.CurrentCulture) : text;
        }
    }
}
