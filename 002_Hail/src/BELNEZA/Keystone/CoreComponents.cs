using UnityEngine;

using BELNEZA.Client;
using BELNEZA.Keystone.Services;
using BELNEZA.Telemetry;

namespace BELNEZA.Keystone
{
    /// <summary>
    /// Collection of extension methods for the Camera class.
    /// </summary>
    public static class CameraExtension
    {
        public static float HorizontalFieldOfView(this Camera camera)
        {
            // Converts vertical FOV to horizontal: hFOV = 2*atan(tan(vFOV/2)*aspect); 60 degrees
            // at aspect 16/9 gives about 91.5 degrees.
            float camHalfFOV = ((camera.fieldOfView * Mathf.Deg2Rad) / 2.0f);

            float horHalfFOV = 2.0f * Mathf.Atan(Mathf.Tan(camHalfFOV) * camera.aspect);

            float horFOV = (Mathf.Rad2Deg * horHalfFOV);

            return horFOV;
        }

    }

    /// <summary>
    /// Entry point for Unity-specific framework code.
    /// </summary>
    public class Core : MonoBehaviour
    {
        /// <summary>
        /// All managers live on this one object, which survives scene loads, so each is created
        /// once per Core.
        /// </summary>
        void Awake()
        {
            // Preserve this object.
            DontDestroyOnLoad(gameObject);

            // Add manager components to preserved GameObject.
            gameObject.AddComponent<AssetManager>();
            gameObject.AddComponent<CacheManager>();
            gameObject.AddComponent<AuthenticateAndroid>();

            // Add all non-monobehavior components to the Service Locator.

            // Load and register ClientManager with service locator.
            var clientMgr = gameObject.AddComponent<ClientManager>();

            // ClientManager fills three provider roles; lookups for any of them return the same
            // instance.
            ServiceLocator.Register<IUserStatProvider>(clientMgr);
            ServiceLocator.Register<IUserProvider>(clientMgr);
            ServiceLocator.Register<ITimeProvider>(clientMgr);

            var gameDataMgr = gameObject.AddComponent<GamedataManager>();
            ServiceLocator.Register<IGamedataProvider>(gameDataMgr);

            gameObject.AddComponent<TelemetryManager>();
            gameObject.AddComponent<PerformanceStats>();
            gameObject.AddComponent<MainThreadManager>();

            var locMgr = gameObject.AddComponent<LocalizationManager>();
            ServiceLocator.Register<ILocalizationProvider>(locMgr);
        }
    }
}
