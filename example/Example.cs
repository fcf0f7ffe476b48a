// Ejemplo: hace la parte del cliente Delphi, llamando una vez cada metodo de KNmHReli.
// Uso: Example.exe servidor:puerto servicio usuario
using System;
using KNmHReliBD;

namespace Example
{
    class Example
    {
        /// <summary>
        /// Prints a call and its result on one line. An object[] prints as its elements joined by
        /// ", " inside braces, and anything else goes through Convert.ToString. Tabs become spaces
        /// and newlines become " | ", so the packet "1\tAna\n2\tLuis" prints as "1 Ana | 2 Luis".
        /// </summary>
        static void Mostrar(string pStLlamada, object pResultado)
        {
            object[] lArreglo = pResultado as object[];
            string lStTexto = lArreglo != null ? "{" + string.Join(", ", lArreglo) + "}" : Convert.ToString(pResultado);
            Console.WriteLine(pStLlamada + " -> " + lStTexto.Replace("\t", " ").Replace("\n", " | "));
        }

        static void Main(string[] pArgs)
        {
            // pArgs[2] is read first, so running with fewer than three arguments throws
            // IndexOutOfRangeException before any connection is attempted.
            string lStUsuario = pArgs[2];
            // lOwner starts as "", and this same variable is passed by ref to every AS_ call
            // below.
            object lDataOUT, lOwner = "", lParams;
            string lStError;
            int lErrores, lRegistros;

            KNmHReli lReli = new KNmHReli();
            lReli.Set_Appserver(pArgs[0], pArgs[1]);
            int lRet = lReli.ProgramLogin(new object[] { lStUsuario }, out lDataOUT, out lStError);
            Mostrar("ProgramLogin(" + lStUsuario + ") = " + lRet, lDataOUT);
            // 1 means the login failed and lStError holds the reason; no other call is tried then.
            if (lRet == 1)
            {
                Console.WriteLine("Error: " + lStError);
                return;
            }
            lReli.AsignaEmpresa(new object[] { "EMPRESA01" });
            // AsignaEmpresa returns nothing, so "" is passed only to print the call; the same
            // holds for the later calls printed with "".
            Mostrar("AsignaEmpresa(EMPRESA01)", "");
            lRet = lReli.Generic(new object[] { "consulta", 42 }, out lDataOUT);
            Mostrar("Generic({consulta, 42}) = " + lRet, lDataOUT);
            Mostrar("BuscarFechaServidor()", lReli.BuscarFechaServidor());
            lRet = lReli.EjecutarSQL(new object[] { "create table if not exists empleados (codigo integer primary key, nombre)" }, out lDataOUT, out lStError);
            Mostrar("EjecutarSQL(create table empleados) = " + lRet + " " + lStError, lDataOUT);
            // The delta has three rows of tab-separated values, and the third holds only one value
            // for the table's two columns.
            Mostrar("AS_ApplyUpdates(empleados, 1 Ana | 2 Luis | 3, 10)", lReli.AS_ApplyUpdates("empleados", "1\tAna\n2\tLuis\n3", 10, out lErrores, ref lOwner));
            Console.WriteLine("  ErrorCount = " + lErrores);
            // A single value for the one "?" in the update below.
            lParams = 2;
            lReli.AS_Execute("empleados", "update empleados set nombre = upper(nombre) where codigo = ?", ref lParams, ref lOwner);
            Mostrar("AS_Execute(update empleados ... where codigo = 2)", "");
            // DBNull.Value is passed as Params because the empty CommandText of this call has no
            // "?" to fill.
            lParams = DBNull.Value;
            Mostrar("AS_GetRecords(empleados, -1)", lReli.AS_GetRecords("empleados", -1, out lRegistros, 0, "", ref lParams, ref lOwner));
            Console.WriteLine("  RecsOut = " + lRegistros);
            Mostrar("AS_GetProviderNames()", lReli.AS_GetProviderNames());
            Mostrar("AS_GetParams(empleados)", lReli.AS_GetParams("empleados", ref lOwner));
            Mostrar("AS_RowRequest(empleados, 1)", lReli.AS_RowRequest("empleados", 1, 0, ref lOwner));
            lReli.ActualizarSalidas("KNMPROG");
            Mostrar("ActualizarSalidas(KNMPROG)", "");
            Mostrar("AS_DataRequest(salidas)", lReli.AS_DataRequest("salidas", DBNull.Value));
            lReli.BuscarPathProgramaArreglo(new object[] { "KNMNOMI", "KNMCONT" }, "/u:" + lStUsuario, "A", lStUsuario, out lDataOUT);
            Mostrar("BuscarPathProgramaArreglo({KNMNOMI, KNMCONT}, /u:" + lStUsuario + ")", lDataOUT);
            Mostrar("GenerarRMT({RMT, " + lStUsuario + "})", lReli.GenerarRMT(new object[] { "RMT", lStUsuario }));
            // Dispose comes last, since no call on lReli follows it.
            lReli.Dispose();
            Mostrar("Dispose()", "");
        }
    }
}
