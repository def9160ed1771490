/*
 * Keeps one marker object per entity id under this object. Each marker sits at the entity's
 * position plus an offset stored for that entity, and later position updates reuse that offset.
 * Initialize clears existing markers and loads the default prefab from Resources. CreateSymbol on
 * an id that already has a marker only moves it.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 遠くにいて姿を出していないアバターの位置に目印(シンボル)を出す
	/// </summary>
	public class DistantSymbolManager : SingletonMonoBehaviour<DistantSymbolManager>
	{
		public static readonly Vector3 VEC3ZERO = Vector3.zero;

		/// <summary>
		/// 目印のプレハブの場所
		/// </summary>
		private const string SYMBOL_PREFAB_PATH = "Prefab/Avatar/DistantSymbol";

		private class Symbol
		{
			public GameObject obj;
			public Vector3 offset;
		}

		/// <summary>
		/// Keyed by entity id, so each id has at most one marker.
		/// </summary>
		private readonly Dictionary<ulong, Symbol> symbols = new Dictionary<ulong, Symbol>();

		private GameObject symbolPrefab = null;

		public void Initialize()
		{
			// This call is the parameterless method below that clears the markers, not
			// UnityEngine.Object.Destroy. Inside that method, Destroy(obj) is Unity's.
			Destroy();
			symbolPrefab = Resources.Load<GameObject>(SYMBOL_PREFAB_PATH);
		}

		/// <summary>
		/// 目印をすべて消す
		/// </summary>
		public void Destroy()
		{
			foreach (var symbol in symbols.Values)
			{
				if (symbol.obj != null)
				{
					Destroy(symbol.obj);
				}
			}
			symbols.Clear();
		}

		public bool HasSymbol(ulong entityId)
		{
			return symbols.ContainsKey(entityId);
		}

		/// <summary>
		/// 目印を作る。prefab が null なら既定の目印を使う。既にあれば位置だけ変える
		/// </summary>
		public void CreateSymbol(ulong entityId, Vector3 position, Quaternion rotation, GameObject prefab, Vector3 offset)
		{
			if (symbols.ContainsKey(entityId))
			{
				// The stored offset is replaced. The rotation and prefab of the existing marker
				// are left as they were.
				symbols[entityId].offset = offset;
				SetSymbolPosition(entityId, position);
				return;
			}

			var source = prefab != null ? prefab : symbolPrefab;
			// When there is no prefab at all, an empty GameObject is created as the marker.
			GameObject obj = source != null ? Instantiate(source, transform) : new GameObject("DistantSymbol");
			obj.name = "DistantSymbol_" + entityId;
			obj.transform.SetParent(transform, false);
			// A position of (1, 0, 2) with an offset of (0, 2, 0) places the marker at (1, 2, 2).
			obj.transform.SetPositionAndRotation(position + offset, rotation);
			symbols.Add(entityId, new Symbol { obj = obj, offset = offset });
		}

		public void SetSymbolPosition(ulong entityId, Vector3 position)
		{
			Symbol symbol;
			if (symbols.TryGetValue(entityId, out symbol) && symbol.obj != null)
			{
				symbol.obj.transform.position = position + symbol.offset;
			}
		}

		public void DestroySymbol(ulong entityId)
		{
			Symbol symbol;
			if (!symbols.TryGetValue(entityId, out symbol))
			{
				return;
			}
			if (symbol.obj != null)
			{
				Destroy(symbol.obj);
			}
			symbols.Remove(entityId);
		}
	}
}
