namespace Connectivity.Common
{
    /// <summary>A unit of client work that the request runtime carries out.</summary>
    public abstract class RuntimeRequest
    {
        protected internal abstract void Run();
    }

    /// <summary>Carries out requests.</summary>
    public class RequestExecutor
    {
        public void Execute(RuntimeRequest request)
        {
            request.Run();
        }
    }

    /// <summary>The request runtime of the process.</summary>
    public class RequestRuntimeManager
    {
        private static readonly RequestRuntimeManager s_instance = new RequestRuntimeManager();
        private readonly RequestExecutor m_executor = new RequestExecutor();

        public static RequestRuntimeManager Instance
        {
            get { return s_instance; }
        }

        public RequestExecutor RequestExecutor
        {
            get { return m_executor; }
        }
    }
}

namespace Connectivity.Common
{
    public static class FileSystemRequest
    {
        /// <summary>Deletes a local file, read-only or not, if it is there.</summary>
        public static void DeleteLocalFile(string path)
        {
            if (!System.IO.File.Exists(path))
                return;
            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
            System.IO.File.Delete(path);
        }
    }
}
