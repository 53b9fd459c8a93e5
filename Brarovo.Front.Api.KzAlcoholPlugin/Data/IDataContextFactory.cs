/*
 * Creates a storage data context for the given database file path.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Data;

internal interface IDataContextFactory
{
    KzAlcoholPluginStorageDataContext Create(string databaseFileFullPath);
}
