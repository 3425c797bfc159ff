/*
 * Picks the registered parser for a given data provider and falls back to a parser that rethrows.
 * When several share a provider the first one enumerated wins, and the fallback is a new instance
 * on each call.
 */
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.Core.Extensions;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

public class DbExceptionParserProvider : IDbExceptionParserProvider
{
    private readonly IEnumerable<IDbExceptionParser> _parsers;

    public DbExceptionParserProvider(IEnumerable<IDbExceptionParser> parsers)
    {
        _parsers = parsers.OrEmpty();
    }

    public IDbExceptionParser GetExceptionParser(DataProviderType type)
    {
        return _parsers.FirstOrDefault(x => x.Provider == type)
               ?? new NullDbExceptionParser();
    }
}
