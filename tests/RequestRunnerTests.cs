/*
 * Runs requests through NetworkListener stacks built from NetworkingConfig assets against a local
 * echo server, and checks transports, runners, diagnostics, reachability and the simulations.
 * Every test shares one server, the Unity stub's static Application and Resources state and the
 * process console. Test parallelization is turned off so that tests which change that shared state
 * cannot overlap. Each test that changes shared state is expected to restore it before it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner;
using Sellerix.Protocol.Http.Client.RequestRunner.Config;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Enums;
using Sellerix.Protocol.Http.Operations;
using UnityEngine;
using Xunit;
using static Sellerix.Protocol.Http.Client.RequestRunner.Config.NetworkingConfig;
using static Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.UnityNetworkListenerBuilder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests set HttpMethod to Post to send a body and to Full to reach the unsupported-method path.
/// </summary>
public class Op : IBaseHttpOperation
{
    public HttpMethodType HttpMethod { get; set; } = HttpMethodType.Get;
}

/// <summary>
/// Used where the network simulation is keyed by type, to show a subclass of Op is not treated as
/// Op.
/// </summary>
public class DerivedOp : Op
{
}

public class RequestRunnerTests
{
    /// <summary>
    /// Resources key that NetworkingConfig.Current loads from; tests add an asset here and remove
    /// it afterwards so later tests do not pick it up.
    /// </summary>
    private const string ActiveAsset = "ActiveConfig/NetCfg";
    /// <summary>
    /// Started once, when the class is first used, so every test talks to the same echo server.
    /// </summary>
    private static readonly string Server = StartServer();

    /// <summary>
    /// Binding to port 0 makes the OS pick a free loopback port; the listener is stopped only to
    /// free that port for EchoServer.
    /// </summary>
    private static string StartServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
        probe.Stop();
        EchoServer.Start(url);
        return url;
    }

    /// <summary>
    /// Builds a config aimed at the echo server; each parameter overrides one setting, and
    /// everything else stays fixed for all tests.
    /// </summary>
    private static NetworkingConfig Config(TransportType transport = TransportType.HttpClientTransport, RunnerType runner = RunnerType.TaskRunner,
        ReachabilityType reachability = ReachabilityType.None, DiagnosticsType diagnostics = DiagnosticsType.None, long timeout = 5000)
    {
        var config = ScriptableObject.CreateInstance<NetworkingConfig>();
        config.SetValues("test", Server, "app", "1.0", "key", DecompressionMethods.GZip, "text/plain", transport, runner,
            reachability, diagnostics, timeout, 2);
        return config;
    }

    /// <summary>
    /// Sends to Server plus path with the UTF-8 payload and no headers, using a GET Op when none is
    /// given.
    /// </summary>
    private static Task<ResponseData> Send(NetworkListener listener, string payload = "", Op operation = null, string path = "echo")
        => listener.Send(operation ?? new Op(), new RequestData(Server + path, Encoding.UTF8.GetBytes(payload), new Dictionary<string, string>()));

    private static async Task<string> Echo(NetworkListener listener, string payload = "", Op operation = null)
        => Encoding.UTF8.GetString((await Send(listener, payload, operation)).Data);

    /// <summary>
    /// Named Console, so the real one must be written as System.Console; output is captured only
    /// between the two SetOut calls.
    /// </summary>
    private static async Task<string> Console(Func<Task> action)
    {
        var output = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(output);
        await action();
        System.Console.SetOut(console);
        return output.ToString();
    }

    /// <summary>
    /// Compares every private instance field through reflection, so a field that SetValues does not
    /// copy makes this fail. Clearing the static _current forces Current to look up the asset
    /// again: it gives null with nothing at ActiveAsset and the registered copy once it is there.
    /// </summary>
    [Fact]
    public void NetworkingConfig_CopiesEveryFieldAndLoadsTheActiveAssetOnceItIsThere()
    {
        var source = Config(TransportType.BestHTTP2, RunnerType.MockRunner, ReachabilityType.Custom, DiagnosticsType.SellerixLog, 1234);
        var copy = ScriptableObject.CreateInstance<NetworkingConfig>();
        copy.SetValues(source);
        foreach (var field in typeof(NetworkingConfig).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
        {
            Assert.Equal(field.GetValue(source), field.GetValue(copy));
        }

        typeof(NetworkingConfig).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Assert.Null(NetworkingConfig.Current);
        Resources.Assets[ActiveAsset] = copy;
        Assert.Same(copy, NetworkingConfig.Current);
        Resources.Assets.Remove(ActiveAsset);
    }

    /// <summary>
    /// The listener follows the asset's values after SetValues, here switching its transport to
    /// BestHTTP2.
    /// </summary>
    [Fact]
    public async Task FromCurrentConfig_SendsThroughTheActiveAssetsStack()
    {
        Resources.Assets[ActiveAsset] = Config();
        NetworkingConfig.Current.SetValues(Config(TransportType.BestHTTP2));
        Assert.Equal("GET /echo?r=aGk%3D\n", await Echo(FromCurrentConfig().Build(), "hi"));
        Resources.Assets.Remove(ActiveAsset);
    }

    /// <summary>
    /// A GET payload travels base64-encoded and URL-escaped in the r query parameter: "hi?~"
    /// becomes "aGk/fg==", then "aGk%2Ffg%3D%3D". An empty payload adds no query, and a POST body
    /// is echoed after the newline. The fail path must surface as HttpRequestException, and a Full
    /// method as NotImplementedException.
    /// </summary>
    [Theory]
    [InlineData(TransportType.UnityTransport)]
    [InlineData(TransportType.HttpClientTransport)]
    [InlineData(TransportType.BestHTTP2)]
    public async Task Transport_EchoesGetPayloadAndPostBodyAndFailsOnErrors(TransportType transport)
    {
        var listener = FromConfig(Config(transport)).Build();
        Assert.Equal("GET /echo?r=aGk%2Ffg%3D%3D\n", await Echo(listener, "hi?~"));
        Assert.Equal("GET /echo\n", await Echo(listener));
        Assert.Equal("POST /echo\nhello", await Echo(listener, "hello", new Op {HttpMethod = HttpMethodType.Post}));
        await Assert.ThrowsAsync<HttpRequestException>(() => Send(listener, path: "fail"));
        await Assert.ThrowsAsync<NotImplementedException>(() => Send(listener, operation: new Op {HttpMethod = HttpMethodType.Full}));
    }

    /// <summary>
    /// Platform is reset right after the send so that later tests run as Linux again.
    /// </summary>
    [Fact]
    public async Task HttpClientTransport_FallsBackToUnityTransportOnWebGL()
    {
        Application.platform = RuntimePlatform.WebGLPlayer;
        var output = await Console(async () => Assert.Equal("GET /echo\n", await Echo(FromConfig(Config()).Build())));
        Application.platform = RuntimePlatform.LinuxPlayer;
        Assert.Contains("Switching to UnityTransport", output);
    }

    /// <summary>
    /// Every send is delayed 30 seconds by the simulation. A 100 ms timeout must fail first, while
    /// 60000 ms sends stay pending until Application.Quit or the global token cancels them.
    /// MockRunner cannot be built from config.
    /// </summary>
    [Theory]
    [InlineData(RunnerType.CoroutineRunner)]
    [InlineData(RunnerType.TaskRunner)]
    public async Task Runner_TimesOutAndIsCancelledByQuitAndTheGlobalToken(RunnerType runner)
    {
        var global = new CancellationTokenSource();
        NetworkListener Slow(long timeout) => FromConfig(Config(runner: runner, timeout: timeout))
            .WithNetworkSimulation(s => s.SetDelay<Op>(TimeSpan.FromSeconds(30))).Build(global.Token);

        await Assert.ThrowsAsync<TimeoutException>(() => Send(Slow(100)));
        var quit = Send(Slow(60000));
        Application.Quit();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => quit);
        var cancelled = Send(Slow(60000));
        global.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
        Assert.Throws<ArgumentException>(() => FromConfig(Config(runner: RunnerType.MockRunner)).Build());
    }

    /// <summary>
    /// None and Custom both give EmptyDiagnostics and print nothing. The Log row has an empty
    /// prefix, and its "Error: " comes from the stub's LogError. The last assert checks that output
    /// appears exactly when a sink prints.
    /// </summary>
    [Theory]
    [InlineData(DiagnosticsType.Log, typeof(UnityLogDiagnostics), "")]
    [InlineData(DiagnosticsType.SellerixLog, typeof(SellerixLogDiagnostics), "[SellerixLogDiagnostics] ")]
    [InlineData(DiagnosticsType.None, typeof(EmptyDiagnostics), null)]
    [InlineData(DiagnosticsType.Custom, typeof(EmptyDiagnostics), null)]
    public async Task Diagnostics_ReportResponsesAndErrorsToTheConfiguredSink(DiagnosticsType diagnostics, Type sink, string prefix)
    {
        var listener = FromConfig(Config(diagnostics: diagnostics)).Build();
        Assert.IsType(sink, Assert.Single(listener.Diagnostics));

        var output = await Console(async () =>
        {
            await Send(listener);
            await Assert.ThrowsAsync<HttpRequestException>(() => Send(listener, path: "fail"));
        });
        Assert.StartsWith(prefix == null ? "" : $"{prefix}Op {Server}echo: 200\nError: {prefix}Op {Server}fail failed", output);
        Assert.Equal(prefix == null, output == "");
    }

    /// <summary>
    /// Only NRR on Android or iPhone gets a checker, which follows
    /// Application.internetReachability; otherwise Reachability is null. The finally block restores
    /// both statics even if an assert fails.
    /// </summary>
    [Theory]
    [InlineData(ReachabilityType.NRR, RuntimePlatform.Android, true)]
    [InlineData(ReachabilityType.NRR, RuntimePlatform.IPhonePlayer, true)]
    [InlineData(ReachabilityType.NRR, RuntimePlatform.LinuxPlayer, false)]
    [InlineData(ReachabilityType.None, RuntimePlatform.Android, false)]
    [InlineData(ReachabilityType.Custom, RuntimePlatform.Android, false)]
    public void Reachability_IsCheckedOnlyByNRROnMobile(ReachabilityType reachability, RuntimePlatform platform, bool checker)
    {
        Application.platform = platform;
        try
        {
            var listener = FromConfig(Config(reachability: reachability)).Build();
            Assert.Equal(checker, listener.Reachability is NRReachability);
            Assert.Equal(checker, listener.Reachability != null);
            if (checker)
            {
                Assert.True(listener.Reachability.IsReachable);
                Application.internetReachability = NetworkReachability.NotReachable;
                Assert.False(listener.Reachability.IsReachable);
            }
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    /// <summary>
    /// Exception simulation supplies a Reachability even though the config asks for none. The
    /// shared Instance throws the very exception set on it and reports unreachable until it is
    /// cleared to null.
    /// </summary>
    [Fact]
    public async Task ExceptionSimulation_FailsSendsAndReachabilityWhileSet()
    {
        var listener = FromConfig(Config()).WithExeptionSimulation().Build();
        var simulated = new HttpRequestException("simulated");
        RunnerExceptionSimulation.Instance.Exception = simulated;
        Assert.Same(simulated, await Assert.ThrowsAsync<HttpRequestException>(() => Send(listener)));
        Assert.False(listener.Reachability.IsReachable);
        RunnerExceptionSimulation.Instance.Exception = null;
        Assert.Equal("GET /echo\n", await Echo(listener));
        Assert.True(listener.Reachability.IsReachable);
    }

    /// <summary>
    /// The delay is registered for Op only, so a DerivedOp returns well under half the delay, while
    /// an Op takes more than half; half the delay leaves margin for timing jitter.
    /// </summary>
    [Fact]
    public async Task NetworkSimulation_DelaysOnlyTheExactOperationType()
    {
        var delay = TimeSpan.FromSeconds(2);
        var listener = FromConfig(Config()).WithNetworkSimulation(s => s.SetDelay<Op>(delay)).Build();
        var watch = Stopwatch.StartNew();
        await Send(listener, operation: new DerivedOp());
        Assert.True(watch.Elapsed < delay / 2);
        watch.Restart();
        await Send(listener);
        Assert.True(watch.Elapsed > delay / 2);
    }
}
