/*
 * A tweened value applied by percentage, with a target check, a duration and a time-scale flag.
 */
namespace TMPro
{
	internal interface ITweenValue
	{
		// Methods
		void TweenValue(float floatPercentage);
		bool ValidTarget();

		// Properties
		bool ignoreTimeScale { get; }
		float duration { get; }
	}
}
