/*
 * Exposes one read-only environment name for configuring a request runner.
 */
namespace Sellerix.Protocol.Http.Client.RequestRunner.Editor
{
    public interface IAssetRequestRunnerConfiguration
    {
        string EnviromentName { get; }
    }
}
