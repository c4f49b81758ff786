// Does the COM client's part: creates KNmMahpe, points it at the application server and calls
// each method once. Arguments: host port user.
using System;
using KNmMahpeBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmMahpe cliente = new KNmMahpe();
            cliente.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int login = cliente.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Texto(datos) + " " + error);
            // Any nonzero result means no session. The client is disposed before returning because
            // every later call would be refused; the tests expect such calls to throw
            // COMException.
            if (login != 0)
            {
                cliente.Dispose();
                return;
            }

            // The tests expect DBNull.Value to reach the server as a one-element array holding an
            // empty string. Generic then returns 1, and Texto prints that array as "[]".
            Console.WriteLine("Generic: " + cliente.Generic(DBNull.Value, out datos) + " " + Texto(datos));
            Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            cliente.ActualizarSalidas("NM001");
            Console.WriteLine("ActualizarSalidas: hecho");
            // ServidorAplicaciones appends ".exe" to each code, so this prints "[NM001.exe,
            // NM002.exe]".
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", args[2], out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            // ServidorAplicaciones returns the number of elements, which is 2 here.
            Console.WriteLine("GenerarRMT: " + cliente.GenerarRMT(new object[] { "2026", "12" }));
            cliente.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            Console.WriteLine("EjecutarSQL: " + cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error) + " " + Texto(datos) + " " + error);

            // The same ownerData goes by ref through every AS_* call below, so any of them may
            // replace it for the next one.
            object ownerData = "propietario";
            int errores;
            // The server stores the bytes under "empleados" and returns null; the tests expect
            // that null to come back as DBNull.
            object resultado = cliente.AS_ApplyUpdates("empleados", new byte[] { 1, 2, 3 }, 0, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(resultado) + " errores " + errores);
            object parametros = DBNull.Value;
            int registros;
            // Returns the bytes stored above, printed "01-02-03". The tests expect parametros,
            // sent as DBNull, to count as one parameter, so registros is 1.
            resultado = cliente.AS_GetRecords("empleados", -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Texto(resultado) + " registros " + registros);
            object sinParametros = null;
            cliente.AS_Execute("cargos", "SELECT * FROM CARGOS", ref sinParametros, ref ownerData);
            Console.WriteLine("AS_Execute: hecho");
            // The names are sorted ordinally and joined with commas, so "cargos" comes before
            // "empleados".
            Console.WriteLine("AS_GetProviderNames: " + Texto(cliente.AS_GetProviderNames()));
            Console.WriteLine("AS_DataRequest: " + Texto(cliente.AS_DataRequest("empleados", DBNull.Value)));
            Console.WriteLine("AS_RowRequest: " + Texto(cliente.AS_RowRequest("empleados", "fila", 0, ref ownerData)));
            Console.WriteLine("AS_GetParams: " + Texto(cliente.AS_GetParams("empleados", ref ownerData)));

            cliente.Dispose();
        }

        /// <summary>
        /// Formats results for the console. Byte arrays print as dashed hex pairs, object arrays
        /// print bracketed and comma-separated, and DBNull and null print as words.
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is DBNull) return "DBNull";
            if (valor is byte[]) return BitConverter.ToString((byte[])valor);
            if (valor is object[]) return "[" + string.Join(", ", (object[])valor) + "]";
            return valor == null ? "null" : valor.ToString();
        }
    }
}
