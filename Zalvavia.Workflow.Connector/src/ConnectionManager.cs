/*
 * Hands out cached docuBridge connections in two modes, keyed by base address and user. User logon
 * trades decrypted credentials for a token, while service mode resolves the id of an active user.
 * GetConnection fills a missing user and password from workflow engine variables, takes or builds
 * the connection through Connect, and checks it before returning it. A failed check leads to one
 * rebuild. Connect is the only place connections are built and checks each new one, while
 * CloseConnections disposes every cached connection and empties both caches.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Zalvavia.Workflow.Connector
{
    public class ConnectionManager : IConnectionManager
    {
        private readonly IZalvaviaServiceClient _zalvaviaClient;
        private readonly IWorkflowEngine _engine;
        private readonly IOptions<Api.Hosting.ExternalHostNameOptions> _externalHostNameOptions;
        private readonly IOptions<ConnectionStringSettings> _connectionStringSettingsOptions;
        private readonly ILogger<ConnectionManager> _logger;
        private readonly ILogger<DocuBridgeConnection> _docuBridgeConnectionLogger;

        /// <summary>
        /// Both caches start null and are created on first use by GetConnection or
        /// CloseConnections; keys have the form baseAddress#user.
        /// </summary>
        private Dictionary<string, IDocuBridge> ConnectionsAsService { get; set; }
        private Dictionary<string, IDocuBridge> ConnectionsAsUser { get; set; }

        public ConnectionManager(
            IZalvaviaServiceClient zalvaviaClient,
            IWorkflowEngine engine,
            IOptions<Api.Hosting.ExternalHostNameOptions> externalHostNameOptions,
            IOptions<ConnectionStringSettings> connectionStringSettingsOptions,
            ILogger<ConnectionManager> logger,
            ILogger<DocuBridgeConnection> docuBridgeConnectionLogger)
        {
            _zalvaviaClient = zalvaviaClient;
            _engine = engine;
            _externalHostNameOptions = externalHostNameOptions;
            _connectionStringSettingsOptions = connectionStringSettingsOptions;
            _logger = logger;
            _docuBridgeConnectionLogger = docuBridgeConnectionLogger;
        }

        /// <summary>
        /// Returns a checked connection for the resolved user: userLogon selects the user cache and
        /// token login, otherwise the service cache is used. Throws when user mode lacks a user or
        /// password.
        /// </summary>
        public IDocuBridge GetConnection(string user, string password, bool userLogon, bool useNewConnection, string baseAddressOverride, bool autoDetectUser = true)
        {
            // Lookup order for a missing user is the p_docubridge_user engine variable, then
            // r_user_name, which falls back to the process's Environment.UserName. With
            // autoDetectUser false, a null user simply becomes empty below.
            if (autoDetectUser)
            {
                if (string.IsNullOrEmpty(user))
                {
                    user = _engine.GetVariable<string>("p_docubridge_user", "");
                }

                if (string.IsNullOrEmpty(user))
                {
                    user = _engine.GetVariable<string>("r_user_name", Environment.UserName);
                }
            }

            // Normalizing null to empty keeps the cache key and the credential checks free of
            // null.
            if (user == null)
            {
                user = string.Empty;
            }

            // The password fallback runs in both modes, although only the user-mode branch of
            // Connect reads the password.
            if (string.IsNullOrEmpty(password))
            {
                password = _engine.GetVariable<string>("p_docubridge_password", "");
            }

            if (ConnectionsAsUser == null)
            {
                ConnectionsAsUser = new Dictionary<string, IDocuBridge>();
            }

            if (ConnectionsAsService == null)
            {
                ConnectionsAsService = new Dictionary<string, IDocuBridge>();
            }

            // A null override becomes empty, so it adds nothing to the key.
            if (baseAddressOverride == null)
            {
                baseAddressOverride = string.Empty;
            }

            // This disposes and clears the connections of both modes and all users, not only the
            // entry being requested.
            if (useNewConnection)
            {
                CloseConnections();
            }

            ConnectionSettings settings = new ConnectionSettings()
            {
                Password = password,
                UserName = user,
                BaseAddressOverride = baseAddressOverride
            };

            // Example: override "hostA" and user "user1" give key "hostA#user1", and with no
            // override the key is "#user1". The same key can live in both caches without clashing.
            string key = baseAddressOverride + "#" + user;
            if (userLogon)
            {
                settings.Mode = ConnectMode.User;
                // An empty password here means both the argument and the p_docubridge_user
                // fallback variable were empty.
                if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(user))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_connection_credentials");
                }
                else if (!string.IsNullOrEmpty(settings.Password))
                {
                    // The decrypted password goes only into the settings. The key ignores
                    // passwords, so a later call with another password for the same key reuses the
                    // cached connection.
                    settings.Password = _engine.Decrypt(password);
                }

                if (!ConnectionsAsUser.ContainsKey(key))
                {
                    ConnectionsAsUser.Add(key, Connect(settings));
                }

                var connection = ConnectionsAsUser[key];

                // A failed check on the cached connection is logged and answered with one rebuild.
                // The rebuilt connection's check is not caught, so a second failure reaches the
                // caller.
                try
                {
                    connection.CheckConnection();
                    return connection;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Reconnecting to docuBridge (user mode).");
                }

                ConnectionsAsUser[key] = Connect(settings);
                connection = ConnectionsAsUser[key];
                connection.CheckConnection();
                return connection;
            }
            else
            {
                // Service mode skips the credential check and decryption. Connect resolves the
                // user by name here because UserId is never set on these settings.
                settings.Mode = ConnectMode.Service;
                if (!ConnectionsAsService.ContainsKey(key))
                {
                    ConnectionsAsService.Add(key, Connect(settings));
                }

                // Same one-rebuild rule as in user mode.
                try
                {
                    var connection = ConnectionsAsService[key];
                    connection.CheckConnection();
                    return connection;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Reconnecting to docuBridge (service mode).");
                }

                ConnectionsAsService[key] = Connect(settings);
                var newConnection = ConnectionsAsService[key];
                newConnection.CheckConnection();
                return newConnection;
            }
        }

        /// <summary>
        /// Builds a connection for the mode. User mode exchanges user name, password and base
        /// address for a token, and service mode turns UserId, or else UserName, into the id of an
        /// existing, non-deleted user. Each new connection is checked before it is returned, so one
        /// that fails its check throws out of here.
        /// </summary>
        private DocuBridgeConnection Connect(ConnectionSettings settings)
        {
            DocuBridgeConnection docuBridgeConnection;
            switch (settings.Mode)
            {
                case ConnectMode.User:
                    {
                        var token = _zalvaviaClient.GetToken(settings.UserName, settings.Password, settings.BaseAddressOverride);
                        docuBridgeConnection = new DocuBridgeConnection(_zalvaviaClient, _externalHostNameOptions, _connectionStringSettingsOptions, _docuBridgeConnectionLogger, token);
                        break;
                    }
                case ConnectMode.Service:
                    {
                        // If neither a non-zero UserId nor a UserName is given, the connection is
                        // built with user id 0.
                        int userIdToUse = 0;
                        // A UserId of 0 counts as absent, so the name lookup is tried next.
                        if (settings.UserId != null && settings.UserId != 0)
                        {
                            var user = _zalvaviaClient.GetUser(settings.UserId.Value);
                            if (user == null || user.Deleted)
                            {
                                throw new ArgumentException($"No active user with user id '{settings.UserId}' found.");
                            }
                            userIdToUse = user.Id;
                        }
                        else if (!String.IsNullOrEmpty(settings.UserName))
                        {
                            var user = _zalvaviaClient.GetUser(settings.UserName);
                            if (user == null || user.Deleted)
                            {
                                throw new ArgumentException($"No active user with user name '{settings.UserName}' found.");
                            }
                            userIdToUse = user.Id;
                        }
                        docuBridgeConnection = new DocuBridgeConnection(_zalvaviaClient, _externalHostNameOptions, _connectionStringSettingsOptions, _docuBridgeConnectionLogger, userIdToUse);
                        break;
                    }
                default:
                    // Reached only for a ConnectMode value other than User or Service.
                    throw new ArgumentException(string.Format("Unsupported connect mode '{0}'.", settings.Mode));
            }

            docuBridgeConnection.CheckConnection();
            return docuBridgeConnection;
        }

        /// <summary>
        /// Disposes service connections first, then user ones. A failing Dispose is logged and
        /// turns the result false but does not stop the rest. Both caches are cleared whatever
        /// happened, and the result is true when nothing failed, including when the caches were
        /// empty.
        /// </summary>
        public bool CloseConnections()
        {
            // Creating the caches here lets this run before any GetConnection call.
            if (ConnectionsAsUser == null)
            {
                ConnectionsAsUser = new Dictionary<string, IDocuBridge>();
            }

            if (ConnectionsAsService == null)
            {
                ConnectionsAsService = new Dictionary<string, IDocuBridge>();
            }

            bool closedSuccessfully = true;
            try
            {
                foreach (KeyValuePair<string, IDocuBridge> conn in ConnectionsAsService)
                {
                    try
                    {
                        conn.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error closing docuBridge connection {key}", conn.Key);
                        closedSuccessfully = false;
                    }
                }

                foreach (KeyValuePair<string, IDocuBridge> conn in ConnectionsAsUser)
                {
                    try
                    {
                        conn.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error closing docuBridge connection {key}", conn.Key);
                        closedSuccessfully = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers errors outside a single Dispose, such as those raised while enumerating a
                // cache.
                _logger.LogError(ex, "Error closing docuBridge connection");
                closedSuccessfully = false;
            }
            ConnectionsAsService?.Clear();
            ConnectionsAsUser?.Clear();
            return closedSuccessfully;
        }
    }
}
