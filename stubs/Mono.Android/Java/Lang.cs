// Stand-in for Java.Lang.Object, Java.Lang.Class and Java.Lang.Reflect.Method: the base of the Android types and the reflection 004 uses for removeBond.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    /// <summary>Base class of every stand-in Android object.</summary>
    public class Object
    {
        /// <summary>The runtime class, whose Java-named methods can be looked up with GetMethod.</summary>
        public Class Class => new Class(GetType());
    }

    /// <summary>A Java class: finds the stand-in's methods by their Java name.</summary>
    public sealed class Class : Object
    {
        private readonly Type type;

        internal Class(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// The method with that Java name (declared on the stand-in with [JavaMethod]); parameter types
        /// are not compared. Throws MissingMethodException (Java's NoSuchMethodException) if there is none.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo method = t
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<JavaMethodAttribute>()?.Name == name);
                if (method != null)
                {
                    return new Reflect.Method(method);
                }
            }

            throw new MissingMethodException($"{type.FullName}.{name}");
        }
    }

    /// <summary>Marks a stand-in method that Java code reaches by reflection, under its Java name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class JavaMethodAttribute : Attribute
    {
        public JavaMethodAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>A method found by Class.GetMethod.</summary>
    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        /// <summary>Calls the method on obj; the stand-ins' reflective methods return nothing useful, so this returns null.</summary>
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            try
            {
                method.Invoke(obj, args == null || args.Length == 0 ? null : args);
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return null;
        }
    }
}
