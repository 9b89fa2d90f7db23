/*
 * Base behaviour that fetches its game data, localization and time providers from ServiceLocator
 * on first use and caches them. It also has a coroutine that waits for game data before running a
 * callback.
 */
using System.Collections;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Keystone.UI
{
    public class UIMonoBehaviour : UnityEngine.MonoBehaviour
    {
        IGamedataProvider _gamedataProvider;
        ILocalizationProvider _localizationProvider;
        ITimeProvider _timeProvider;

        /// <summary>
        /// The lookup repeats on each access for as long as ServiceLocator keeps returning null.
        /// </summary>
        protected IGamedataProvider GamedataProvider { get { if (_gamedataProvider == null) { _gamedataProvider = ServiceLocator.Get<IGamedataProvider>(); }  return _gamedataProvider; } }
        protected ILocalizationProvider LocalizationProvider { get { if (_localizationProvider == null) { _localizationProvider = ServiceLocator.Get<ILocalizationProvider>(); }  return _localizationProvider; } }
        protected ITimeProvider TimeProvider { get { if (_timeProvider == null) { _timeProvider = ServiceLocator.Get<ITimeProvider>(); }  return _timeProvider; } }

        IEnumerator WaitForSetup(System.Action callback)
        {
            // Polls once per frame; the callback runs in the frame when Initialized is first seen
            // true, and a null callback is skipped.
            while (!GamedataProvider.Initialized)
            {
                yield return null;
            }

            if(callback != null)
            {
                callback();
            }
        }
    }
}
