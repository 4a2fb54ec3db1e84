/*
 * Declares a migration step to apply and a separate named-object contract.
 */
namespace DRADELIN.Base.DbMigrations
{
    public interface IMigration
    {
        void Apply();
    }

    public interface INamed
    {
        string Name { get; }
    }
}
