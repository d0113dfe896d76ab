// Does the part of the Delphi MIDAS client that loads KGnDrepo through COM.
// Arguments: host port user sql
using System;
using KGnDrepoBD;

namespace KGnDrepoHost
{
    class Program
    {
        static void Main(string[] args)
        {
            KGnDrepo Repo = new KGnDrepo();
            Repo.Set_Appserver(args[0], args[1]);
            object DatosLogin;
            string Error;
            // ProgramLogin returns 1 only for a rejected login. An unreachable server also returns
            // 0, with the reason in Error, so the date query below is then the first call to fail.
            if (Repo.ProgramLogin(new object[] { args[2] }, out DatosLogin, out Error) == 1)
            {
                Console.WriteLine(Error);
                return;
            }
            Console.WriteLine(Repo.BuscarFechaServidor());
            object Datos;
            if (Repo.EjecutarSQL(new object[] { args[3] }, out Datos, out Error) == 1)
                Console.WriteLine(Error);
            else
                Console.WriteLine(string.Join(" | ", (object[])Datos));
            Repo.Dispose();
        }
    }
}
