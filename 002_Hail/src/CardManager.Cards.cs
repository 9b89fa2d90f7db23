public partial class CardManager
{
	/// <summary>Sends every deck to the server, as after a deck is renamed.</summary>
	public void CallUpdateDecks()
	{
		SaveDecks();
	}
}
