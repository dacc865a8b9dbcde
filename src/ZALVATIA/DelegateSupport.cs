using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVATIA
{
	// Fast calls of reflected methods: registered typed invokers (no MethodInfo.Invoke) where known, reflection otherwise.
	public static class DelegateSupport
	{
		static readonly Dictionary<Type, Func<object, object[], Delegate, object>> actionInvokers = new Dictionary<Type, Func<object, object[], Delegate, object>>();
		static readonly Dictionary<string, Func<object, object[], object>> setMethods = new Dictionary<string, Func<object, object[], object>>();
		static readonly Dictionary<MethodInfo, Func<object, object[], object>> cache = new Dictionary<MethodInfo, Func<object, object[], object>>();

		// How to call an open Action<TTarget, TArg> made from an instance method of TTarget taking a TArg.
		public static void RegisterActionType<TTarget, TArg>(Func<object, object[], Delegate, object> invoker)
		{
			actionInvokers[typeof(Action<TTarget, TArg>)] = invoker;
		}

		// A direct setter for property propertyName of T.
		public static void RegisterSetMethod<T>(string propertyName, Func<object, object[], object> setter)
		{
			setMethods[SetMethodKey(typeof(T), "set_" + propertyName)] = setter;
		}

		static string SetMethodKey(Type type, string methodName)
		{
			return type.FullName + "." + methodName;
		}

		public static Func<object, object[], object> FastInvokeFunc(MethodInfo methodInfo)
		{
			if (methodInfo == null)
			{
				return null;
			}

			Func<object, object[], object> func;
			if (cache.TryGetValue(methodInfo, out func))
			{
				return func;
			}

			if (!setMethods.TryGetValue(SetMethodKey(methodInfo.ReflectedType, methodInfo.Name), out func)
				&& !setMethods.TryGetValue(SetMethodKey(methodInfo.DeclaringType, methodInfo.Name), out func))
			{
				func = ActionInvoker(methodInfo);
			}
			if (func == null)
			{
				MethodInfo method = methodInfo;
				func = (target, parameters) => method.Invoke(target, parameters);
			}

			cache[methodInfo] = func;
			return func;
		}

		static Func<object, object[], object> ActionInvoker(MethodInfo methodInfo)
		{
			ParameterInfo[] parameters = methodInfo.GetParameters();
			if (methodInfo.IsStatic || parameters.Length != 1 || methodInfo.ReturnType != typeof(void))
			{
				return null;
			}

			Type actionType = typeof(Action<,>).MakeGenericType(methodInfo.DeclaringType, parameters[0].ParameterType);
			Func<object, object[], Delegate, object> invoker;
			if (!actionInvokers.TryGetValue(actionType, out invoker))
			{
				return null;
			}

			Delegate action = Delegate.CreateDelegate(actionType, methodInfo);
			return (target, args) => invoker(target, args, action);
		}

		public static object FastInvoke(MethodInfo methodInfo, object target, object[] parameters)
		{
			return FastInvokeFunc(methodInfo)(target, parameters);
		}
	}
}
