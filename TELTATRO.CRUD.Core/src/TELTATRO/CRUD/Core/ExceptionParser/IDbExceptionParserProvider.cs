/*
 * Returns the exception parser that matches a given data provider type.
 */
namespace TELTATRO.CRUD.Core.ExceptionParser;

public interface IDbExceptionParserProvider
{
    IDbExceptionParser GetExceptionParser(DataProviderType type);
}
