/*
 * Draws an outline around a UI graphic by adding eight offset, recolored copies of its mesh: four
 * diagonal, two horizontal and two vertical. ModifyMesh runs as a mesh effect, scales the offset
 * for best-fit Text, and grows the vertex list through ApplyShadow. The property setters mark the
 * vertices dirty so the mesh is rebuilt with the new settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	[AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
	public class NicerOutline :  BaseMeshEffect
	{
		[SerializeField]
		private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		[SerializeField]
		private Vector2 m_EffectDistance = new Vector2(1f, -1f);

		[SerializeField]
		private bool m_UseGraphicAlpha = true;

		public Color effectColor
		{
			get { return m_EffectColor; }
			set
			{
				m_EffectColor = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			set
			{
				// Each axis is clamped to ±600, and an unchanged value returns early so that no
				// needless rebuild is requested.
				if (value.x > 600)
					value.x = 600;
				if (value.x < -600)
					value.x = -600;

				if (value.y > 600)
					value.y = 600;
				if (value.y < -600)
					value.y = -600;

				if (m_EffectDistance == value)
					return;

				m_EffectDistance = value;

				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		public bool useGraphicAlpha
		{
			get { return m_UseGraphicAlpha; }
			set
			{
				m_UseGraphicAlpha = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}

		protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			UIVertex vt;

			// Reserving twice the current count up front avoids reallocations while the loop
			// appends.
			var neededCpacity = verts.Count * 2;
			if (verts.Capacity < neededCpacity)
				verts.Capacity = neededCpacity;

			for (int i = start; i < end; ++i)
			{
				// For each vertex in [start, end), an unchanged copy is appended and the original
				// slot becomes the shifted, recolored shadow. Earlier vertices draw first, so
				// shadows sit beneath, and the appended copies form the next range that ModifyMesh
				// passes in.
				vt = verts[i];
				verts.Add(vt);

				Vector3 v = vt.position;
				v.x += x;
				v.y += y;
				vt.position = v;
				var newColor = color;
				if (m_UseGraphicAlpha)
					newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
				vt.color = newColor;
				verts[i] = vt;
			}
		}

		protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
		{
			var neededCpacity = verts.Count * 2;
			if (verts.Capacity < neededCpacity)
				verts.Capacity = neededCpacity;
			ApplyShadowZeroAlloc(verts, color, start, end, x, y);
		}


		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;

			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);

			Text text = GetComponent<Text>();

			float best_fit_adjustment = 1f;

			if (text && text.resizeTextForBestFit)
			{
				// Shrinks the offset in step with best-fit sizing; a font size of 20 used with a
				// max size of 41 gives 0.5.
				best_fit_adjustment = (float)(text.cachedTextGenerator.fontSizeUsedForBestFit) / (float)(text.resizeTextMaxSize - 1);
			}

			var dis = effectDistance * best_fit_adjustment;

			int start = 0;
			int end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, dis.x, dis.y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count,  dis.x, -dis.y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -dis.x, dis.y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, -dis.x, -dis.y);

			start = end;
			end = verts.Count;
			ApplyShadow(verts, effectColor, start, verts.Count, dis.x, 0);

			start = end;
			end = verts.Count;			
			ApplyShadow(verts, effectColor, start, verts.Count, -dis.x, 0);

			start = end;
			end = verts.Count;			
			ApplyShadow(verts, effectColor, start, verts.Count, 0, dis.y);

			start = end;
			end = verts.Count;			
			ApplyShadow(verts, effectColor, start, verts.Count, 0, -dis.y);

			// After eight passes the list holds eight shadow sets followed by the original, nine
			// times the input vertex count.
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
