/*
 * Holds one selectable easing curve per instance and evaluates it on demand. SetType maps an
 * EasingFunctions.EaseType to the matching static EasingFunctions method and stores it as a
 * delegate, and the two Calculate overloads forward their arguments to whatever delegate is stored
 * at call time. A new instance starts with the Linear function, so Calculate works before any
 * SetType call. Each SetType replaces the stored function and affects only later Calculate calls
 * on that instance.
 */
using UnityEngine;

namespace ZALVATIA {
	/// <summary>
	/// Its only state is easeFunction, so one instance shared by several users changes curve for
	/// all of them when any of them calls SetType.
	/// </summary>
	public sealed class EaseValue {

		/// <summary>
		/// Every easing method is taken as a (t, b, c, d) to float function, the order both
		/// Calculate overloads pass arguments in; the Linear initializer is what Calculate uses
		/// until SetType is called.
		/// </summary>
		System.Func<float, float, float, float, float> easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.Linear);

		/// <summary>
		/// Leaves easeFunction at its Linear initializer.
		/// </summary>
		public EaseValue() {}

		/// <summary>
		/// Each case pairs one EaseType member with the EasingFunctions method of the same name, so
		/// a new curve needs both an enum member and a case here; without the case the member falls
		/// to default.
		/// </summary>
		public void SetType(EasingFunctions.EaseType type){
			switch(type)	{
			// Choosing Linear restores the initial function, which matters after an earlier call
			// picked another curve or hit the default branch.
			case EasingFunctions.EaseType.Linear:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.Linear);
				break;
			case EasingFunctions.EaseType.QuadEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuadEaseOut);
				break;
			case EasingFunctions.EaseType.QuadEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuadEaseIn);
				break;
			case EasingFunctions.EaseType.QuadEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuadEaseInOut);
				break;
			case EasingFunctions.EaseType.QuadEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuadEaseOutIn);
				break;
			case EasingFunctions.EaseType.ExpoEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ExpoEaseOut);
				break;
			case EasingFunctions.EaseType.ExpoEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ExpoEaseIn);
				break;
			case EasingFunctions.EaseType.ExpoEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ExpoEaseInOut);
				break;
			case EasingFunctions.EaseType.ExpoEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ExpoEaseOutIn);
				break;
			case EasingFunctions.EaseType.CubicEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CubicEaseOut);
				break;
			case EasingFunctions.EaseType.CubicEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CubicEaseIn);
				break;
			case EasingFunctions.EaseType.CubicEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CubicEaseInOut);
				break;
			case EasingFunctions.EaseType.CubicEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CubicEaseOutIn);
				break;
			case EasingFunctions.EaseType.QuartEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuartEaseOut);
				break;
			case EasingFunctions.EaseType.QuartEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuartEaseIn);
				break;
			case EasingFunctions.EaseType.QuartEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuartEaseInOut);
				break;
			case EasingFunctions.EaseType.QuartEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuartEaseOutIn);
				break;
			case EasingFunctions.EaseType.QuintEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuintEaseOut);
				break;
			case EasingFunctions.EaseType.QuintEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuintEaseIn);
				break;
			case EasingFunctions.EaseType.QuintEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuintEaseInOut);
				break;
			case EasingFunctions.EaseType.QuintEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.QuintEaseOutIn);
				break;
			case EasingFunctions.EaseType.CircEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CircEaseOut);
				break;
			case EasingFunctions.EaseType.CircEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CircEaseIn);
				break;
			case EasingFunctions.EaseType.CircEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CircEaseInOut);
				break;
			case EasingFunctions.EaseType.CircEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.CircEaseOutIn);
				break;
			case EasingFunctions.EaseType.SineEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.SineEaseOut);
				break;
			case EasingFunctions.EaseType.SineEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.SineEaseIn);
				break;
			case EasingFunctions.EaseType.SineEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.SineEaseInOut);
				break;
			case EasingFunctions.EaseType.SineEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.SineEaseOutIn);
				break;
			case EasingFunctions.EaseType.ElasticEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ElasticEaseOut);
				break;
			case EasingFunctions.EaseType.ElasticEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ElasticEaseIn);
				break;
			case EasingFunctions.EaseType.ElasticEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ElasticEaseInOut);
				break;
			case EasingFunctions.EaseType.ElasticEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.ElasticEaseOutIn);
				break;
			// The Out, In, InOut and OutIn variants of each family are separate cases, each bound
			// to its own method; none is derived from another here.
			case EasingFunctions.EaseType.BounceEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BounceEaseOut);
				break;
			case EasingFunctions.EaseType.BounceEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BounceEaseIn);
				break;
			case EasingFunctions.EaseType.BounceEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BounceEaseInOut);
				break;
			case EasingFunctions.EaseType.BounceEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BounceEaseOutIn);
				break;
			case EasingFunctions.EaseType.BackEaseOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BackEaseOut);
				break;
			case EasingFunctions.EaseType.BackEaseIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BackEaseIn);
				break;
			case EasingFunctions.EaseType.BackEaseInOut:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BackEaseInOut);
				break;
			case EasingFunctions.EaseType.BackEaseOutIn:
				easeFunction = new System.Func<float, float, float, float, float>(EasingFunctions.BackEaseOutIn);
				break;
			// Any EaseType value with no case above, such as an integer cast to EaseType that
			// names no member, clears the delegate instead of throwing; both Calculate overloads
			// then return the constant 1.
			default:
				easeFunction = null;
				break;
			}
		}

		/// <summary>
		/// Passes t, b, c and d through unchanged and returns the stored function's result; with no
		/// function set it returns 1 regardless of the arguments, so Calculate(0, 10, 5, 1) gives
		/// 1.
		/// </summary>
		public float Calculate(float t, float b, float c, float d) {
			if(easeFunction == null)
				return 1;
			else return easeFunction(t, b, c, d);
		}

		// Implicit start (0) and end (1) implementation of Calculate
		public float Calculate(float t, float d) {
			// Fixes b at 0 and c at 1, so Calculate(0.5f, 2f) becomes easeFunction(0.5f, 0, 1,
			// 2f); the null case returns 1 here as well, matching the four-argument overload.
			if(easeFunction == null)
				return 1;
			else return easeFunction(t, 0, 1, d);
		}
	}
}
