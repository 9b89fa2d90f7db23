// Stand-in for the DOTween plug-in (DG.Tweening): five files import it but call none of its members,
// so it holds the namespace alone.
namespace DG.Tweening
{
	public static class DOTween
	{
	}
}
