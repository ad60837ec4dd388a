using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PeltaRen
{
    /// <summary>
    /// Bridge to the hot-fix assembly "HotFix_Project", loaded by name (there is no compile-time reference):
    /// builds hot-fix classes and calls their methods by name, as ILRuntime did in the shipped game.
    /// A missing type or method means nothing happens (as with Unity's messages).
    /// </summary>
    public static class HotFix
    {
        public const string AssemblyName = "HotFix_Project";

        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static Assembly assembly;
        private static readonly Dictionary<(Type, string, bool), MethodInfo[]> methodCache = new Dictionary<(Type, string, bool), MethodInfo[]>();

        /// <summary>The hot-fix assembly.</summary>
        public static Assembly Assembly => assembly ??= Assembly.Load(AssemblyName);

        /// <summary>A hot-fix type by full name ("HotFix_Project.Mob"), or null.</summary>
        public static Type GetType(string typeName) => Assembly.GetType(typeName);

        /// <summary>Builds a hot-fix object through the constructor that takes these arguments; null if the type or constructor is missing.</summary>
        public static object New(string typeName, params object[] args)
        {
            var type = GetType(typeName);
            if (type == null)
            {
                return null;
            }
            args ??= new object[] { null };
            foreach (var ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var callArgs = Match(ctor.GetParameters(), args);
                if (callArgs != null)
                {
                    return Invoke(() => ctor.Invoke(callArgs));
                }
            }
            return null;
        }

        /// <summary>Calls an instance method by name (any access level, declared in the class or a base class), if it exists.</summary>
        public static void Call(object target, string method, params object[] args)
        {
            if (target == null)
            {
                return;
            }
            Invoke(target.GetType(), target, method, args ?? new object[] { null }, false);
        }

        /// <summary>Calls a static method of a hot-fix type by name; returns its result, or null when the type or method is missing.</summary>
        public static object CallStatic(string typeName, string method, params object[] args)
        {
            var type = GetType(typeName);
            return type == null ? null : Invoke(type, null, method, args ?? new object[] { null }, true);
        }

        private static object Invoke(Type type, object target, string name, object[] args, bool isStatic)
        {
            foreach (var m in Methods(type, name, isStatic))
            {
                var callArgs = Match(m.GetParameters(), args);
                if (callArgs != null)
                {
                    return Invoke(() => m.Invoke(target, callArgs));
                }
            }
            return null;
        }

        private static MethodInfo[] Methods(Type type, string name, bool isStatic)
        {
            var key = (type, name, isStatic);
            if (!methodCache.TryGetValue(key, out var found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null; t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(isStatic ? StaticFlags : InstanceFlags))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                    if (isStatic)
                    {
                        break;
                    }
                }
                methodCache[key] = found = list.ToArray();
            }
            return found;
        }

        // The argument array for these parameters (trailing optional ones filled with their defaults), or null if they do not fit.
        private static object[] Match(ParameterInfo[] ps, object[] args)
        {
            if (args.Length > ps.Length)
            {
                return null;
            }
            var result = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var pt = ps[i].ParameterType;
                if (i >= args.Length)
                {
                    if (!ps[i].IsOptional)
                    {
                        return null;
                    }
                    result[i] = ps[i].DefaultValue;
                    continue;
                }
                var a = args[i];
                if (a == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(a))
                {
                    return null;
                }
                result[i] = a;
            }
            return result;
        }

        // Lets an exception thrown inside hot-fix code surface as itself, as it would from a direct call.
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
