/*
 * Handles exceptions for one data provider type: Parse returns a string, while ParseAndRaise
 * returns nothing.
 */
namespace TELTATRO.CRUD.Core.ExceptionParser;

public interface IDbExceptionParser
{
    DataProviderType Provider { get; }

    string Parse(Exception e);

    void ParseAndRaise(Exception ex);
}
