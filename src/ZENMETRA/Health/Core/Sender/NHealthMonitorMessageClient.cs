/*
 * Wraps a named pipe client of strings that sends serialized health messages to a background
 * service. The pipe name is the public key token string of the executing assembly, so the service
 * must listen under that same name. Start must run before SendMessage can succeed. SendMessage
 * reports false instead of throwing when the pipe is not connected. A disconnect is traced and
 * passed on through AgentDisconnected.
 */
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Resource;
using NamedPipeWrapper;
using System;
using System.Reflection;

namespace ZENMETRA.Health.Core.Sender
{
    internal class NHealthMonitorMessageClient
    {
        public delegate void AgentDisconnectedHandler();

        /// <summary>
        /// Named pipe street where initiated by background service exist
        /// </summary>
        private NamedPipeClient<string> pipeClient;

        private bool isStarted;

        public event AgentDisconnectedHandler AgentDisconnected;


        #region Constructors

        public NHealthMonitorMessageClient()
        {
            pipeClient = new NamedPipeClient<string>(Assembly.GetExecutingAssembly().GetPublicKeyTokenStr());
            pipeClient.Disconnected += pipeClient_Disconnected;
            pipeClient.Error += pipeClient_Error;
        }

        #endregion Constructors

        #region Client Connection Events

        private void pipeClient_Error(Exception exception)
        {
            NTrace.Instance().Error(HealthResources.ErrorOnHealthServiceConnection.Translate(), exception);
        }

        private void pipeClient_Disconnected(NamedPipeConnection<string, string> connection)
        {
            NTrace.Instance().Info(HealthResources.DisconnectedFromAppStatService.Translate());

            // The event is raised only when a handler is attached, so with no subscribers a
            // disconnect is only traced.
            if (AgentDisconnected.Assigned())
            {
                AgentDisconnected();
            }
        }

        #endregion Client Connection Events

        #region Methods

        public bool SendMessage(string message)
        {
            // Nothing is buffered here; on false the caller keeps the message and decides when to
            // retry.
            if (!pipeClient.IsConnected())
            {
                return false;
            }

            pipeClient.PushMessage(message);
            return true;
        }

        public bool IsStarted()
        {
            return pipeClient.Assigned() && isStarted;
        }

        public void Start()
        {
            if (pipeClient.NotAssigned())
                return;

            pipeClient.Start();
            isStarted = true;
        }

        public void Stop()
        {
            // On a client that was never started this does nothing.
            if (isStarted)
                pipeClient.Stop();
        }

        #endregion Methods
    }
}
