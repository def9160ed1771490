/*
 * Describes one Animator parameter by its name hash, kind and a sync flag. It can be copied or
 * built from Unity's parameter type. Its value equality lets instances serve as dictionary and set
 * keys.
 */
using UnityEngine;

namespace Delta.Avatar.Animation
{
	[System.Serializable]
	public class AnimationParameter
    {
		public enum Type
		{
			None,
			Float,
			Int,
			Bool,
			Trigger,
		}

		public int Index;
		public Type ParamType;
		public bool Sync = true;

		/// <summary>
		/// An unset parameter has index -1 and type None.
		/// </summary>
		public AnimationParameter()
		{
			Index = -1;
			ParamType = Type.None;
			Sync = true;
		}

		public AnimationParameter(int index, Type type, bool sync)
		{
			Index = index;
			ParamType = type;
			Sync = sync;
		}

		public AnimationParameter(AnimationParameter other)
		{
			Index = other.Index;
			ParamType = other.ParamType;
			Sync = other.Sync;
		}

		/// <summary>
		/// Any Unity type not listed here maps to None.
		/// </summary>
		public static Type ConvertType(AnimatorControllerParameterType type)
		{
			switch(type)
			{
				case AnimatorControllerParameterType.Float: return Type.Float;
				case AnimatorControllerParameterType.Int: return Type.Int;
				case AnimatorControllerParameterType.Bool: return Type.Bool;
				case AnimatorControllerParameterType.Trigger: return Type.Trigger;
				default: return Type.None;
			}
		}

		/// <summary>
		/// Sync is left out of the hash. Objects that are equal still share Index and type, so they
		/// still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Index ^ ParamType.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var p = obj as AnimationParameter;
			if (p == null)
				return false;

			return (p.Index == Index) && (p.ParamType == ParamType) && (p.Sync == Sync);
		}
    }
}
