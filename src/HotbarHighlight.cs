/*
 * Builds a UI outline mesh for a highlighted slot: a faint, wider glow 2 units outside the rect, a
 * solid border of Thickness, and a thin pale line inside it, each made of four quads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace InventoryControls;

public sealed class HotbarHighlight : MaskableGraphic
{
    internal float Thickness = 4f;

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        Rect rect = rectTransform.rect;
        Rect glow = rect;
        glow.xMin -= 2f;
        glow.xMax += 2f;
        glow.yMin -= 2f;
        glow.yMax += 2f;
        Border(mesh, glow, Thickness + 3f, new Color(0.08f, 1f, 0.12f, 0.18f));
        Border(mesh, rect, Thickness, new Color(0.15f, 1f, 0.08f, 1f));

        // Inset by Thickness so the 0.8-wide line traces the border's inner edge; a 60×60 rect
        // with Thickness 4 gives a 52×52 line.
        rect.xMin += Thickness;
        rect.xMax -= Thickness;
        rect.yMin += Thickness;
        rect.yMax -= Thickness;
        Border(mesh, rect, 0.8f, new Color(0.7f, 1f, 0.55f, 0.9f));
    }

    private static void Border(VertexHelper mesh, Rect rect, float width, Color color)
    {
        if (rect.width <= 0f || rect.height <= 0f)
        {
            return;
        }

        // Capping at half the shorter side keeps opposite bands from crossing; the side bands fill
        // only the span between the top and bottom bands, so corners are not covered twice.
        float thickness = Mathf.Min(width, Mathf.Min(rect.width, rect.height) * 0.5f);
        Quad(mesh, rect.xMin, rect.yMin, rect.xMax, rect.yMin + thickness, color);
        Quad(mesh, rect.xMin, rect.yMax - thickness, rect.xMax, rect.yMax, color);
        Quad(mesh, rect.xMin, rect.yMin + thickness, rect.xMin + thickness, rect.yMax - thickness, color);
        Quad(mesh, rect.xMax - thickness, rect.yMin + thickness, rect.xMax, rect.yMax - thickness, color);
    }

    private static void Quad(VertexHelper mesh, float left, float bottom, float right, float top, Color color)
    {
        if (right <= left || top <= bottom)
        {
            return;
        }

        // Triangle indices are offset by the vertices already in the mesh, since all three
        // outlines share one VertexHelper.
        int index = mesh.currentVertCount;
        mesh.AddVert(new Vector3(left, bottom), color, Vector2.zero);
        mesh.AddVert(new Vector3(left, top), color, Vector2.zero);
        mesh.AddVert(new Vector3(right, top), color, Vector2.zero);
        mesh.AddVert(new Vector3(right, bottom), color, Vector2.zero);
        mesh.AddTriangle(index, index + 1, index + 2);
        mesh.AddTriangle(index, index + 2, index + 3);
    }
}
