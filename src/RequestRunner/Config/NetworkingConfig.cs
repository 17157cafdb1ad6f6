/*
 * Holds one set of networking settings as a Unity asset: app identity, server address, HTTP
 * encoding and content type, which transport, runner, reachability and diagnostics modules to use,
 * and timeout and retry defaults. The shared instance is loaded lazily from Resources through
 * Current and then cached. SetValues overwrites every serialized field, either from another config
 * or from explicit values. Two members exist only to satisfy IConfigurationsPersistence, which
 * reads the encoding as a string.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using Sellerix.Protocol.Http.Interfaces;
using UnityEngine;
using Path = System.IO.Path;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Config
{
	[Serializable]
	[CreateAssetMenu(menuName = "Networking/Config", fileName = "NetCfg")]
	public class NetworkingConfig : ScriptableObject, IConfigurationsPersistence
	{
		public enum TransportType
		{
			UnityTransport, HttpClientTransport, Custom, BestHTTP2,
		}

		public enum RunnerType
		{
			CoroutineRunner, TaskRunner, MockRunner, Custom,
		}

		public enum ReachabilityType
		{
			NRR, Custom, None
		}

		public enum DiagnosticsType
		{
			Log, SellerixLog, Custom, None
		}

		/// <summary>
		/// ActiveConfigFolder ends in Resources/ActiveConfig, so an asset saved there as NetCfg is
		/// found by Current under ResourcesFolder plus AssetName.
		/// </summary>
		public const string ConfigsFolder = "Assets/NetworkingConfigs";
		public const string ActiveConfigFolder = "Assets/NetworkingConfigs/Resources/ActiveConfig";
		public const string ResourcesFolder = "ActiveConfig";
		public const string AssetName = "NetCfg";

		/// <summary>
		/// Static cache shared by every caller of Current. A failed load leaves it null, so the
		/// next access tries loading again.
		/// </summary>
		private static NetworkingConfig _current;

		[Header("App")] [SerializeField] private string _environment;
		[SerializeField] private string _serverUrl;

		[SerializeField] private string _appId;
		[SerializeField] private string _appVersion;
		[SerializeField] private string _appKey;

		[Header("HTTP")] [SerializeField] private DecompressionMethods _encoding;
		[SerializeField] private string _contentType = "application/octet-stream";

		[Header("Modules")]
		[SerializeField] private TransportType _transport;
		[SerializeField] private RunnerType _runner;
		[SerializeField] private ReachabilityType _reachability;
		[SerializeField] private DiagnosticsType _diagnostics;

		[Header("Timeout")]
		[SerializeField] private long _defaultTimeout = 5000;
		[SerializeField] private int _defaultRetryCount = 3;

		public static NetworkingConfig Current
		{
			get
			{
				// Unity's overloaded null check also treats a destroyed asset as null, which
				// triggers a reload.
				if (_current != null)
				{
					return _current;
				}

				_current = Resources.Load<NetworkingConfig>(Path.Combine(ResourcesFolder, AssetName));
				return _current;
			}
		}

		/// <summary>
		/// Copies all thirteen serialized fields from another config. The argument order must match
		/// the parameter order of the overload below, because several adjacent parameters share a
		/// type and a swap would still compile.
		/// </summary>
		public void SetValues(NetworkingConfig environment)
		{
			SetValues(environment._environment, environment._serverUrl, environment._appId, environment._appVersion,
				environment._appKey, environment._encoding, environment._contentType, environment._transport,
				environment._runner, environment._reachability, environment._diagnostics, environment._defaultTimeout,
				environment._defaultRetryCount);
		}

		public void SetValues(string environment, string serverUrl, string appId,
			string appVersion, string appKey, DecompressionMethods encoding, string contentType,
			TransportType transport, RunnerType runner, ReachabilityType reachability, DiagnosticsType diagnostics,
			long defaultTimeout, int defaultRetryCount)
		{
			_environment = environment;
			_serverUrl = serverUrl;

			_appId = appId;
			_appVersion = appVersion;
			_appKey = appKey;

			_encoding = encoding;
			_contentType = contentType;

			_transport = transport;
			_runner = runner;
			_reachability = reachability;
			_diagnostics = diagnostics;

			_defaultTimeout = defaultTimeout;
			_defaultRetryCount = defaultRetryCount;
		}

		public string Environment
		{
			get => _environment;
			set => _environment = value;
		}
		public string ServerUrl
		{
			get => _serverUrl;
			set => _serverUrl = value;
		}

		public string AppId
		{
			get => _appId;
			set => _appId = value;
		}
		public string AppVersion
		{
			get => _appVersion;
			set => _appVersion = value;
		}
		public string AppKey
		{
			get => _appKey;
			set => _appKey = value;
		}

		public DecompressionMethods ContentEncoding
		{
			get => _encoding;
			set => _encoding = value;
		}

		/// <summary>
		/// Returns the flag names of the enum value. For example, GZip gives "GZip", GZip combined
		/// with Deflate gives "GZip, Deflate", and no flags give "None".
		/// </summary>
		string IConfigurationsPersistence.ContentEncoding => ContentEncoding.ToString();

		public string ContentType
		{
			get => _contentType;
			set => _contentType = value;
		}

		public TransportType Transport
		{
			get => _transport;
			set => _transport = value;
		}
		public RunnerType Runner
		{
			get => _runner;
			set => _runner = value;
		}
		public ReachabilityType Reachability
		{
			get => _reachability;
			set => _reachability = value;
		}
		public DiagnosticsType Diagnostics
		{
			get => _diagnostics;
			set => _diagnostics = value;
		}


		public long DefaultTimeout
		{
			get => _defaultTimeout;
			set => _defaultTimeout = value;
		}
		public int DefaultRetryCount
		{
			get => _defaultRetryCount;
			set => _defaultRetryCount = value;
		}
		/// <summary>
		/// Ignores the environment argument and always returns the single stored ServerUrl.
		/// </summary>
		public string GetServerUrl(string environment)
		{
			return ServerUrl;
		}
	}
}
