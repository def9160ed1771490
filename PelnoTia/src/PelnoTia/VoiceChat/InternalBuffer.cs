/*
 * Keeps a pool of arrays keyed by element type and length. A RingBuffer takes its arrays from the
 * pool when it is built and pushes them back on Dispose. Take clears a reused array, so it starts
 * zeroed like a new one. Initialize drops only pooled arrays; arrays held by live RingBuffers
 * return on their Dispose.
 */
using System;
using System.Collections.Generic;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// 音声処理用の内部バッファ。解放されたリングバッファの配列は同じ長さの次のリングバッファで使い回す
	/// </summary>
	public static class InternalBuffer
	{
		/// <summary>
		/// Locked on every access, because buffers may be built and disposed from different
		/// threads.
		/// </summary>
		private static readonly Dictionary<KeyValuePair<Type, int>, Stack<Array>> s_pool = new Dictionary<KeyValuePair<Type, int>, Stack<Array>>();

		/// <summary>
		/// 使い回し用に保持している配列をすべて捨てる
		/// </summary>
		public static void Initialize()
		{
			lock (s_pool)
			{
				s_pool.Clear();
			}
		}

		private static T[] Take<T>(int length)
		{
			lock (s_pool)
			{
				Stack<Array> stack;
				if (s_pool.TryGetValue(new KeyValuePair<Type, int>(typeof(T), length), out stack) && stack.Count > 0)
				{
					T[] array = (T[])stack.Pop();
					Array.Clear(array, 0, length);
					return array;
				}
			}
			// Allocated outside the lock when no array of that type and length is pooled.
			return new T[length];
		}

		private static void Give<T>(T[] array)
		{
			KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(typeof(T), array.Length);
			lock (s_pool)
			{
				Stack<Array> stack;
				if (!s_pool.TryGetValue(key, out stack))
				{
					stack = new Stack<Array>();
					s_pool[key] = stack;
				}
				stack.Push(array);
			}
		}

		/// <summary>
		/// 固定長の配列を count 個持ち、Write() のたびに次の配列を返すリングバッファ
		/// </summary>
		public sealed class RingBuffer<T> : IDisposable
		{
			private T[][] m_slots;
			private int m_next = 0;

			public RingBuffer(int length, int count)
			{
				m_slots = new T[count][];
				for (int i = 0; i < count; i++)
				{
					m_slots[i] = Take<T>(length);
				}
			}

			/// <summary>
			/// 書き込み先になる次の配列（count 回後に同じ配列が戻る）
			/// </summary>
			public T[] Write()
			{
				if (m_slots == null)
				{
					throw new ObjectDisposedException("RingBuffer");
				}
				T[] slot = m_slots[m_next];
				// The index wraps: with count 3, Write hands out slots 0, 1, 2, 0 and so on.
				m_next = (m_next + 1) % m_slots.Length;
				return slot;
			}

			public void Dispose()
			{
				if (m_slots == null)
				{
					return;
				}
				foreach (T[] slot in m_slots)
				{
					Give(slot);
				}
				// Clearing the slots makes a second Dispose do nothing and makes Write throw.
				m_slots = null;
			}
		}
	}
}
