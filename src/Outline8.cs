/*
 * Draws a UI graphic's geometry again in the shadow color at several offsets, forming an outline
 * around it. ModifiedShadow.ModifyMesh copies the mesh into a pooled vertex list, passes it to the
 * virtual ModifyVertices, and rebuilds the mesh from the enlarged list. Outline8 places eight
 * copies on a 3×3 grid, and CircleOutline spreads copies over concentric rings. Shadow.ApplyShadow
 * keeps the untouched vertices at the end of the list, so the original always draws over its
 * copies.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class CircleOutline : ModifiedShadow
{
    /// <summary>
    /// Blur circle count (占1圈)
    /// </summary>
    [SerializeField]
    private int m_circleCount = 2;
    /// <summary>
    /// Each setter clamps its value: at least one ring here, at least two samples and an increment
    /// of at least one below. It then marks the vertices dirty so the mesh is rebuilt with the new
    /// value.
    /// </summary>
    public int circleCount
    {
        get { return m_circleCount; }
        set
        {
            m_circleCount = Mathf.Max(value, 1);
            if(graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// First circle sample count
    /// </summary>
    [SerializeField]
    private int m_firstSample = 4;
    public int firstSample
    {
        get { return m_firstSample; }
        set
        {
            m_firstSample = Mathf.Max(value, 2);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// Gethe sample count in next circle
    /// </summary>
    [SerializeField]
    private int m_sampleIncrement = 2;
    public int sampleIncrement
    {
        get { return m_sampleIncrement; }
        set
        {
            m_sampleIncrement = Mathf.Max(value, 1);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    #region IMeshModifier 接口
    public override void ModifyVertices(List<UIVertex> verts)
    {
        if (!IsActive())
            return;

        // Total copies over all rings, as an arithmetic series. With firstSample 4, increment 2
        // and 2 rings this gives (8 + 2) * 2 / 2 = 10 (4 + 6), so capacity becomes 11 times the
        // vertex count.
        int totalSample = (m_firstSample * 2 + m_sampleIncrement * (m_circleCount - 1)) * m_circleCount / 2;

        int nextStart = verts.Count * (totalSample + 1);
        if (verts.Capacity < nextStart)
            verts.Capacity = nextStart;

        int count = verts.Count;
        int start = 0;

        int sample = m_firstSample;
        // Ring k sits at k times this step, so the outermost ring lands exactly at effectDistance.
        float distanceX = effectDistance.x / circleCount;
        float distanceY = effectDistance.y / circleCount;

        for (int circleIndex = 1; circleIndex <= m_circleCount; circleIndex++)
        {
            float disX = distanceX * circleIndex;
            float disY = distanceY * circleIndex;

            float delta = Mathf.PI * 2f / sample;
            // Odd rings start half a step round, which staggers the rings: 4 samples on ring 1
            // start at pi/4, and 6 samples on ring 2 start at 0.
            float initAngle = circleIndex % 2 * delta * 0.5f;
            for (int i = 0; i < sample; i++)
            {
                // 每次2面片(1四边形)
                int end = start + count;
                ApplyShadow(verts, effectColor, start, end, disX * Mathf.Cos(initAngle), disY * Mathf.Sin(initAngle));
                start = end;

                initAngle += delta;
            }

            sample += m_sampleIncrement;
        }
    }
    #endregion
}
/// <summary>
/// There is one static pool per element type. The Clear action given to the pool keeps one mesh's
/// vertices from leaking into the next use of a list.
/// </summary>
internal static class ListPool<T>
{
    // Object pool to avoid allocations.
    private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

    public static List<T> Get()
    {
        return s_ListPool.Get();
    }

    public static void Release(List<T> toRelease)
    {
        s_ListPool.Release(toRelease);
    }
}

public class ModifiedShadow : Shadow
{
    #region IMeshModifier接口
    /// <summary>
    /// 修改网格
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        var verts = ListPool<UIVertex>.Get();
        vh.GetUIVertexStream(verts);

        ModifyVertices(verts);

        // The stream is in triangle-list form, so clearing and re-adding it replaces the mesh. The
        // list goes back to the pool only after that.
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
        ListPool<UIVertex>.Release(verts);
    }
    #endregion

    public virtual void ModifyVertices(List<UIVertex> verts) { }
}

public class Outline8 : ModifiedShadow
{

    #region IMeshModifier 接口
    public override void ModifyVertices(List<UIVertex> verts)
    {
        if (!IsActive())
            return;

        // Room for the original plus eight copies, since the centre cell of the grid is skipped.
        int nextStart = verts.Count * 9;
        if (verts.Capacity < nextStart)
            verts.Capacity = nextStart;

        int count = verts.Count;
        int start = 0;
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                // 跳过正中间的一个
                if (x == 0 && y == 0)
                    continue;

                // 每次2面片(1四边形)
                int end = start + count;
                ApplyShadow(verts, effectColor, start, end, effectDistance.x * x, effectDistance.y * y);
                start = end;
            }
        }
    }
    #endregion
}
