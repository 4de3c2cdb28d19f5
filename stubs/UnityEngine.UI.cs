// Stand-in for Unity UI: a graphic's rect and the mesh it fills. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI;

public class VertexHelper
{
    public readonly List<Vector3> Vertices = new List<Vector3>();
    public readonly List<int> Triangles = new List<int>();

    public int currentVertCount => Vertices.Count;

    public void Clear()
    {
        Vertices.Clear();
        Triangles.Clear();
    }

    /// <summary>
    /// Color and uv0 are ignored in this stub; Unity keeps them in the vertex.
    /// </summary>
    public void AddVert(Vector3 position, Color color, Vector2 uv0) => Vertices.Add(position);

    public void AddTriangle(int first, int second, int third) => Triangles.AddRange(new[] { first, second, third });
}

public abstract class MaskableGraphic : MonoBehaviour
{
    public RectTransform rectTransform => (RectTransform)transform;

    protected virtual void OnPopulateMesh(VertexHelper mesh)
    {
    }
}
