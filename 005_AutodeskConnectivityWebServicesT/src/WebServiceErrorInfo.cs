/*
 * Wraps an exception. When it is a SOAP fault, a numeric error code is pulled from its detail
 * element and checked against a fixed list of restriction codes.
 */
using System;

namespace Autodesk.Connectivity.WebServicesTools
{
	public class WebServiceErrorInfo
	{
		private static int[] m_restrictionCodes = new int[]
		{
			308,
			1092,
			1387,
			1633
		};

		public Exception Exception { get; private set; }

		public bool IsWebServiceError { get; private set; }

		public int ErrorCode { get; private set; }

		public bool HasRestrictions { get; private set; }

		public WebServiceErrorInfo(Exception ex)
		{
			Exception = ex;
			ErrorCode = -1;
			IsWebServiceError = false;
			Exception ex2 = ex;
			Exception ex3 = ((ex2 is System.Web.Services.Protocols.SoapException) ? ex2 : null);
			if (ex3 != null)
				try
				{
					// A missing detail node or non-numeric text throws into the empty catch. That
					// leaves ErrorCode at -1 and IsWebServiceError false, so HasRestrictions stays
					// false.
					string s = ((System.Web.Services.Protocols.SoapException)ex3).Detail["sl:sldetail"]["sl:errorcode"].InnerText.Trim();
					ErrorCode = int.Parse(s);
					IsWebServiceError = true;
				}
				catch
				{
				}
			if (IsWebServiceError)
			{
				HasRestrictions = Array.Exists(m_restrictionCodes, (int i) => i == ErrorCode);
			}
		}
	}
}
