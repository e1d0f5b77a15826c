// Does the part of a COM client program: dotnet run --project example -- HOST PORT USER
using System;
using KBpAcumuBD;

var acumu = new KBpAcumu();
// Names the application server by host and port before anything else is called, the same order the
// tests use.
acumu.Set_Appserver(args[0], args[1]);
acumu.ProgramLogin(new object[] { args[2] }, out object usuario, out string error);
Console.WriteLine("Fecha del servidor: " + acumu.BuscarFechaServidor());

// The first item is the statement; any further items fill its ? placeholders in order.
acumu.EjecutarSQL(new object[] { "create table if not exists acumulado (codigo text, valor real)" }, out object salida, out error);
object owner = null;
object filas = new object[] { new object[] { "A01", 150.5 }, new object[] { "A02", 75.25 } };
// Each inner array is one row, inserted by column position into the table named as the provider.
acumu.AS_ApplyUpdates("acumulado", filas, 0, out int errores, ref owner);

object parametros = DBNull.Value;
// An empty command text reads the whole table, DBNull.Value passes no parameters, and -1 sets no
// row limit.
object leidas = acumu.AS_GetRecords("acumulado", -1, out int cuantas, 0, "", ref parametros, ref owner);
foreach (object[] fila in (object[])leidas)
{
    Console.WriteLine(string.Join(" | ", fila));
}
acumu.Dispose();
