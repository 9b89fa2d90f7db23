namespace Hail.UI {
	/// <summary>
	/// A view that takes the back button's click for the screen it belongs to.
	/// </summary>
	public interface INavBackButtonListener {
		void OnBackButtonClickEvent();
	}
}
