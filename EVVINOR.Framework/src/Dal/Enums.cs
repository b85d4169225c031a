/*
 * Lists the database provider kinds, with None for no provider.
 */
namespace EVVINOR.Framework.Dal
{
    public class Enums
    {
        public enum provider {None, Sql, OleDb, Odbc, MySQL};	
    }

   

}
