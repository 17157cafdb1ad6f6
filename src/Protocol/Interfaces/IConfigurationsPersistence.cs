/*
 * Supplies a content-encoding name and a server URL per environment name.
 */
namespace Sellerix.Protocol.Http.Interfaces
{
    public interface IConfigurationsPersistence
    {
        string ContentEncoding { get; }
        string GetServerUrl(string environment);
    }
}
