// Does the COM caller's part: joins KNmPmpla to the app server, signs in and calls each method once.
// Arguments: host port user password.
using System;
using KNmPmplaBD;

class Program
{
    static void Main(string[] args)
    {
        // The server address is set first, ahead of every call below, and the tests' constructor
        // does the same before any call.
        var kn = new KNmPmpla();
        kn.Set_Appserver(args[0], args[1]);
        object data;
        string error;
        // A nonzero result means the login failed; the reason comes back in error and the example
        // stops there.
        if (kn.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) != 0)
        {
            Console.WriteLine("ProgramLogin: " + error);
            return;
        }
        Console.WriteLine("ProgramLogin: 0 " + ((object[])data)[0]);

        Console.WriteLine("Generic: " + kn.Generic(new object[] { "eco", 7 }, out data) + " " + string.Join(",", (object[])data));
        Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
        kn.ActualizarSalidas("NMPMPLA");
        Console.WriteLine("ActualizarSalidas: done");
        kn.BuscarPathProgramaArreglo(new object[] { "NMPMPLA", "NMLIQUI" }, "", "U", args[2], out data);
        Console.WriteLine("BuscarPathProgramaArreglo: " + string.Join(", ", (object[])data));
        Console.WriteLine("GenerarRMT: " + kn.GenerarRMT(new object[] { "2026", "12" }));
        kn.AsignaEmpresa(new object[] { "001" });
        Console.WriteLine("AsignaEmpresa: done");
        Console.WriteLine("EjecutarSQL: " + kn.EjecutarSQL(new object[] { "UPDATE nomina SET estado = 1" }, out data, out error) + " " + ((object[])data)[0]);

        Console.WriteLine("AS_GetProviderNames: " + kn.AS_GetProviderNames());
        int recs;
        // The tests expect a DBNull parameter list to reach the server as a one-element array
        // holding an empty string.
        object parameters = DBNull.Value, owner = "owner";
        Console.WriteLine("AS_GetRecords: " + kn.AS_GetRecords("dspEmpleados", 10, out recs, 0, "SELECT * FROM empleados", ref parameters, ref owner) + ", RecsOut " + recs);
        // The tests expect a null answer from the server to come back as DBNull.Value, so this
        // usually prints "DBNull".
        Console.WriteLine("AS_ApplyUpdates: " + kn.AS_ApplyUpdates("dspEmpleados", "delta", 0, out recs, ref owner).GetType().Name + ", ErrorCount " + recs);
        Console.WriteLine("AS_DataRequest: " + kn.AS_DataRequest("dspEmpleados", new object[] { "a", "b", "c" }));
        Console.WriteLine("AS_GetParams: " + kn.AS_GetParams("dspNomina", ref owner));
        Console.WriteLine("AS_RowRequest: " + kn.AS_RowRequest("dspNomina", "fila 1", 1, ref owner));
        parameters = 5;
        kn.AS_Execute("dspNomina", "EXEC cierre", ref parameters, ref owner);
        // AS_Execute answers only through its ref arguments, so owner is printed after the call.
        Console.WriteLine("AS_Execute: OwnerData " + owner);
        // The tests expect any call after Dispose to throw a COMException.
        kn.Dispose();
    }
}
