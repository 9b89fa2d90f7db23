/*
 * Tests presentation components on a fresh headless engine for each test. Effects are loaded from
 * asset bundles through FXManager and pooled once they have played, and UIFXController drives an
 * effect for a panel. UIAnimationController enables an animation only while its object is shown.
 * UI sounds go through AudioManager emitters, with throttling and the SFX volume setting. Each
 * test loads only the bundles it uses, and time moves only through PlayerLoop.
 */
using BELNEZA;
using Hail.UI;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	[Collection("Engine")]
	public class PresentationTests
	{
		public PresentationTests()
		{
			Fresh.Engine();
			// Resets the static Setup.fromMenu flag, so every test starts with the same value
			// whatever ran before.
			Setup.fromMenu = false;
		}

		/// <summary>
		/// Starts every bundle load as a coroutine on one AssetManager, then runs one frame. The
		/// tests request assets right after, so they count on the loads being done by then.
		/// </summary>
		private static void LoadBundles(params string[] bundles)
		{
			AssetManager assets = new GameObject("Setup").AddComponent<AssetManager>();
			foreach (string bundle in bundles)
			{
				assets.StartCoroutine(assets.LoadBundleAsync(bundle));
			}
			PlayerLoop.Frame();
		}

		[Fact]
		public void AnEffectSpawnsOnItsUnitFromTheFxBundleAndGoesBackToThePoolWhenDone()
		{
			LoadBundles("fx_bundle");
			GameObject unit = new GameObject("unit");

			// The effect is parented to the unit. After 0.6 s, past the end of its run with
			// looping off, it has finished and its object is deactivated.
			FX fx = FXManager.Instance.LoadFX("ec_hit_small_default", unit, AssetManager.AssetStorage.TEMPORARY, true);
			fx.loop = false;
			fx.Play();
			Assert.Same(unit.transform, fx.transform.parent);
			PlayerLoop.Run(0.6f);

			Assert.True(fx.HasFinished());
			Assert.False(fx.gameObject.activeSelf);
			// Asking again for the same effect hands back the same pooled instance. With FXManager
			// disabled the request gives null, and it is enabled again before the test ends.
			Assert.Same(fx, FXManager.Instance.LoadFX("ec_hit_small_default", unit, AssetManager.AssetStorage.TEMPORARY));
			FXManager.Instance.Enable(false);
			Assert.Null(FXManager.Instance.LoadFX("ec_hit_small_default", unit, AssetManager.AssetStorage.TEMPORARY));
			FXManager.Instance.Enable(true);
		}

		[Fact]
		public void AUiEffectPlaysForItsControllerAndCallsBackWhenItEnds()
		{
			LoadBundles("ui_bundle", "fx_bundle");
			UIFXController controller = new GameObject("panel").AddComponent<UIFXController>();
			controller.ECString = "ec_pulse_white_default";
			bool done = false;
			controller.RegisterCallback(() => done = true);

			controller.PlayEC();
			// The only FX in the scene is the one PlayEC spawned. It must already be playing
			// before any frame has run.
			FX fx = Object.FindObjectOfType<FX>();
			Assert.Equal(FXBase.FXState.PLAYING, fx.currentState);
			PlayerLoop.Run(0.5f);

			Assert.True(done);
			Assert.False(fx.gameObject.activeSelf);
		}

		[Fact]
		public void AnAnimationRunsOnlyWhileItsObjectIsSeen()
		{
			GameObject badge = new GameObject("badge");
			Animation animation = badge.AddComponent<Animation>();
			badge.AddComponent<UIAnimationController>();
			// On the first frame the animation stays disabled, and on the second it is enabled.
			// Deactivating the object turns it off at once, with no frame in between.
			PlayerLoop.Frame();
			Assert.False(animation.enabled);

			PlayerLoop.Frame();
			Assert.True(animation.enabled);
			badge.SetActive(false);
			Assert.False(animation.enabled);
		}

		[Fact]
		public void AButtonSoundIsPlayedThroughAnEmitter()
		{
			new GameObject("Audio").AddComponent<AudioManager>();
			AudioEvent click = new GameObject("ui_click").AddComponent<AudioEvent>();
			click.m_AudioCategory = new AudioCategory { index = (int)AudioManager.AudioType.UI };
			UIAudioController button = new GameObject("Button").AddComponent<UIAudioController>();
			button.audioEvent = click;

			button.Play();

			// Playing the button's sound leaves an AudioEmitter holding the click event and
			// playing it.
			AudioEmitter emitter = Object.FindObjectOfType<AudioEmitter>();
			Assert.Same(click, emitter.m_AudioEvent);
			Assert.True(emitter.GetIsPlaying());
		}

		[Fact]
		public void UiSoundsAreThrottledAndSilencedByTheSfxSlider()
		{
			AudioManager audio = new GameObject("Audio").AddComponent<AudioManager>();
			SettingsManager settings = new GameObject("Settings").AddComponent<SettingsManager>();
			AudioEvent hit = new GameObject("ui_hit").AddComponent<AudioEvent>();
			hit.m_AudioCategory = new AudioCategory { index = (int)AudioManager.AudioType.SFX };

			// The first SFX-category UI sound plays, and a second one 0.1 s of engine time later
			// is refused with -1.
			Assert.NotEqual(-1, audio.PlayUI(hit, true));
			PlayerLoop.Run(0.1f);
			Assert.Equal(-1, audio.PlayUI(hit, true));
			// The throttle reads the real time.
			System.Threading.Thread.Sleep(250);
			Assert.NotEqual(-1, audio.PlayUI(hit, true));

			// With the SFX volume at 0 the sound is refused, here without the throttle flag.
			settings.Settings.Options.sfxVol = 0f;
			Assert.Equal(-1, audio.PlayUI(hit));
		}
	}
}
