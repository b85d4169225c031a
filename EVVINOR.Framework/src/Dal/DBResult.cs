/*
 * Status codes returned by connector methods, separating a connection failure from a failed
 * statement.
 */
namespace EVVINOR.Framework.Dal
{
    public static class DBResult
    {
        public enum DB_STATUS
        {
            UNDEFINED = 0,
            CONNECTION_FAILED = 1,
            CONNECTION_OK = 2,
            EXECUTE_FAILED = 3,
            EXECUTE_OK = 4
        }
    }
}
