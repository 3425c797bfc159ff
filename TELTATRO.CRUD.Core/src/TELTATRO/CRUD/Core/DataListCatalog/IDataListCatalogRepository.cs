/*
 * Exposes every data-list catalog, keyed by string.
 */
using System.Collections.Generic;

namespace TELTATRO.CRUD.Core.DataListCatalog
{
    public interface IDataListCatalogRepository
    {
        IDictionary<string, IDataListCatalog> AllCatalogs { get; }
    }

}
