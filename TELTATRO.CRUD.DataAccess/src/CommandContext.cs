/*
 * Immutable record holding a data store name, who performed an action, a timestamp and a caller
 * audience, compared by value.
 */
using System;

namespace TELTATRO.CRUD.DataAccess
{
    public sealed record CommandContext(string DataStoreName, string PerformedBy, DateTime RecordedAt, string CallerAudience);
}
