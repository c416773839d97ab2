using System;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;

using Connectivity.Common;
using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
	#region ValidationUtil Class
	/// <summary>
	/// Utility class that defines the methods for validation of input to the UI fields.
	/// </summary>  
	public class ValidationUtil
	{
		#region Construction
		public ValidationUtil()
		{

		} 
		#endregion

		#region Properties
		static string m_basicInvalidChars;

		/// <summary>
		/// Characters that are not allowed in a basic name.
		/// </summary>
		public static string BasicInvalidChars
		{
			get
			{
				// Built on first use; a value that is empty or only whitespace is rebuilt.
				if (m_basicInvalidChars == null || m_basicInvalidChars.Trim().Length == 0)
				{
					StringBuilder invalidChars = new StringBuilder();
					// Adds ';' and ':' to the characters that Windows forbids in paths.
					invalidChars.Append(Path.PathSeparator);
					invalidChars.Append(Path.VolumeSeparatorChar);
					invalidChars.Append(Path.GetInvalidPathChars());
					m_basicInvalidChars = invalidChars.ToString();
				}
				return m_basicInvalidChars;
			}
		}
		#endregion

		#region Methods

		#region ValidationUtil: Methods for validating the Vault files.

		/// <summary>
		/// showCancel is not read, and the method always returns true.
		/// </summary>
		public static bool ValidateVaultFiles(bool showCancel)
		{
			bool status = true;
			return status;
		}

		public static bool ValidateFileStores()
		{
			bool status = true;
            ArrayList variedErrorInfo = null;      // Place holder for an array of VariedErrorInfo object

            //If there are invalid FileStores, show the error dialog
            if (status)
            {
                if (variedErrorInfo != null && variedErrorInfo.Count > 0)
                {
                    ErrorListForm errorDialog = new ErrorListForm(variedErrorInfo,
                            Resource.ResourceUtil.GetString("advSettingsVerifyFailedMsg"),
                            Resource.ResourceUtil.GetString("advSettingsVerifyFailedTitle"));

                    errorDialog.ShowDialog();
                    status = !status;
                }
            }

			return status;
		}

        /// <summary>
        /// Make sure the Vault user has the full control of the Vault folder.
        /// </summary>
        /// <param name="vaultname"></param>
        void EnsureFilestorePermission(string vaultname)
        {
            // for managed htis is NOP
		}

		// Simply try to touch the file to determine if it is an empty valid file.
		static void TryFileAccess(string fileName)
		{
			// Overwrites fileName if it exists and then deletes it.
			if (fileName == null || String.Empty == fileName)
			{
				throw new ArgumentNullException("fileName");
			}

			using (StreamWriter sw = new StreamWriter(fileName, false))
			{
				sw.WriteLine("this is a test");
			}

			File.Delete(fileName);
		}

        #endregion

        #region Basic
        #region ValidateUserInput
        /// <summary>
        /// Validate the data input that the user provided based on the checks specified
        /// </summary>
        /// <param name="errorProvider">ErrorProvider object on which to set the error</param>
        /// <param name="control">TextBox containing the user input</param>
        /// <param name="checks">The various checks to perform.</param>
        /// <returns>True - If the validation succeds, False - otherwise</returns>
        public static bool ValidateUserInput(ExtendedErrorProvider errorProvider, TextBox control, ValidationChecks checks)
        {
            // Checks run in a fixed order and stop at the first failure, so only one error is
            // shown per control.
            bool status = true;
            try
            {
                // Reset the error..
                if (!StringUtils.IsNullOrEmpty(errorProvider.GetError(control)))
                {
                    errorProvider.SetError(control, null);
                }

                // Check if the value is empty
                if ((checks & ValidationChecks.ValidateNotEmpty) != 0)
                {
                    if (control.Text.Trim().Length == 0)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("requiredValueProp"));
                        return !status;
                    }
                }

                // Check for invalid characters
                if ((checks & ValidationChecks.ValidateInvalidChars) != 0)
                {
                    char[] invalidName = BasicInvalidChars.ToCharArray();

                    string fileName = control.Text.Trim();
                    int iIndex = fileName.IndexOfAny(invalidName);
                    if (iIndex != -1)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.Format("invalidCharacterProp", fileName[iIndex]));
                        return !status;
                    }
                }

                // Check if the value is a positive number
                if ((checks & ValidationChecks.ValidateIsPositiveNumber) != 0)
                {
                    bool isPositiveNumber = true;
                    try
                    {
                        string result = control.Text.Trim();
                        if (result.Length == 0)
                        {
                            // Empty input passes this check; combine it with ValidateNotEmpty to
                            // require a value.
                            return isPositiveNumber;
                        }

                        // Zero counts as positive here; text that is not an int, or that overflows
                        // int, fails.
                        if (Convert.ToInt32(control.Text.Trim()) < 0)
                        {
                            isPositiveNumber = !isPositiveNumber;
                        }
                    }
                    catch
                    {
                        isPositiveNumber = !isPositiveNumber;
                    }
                    if (!isPositiveNumber)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("requiredNumberProp"));
                        return !status;
                    }
                }

                if ((checks & ValidationChecks.ValidateSharePath) != 0)
                {
                    string text = control.Text.Trim();

                    bool isValid = true;
                    // Validation for content source.
                    if (!Regex.IsMatch(text, @"^\\\\[^\\]+(\\[^\\]+)+(\\)?$"))
                    {
                        isValid = !isValid;
                    }
                    if (!isValid)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("invalidSharePath"));
                        return !status;
                    }
                }

                if ((checks & ValidationChecks.ValidateEmailName) != 0)
                {
                    // The top-level domain must be 2 to 5 letters.
                    Regex regWrongEmail = new Regex(@"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5})$");    //Valid email name regular expression

                    string userEmail = control.Text.Trim();
                    if (!regWrongEmail.IsMatch(userEmail))
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("invalidEmailProp"));
                        return !status;
                    }
                }


                // Check if the value is empty
                if ((checks & ValidationChecks.ValidatePasswordNotEmpty) != 0)
                {
                    // Not trimmed, so a password made only of spaces counts as entered.
                    if (control.Text.Length == 0)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("requiredValueProp"));
                        return !status;
                    }
                }

                // Check if the value is a non-zero number
                if ((checks & ValidationChecks.ValidateIsNonZeroNumber) != 0)
                {
                    bool isNonZeroNumber = true;
                    try
                    {
                        string result = control.Text.Trim();
                        if (result.Length == 0)
                        {
                            return isNonZeroNumber;
                        }

                        if (Convert.ToInt32(control.Text.Trim()) == 0)
                        {
                            isNonZeroNumber = !isNonZeroNumber;
                        }
                    }
                    catch
                    {
                        isNonZeroNumber = !isNonZeroNumber;
                    }
                    if (!isNonZeroNumber)
                    {
                        errorProvider.SetError(control, Resource.ResourceUtil.GetString("requiredNonZeroNumberProp"));
                        return !status;
                    }
                }
            }
            catch
            {
                // An exception from any check, such as a null control, makes validation fail
                // without setting an error message.
                status = !status;
            }
            return status;
        }
        #endregion

        #region ValidateImpersonateUser
        /// <summary>
        /// Validate the user input that represent the impersonation user.
        /// </summary>
        /// <param name="errorProvider">ErrorProvider object for error display</param>
        /// <param name="userNameControl">TextBox control which contains the user name</param>
        /// <param name="passwordControl">TextBox control which contains the password</param>
        /// <returns>True - If the validation succeds, False - Otherwise</returns>
        public static bool ValidateImpersonateUser(ExtendedErrorProvider errorProvider, TextBox userNameControl, TextBox passwordControl)
        {
            string userName = userNameControl.Text.Trim();
            string password = passwordControl.Text;

            bool status = true;

            // Validate the user
            // Don't need full check, since it needs to be a TextBox, if it is invalid, it cannot get focus, thus, cannot input text.
            try
            {
                // Validates the credentials by logging in and always logging out again in finally.
                ImpersonateUser.Instance.Login(userName, password);
            }
            catch
            {
                status = !status;
            }
            finally
            {
                ImpersonateUser.Instance.Logout();
            }


            if (!status)
            {
                // Set the error.
                errorProvider.SetError(userNameControl, Resource.ResourceUtil.GetString("invalidImpersonationUserPassProp"));
                errorProvider.SetError(passwordControl, Resource.ResourceUtil.GetString("invalidImpersonationUserPassProp"));
                return false;
            }
            return status;
        }

        public static bool ValidatePasswordMatch(ExtendedErrorProvider errorProvider, TextBox passwordControl, TextBox confirmPasswordControl)
        {
            // Check if the Password is same
            if (String.Compare(passwordControl.Text, confirmPasswordControl.Text, false) != 0)
            {
                errorProvider.SetError(confirmPasswordControl, Resource.ResourceUtil.GetString("passwordMismatchProp"));
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #endregion

    }
    #endregion
    #region ValidationChecks
    /// <summary>
    /// Validations Checks
    /// </summary>
    [Flags]
    public enum ValidationChecks
    {
        None                          = 0x0000,
        ValidateNotEmpty              = 0x0001,
        ValidateIsPositiveNumber      = 0x0002,
        ValidateInvalidChars          = 0x0004,
        /// <summary>
        /// These flags are not tested in ValidateUserInput, so setting them has no effect there.
        /// </summary>
        ValidateImpersonateUserExists = 0x0008,
        ValidateSMTPPasswordMatch     = 0x0010,
        ValidateSharePath             = 0x0020,
        ValidateEmailName             = 0x0040,
        ValidatePasswordNotEmpty      = 0x0080,
        ValidateIsNonZeroNumber       = 0x0100,
    }
    #endregion
}
