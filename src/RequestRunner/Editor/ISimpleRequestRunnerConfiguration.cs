/*
 * Minimal read-only configuration holding just an environment and server URL.
 */
namespace Sellerix.Protocol.Http.Client.RequestRunner.Editor
{
    public interface ISimpleRequestRunnerConfiguration
    {
        string Environment { get;  }
        string ServerUrl { get;  }
    }
}
