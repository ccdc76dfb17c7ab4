/*
 * Entry point that builds one ExecuteMigrationUpdatesForHotFix and runs its data migration;
 * command-line arguments go unused.
 */
namespace DataMigrationCommonWorkSpaceForHotFix
{
    class Program
    {
        static void Main(string[] args)
        {
            ExecuteMigrationUpdatesForHotFix executeMigration = new ExecuteMigrationUpdatesForHotFix();
            executeMigration.ExecuteDataMigrationUpdatesForHotFix();
        }
    }
}
