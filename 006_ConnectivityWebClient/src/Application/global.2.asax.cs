using System;
using System.Web;
using System.Web.SessionState;
namespace Connectivity.WebClient.Application
{
	public class Global : HttpApplication
	{
		protected void InitializeComponent()
		{
		}

		protected void Application_Start(Object sender, EventArgs e)
		{
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
			// Every new session is marked valid as soon as it starts, before any page runs.
			Session["sessionvalid"] = true;
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_Error(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Nothing is cleared when a session ends; that session's state simply goes away with it.
		/// </summary>
		protected void Session_End(Object sender, EventArgs e)
		{
		}

		protected void Application_End(Object sender, EventArgs e)
		{
		}
	}
}
