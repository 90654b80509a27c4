// Stand-in for the Unity UI Extensions UILineRenderer: holds its points, draws nothing.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : UnityEngine.UI.Graphic
	{
		Vector2[] m_points = new Vector2[0];

		public Vector2[] Points
		{
			get { return m_points; }
			set { m_points = value; }
		}
	}
}
