// Does the part of a late-bound COM client: creates the bridge by its ProgId and calls it.
// Usage: mono Example.exe host port user password
using System;
using System.Text;
using AppServerBridge;
using Microsoft.VisualBasic;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The ProgId must be registered for COM; the one object it returns is then cast to
            // both the gateway and the Midas provider interface, so both views share its
            // connection and session.
            object bridge = Interaction.CreateObject("KNmCerbpBD.KNmCerbp");
            IAppServerGateway server = (IAppServerGateway)bridge;
            Midas.IAppServer provider = (Midas.IAppServer)bridge;

            // Set_Appserver has to come first; it opens the session that ProgramLogin then fills
            // with args[2] as user and args[3] as password.
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + (error == "" ? "" : " " + error));
            // Only a 0 login goes on; the proxy also answers 0 with a non-empty error when the
            // server is unreachable, and the line above prints that error.
            if (login == 0)
            {
                int errorCount, recsOut;
                object ownerData = null, param = DBNull.Value;
                // The delta is stored under "clientes" so that the AS_GetRecords call after it has
                // data to return; param holds DBNull.Value, which the proxy sends as one empty
                // string.
                provider.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("1;Ana"), -1, out errorCount, ref ownerData);
                object records = provider.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])records) + " (RecsOut " + recsOut + ")");
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            ((IDisposable)bridge).Dispose();
        }
    }
}
