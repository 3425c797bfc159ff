/*
 * Creates a friendly-ID calculator tied to a persistable entity type.
 */
using TELTATRO.Data.Core;

namespace TELTATRO.CRUD.Core.Compliance
{
    public static class FriendlyIDCalculatorFactory
    {
        public static IFriendlyIDCalculator ForEntity<TEntity>() where TEntity : PersistableEntity, new()
        {
            return new EntityFriendlyIDCalculator<TEntity>();
        }
    }
}
