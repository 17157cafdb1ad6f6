// Does the game's and Unity's part: places a config as the active asset, builds the stack from it and
// sends through it. Arguments: the server's base URL and a transport name.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Sellerix.Protocol.Http.Client.RequestRunner.Config;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Enums;
using Sellerix.Protocol.Http.Operations;
using UnityEngine;

var config = ScriptableObject.CreateInstance<NetworkingConfig>();
config.SetValues("dev", args[0], "example", "1.0", "", DecompressionMethods.None, "application/octet-stream",
    Enum.Parse<NetworkingConfig.TransportType>(args[1]), NetworkingConfig.RunnerType.TaskRunner,
    NetworkingConfig.ReachabilityType.None, NetworkingConfig.DiagnosticsType.Log, 5000, 3);
Resources.Assets["ActiveConfig/NetCfg"] = config;
var listener = UnityNetworkListenerBuilder.FromCurrentConfig().Build();

foreach (var (method, path, payload) in new[] {(HttpMethodType.Get, "hello", "ping"), (HttpMethodType.Post, "hello", "pong"), (HttpMethodType.Get, "fail", "")})
{
    try
    {
        var request = new RequestData(args[0] + path, Encoding.UTF8.GetBytes(payload), new Dictionary<string, string>());
        var response = await listener.Send(new Operation(method), request);
        Console.WriteLine($"{method} {path}: {(int) response.StatusCode} {Encoding.UTF8.GetString(response.Data)}");
    }
    catch (Exception exception)
    {
        Console.WriteLine($"{method} {path} failed: {exception.Message}");
    }
}

record Operation(HttpMethodType HttpMethod) : IBaseHttpOperation;
