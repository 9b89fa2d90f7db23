/*
 * Receives AIEvent objects through a single callback method.
 */
namespace BELNEZA.Simulation
{
	public interface IAIEventListener
	{
		// Methods
		void OnAIEvent(AIEvent e);
	}
}
