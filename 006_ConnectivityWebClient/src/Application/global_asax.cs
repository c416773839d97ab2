namespace ASP
{
    /// <summary>
    /// The application class that ASP.NET's web-site model makes from Global.asax; the code-behind
    /// declares its ApplicationInstance properties with it.
    /// </summary>
    public class global_asax : Connectivity.WebClient.Application.Global
    {
    }
}
