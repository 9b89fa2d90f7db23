/*
 * Base MonoBehaviour for client subsystems. On Awake it survives scene loads and registers with
 * ClientManager, and on destroy it unregisters. A state passed to OnSubSystemState is stored
 * before the virtual OnConnectionStateChange hook sees it.
 */
using BELNEZA.Client;
using UnityEngine;

namespace BELNEZA.Client
{
    public class ClientListener : MonoBehaviour
    {
        private ConnectionState subSystemState;

        public ConnectionState SubSystemState
        {
            get { return subSystemState; }
        }

        public virtual void OnConnectionStateChange(ConnectionState state) {}

        public void OnSubSystemState(ConnectionState c)
        {
            subSystemState = c;
            switch (subSystemState)
            {
                case ConnectionState.CONNECTED:
                    break;

                case ConnectionState.DISCONNECTED:
                    break;

                case ConnectionState.CONNECTING:
                    break;
            }

            OnConnectionStateChange(subSystemState);
        }

        public virtual void OnFatalError (string msg) {}

        public virtual void OnError (int code, string msg) {}

        /// <summary>
        /// A subclass that overrides Awake must call the base version, or the listener is never
        /// registered.
        /// </summary>
        public virtual void Awake() 
        {
            DontDestroyOnLoad(this);
            ClientManager.Instance.RegisterSubsystem(this);
        }

        private void OnDestroy()
        {
            // Skips unregistering when no ClientManager instance exists.
            if (ClientManager.Instance != null) {
                ClientManager.Instance.UnRegisterSubsystem(this);
            }
        }
    }
}
