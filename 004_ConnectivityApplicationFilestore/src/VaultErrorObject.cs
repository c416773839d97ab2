/*
 * Read-only wrapper over a VaultError that exposes its code, database, three info strings and
 * supplemental text for ErrorListForm.
 */
using Connectivity.Server.Common.Admin;

namespace Connectivity.Application.FilestoreConsole
{
	public class VaultErrorObject
	{
		VaultError m_error;

		public long ErrorCode
		{
			get
			{
				return (int)m_error.ErrorCode;
			}
		}
		public string Database
		{
			get
			{
				return m_error.Database;
			}
		}
		public string Info1
		{
			get
			{
				return m_error.Info1;
			}
		}
		public string Info2
		{
			get
			{
				return m_error.Info2;
			}
		}
		public string Info3
		{
			get
			{
				return m_error.Info3;
			}
		}
         
      public string Supplimental
      {
         get
         {
            return m_error.Supplimental;
         }
      }
  
       public VaultErrorObject(VaultError error)
		{
			m_error = error;
		}
      public override string ToString()
      {
         // Gives for example "ErrorCode=5;Database=Main;Info=a;Info=b;Info=c"; the supplemental
         // text is left out.
         return "ErrorCode="+ErrorCode+";Database="+Database+";Info="+Info1+";Info="+Info2+";Info="+Info3;
      }
	}
}
