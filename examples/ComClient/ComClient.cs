// Plays the desktop client's part: creates ComServiceProxy as the client's COM layer would,
// logs in and asks for the provider names, one provider's records and the server's date.
using System;
using System.Runtime.InteropServices;
using KactusComBridge;

namespace ComClient
{
    public static class ComClient
    {
        public static void Main(string[] args)
        {
            var proxy = new ComServiceProxy();
            try
            {
                proxy.Set_Appserver(args[0], args[1]);
                int result = proxy.ProgramLogin(new object[] { args[2] }, out object data, out string error);
                Console.WriteLine("ProgramLogin: " + result + " " + (result == 0 ? string.Join(",", (object[])data) : error));
                if (result != 0)
                    return;
                Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                object parameters = DBNull.Value, ownerData = null;
                object records = proxy.AS_GetRecords(args[3], -1, out int recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + " records)");
                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
            }
            catch (COMException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                proxy.Dispose();
            }
        }
    }
}
