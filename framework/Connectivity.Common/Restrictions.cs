using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Xml;

using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Common
{
    /// <summary>The buttons of the suite's message boxes and error form.</summary>
    public enum ButtonType
    {
        /// <summary>OK and Cancel.</summary>
        OK,
        /// <summary>
        /// A single OK button; this is the default.
        /// </summary>
        OKonly,
        /// <summary>
        /// Yes and No; the message boxes show a question icon with it.
        /// </summary>
        YES_NO,
        /// <summary>One button that abandons the operation.</summary>
        Abort
    }

    /// <summary>The message boxes of the explorer modules.</summary>
    public static class CommonMessageBox
    {
        public static DialogResult Show(Exception ex)
        {
            // The full exception, with its stack, goes to the log; the user sees only the parsed
            // message.
            ManagerMessageBox.WriteLine(ex.ToString());
            return MessageBox.Show(ManagerMessageBox.Owner, ManagerMessageBox.ParseErrorMessage(ex), Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, ButtonType.OKonly);
        }

        public static DialogResult Show(string message, string title, ButtonType buttons)
        {
            return Show(message, title, buttons, buttons == ButtonType.YES_NO ? MessageBoxIcon.Question : MessageBoxIcon.Information);
        }

        public static DialogResult Show(string message, string title, ButtonType buttons, MessageBoxIcon icon)
        {
            // A null or empty title falls back to the main form's text.
            return MessageBox.Show(ManagerMessageBox.Owner, message, string.IsNullOrEmpty(title) ? Title : title, Buttons(buttons), icon);
        }

        internal static MessageBoxButtons Buttons(ButtonType buttons)
        {
            switch (buttons)
            {
                // OK means OK with Cancel. Abort and OKonly both give a single OK button here;
                // only the error form shows an Abort button.
                case ButtonType.OK: return MessageBoxButtons.OKCancel;
                case ButtonType.YES_NO: return MessageBoxButtons.YesNo;
                default: return MessageBoxButtons.OK;
            }
        }

        private static string Title
        {
            // Empty while there is no application or main form yet.
            get { return CommonApp.Instance != null && CommonApp.Instance.MainForm != null ? CommonApp.Instance.MainForm.Text : string.Empty; }
        }
    }

    /// <summary>A form that tells of an error: its message, more detail when there is any, and its buttons.</summary>
    public class CommonErrorForm : Form
    {
        private readonly Label m_message = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 60, Padding = new Padding(8) };
        private readonly TextBox m_extended = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
        private ButtonType m_buttonType = ButtonType.OKonly;

        public CommonErrorForm()
        {
            Size = new Size(420, 240);
            // The form opens at its Location, so whoever shows it places it.
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            // Docking works back to front, so the Fill box is added first and gets the room the
            // top label and bottom panel leave.
            Controls.Add(m_extended);
            Controls.Add(m_message);
            Controls.Add(m_buttons);
            // Setting the property builds the buttons; the field's initial value alone adds none.
            ButtonType = ButtonType.OKonly;
        }

        public string ErrorMessage
        {
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        /// <summary>The detail under the message; the box is hidden while it is empty.</summary>
        public string ErrorExtendedMessage
        {
            get { return m_extended.Text; }
            set
            {
                m_extended.Text = value;
                m_extended.Visible = !string.IsNullOrEmpty(value);
            }
        }

        public ButtonType ButtonType
        {
            get { return m_buttonType; }
            set
            {
                m_buttonType = value;
                // Cleared first so that changing the type replaces the buttons instead of adding
                // more.
                m_buttons.Controls.Clear();
                switch (value)
                {
                    case ButtonType.Abort:
                        AddButton("Abort", DialogResult.Abort);
                        break;
                    case ButtonType.YES_NO:
                        // The panel flows right to left, so the first button added sits at the
                        // right edge.
                        AddButton("No", DialogResult.No);
                        AddButton("Yes", DialogResult.Yes);
                        break;
                    case ButtonType.OK:
                        AddButton("Cancel", DialogResult.Cancel);
                        AddButton("OK", DialogResult.OK);
                        break;
                    default:
                        AddButton("OK", DialogResult.OK);
                        break;
                }
            }
        }

        private void AddButton(string text, DialogResult result)
        {
            var button = new Button { Text = text, DialogResult = result };
            m_buttons.Controls.Add(button);
            // The last button added answers Enter. Esc is bound to any button other than Yes and
            // OK, so an OK-only form has no Esc button and Abort takes both keys.
            AcceptButton = button;
            if (result != DialogResult.Yes && result != DialogResult.OK)
                CancelButton = button;
        }
    }

    /// <summary>
    /// A restriction the server (or the client) reports against an operation: its code (a
    /// ProductRestrictionCodes value) and what it names, such as the item's number.
    /// </summary>
    public class RestrictionObject
    {
        public RestrictionObject(long code, ArrayList parameters)
        {
            Code = code;
            // Params is never null; a null list becomes an empty one.
            Params = parameters ?? new ArrayList();
        }

        public long Code { get; private set; }
        public ArrayList Params { get; private set; }
    }

    /// <summary>Reads the restrictions that a server's refusal carries.</summary>
    public class ExceptionParser
    {
        private const string Namespace = "http://AutodeskDM/Services";
        private static readonly ExceptionParser s_instance = new ExceptionParser();

        public static ExceptionParser Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The restrictions of the SOAP fault the exception is or carries inside:
        /// sl:sldetail/sl:restrictions/sl:restriction with a code attribute and sl:param texts.
        /// </summary>
        public IList<RestrictionObject> GetRestrictions(Exception ex)
        {
            var restrictions = new List<RestrictionObject>();
            // Walks the inner exceptions. The first SoapException with a detail is read and the
            // walk stops there, even if that fault holds no restrictions.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                var fault = e as SoapException;
                if (fault == null || fault.Detail == null)
                    continue;
                // Uses the detail document's name table when there is one, otherwise a new one.
                var names = new XmlNamespaceManager(fault.Detail.OwnerDocument != null ? fault.Detail.OwnerDocument.NameTable : new NameTable());
                names.AddNamespace("sl", Namespace);
                foreach (XmlElement restriction in fault.Detail.SelectNodes("sl:sldetail/sl:restrictions/sl:restriction", names))
                {
                    var parameters = new ArrayList();
                    // The parameters are kept in document order.
                    foreach (XmlNode parameter in restriction.SelectNodes("sl:param", names))
                        parameters.Add(parameter.InnerText);
                    // GetAttribute gives an empty string when the code is absent, so long.Parse
                    // throws FormatException out of this method for a restriction without a
                    // numeric code.
                    restrictions.Add(new RestrictionObject(long.Parse(restriction.GetAttribute("code")), parameters));
                }
                break;
            }
            return restrictions;
        }
    }

    /// <summary>The operations that restrictions refuse; the dialogs word their messages by it.</summary>
    public enum ProductOperations
    {
        PromoteItem,
        UpdateItem,
        DeleteItem,
        EditItem,
        ChangeItemLifeCycle,
        ChangeItemNumber,
        ChangeItemRevisionNumber,
        WarnLifeCycle,
        CreateChangeOrder,
        InsertBoms,
        AttachItem,
        DetachFiles,
        EditEffectivity,
        RestoreItem,
        RollbackItem,
        SelectReplacementItem,
        DeletePropertyDefinition,
        AddPropertyDefinition,
        MapPropertyDefinition,
        UpdateItemType,
        BOMCompare,
        AddOrRemoveProperty
    }

    /// <summary>The restrictions the server reports, by the code it sends.</summary>
    public enum ProductRestrictionCodes
    {
        /// <summary>
        /// Codes start at 1 and each member is one more than the last, so the order of members is
        /// the mapping to the server's codes; inserting a member shifts every one after it.
        /// </summary>
        AutoFieldNumberUsedUp = 1,
        BOMCompareCircularDependency,
        BadNumberingSchemeId,
        CustomRestriction,
        DuplicateItemNumber,
        FileCheckedOut,
        FileLinkedWithItemCantBeDatach,
        FileOldVersion,
        ItemBOMLinkCircularReference,
        ItemCantPromoteConfigurationFactory,
        ItemCantPromoteDesignDocument,
        ItemChangeOrderLinkPreventsDeletion,
        ItemChildPreventsState,
        ItemCircularDependency,
        ItemControlledByChangeOrder,
        ItemDestinationWasSource,
        ItemEffectivityStartMustBeImmediateOrFuture,
        ItemEffectivityStartOfChildGreaterThanParent,
        ItemEquivalencyConflict,
        ItemExistingPropertyCantBeAdded,
        ItemInvalidStateTransition,
        ItemInvalidUnitOfMeasure,
        ItemIsObsolete,
        ItemLinkPreventsDeletion,
        ItemLocked,
        ItemNoItemToReplaceAfterExpiration,
        ItemNoRollbackBecauseOfAssociatedCO,
        ItemNoRollbackBeforeCO,
        ItemNoStateToRollbackTo,
        ItemNotEditable,
        ItemNotRestorable,
        ItemOpenForEditting,
        ItemParentPreventsState,
        ItemPartOfOngoingPromoteOrUpdate,
        ItemPreviouslyReleased,
        ItemPromoteOfPhantomOrReference,
        ItemRevisionFormatAlreadyInUse,
        ItemRevisionFormatCurrentAndNewTheSame,
        ItemRevisionFormatDoesNotExist,
        ItemRootDirectChildCantBeInsertedToBom,
        ItemRootItemRevisionCantBeInsertedToBom,
        ItemRootParentCantBeInsertedToBom,
        ItemStandardComponentsMustHaveEquivalenceValue,
        ItemStateCantBeObsolete,
        ItemStateInObsolete,
        ItemStateMustBeObsolete,
        ItemStateMustBeWIP,
        ItemWasDeleted,
        LifecyleControlledByCO,
        NumberingSchemeNotActive,
        ProjectLinkDeleteRestriction,
        RevisionNumberUsedUp
    }

    /// <summary>Turns a thumbnail property's value into a picture.</summary>
    public static class ImageThumbnailUtil
    {
        /// <summary>The picture of the image data given (PNG, BMP, JPEG, GIF), scaled to fit a square of the size given; null if the data holds none.</summary>
        public static Image ClipBoardFormatToImage(byte[] data, short size)
        {
            // No data gives null rather than an exception.
            if (data == null || data.Length == 0)
                return null;
            try
            {
                using (var stream = new MemoryStream(data))
                using (Image image = Image.FromStream(stream))
                {
                    // The scale never exceeds 1, so small pictures are not enlarged. For example,
                    // 400x200 at size 100 gives scale 0.25, so 100x50.
                    double scale = Math.Min(1.0, (double)size / Math.Max(image.Width, image.Height));
                    // The picture is copied into a new Bitmap because the stream and the loaded
                    // image are disposed on leaving the using blocks. Max(1, …) keeps a thin
                    // picture, or a size of 0, from scaling to zero pixels.
                    return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                }
            }
            catch (ArgumentException)
            {
                // Image.FromStream throws ArgumentException when the bytes hold no picture it can
                // read; other exceptions pass through.
                return null;
            }
        }
    }
}
