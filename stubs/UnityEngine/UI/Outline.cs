// Stand-in for UnityEngine.UI.Outline (engine UI outline effect): a Shadow whose ModifyMesh adds four copies, offset diagonally each way by effectDistance.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
        protected Outline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            Vector2 d = effectDistance;
            Color32 color = effectColor;

            // Each pass shifts the block appended by the pass before, so the original mesh ends up last.
            int start = 0;
            int end = verts.Count;
            AddShadowCopy(verts, color, start, end, d.x, d.y);
            start = end; end = verts.Count;
            AddShadowCopy(verts, color, start, end, d.x, -d.y);
            start = end; end = verts.Count;
            AddShadowCopy(verts, color, start, end, -d.x, d.y);
            start = end; end = verts.Count;
            AddShadowCopy(verts, color, start, end, -d.x, -d.y);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
