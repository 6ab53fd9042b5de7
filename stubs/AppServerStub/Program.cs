// Stand-in for the application server: hosts AppServerService where ServiceWrapper connects.
using System;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServerStub
{
    public static class Program
    {
        /// <summary>
        /// Opens the service (AppServerService unless another is given) at net.tcp://host:port/AppServer,
        /// the binding and path of ServiceWrapper.
        /// </summary>
        public static ServiceHost Start(string host, string port, Type service = null)
        {
            ServiceHost server = new ServiceHost(service ?? typeof(AppServerService));
            server.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/AppServer");
            server.Open();
            return server;
        }

        static void Main(string[] args)
        {
            ServiceHost server = Start(args[0], args[1]);
            Console.WriteLine("Listening at " + server.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
