/*
 * Picks the exception parser registered for a database engine, falling back to one that rethrows.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.Core.ExceptionParser;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser
{
    public class DbExceptionParserProvider : IDbExceptionParserProvider
    {
        private readonly IEnumerable<IDbExceptionParser> _parsers;

        public DbExceptionParserProvider(IEnumerable<IDbExceptionParser> parsers)
        {
            _parsers = parsers.OrEmpty();
        }

        /// <summary>
        /// The first registered parser whose Provider matches wins; no match yields a new
        /// NullDbExceptionParser.
        /// </summary>
        public IDbExceptionParser GetExceptionParser(DataProviderType type) => _parsers.FirstOrDefault(x => x.Provider == type) ?? new NullDbExceptionParser();
    }
}
