/*
 * Fallback parser for engines with no registered translator: both methods rethrow the exception
 * they receive instead of translating it.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser
{
    public class NullDbExceptionParser : IDbExceptionParser
    {
        public DataProviderType Provider { get; }

        public string Parse(Exception e)
        {
            throw e;
        }

        public void ParseAndRaise(Exception ex)
        {
            throw ex;
        }
    }
}
