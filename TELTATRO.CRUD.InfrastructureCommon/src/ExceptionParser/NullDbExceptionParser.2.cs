/*
 * Fallback that parses nothing: both methods rethrow the exception they receive, and Provider
 * keeps its default value.
 */
using System;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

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
